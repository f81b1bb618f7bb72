/*
 * Shows a badge with a notification count and hides its object whenever the count drops below one.
 * Initialize subscribes to one server event chosen by type: DIALOGS to chat notifications and
 * FASTGAME to fight requests, each filtered to the current user's uid, while DIALOG_TEMPLATE
 * subscribes to none. UpdateCounter instead asks the server for the count, and the increment,
 * decrement and reset methods change it locally.
 */
using UnityEngine;
using UnityEngine.UI;

using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

using UBuild;

public class NotificationsCounter : MonoBehaviour
{
    public Text counterText;

    public int count;

    public Type type;

    private ServerRequestManager serverRequestManager;
    private ServerEventHandler serverEventHandler;
    private User user;

    [System.Serializable]
    public enum Type
    {
        DIALOGS = 0,
        DIALOG_TEMPLATE = 1,
        FASTGAME = 2
    }

    public void Initialize()
    {
        user = ServiceLocator.GetInstance().user;
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;

        if(type == Type.DIALOGS)
            serverEventHandler.onChatNotification += (data) =>
            {
                if(user.uid == data.user_id)
                    SetCounter(data.count_new_messages);
            };

        if(type == Type.FASTGAME)
            serverEventHandler.onFightRequest += (data) =>
            {
                if (user.uid == data.data.message.user_id)
                    SetCounter(1);
            };
    }

    public void UpdateCounter()
    {
        serverRequestManager.GetNotifications(OnGetNotifications, user.uid);
    }

    private void OnGetNotifications(HTTPRequest request, HTTPResponse response)
    {
        MessageNotificationsData notifications = JsonUtility.FromJson<MessageNotificationsJSON>(response.DataAsText).result;

        SetCounter(notifications.count);
    }

    public void SetCounter(int counter)
    {
        // Zero or negative input hides the badge and leaves the label text as it was.
        if (counter < 1)
        {
            count = 0;
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        count = counter;
        counterText.text = count.ToString();
    }

    public void IncrementCounter()
    {
        gameObject.SetActive(true);

        count++;
        counterText.text = count.ToString();

        if (count <= 0)
        {
            count = 0;
            gameObject.SetActive(false);
        }
    }

    public void DecrementCounter()
    {
        // The object is shown first and hidden again if the result is not positive: from 1 this
        // lands on 0 and hides.
        gameObject.SetActive(true);

        count--;
        counterText.text = count.ToString();

        if (count <= 0)
        {
            count = 0;
            gameObject.SetActive(false);
        }
    }

    public void Reset()
    {
        gameObject.SetActive(false);
        count = 0;

        counterText.text = "0";
    }
}
