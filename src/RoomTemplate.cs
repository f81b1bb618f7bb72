/*
 * A clickable lobby entry for one open room. Initialize fills its texts from the room data, caches
 * services and subscribes to the overdue-room event. A click sends a join request; on success the
 * shared Room gets the joined room's info and settings, and the lobby page is filled from the same
 * response. The entry then unsubscribes and destroys itself, which it also does when the server
 * reports its room as overdue.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using UBuild;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RoomTemplate : MonoBehaviour, IPointerClickHandler
{
    public int roomId;
    public Text playerName;
    public Text bet;
    public Text rating;
    public RoomInfo roomInfo;

    public UIManagerEventHelper lobbyLayer;

    private ServerEventHandler serverEventHandler;
    private ServerRequestManager serverRequestManager;
    private FastgamePage fastgamePage;
    private Room room;
    private LobbyPage lobbyPage;
    private bool isInvitedRoom;
    private User user;
    private YesNoOverlay yesNoOverlay;

    public void Initialize(RoomInfo data)
    {
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;
        fastgamePage = ServiceLocator.GetInstance().fastgamePage;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        room = ServiceLocator.GetInstance().room;
        lobbyPage = ServiceLocator.GetInstance().lobbyPage;
        user = ServiceLocator.GetInstance().user;
        roomInfo = data;
        roomId = data.id;
        playerName.text = data.Owner.name;
        bet.text = data.bid_amount.ToString();
        rating.text = data.Owner.game_rate.ToString();
        // A positive invited_user_id marks the room as an invited one; zero or a negative value
        // does not.
        isInvitedRoom = data.invited_user_id > 0;
        yesNoOverlay = ServiceLocator.GetInstance().yesNoOverlay;

        ServiceLocator.GetInstance().serverEventHandler.onRoomOverdue += TryRemove;
    }

    public void TryRemove(ServerEventHandler.RoomOverdueJSON result)
    {
        if (result.data.room_id == roomId)
        {
            ClearRemove();
        }
    }

    public void ClearRemove()
    {
        // Unsubscribing before Destroy keeps the event from calling into a destroyed object.
        serverEventHandler.onRoomOverdue -= TryRemove;

        Destroy(gameObject);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ServiceLocator.GetInstance().opponentAvatar.DisableCountdown();
        ServiceLocator.GetInstance().serverRequestManager.JoinRoom(OnJoinRoom, roomId);
    }

    public void OnJoinRoom(HTTPRequest request, HTTPResponse response)
    {
        RoomInfoJSON json = JsonUtility.FromJson<RoomInfoJSON>(response.DataAsText);
        // Any nonzero error_code shows the server message and leaves the entry in the list.
        if (json.error_code != 0)
        {
            ServiceLocator.GetInstance().notificationOverlay.Show(json.error_msg);
            return;
        }
        lobbyLayer.EnableLayer();
        ServiceLocator.GetInstance().AfterJoinRoom();

        RoomInfoResult result = json.result;
        room.info = result.room_info;
        room.settings = result.settings;
        lobbyPage.WriteInfoIntoLobby(request, response);
        Debug.Log("AAAAAA" + response.DataAsText);

        ClearRemove();
    }

    public void OnFilterUpdate(float minValue, float maxValue)
    {
        // Both bounds are inclusive: a bid of 50 stays visible for the range 10 to 50 and is
        // hidden for 10 to 49.
        if (roomInfo.bid_amount < minValue || roomInfo.bid_amount > maxValue)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
