/*
 * Registers a new account from a name, email and password with the email referral type.
 * OnSignUpFinished reads the reply as SignInResultJson and shows a message on failure. On success
 * it requests the new user's info and enables the next layer at once, without waiting for that
 * info, and WriteUserInfo then fills User and runs AfterLogin.
 */
using UnityEngine;
using UnityEngine.UI;

using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

using UBuild;

public class RegisterPage : MonoBehaviour
{
    public InputField email;
    public InputField password;
    public InputField playerName;

    public UIManagerEventHelper layerAfterSignUp;

    private User user;
    private ServerRequestManager serverRequestManager;
    private NotificationOverlay notificationOverlay;

    public void Initialize()
    {
        user = ServiceLocator.GetInstance().user;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        notificationOverlay = ServiceLocator.GetInstance().notificationOverlay;
    }

    public void TrySignUp()
    {
        serverRequestManager.SignUp(OnSignUpFinished, playerName.text, email.text, password.text, (int)SignUp_ReferalTypes.EMAIL);
    }

    public void OnSignUpFinished(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Sign Up result: " + response.DataAsText);

        SignInResultJson json = JsonUtility.FromJson<SignInResultJson>(response.DataAsText);
        if (json.error_code != 0)
        {
            Debug.LogError(json.error_msg);

            // The codes differ from Login's: here 2 means the email is taken and 1 means the name
            // is taken.
            if (json.error_code == 2)
                notificationOverlay.Show("Пользователь с таким email уже существует!");
            else if (json.error_code == 1)
                notificationOverlay.Show("Пользователь с таким именем уже существует!");
            else
                notificationOverlay.Show(json.error_msg);
        }
        else
        {
            serverRequestManager.GetUserInfo(WriteUserInfo, json.result.uid);
            layerAfterSignUp.EnableLayer();
        }
    }

    /// <summary>
    /// Unlike Login, this path switches no layer from here and saves no credentials for the next
    /// launch.
    /// </summary>
    public void WriteUserInfo(HTTPRequest request, HTTPResponse response)
    {
        UserInfoFromJson info = JsonUtility.FromJson<UserInfoFromJson>(response.DataAsText);

        user.SetUserInfo(info);

        ServiceLocator.GetInstance().AfterLogin();
    }
}
