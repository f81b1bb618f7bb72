/*
 * Shows a countdown to the next round after the server reports that a round of the current room
 * has finished. Initialize subscribes to onRoomRoundFinished. Each event for this room resets
 * waitingCounter to timer, opens the round page and starts a coroutine. The coroutine lowers the
 * counter once per second and rewrites the text with the next round number, current_round + 1.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.UI;

public class EndOfRoundPage : MonoBehaviour {

	public Text nextRoundAwait;
	public UIManagerEventHelper roundPageLayer;
	
	/// <summary>
	/// Length of the countdown in seconds.
	/// </summary>
	public int timer = 15;

	private Room room;
	private User user;
	private RoundPage roundPage;
	private ServerEventHandler serverEventHandler;
	private int waitingCounter;

	public void Initialize() {
		room = UBuild.ServiceLocator.GetInstance().room;
		user = UBuild.ServiceLocator.GetInstance().user;
		roundPage = UBuild.ServiceLocator.GetInstance().roundPage;
		serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
		serverEventHandler.onRoomRoundFinished += OnRoundFinished;
		waitingCounter = timer;
	}

	public void OnRoundFinished(RoomRoundFinishedData data) {
		if(room.info == null || data.room_id != room.info.id) {
			return;
		}
		Debug.Log("Hey! Round finished! Winner is: " + data.winner_id);
		waitingCounter = timer;
		nextRoundAwait.text = string.Format("<b>Раунд {0}</b> начнётся через <b><color=#d52929>{1:0}</color></b> секунд", data.current_round + 1, waitingCounter);
		roundPageLayer.EnableLayer();
		// The round number is handed to the coroutine so the text keeps naming the same next
		// round; after round 2 it shows round 3 while counting from 15 down to 0.
		StartCoroutine(TimerCorutine(data.current_round));
	}

	private IEnumerator TimerCorutine(int currentRound) {
		while(waitingCounter>0) {
			yield return new WaitForSeconds(1);
			waitingCounter--;
			nextRoundAwait.text = string.Format("<b>Раунд {0}</b> начнётся через <b><color=#d52929>{1:0}</color></b> секунд", currentRound + 1, waitingCounter);
		}
	}

	private void Reset() {
		waitingCounter = timer;
	}
}
