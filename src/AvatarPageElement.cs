/*
 * Fills a player's slot on a page with name and rating text and toggles the countdown object on or
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;

public class AvatarPageElement : MonoBehaviour {

	public bool isCurrentPlayerAvatar;

	public Text playerName;
	public Text rating;
	public GameObject countdown;

	private ServerEventHandler serverEventHandler;
	private Room room;

	public void SetInfo(string playerName, int rating){
		this.playerName.text = playerName;
		this.rating.text = rating.ToString ();
	}

	public void EnableCountdown(){
		countdown.SetActive (true);
	}

	public void DisableCountdown(){
		countdown.SetActive (false);
	}

	public void Reset() {
		// Clears the slot to an empty name and a rating of "0".
		this.SetInfo ("", 0);
	}
}
