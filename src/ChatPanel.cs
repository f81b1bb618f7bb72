/*
 * Sends and shows chat messages either for the current game room or for the private conversation
 * open in ChatPage, depending on isPrivateChat. Sends go out through Chat_AddMessage and their
 * response is only logged. Messages appear when the server pushes them through onChatMessage,
 * which OnHandMessage filters and instantiates. Initialize must run before any send or incoming
 * event.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatPanel : MonoBehaviour {

	/// <summary>
	/// Selects the filter used in OnHandMessage and is passed on to every ChatMessage created here.
	/// </summary>
	public bool isPrivateChat;
	public Text textField;
	public Transform messagesRoot;
	public GameObject playerMessagePrefab;
	public GameObject opponentMessagePrefab;
	public ScrollRect scrollRect;

	private ServerRequestManager serverRequestManager;
	private ServerEventHandler serverEventHandler;
	private Room room;
	private User user;
	private ChatPage chatPage;
	public void Initialize() {
		user = UBuild.ServiceLocator.GetInstance().user;
		room = UBuild.ServiceLocator.GetInstance().room;
		serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		chatPage = UBuild.ServiceLocator.GetInstance().chatPage;
		serverEventHandler.onChatMessage += OnHandMessage;
	}

	public void SendMessageGame() {
		Debug.Log("Try send message");
		// Room chat passes the room's conversation id, 1 where SendMessagePrivate passes 0, and
		// the room id. Incoming messages with type 0 are treated as private.
		serverRequestManager.Chat_AddMessage(OnSendMessage, room.conversationId, user.uid, textField.text, 1, room.info.id);
	}

	public void SendMessagePrivate() {
		Debug.Log("Try send message");
		serverRequestManager.Chat_AddMessage(OnSendMessage, chatPage.conversationId, user.uid, textField.text, 0, 0);
	}

	public void OnSendMessage(HTTPRequest request, HTTPResponse response) {
		Debug.Log("Add message info: " + response.DataAsText);
	}

	public void OnHandMessage(ChatMessageData data) {
		// A private panel accepts only type-0 messages for ChatPage's current conversation. A room
		// panel accepts any message whose room_id matches the joined room, and none while no room
		// is set.
		bool isMessageForPrivateChat = (data.message.type == 0);
		bool isMessageForMe = (data.message.conversation_id == chatPage.conversationId);
		bool isMessageForRoom = false;
		if (room.info != null) {
			isMessageForRoom = (room.info.id == data.message.room_id);
		}
		Debug.Log("Is private message - " + isMessageForPrivateChat + " ,is private message for me - " + isMessageForMe + " is message for current room " + isMessageForRoom);
		
		if(isPrivateChat) {
			if(isMessageForPrivateChat == false) {
				return;
			}
			if(isMessageForMe == false) {
				return;
			}
		} else {
			if(isMessageForRoom == false) {
				return;
			}
		}
		
		// An author uid of -1 is replaced with the author's id, so the message carries a usable
		// uid.
		if(data.message.User.uid == -1) {
			data.message.User.uid = data.message.User.id;
		}
		// Messages written by the current user use the player prefab; all others use the opponent
		// prefab.
		if(user.uid == data.message.user_id) {
			GameObject o = Instantiate(playerMessagePrefab, messagesRoot);
			o.GetComponent<ChatMessage>().Initialize(data.message.body, data.message.User, true, isPrivateChat);
		} else {
			GameObject o = Instantiate(opponentMessagePrefab, messagesRoot);
			o.GetComponent<ChatMessage>().Initialize(data.message.body, data.message.User, false, isPrivateChat);
		}
		Debug.Log("message instantiated");
	}

	public void Reset() {
		if (messagesRoot.childCount == 0) {
			return;
		}
		List<GameObject> t = new List<GameObject>();
		for (int i = 0; i < messagesRoot.childCount; i++) {
			t.Add(messagesRoot.GetChild(i).gameObject);
		}
		for (int i = 0; i < t.Count; i++) {
			Destroy(t[i]);
		}
	}
}
