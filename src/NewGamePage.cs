/*
 * Creates a game room from the bet slider and, when the server accepts, switches to the lobby in
 * its waiting state. Initialize caches the services, and OnCreateClick feeds CreateRoom, whose
 * reply arrives in CreateLobby. CreateLobby stores the room's info and settings in the shared Room
 * and marks the room as this player's own, the flag PlayerAvatarsMenu reads to map user ids.
 */
using UnityEngine;
using UnityEngine.UI;

using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

using UBuild;

public class NewGamePage : MonoBehaviour
{
    public Slider betSlider;
    public UIManagerEventHelper lobbyLayer;

    private User user;
    private LobbyPage lobbyPage;
    private ServerRequestManager serverRequestManager;
    private Room room;
    private NotificationOverlay notificationOverlay;

    public void Initialize()
    {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        user = UBuild.ServiceLocator.GetInstance().user;
        lobbyPage = UBuild.ServiceLocator.GetInstance().lobbyPage;
        room = UBuild.ServiceLocator.GetInstance().room;
        notificationOverlay = UBuild.ServiceLocator.GetInstance().notificationOverlay;
    }

    public void OnCreateClick()
    {
        // The bet is the slider value times ten, rounded, so 2.46 becomes 25; -1 goes in as the
        // invited uid.
        CreateRoom(-1, 1, Mathf.RoundToInt(betSlider.value * 10));
    }

    public void CreateRoom(int invitedUid, int fightType, int bidAmount)
    {
        serverRequestManager.Game_RoomCreate(CreateLobby,
            user.uid,
            invitedUid,
            fightType,
            0,
            0,
            1,
            bidAmount,
            0,
            0,
            new int[] { },
            invitedUid);
    }

    public void CreateLobby(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log(response.DataAsText);

        RoomInfoJSON result = JsonUtility.FromJson<RoomInfoJSON>(response.DataAsText);

        // Only positive codes count as failure; zero or negative ones take the success path.
        if (result.error_code > 0)
        {
            notificationOverlay.Show(result.error_msg);
        }
        else
        {
            lobbyLayer.EnableLayer();
            lobbyPage.ToWaitingState();

            room.info = result.result.room_info;
            room.settings = result.result.settings;

            // The third and fourth values are left empty and zero; the rest come from the room's
            // owner and its bid.
            lobbyPage.SetInfo(
                result.result.room_info.Owner.name,
                result.result.room_info.Owner.game_rate,
                "",
                0,
                result.result.room_info.bid_amount
                );

            room.state = Room.State.WAITING_IN_LOBBY;
            room.isMyRoom = true;
        }
    }
}
