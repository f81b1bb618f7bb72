/*
 * Runs the category phase of a room round. On a next-round event for the current room it requests
 * topics, builds one CategoryElement per returned Category and counts down timeToChoice seconds in
 * the header. CreateCategoryBanSet later reuses the same Category array to build ban-mode
 * elements; once exactly two are marked, their ids are sent together with the room's selected
 * subcategory. Reset clears the children and stops the previous countdown, so both builders call
 * it first.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CategorySetPage : MonoBehaviour {

	public Transform categorySetRoot;
	public GameObject categoryPrefab;
	/// <summary>
	/// Holds the last array given to CreateCategorySet; CreateCategoryBanSet iterates it, so it
	/// must be filled before a ban set is built.
	/// </summary>
	public Category[] data;
	public UIManagerEventHelper categorySetLayer;
	public float timeToChoice = 30;
	public Text headerText;

	private ServerRequestManager serverRequestManager;
	private ServerEventHandler serverEventHandler;
	private Room room;
	private User user;
	private float timer;
	private Coroutine timerCoroutine;

	public void Initialize() {
		serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
		serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
		room = UBuild.ServiceLocator.GetInstance().room;
		user = UBuild.ServiceLocator.GetInstance().user;
		serverEventHandler.onRoomNextRound += OnNextRound;
	}

	public void OnNextRound(RoomNextRoundData data) {
		// Events for other rooms, or those arriving before a room is joined, are dropped; a
		// finished fight requests nothing either.
		if(room.info == null || data.room_id != room.info.id) {
			return;
		}
		if(room.state == Room.State.FIGHT_FINISHED) {
			return;
		}
		serverRequestManager.Game_SelectTopic(StartSelectTopic, room.info.id, user.uid);
	}

	public void CreateCategorySet(Category[] data) {
		Reset();
		// The handle is kept so the next Reset can stop this countdown before a new one starts.
		timerCoroutine = StartCoroutine(CategoryTimer(false));
		this.data = data;
		foreach(Category cat in data) {
			GameObject element = Instantiate(categoryPrefab, categorySetRoot);
			element.GetComponent<CategoryElement>().Initialize(cat, false);
		}
	}

	public void CreateCategoryBanSet() {
		Reset();
		timerCoroutine = StartCoroutine(CategoryTimer(true));
		foreach (Category cat in data) {
			GameObject element = Instantiate(categoryPrefab, categorySetRoot);
			element.GetComponent<CategoryElement>().Initialize(cat, true);
		}
	}

	private IEnumerator CategoryTimer(bool isBannedCategory) {
		// Reset sets timer to timeToChoice. Each frame subtracts deltaTime and shows the whole
		// seconds left, so 29.7 shows as 29. The loop simply ends when timer reaches zero.
		while(timer > 0) {
			yield return new WaitForEndOfFrame();
			timer -= Time.deltaTime;
			int seconds = (int)timer;
			if(isBannedCategory) {
				headerText.text = string.Format("У вас есть <color=#f44>{0}</color> секунд на бан двух категорий", seconds);
			} else {
				headerText.text = string.Format("У вас есть <color=#f44>{0}</color> секунд на выбор категории", seconds);
			}
		}
	}

	public void CheckBanSet() {
		List<int> selectedCategoires = new List<int>();
		// Counts the marks across the current children of categorySetRoot, so the count covers
		// only the set that is being shown.
		foreach(Transform t in categorySetRoot.transform) {
			CategoryElement el = t.GetComponent<CategoryElement>();
			if(el.isSelectedToBan) {
				selectedCategoires.Add(el.data.id);
			}
		}
		// Only exactly two marks send the bans; with one or three nothing is sent, and every later
		// toggle runs this check again.
		if(selectedCategoires.Count == 2) {
			SendInfo(selectedCategoires.ToArray());
		}
	}

	public void SendInfo(int[] bannedCategoryIds) {
		serverRequestManager.Game_SetTopics(OnSetTopic, room.info.id, user.uid, room.selectedSubcategoryId, bannedCategoryIds);
	}

	public void OnSetTopic(HTTPRequest request, HTTPResponse response) {
		Debug.Log(response.DataAsText);
	}

	public void StartSelectTopic(HTTPRequest request, HTTPResponse response) {
		Debug.Log("Start Select Topic!" + response.DataAsText);
		CategoryJSON json = JsonUtility.FromJson<CategoryJSON>(response.DataAsText);
		// A positive error_code leaves the layer closed and the room state unchanged.
		if(json.error_code > 0) {
			return;
		}
		categorySetLayer.EnableLayer();
		CreateCategorySet(json.result);
		
		// The state changes only after the set has been built from the result.
		room.state = Room.State.CHOOSE_TOPICS;
	}

	public void Reset() {
		foreach(Transform child in categorySetRoot.transform) {
			Destroy(child.gameObject);
		}
		if(timerCoroutine != null) {
			StopCoroutine(timerCoroutine);
		}
		timer = timeToChoice;
		headerText.text = "";
	}
}
