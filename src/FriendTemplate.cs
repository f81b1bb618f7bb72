/*
 * One clickable user entry showing the name, league image and, when present, an avatar. A click
 * passes the entry's user data and its friend and ban flags to the user page, then enables the
 * click layer.
 */
using System;
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FriendTemplate : MonoBehaviour, IPointerClickHandler
{
    public Text friendName;
    public Image league;
    public UIManagerEventHelper clickFriendLayer;
    public bool isAlreadyFriend = false;
    public UserInfo info;
    public bool isBanned = false;
    public GameObject blockMask;
    public LeagueImage leagueImage;
    public AvatarImage avatarImage;
    UserPage userPage;

    public void Initialize(UserInfo info, int connectionType)
    {
        this.info = info;
        friendName.text = info.name;
        userPage = UBuild.ServiceLocator.GetInstance().userPage;
        // A blocked connection marks the user as banned and shows the block mask.
        isBanned = connectionType == (int)User_SetUserConnection_ConnectionTypes.BLOCKED;
        blockMask.SetActive(isBanned);
        leagueImage.Refresh(info.league_id);
        // The literal string "null" is treated like an empty image path. When avatarImage is not
        // assigned, an error is logged, and the name, mask and league set above remain.
        if (!String.IsNullOrEmpty(info.profile_img) && info.profile_img != "null")
        {
            if (avatarImage == null)
            {
                Debug.LogError("AvatarImage not found!");
                return;
            }
            avatarImage.Show(info.profile_img, info.id);
        }
    }

    /// <summary>
    /// isAlreadyFriend is not set in Initialize, so it keeps whatever value it was given elsewhere,
    /// false by default.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        userPage.ShowInfo(isAlreadyFriend, isBanned, info);
        clickFriendLayer.EnableLayer();
    }
}
