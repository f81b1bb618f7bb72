/*
 * Fills one list root with either the user's connections or user search results, built from
 * FriendTemplate entries. Both lists share friendsRoot, so each one replaces the other. The
 * connections list is cleared before its request, while search results replace the list only when
 * the search returns at least one user. Adding a friend sends a FRIEND connection and only logs
 * the reply.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;
using System;

public class FriendsPage : MonoBehaviour
{
    public Transform friendsRoot;
    public GameObject friendPrefab;
    public GameObject foundUserPrefab;

    public Friend[] friends;

    public InputField friendNameInput;

    ServerRequestManager serverRequestManager;

    public void Initialize()
    {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
    }

    public void RefreshFriends()
    {
        ClearFriends();
        serverRequestManager.User_GetUserConnections(OnGetFriends);
    }

    void OnGetFriends(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Get friends data: " + response.DataAsText);
        // The parsed array is kept in friends, and each entry carries its own connection type, so
        // blocked users show their mask.
        friends = JsonUtility.FromJson<FriendListJSON>(response.DataAsText).result;
        if (friends.Length == 0) return;
        foreach (Friend friend in friends)
        {
            Instantiate(friendPrefab, friendsRoot).GetComponent<FriendTemplate>().Initialize(friend.UserConnected, friend.connection_type);
        }
    }

    public void AddFriend(int friendUid)
    {
        // Only logs the response, so the visible list stays unchanged until RefreshFriends runs
        // again.
        serverRequestManager.User_SetUserConnection(OnAddFriend, (int)User_SetUserConnection_ConnectionTypes.FRIEND, friendUid);
    }

    void OnAddFriend(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Add friend response: " + response.DataAsText);
    }

    public void ClearFriends()
    {
        // The children are copied to an array before destroying them. Destroy is deferred, so
        // childCount stays the same during this frame.
        if (friendsRoot.childCount == 0) return;
        GameObject[] gameObjectsToRemove = new GameObject[friendsRoot.childCount];
        for (int i = 0; i < friendsRoot.childCount; i++) 
        { 
            gameObjectsToRemove[i] = friendsRoot.GetChild(i).gameObject;
        }
        for (int i = 0; i < gameObjectsToRemove.Length; i++)
        {
            Destroy(gameObjectsToRemove[i]);
        }
    }

    public void OnFindFriend()
    {
        // An empty query sends no request.
        if (String.IsNullOrEmpty(friendNameInput.text)) return;
        serverRequestManager.UserSearch(OnUserFoundCallback, friendNameInput.text);
    }

    void OnUserFoundCallback(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log(response.DataAsText);
        UserInfo[] usersInfo = JsonUtility.FromJson<FoundedUsersJSON>(response.DataAsText).result;
        // An empty result keeps the current list rather than clearing it.
        if (usersInfo.Length == 0) return;
        ClearFriends();
        foreach (UserInfo info in usersInfo)
        {
            // Search results are built with type NONE, so none of them shows the block mask.
            Instantiate(foundUserPrefab, friendsRoot).GetComponent<FriendTemplate>().Initialize(info, (int)User_SetUserConnection_ConnectionTypes.NONE);
        }
    }
}
