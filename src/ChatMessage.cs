/*
 * Shows one chat message with its author's avatar and opens the author's profile on a userpic
 * click. Initialize must run before clicks, since it sets the author info and UI services used
 * there.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
	private UserInfo authorInfo;
	private bool isMessageFromMe;
	private bool isPrivateMessage;
		
	private InterfaceManager uiManager;

	public Text messageText;
	public UIManagerEventHelper profileLayer;
	public UIManagerEventHelper gameoverLayer;

	public AvatarImage avatar;

	private UserPage userPage;

	public void Initialize(string message, UserInfo userInfo, bool isMessageFromMe, bool isPrivateMessage) {
		uiManager = UBuild.ServiceLocator.GetInstance ().interfaceManager;
		this.authorInfo = userInfo;
		this.isPrivateMessage = isPrivateMessage;
		this.isMessageFromMe = isMessageFromMe;
		messageText.text = message;

		userPage = UBuild.ServiceLocator.GetInstance ().userPage;
		avatar.Show (userInfo.profile_img, userInfo.id);
	}

	public void onUserpicClick() {
		if(isMessageFromMe) return;

		// Private messages always open the profile; public ones only while the game-over layer is
		// current, and own messages never.
		if(!isPrivateMessage && uiManager.currentLayer != gameoverLayer.layerToEnableId) return;

		profileLayer.EnableLayer ();
		userPage.ShowInfo (false, false, authorInfo);
	}
}
