/*
 * A conversation row in the dialog list. It shows the other user's name, league and avatar. A
 * click opens ChatPage for that UserInfo and conversation id, then hides the new-message dot.
 * ChatPageList creates these rows and switches the dot on when a notification's conversation id
 * matches.
 */
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatDialogTemplate : MonoBehaviour, IPointerClickHandler {

	public Text authorName;
	public Image league;
	public UIManagerEventHelper dailogPageLayer;
	public UserInfo info;
	/// <summary>
	/// Compared with notification conversation ids by ChatPageList.ShowNotifications.
	/// </summary>
	public int conversationId;
	public GameObject newMessageIndicator;
	public LeagueImage leagueImage;
	public AvatarImage avatarImage;

	private ChatPage chatPage;

	public void Initialize(UserInfo info, int conversationId) {
		this.info = info;
		this.conversationId = conversationId;
		authorName.text = info.name;
		chatPage = UBuild.ServiceLocator.GetInstance().chatPage;
		leagueImage.Refresh(info.league_id);
		avatarImage.Show(info.profile_img, info.id);
	}

	public void OnPointerClick(PointerEventData eventData) {
		chatPage.Show(info, conversationId);
		dailogPageLayer.EnableLayer();
		HideNewMessageIndicator();
	}

	public void ShowNewMessageIndicator() {
		newMessageIndicator.SetActive(true);
	}

	public void HideNewMessageIndicator() {
		newMessageIndicator.SetActive(false);
	}
}
