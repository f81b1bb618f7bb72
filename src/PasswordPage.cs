/*
 * Sends the old and new password from two input fields to the server and reports the outcome
 * through the notification overlay; Initialize must run before SavePassword so both services are
 * cached.
 */
using UnityEngine;

using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine.UI;

using UBuild;

public class PasswordPage : MonoBehaviour {
    public InputField oldPassword;
    public InputField newPassword;

    private NotificationOverlay notification;

    private ServerRequestManager serverRequestManager;

    public void Initialize()
    {
        notification = ServiceLocator.GetInstance().notificationOverlay;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
    }

    public void SavePassword()
    {
        // The three leading fields, which PersonalSettingsPage fills with names and email, go out
        // empty here.
        serverRequestManager.User_Update(OnSavePassword, "", "", "", oldPassword.text, newPassword.text);
    }

    public void OnSavePassword(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Change password result: " + response.DataAsText);
        UpdateUserResultJSON result = JsonUtility.FromJson<UpdateUserResultJSON>(response.DataAsText);
        // Only code 0 counts as success; any other code, even a negative one, shows the server's
        // message.
        if(result.error_code == 0)
        {
            notification.Show("Пароль изменён");
        }
        else
        {
            notification.Show(result.error_msg);
        }
    }
}
