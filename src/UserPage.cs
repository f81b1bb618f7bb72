/*
 * Shows another user's name, rating, league and avatar, and lets the player befriend, unfriend,
 * block, unblock, message, challenge or view the statistics of that user. ShowInfo has to run
 * first, because it stores the UserInfo whose id every action method reads. The friend and block
 * actions send their request and switch the buttons at once through SetButtons, without waiting
 * for the server, and the reply handler only logs the text. Write and ShowStatistic hand the user
 * to another page and open that page's layer, in opposite orders.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using UBuild;

/// <summary>
/// Another player's page: name, rating, league and avatar, with what can be done with them.
/// </summary>
public class UserPage : MonoBehaviour
{
    public Text userName;
    public Text rating;
    public Text league;
    public AvatarImage avatarImage;
    public Texture2D vopros;

    public GameObject addFriendButton;
    public GameObject removeFriendButton;
    public GameObject blockButton;
    public GameObject unblockButton;

    public UIManagerEventHelper chatPageLayer;
    public UIManagerEventHelper statisticPageLayer;

    private UserInfo info;

    public void ShowInfo(bool isAlreadyFriend, bool isBanned, UserInfo info)
    {
        this.info = info;
        userName.text = info.name;
        rating.text = info.game_rate.ToString();
        // league_id is used directly as an index into the locator's leagueNames, so it must be a
        // valid index there.
        league.text = ServiceLocator.GetInstance().leagueNames[info.league_id];
        if (!string.IsNullOrEmpty(info.profile_img)) avatarImage.Show(info.profile_img, info.id);
        else avatarImage.image.texture = vopros;
        SetButtons(isAlreadyFriend, isBanned);
    }

    /// <summary>
    /// For example, friend and banned shows only unblock; friend and not banned shows remove friend
    /// and block; not friend and not banned shows add friend and block.
    /// </summary>
    private void SetButtons(bool isAlreadyFriend, bool isBanned)
    {
        addFriendButton.SetActive(!isAlreadyFriend);
        removeFriendButton.SetActive(isAlreadyFriend && !isBanned);
        blockButton.SetActive(!isBanned);
        unblockButton.SetActive(isBanned);
    }

    public void AddFriend()
    {
        ServiceLocator.GetInstance().friendsPage.AddFriend(info.id);
        SetButtons(true, false);
    }

    public void RemoveFriend()
    {
        ServiceLocator.GetInstance().serverRequestManager.User_DeleteUserConnection(OnConnectionChanged, (int)User_SetUserConnection_ConnectionTypes.FRIEND, info.id);
        SetButtons(false, false);
    }

    public void Block()
    {
        ServiceLocator.GetInstance().serverRequestManager.User_SetUserConnection(OnConnectionChanged, (int)User_SetUserConnection_ConnectionTypes.BLOCKED, info.id);
        SetButtons(true, true);
    }

    public void Unblock()
    {
        ServiceLocator.GetInstance().serverRequestManager.User_DeleteUserConnection(OnConnectionChanged, (int)User_SetUserConnection_ConnectionTypes.BLOCKED, info.id);
        SetButtons(false, false);
    }

    public void Write()
    {
        chatPageLayer.EnableLayer();
        ServiceLocator.GetInstance().chatPage.Show(info);
    }

    public void Challenge()
    {
        NewGamePage newGamePage = ServiceLocator.GetInstance().newGamePage;
        // The slider value is scaled by ten and rounded half to even, so 0.25 becomes 2.5 and then
        // 2.
        newGamePage.CreateRoom(info.id, 1, Mathf.RoundToInt(newGamePage.betSlider.value * 10));
    }

    public void ShowStatistic()
    {
        ServiceLocator.GetInstance().statisticPage.ShowStatistic(info.id);
        statisticPageLayer.EnableLayer();
    }

    private void OnConnectionChanged(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("User connection result: " + response.DataAsText);
    }
}
