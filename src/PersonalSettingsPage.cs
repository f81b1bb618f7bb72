/*
 * Edits the user's first name, last name and email. Each time the page is enabled the fields
 * refill from the shared User. SaveSettings sends them with empty password fields, and after a
 * successful reply the user's info is requested again so User holds what the server stored.
 */
using Assets.Brareto.Scripts.DataTypes;

using BestHTTP;

using UBuild;

using UnityEngine;
using UnityEngine.UI;

public class PersonalSettingsPage : MonoBehaviour
{
    public InputField firstName;

    public InputField lastName;

    public InputField email;

    private User user;

    private ServerRequestManager serverRequestManager;

    private NotificationOverlay notificationOverlay;

    private Login login;

    public void Initialize()
    {
        user = ServiceLocator.GetInstance().user;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        notificationOverlay = ServiceLocator.GetInstance().notificationOverlay;
        login = ServiceLocator.GetInstance().login;
    }

    public void InitializeAfterLogin()
    {
        firstName.text = user.first_name;
        lastName.text = user.last_name;
        email.text = user.email;
    }

    /// <summary>
    /// Refilling on enable discards unsaved edits made before the page was last hidden.
    /// </summary>
    private void OnEnable()
    {
        InitializeAfterLogin();
    }

    public void SaveSettings()
    {
        serverRequestManager.User_Update(OnSaveSettings, firstName.text, lastName.text, email.text, "", "");
    }

    public void OnSaveSettings(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("On save settings result: " + response.DataAsText);
        UpdateUserResultJSON result = JsonUtility.FromJson<UpdateUserResultJSON>(response.DataAsText);
        // Only positive codes count as failure, unlike PasswordPage, which treats any nonzero code
        // that way.
        if (result.error_code > 0)
        {
            notificationOverlay.Show(result.error_msg);
        }
        else
        {
            notificationOverlay.Show("Данные сохранены");

            // UPDATE USER INFO
            serverRequestManager.GetUserInfo(WriteUserInfo, user.uid);
        }
    }

    /// <summary>
    /// Unlike Login.WriteUserInfo, this only refreshes User; it runs no AfterLogin and switches no
    /// layer.
    /// </summary>
    public void WriteUserInfo(HTTPRequest request, HTTPResponse response)
    {
        UserInfoFromJson info = JsonUtility.FromJson<UserInfoFromJson>(response.DataAsText);
        user.SetUserInfo(info);
    }
}
