/*
 * Lets the player pick a league bet, then joins an open room at that amount or creates one.
 * Initialize must run first to fetch services; Show fills the buttons, OnBetClick sends the room
 * search, and JoinOrCreateRoom and OnRoomJoin handle the replies.
 */
using UnityEngine;
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using UBuild;

public class BetOverlay : MonoBehaviour {

	public UnityEngine.UI.Text[] bets;
	public UIManagerEventHelper lobbyLayer;

	LeagueBidVariant[] betData;
	int lastChoisedBet;
	 
	ServerRequestManager serverRequestManager;
	User user;
	Room room;
	LobbyPage lobbyPage;
	NewGamePage newGamePage;
	LeaguePage leaguePage;

	public void Initialize() {
		serverRequestManager = ServiceLocator.GetInstance ().serverRequestManager;
		user = ServiceLocator.GetInstance ().user;
		room = ServiceLocator.GetInstance ().room;
		lobbyPage = ServiceLocator.GetInstance ().lobbyPage;
		newGamePage = ServiceLocator.GetInstance ().newGamePage;
		leaguePage = ServiceLocator.GetInstance ().leaguePage;
	}

	public void Show(LeagueBidVariant[] data) {
		gameObject.SetActive (true);
		betData = data;

		// Each button label takes the entry at its index, so data needs at least as many entries
		// as bets has.
		for (int i = 0; i < bets.Length; i++) {
			bets [i].text = data [i].bid_amount.ToString ();
		}
	}

	public void OnBetClick(int betId) {
		// Stored so a room created in JoinOrCreateRoom uses the chosen amount.
		lastChoisedBet = betData [betId].bid_amount;
		serverRequestManager.Game_FindActiveRoomsLeague(JoinOrCreateRoom, user.uid, betData[betId].bid_amount, 0); 
		gameObject.SetActive (false);
	}

	void JoinOrCreateRoom(HTTPRequest request, HTTPResponse response) {
		Debug.Log ("Get tournament rooms result: " + response.DataAsText);

		RoomInfo[] roomInfoArray = JsonUtility.FromJson<RoomInfoArrayJSON> (response.DataAsText).result;
		bool lobbyWasFound = false;

		// Joins the first listed room whose primary user is someone else; rooms opened by this
		// user are skipped.
		foreach (var roomInfo in roomInfoArray) {
			if (roomInfo.primary_user_id != user.uid) {
				serverRequestManager.Game_RoomJoin (OnRoomJoin, roomInfo.id, user.uid);
				lobbyWasFound = true;
				return;
			}
		}

		if (!lobbyWasFound) {
			serverRequestManager.Game_RoomCreate (newGamePage.CreateLobby, user.uid, 0, 2, leaguePage.info.id, 0, 1, lastChoisedBet, 0, 0, new int[]{}, -1);
		}
	}

	void OnRoomJoin(HTTPRequest request, HTTPResponse response) {
		lobbyLayer.EnableLayer ();
		// Room info and settings are stored before the lobby page reads the same response.
		ServiceLocator.GetInstance ().AfterJoinRoom ();

		RoomInfoResult result = JsonUtility.FromJson<RoomInfoJSON> (response.DataAsText).result;
		room.info = result.room_info;
		room.settings = result.settings;

		lobbyPage.WriteInfoIntoLobby (request, response);
	}
}
