/*
 * Keeps a list of open rooms in sync with the server. Each refresh clears the list, requests the
 * available rooms, and builds one entry per room from the response. Rooms announced by the server
 * event are added one at a time. A room whose invite names this user gets the invited template and
 * a yes/no prompt, and a room whose invite names another user is left out. The lobby slider's
 * range is passed to every entry as a filter, and Initialize must run before the first OnEnable.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using Assets.Brareto.Scripts.DataTypes;

public class FastgamePage : MonoBehaviour
{
    public GameObject invitedRoomTemplatePrefab;
    public GameObject roomTemplatePrefab;
    public Transform roomTemplateRoot;
    /// <summary>
    /// Assigned before the error check, so this holds the last parsed list response even when that
    /// response carried an error.
    /// </summary>
    public RoomInfoArrayJSON roomInfoArrayAfterStart;

    public UIManagerEventHelper lobbyLayer;
    public MinMax minMaxSlider;

    ServerEventHandler serverEventHandler;
    ServerRequestManager serverRequestManager;
    User user;
    NewGamePage newGamePage;
    Room room;
    YesNoOverlay yesNoOverlay;
    /// <summary>
    /// Must run before the page is first enabled, because OnEnable calls Refresh, which uses
    /// serverRequestManager. The two lambda handlers are not stored, so they stay subscribed for
    /// the object's lifetime.
    /// </summary>
    public void Initialize()
    {
        serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        user = UBuild.ServiceLocator.GetInstance().user;
        newGamePage = UBuild.ServiceLocator.GetInstance().newGamePage;
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        room = UBuild.ServiceLocator.GetInstance().room;
        serverEventHandler.onRoomCreated += AddRoom;
        serverEventHandler.onRoomUserJoined += json => Refresh();
        serverEventHandler.onFightCanceled += data => Refresh();
        yesNoOverlay = UBuild.ServiceLocator.GetInstance().yesNoOverlay;
        ClearRooms();
    }

    public void AddRoom(ServerEventHandler.RoomCreatedJSON result)
    {
        // Rooms whose fight_type is 2 or 3 are not listed, and no room info is requested for them.
        if (result.data.fight_type == 3 || result.data.fight_type == 2) return;
        serverRequestManager.GetRoomInfo(InstantiateRoom, result.data.room_id);
    }

    public void InstantiateRoom(HTTPRequest request, HTTPResponse response)
    {
        RoomInfoJSON rootObject = JsonUtility.FromJson<RoomInfoJSON>(response.DataAsText);
        Debug.Log(response.DataAsText);
        if (rootObject.error_code != 0)
        {
            Debug.LogError(rootObject.error_msg);
            return;
        }
        // The room this user is currently in is not listed.
        if (room.info != null && rootObject.result.room_info.id == room.info.id) return;
        GameObject newRoom;
        // An invite to this user gets the invited template. An invited_user_id of 0 or less means
        // no invite and falls through to the plain template.
        if (rootObject.result.room_info.invited_user_id > 0 && rootObject.result.room_info.invited_user_id == user.uid)
        {
            newRoom = Instantiate(invitedRoomTemplatePrefab, roomTemplateRoot);
            // Accepting the prompt acts like clicking the room's entry, so accept and join follow the
            // same path. The entry is looked up on accept, since a refresh replaces the entries.
            int roomId = rootObject.result.room_info.id;
            yesNoOverlay.Show($"{rootObject.result.room_info.Owner.name} бросил вам вызов. Принять?", () => JoinListedRoom(roomId), null, roomId);

        }
        else if (rootObject.result.room_info.invited_user_id > 0 && rootObject.result.room_info.invited_user_id != user.uid)
        {
            return;
        }
        else newRoom = Instantiate(roomTemplatePrefab, roomTemplateRoot);
        newRoom.GetComponent<RoomTemplate>().Initialize(rootObject.result.room_info);
    }

    /// <summary>
    /// Finds the first entry with a matching roomId and calls its click handler with null event
    /// data. If no entry matches, nothing happens.
    /// </summary>
    void JoinListedRoom(int roomId)
    {
        foreach (Transform roomTransform in roomTemplateRoot)
        {
            RoomTemplate roomTemplate = roomTransform.GetComponent<RoomTemplate>();
            if (roomTemplate.roomId == roomId)
            {
                roomTemplate.OnPointerClick(null);
                return;
            }
        }
    }

    public void FindAndInitAwailableRooms()
    {
        serverRequestManager.GetAwailableRooms(InstantiateRoomArray);
    }

    public void InstantiateRoomArray(HTTPRequest request, HTTPResponse response)
    {
        RoomInfoArrayJSON rootObject = JsonUtility.FromJson<RoomInfoArrayJSON>(response.DataAsText);
        roomInfoArrayAfterStart = rootObject;
        Debug.Log(response.DataAsText);
        if (rootObject.error_code != 0)
        {
            Debug.LogError(rootObject.error_msg);
            return;
        }
        // Each response replaces the list, so two refreshes close together list each room once.
        ClearRooms();
        // Unlike InstantiateRoom, this loop skips rooms the user owns, checking the owner id
        // rather than the current room.
        foreach (RoomInfo room in rootObject.result) 
        {
            if (room.Owner.id != user.uid)
            {
                GameObject newRoom;
                if (room.invited_user_id > 0 && room.invited_user_id == user.uid)
                {
                    newRoom = Instantiate(invitedRoomTemplatePrefab, roomTemplateRoot);
                }
                else if (room.invited_user_id > 0 && room.invited_user_id != user.uid)
                {
                    continue;
                }
                else newRoom = Instantiate(roomTemplatePrefab, roomTemplateRoot);
                newRoom.GetComponent<RoomTemplate>().Initialize(room);
            }   
        }
    }

    /// <summary>
    /// Each entry receives the slider's current min and max and applies the filter to itself.
    /// </summary>
    public void OnFilterUpdate()
    {
        foreach (Transform roomTransform in roomTemplateRoot)
        {
            roomTransform.GetComponent<RoomTemplate>().OnFilterUpdate(minMaxSlider.MinValue, minMaxSlider.MaxValue);
        }
    }

    void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Clears the list right away, so it stays empty while the request is pending.
    /// </summary>
    public void Refresh()
    {
        ClearRooms();
        FindAndInitAwailableRooms();
    }

    public void ClearRooms()
    {
        // Children are gathered first and destroyed afterwards. Unity's Destroy is deferred to the
        // end of the frame, so the destroyed entries still count as children during this frame.
        List<GameObject> GameObjectsToRemove = new List<GameObject>();
        foreach (Transform child in roomTemplateRoot)
        {
            GameObjectsToRemove.Add(child.gameObject);
        }
        for (int i = 0; i < GameObjectsToRemove.Count; i++)
        {
            Destroy(GameObjectsToRemove[i]);
        }
    }
}
