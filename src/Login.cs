/*
 * Signs a user in and carries them into the post-login UI. Initialize must run first: it pulls the
 * shared services from the ServiceLocator and fills the input fields from stored preferences.
 * TryLogin sends the typed email and password. OnLoginFinished turns the JSON reply into a message
 * or, on success, requests the user's info and stores the credentials. WriteUserInfo then fills
 * User, runs ServiceLocator.AfterLogin and enables the layer numbered afterLoginUILayerId, and
 * RegisterPage reuses SignInResultJson and SignInResult for its sign-up reply.
 */
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;

using UBuild;

public class Login : MonoBehaviour
{
    public int afterLoginUILayerId;

    public InputField email;
    public InputField password;

    private User user;
    private InterfaceManager interfaceManager;
    private FastgamePage fastgamePage;
    private ServerRequestManager serverRequestManager;
    private FinancePage financePage;
    private NotificationOverlay notificationOverlay;

    public void Initialize()
	{
        user = ServiceLocator.GetInstance().user;
        interfaceManager = ServiceLocator.GetInstance().interfaceManager;
        fastgamePage = ServiceLocator.GetInstance().fastgamePage;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        financePage = ServiceLocator.GetInstance().financePage;
        notificationOverlay = ServiceLocator.GetInstance().notificationOverlay;

        LoadCredentials();
    }

    public void TryLogin()
    {
        serverRequestManager.Login(OnLoginFinished, email.text, password.text);
    }

    public void OnLoginFinished(HTTPRequest request, HTTPResponse response)
    {
        // A null response means the request got no reply, so the body is never parsed.
        if (response == null)
        {
            notificationOverlay.Show("Нет связи с сервером!");
            return;
        }
        SignInResultJson json = JsonUtility.FromJson<SignInResultJson>(response.DataAsText);
        if(json.error_code != 0)
        {
            Debug.LogError(json);

            // Code 1 means an unknown email and 2 a wrong password; any other nonzero code shows
            // the server's own text.
            if (json.error_code == 1)
                notificationOverlay.Show("Пользователь с этим email не найден!");
            else if (json.error_code == 2)
                notificationOverlay.Show("Неверный пароль!");
            else
                notificationOverlay.Show(json.error_msg);
        }
        else
        {
            serverRequestManager.GetUserInfo(WriteUserInfo, json.result.uid);
            // Credentials are saved only after a successful sign-in, so the next Initialize
            // prefills fields that worked.
            SaveCredentials();
        }
    }

    public void WriteUserInfo(HTTPRequest request, HTTPResponse response)
    {
        UserInfoFromJson info = JsonUtility.FromJson<UserInfoFromJson>(response.DataAsText);

        user.SetUserInfo(info);

        ServiceLocator.GetInstance().AfterLogin();

        interfaceManager.EnableLayer(afterLoginUILayerId);
    }

    private void SaveCredentials()
    {
        PlayerPrefs.SetString("Email", email.text);
        PlayerPrefs.SetString("Password", password.text);
        PlayerPrefs.Save();
    }

    private void LoadCredentials()
    {
        email.text = PlayerPrefs.GetString("Email", string.Empty);
        password.text = PlayerPrefs.GetString("Password", string.Empty);
    }
}

[System.Serializable]
public class SignInResultJson
{
    /// <summary>
    /// JsonUtility maps these public fields by name, so they must match the reply's keys.
    /// </summary>
    public SignInResult result;
    public int error_code;
    public string error_msg;
}

[System.Serializable]
public class SignInResult
{
    public int uid;
}
