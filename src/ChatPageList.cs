/*
 * Builds the list of the user's conversations. Refresh clears existing rows and requests the list.
 * The callback creates one ChatDialogTemplate per row and then requests notifications.
 * ShowNotifications marks each row whose conversationId matches a notification's conversation_id,
 * so it relies on the rows having been created first.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using UnityEngine;

public class ChatPageList : MonoBehaviour {

	public Transform dialogsRoot;
	public GameObject dialogPrefab;

	private ServerRequestManager serverRequestManager;
	private User user;
	
	public void Initialize() {
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		user = UBuild.ServiceLocator.GetInstance().user;
    }

    public void Refresh() {
        ClearFriends();
        serverRequestManager.GetConversationsList(OnGetConversationsList, user.uid);
    }

    public void OnGetConversationsList(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Get conversations result: " + response.DataAsText);
        DialogueData data = JsonUtility.FromJson<DialogueJSON>(response.DataAsText).result;
        // A count of zero creates no rows and also skips the notification request.
        if(data.count == 0) {
            return;
        } 
        for(int i = 0; i < data.rows.Length; i++) {
            GameObject o = Instantiate(dialogPrefab, dialogsRoot);
            // Each row takes the first ConversationUsers entry as the other party, along with that
            // entry's conversation_id.
            o.GetComponent<ChatDialogTemplate>().Initialize(data.rows[i].ConversationUsers[0].User, data.rows[i].ConversationUsers[0].conversation_id);
        }
        RefreshNotifications();
    }

    public void RefreshNotifications() {
        serverRequestManager.GetNotifications(ShowNotifications, user.uid);
    }

    private void ShowNotifications(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Get notifications result: " + response.DataAsText);
        MessageNotificationsData data = JsonUtility.FromJson<MessageNotificationsJSON>(response.DataAsText).result;
        // With no rows there is nothing to mark, so notifications are dropped.
        if(dialogsRoot.childCount == 0) {
            return;
        }
        if(data.rows.Length == 0) {
            return;
        }
        // Every notification is compared with every row, so 3 notifications and 10 rows make 30
        // checks; repeated notifications for one conversation just set the same indicator again.
        foreach (Notification n in data.rows) {
            foreach(Transform t in dialogsRoot) {
                if (n.conversation_id == t.GetComponent<ChatDialogTemplate>().conversationId) {
                    t.GetComponent<ChatDialogTemplate>().ShowNewMessageIndicator();
                }
            }
        }
    }

    public void ClearFriends() {
        if (dialogsRoot.childCount == 0) {
            return;
        }
        GameObject[] t = new GameObject[dialogsRoot.childCount];
        for (int i = 0; i < dialogsRoot.childCount; i++) {
            t[i] = dialogsRoot.GetChild(i).gameObject;
        }
        for (int i = 0; i < t.Length; i++) {
            Destroy(t[i]);
        }
    }
}
