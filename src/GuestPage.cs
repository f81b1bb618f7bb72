/*
 * Creates a guest account and then logs it in. The sign-up reply yields a uid, the page requests
 * that user's info, and WriteUserInfo stores it and calls AfterLogin. The next layer is enabled as
 * soon as sign-up succeeds, before the user info arrives.
 */
using BestHTTP;
using UnityEngine;

public class GuestPage : MonoBehaviour
{
    public UIManagerEventHelper layerAfterSignUp;

    User user;
    ServerRequestManager serverRequestManager;
    public void Initialize()
    {
        user = UBuild.ServiceLocator.GetInstance().user;
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
    }

    public void TrySignUpGuest()
    {
        // The guest is registered under a fixed name with empty second and third arguments and the
        // GUEST referral type.
        serverRequestManager.SignUp(OnSignUpFinished, "Гость", "", "", (int)SignUp_ReferalTypes.GUEST);
    }

    public void OnSignUpFinished(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Sign Up result: " + response.DataAsText);
        SignInResultJson rootObject = JsonUtility.FromJson<SignInResultJson>(response.DataAsText);
        if (rootObject.error_code != 0)
        {
            Debug.LogError(rootObject.error_msg);
            return;
        }
        serverRequestManager.GetUserInfo(WriteUserInfo, rootObject.result.uid);
        layerAfterSignUp.EnableLayer();
    }

    public void WriteUserInfo(HTTPRequest request, HTTPResponse response)
    {
        UserInfoFromJson rootObject = JsonUtility.FromJson<UserInfoFromJson>(response.DataAsText);
        // The user info is stored before AfterLogin runs, so AfterLogin sees the new user.
        user.SetUserInfo(rootObject);
        UBuild.ServiceLocator.GetInstance().AfterLogin();
    }
}
