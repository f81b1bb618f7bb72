/*
 * Shows a one-to-one chat: a header with the interlocutor's name, rating, league and avatar, plus
 * the message history. Show clears old messages first. With a conversation id of -1 it asks the
 * server to create a conversation and takes the id from the response; with a known id it requests
 * the history directly. Both paths end in OnGetConversation, which creates one prefab per message.
 * conversationId is public because ChatPanel reads it to address private messages and to filter
 * incoming ones.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class ChatPage : MonoBehaviour {

	public Text userName;
	public Text rating;
	public ChatPanel chatPanel;
	public int conversationId;
    public ConversationInfoData conversationData;
    public GameObject userMessagePrefab;
    public GameObject opponentMessagePrefab;
    public Transform messagesRoot;
    public LeagueImage leagueImage;
    public AvatarImage avatarImage;
    public Text leagueName;

	private UserInfo interlocutor;
    private ServerRequestManager serverRequestManager;
    private User user;

    public void Initialize() {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        user = UBuild.ServiceLocator.GetInstance().user;
	}

	/// <summary>
	/// The default of -1 means no conversation exists yet and one has to be created.
	/// </summary>
	public void Show(UserInfo interlocutor, int conversationId = -1) { 
        Clear(messagesRoot);
        this.interlocutor = interlocutor;
		this.conversationId = conversationId;
		userName.text = interlocutor.name;
		rating.text = interlocutor.game_rate.ToString();
		// Also clears the messages that ChatPanel itself added to its own root for the previous
		// conversation.
		chatPanel.Reset();
		if (conversationId == -1) {
            serverRequestManager.Chat_AddConversation(OnPrivateConversation, user.uid, interlocutor.uid);
        } else {
            serverRequestManager.Chat_GetConversationInfo(OnGetConversation, this.conversationId, user.uid, 0, 0);
        }
        leagueImage.Refresh(this.interlocutor.league_id);
        avatarImage.Show(interlocutor.profile_img, interlocutor.id);
        // leagueNames is indexed by league_id, so the id must fall inside that collection.
        leagueName.text = UBuild.ServiceLocator.GetInstance().leagueNames[interlocutor.league_id];
	}

    private void OnGetConversation(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Get conversation info result: " + response.DataAsText);
        conversationData = JsonUtility.FromJson<ConversationInfoJSON>(response.DataAsText).result;
        foreach(MessageData message in conversationData.Messages) {
            // A message whose user_id is the current user's gets the user prefab; any other gets
            // the opponent prefab.
            GameObject o = Instantiate(message.user_id == user.uid ? userMessagePrefab : opponentMessagePrefab, messagesRoot);
            o.GetComponent<ChatMessage>().Initialize(message.body, message.User, message.user_id == user.uid, true);
        }
    }

    public void Clear(Transform root) {
        if(root.childCount == 0) {
            return;
        }
        // Children are gathered first and destroyed in a second pass.
        GameObject[] t = new GameObject[root.childCount];
        for(int i = 0; i < root.childCount; i++) {
            t[i] = root.GetChild(i).gameObject;
        }
        for(int i = 0; i < t.Length; i++) {
            Destroy(t[i]);
        }
    }

    private void OnPrivateConversation(HTTPRequest request, HTTPResponse response) {
        Conversation info = JsonUtility.FromJson<ConversationJSON>(response.DataAsText).result.conversation;
        // Stores the new id so that later sends from ChatPanel and incoming-message filtering use
        // it, then loads that conversation's history.
        conversationId = info.id;
        serverRequestManager.Chat_GetConversationInfo(OnGetConversation, conversationId, user.uid, 0, 0);
    }
}
