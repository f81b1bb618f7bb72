/*
 * Drives the tournament screen and its list of tournament rooms, which use fight type 3. Show
 * decides from the user's first TournamentUsers entry whether the player is already in a
 * tournament. Members get the tournament info, timer, participant count and participant list.
 * Others get the tournament for their league, with an entry button or a start countdown. Server
 * events keep the room list current: a new room is fetched and added, and joins or cancellations
 * rebuild the whole list. Initialize must run first so the shared services are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;

using Assets.Brareto.Scripts.DataTypes;

public class TournamentPage : MonoBehaviour
{
    /// <summary>
    /// Show recomputes this on every call, so a value set elsewhere only lasts until the next Show.
    /// </summary>
    public bool isPlayerInTournament;
    public GameObject enterToTournament;
    public Text enterToTournamentText;
    public GameObject header;
    public Text tournamentInfo, tournamentTimer, usersCountInfo;
    public GameObject usersCountRoot;
    public Transform usersRoot;
    public GameObject roomPrefab;
    public GameObject invitedRoomPrefab;
    public Transform roomsRoot;
    public GameObject friendsPrefab;
    /// <summary>
    /// Filled only by OnShowTournamentUsers. OnCreateRoomClick takes the tournament id from it, so
    /// a room can be created only after the member view has loaded.
    /// </summary>
    public TournamentJSON tournamentData;
    public MinMax minMaxSlider;
    public Slider bidAmountForNewRoom;
    public UIManagerEventHelper lobbyLayer;
    public AvatarPageElement opponentAvatar;
    public LeagueImage tournamentImage;

    private NewGamePage newGamePage;
    private ServerEventHandler serverEventHandler;
    private ServerRequestManager serverRequestManager;
    private FastgamePage fastgamePage;
    private User user;
    private Room room;
    /// <summary>
    /// The list reply, indexed by league id in ChoseTournament and EnterTournament.
    /// </summary>
    private TournamentListData[] tournaments;
    public void Initialize() {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        fastgamePage = UBuild.ServiceLocator.GetInstance().fastgamePage;
        user = UBuild.ServiceLocator.GetInstance().user;
        room = UBuild.ServiceLocator.GetInstance().room;
        serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        newGamePage = UBuild.ServiceLocator.GetInstance().newGamePage;
        serverEventHandler.onRoomCreated += AddRoom;
        // Joins and cancellations ignore their payload and rebuild the whole room list.
        serverEventHandler.onRoomUserJoined += json => RefreshRooms();
        serverEventHandler.onFightCanceled += data => RefreshRooms();
    }
    
    public void Show() {
        // A member has a first TournamentUsers entry whose tournament_id is above -1. A null or
        // empty array means not a member.
        isPlayerInTournament = (user.userInfo.TournamentUsers != null) && (user.userInfo.TournamentUsers.Length > 0) && (user.userInfo.TournamentUsers[0].tournament_id > -1);
        usersCountRoot.SetActive(isPlayerInTournament);
        usersRoot.gameObject.SetActive(isPlayerInTournament);
        if (isPlayerInTournament) {
            serverRequestManager.Tournament_GetOneInfoWithUSER(DrawTournamentRatingAndInfo, user.uid);
        }
        else {
            serverRequestManager.Tournament_GetList(ChoseTournament);
        }
    }
    private void DrawTournamentRatingAndInfo(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Show tournaments users info result: " + response.DataAsText);
        
        TournamentData data = JsonUtility.FromJson<TournamentJSON>(response.DataAsText).result;
        // finished_at is a Unix time. Now minus the end is negative while the tournament runs, and
        // ShowTournament takes absolute values, so an end 2 days 3 hours ahead shows as 2d 3h.
        DateTime globalTime = UBuild.ServiceLocator.GetInstance().UnixToLocalTime((ulong) data.finished_at);
        TimeSpan globalDif = DateTime.Now - globalTime;

        ShowTournament(data.TournamentType.tournament_type, globalDif, data.deposit_amount);
        // A status of 1 counts as started.
        ShowTournamentUsers(data.status == 1, data.count_users, data.your_tournament_position);
    }

    public void ShowTournament(string tournamentName, TimeSpan tournamentEnd, int bank) {
        header.gameObject.SetActive(true);
        enterToTournament.gameObject.SetActive(false);
        tournamentInfo.text = string.Format(
            "{0} турнир", tournamentName);
        tournamentTimer.text = string.Format(
            "Окончание через: {0}д {1}ч {2}м \n Нынешний банк: <color=#ffbe18>{3} TS</color>"
            , Mathf.Abs(tournamentEnd.Days), Mathf.Abs(tournamentEnd.Hours), Mathf.Abs(tournamentEnd.Minutes), bank);
    }

    public void ShowTournamentUsers(bool isTournamentStarted, int playersCount, int playerPosPercent) {
        if (isTournamentStarted) {
            // Chooses the noun form for the Russian text: counts ending in 1 but not in 11 take
            // the singular, so 1 and 21 are singular while 11 and 12 use the plural.
            if (playersCount % 10 == 1 && playersCount % 100 != 11) {
                usersCountInfo.text = string.Format(
                    "Всего {0} участник, вы входите в {1}% лучших",
                    playersCount, playerPosPercent);
            }
            else
                usersCountInfo.text = string.Format(
                    "Всего {0} участников, вы входите в {1}% лучших",
                    playersCount, playerPosPercent);
        } else {
            if (playersCount % 10 == 1 && playersCount % 100 != 11) {
                usersCountInfo.text = string.Format("Всего {0} участник", playersCount);
            }
            else
                usersCountInfo.text = string.Format("Всего {0} участников", playersCount);
        }
        // The list is emptied here and refilled by a second request to the same endpoint, whose
        // callback also stores tournamentData.
        Clear(usersRoot);
        serverRequestManager.Tournament_GetOneInfoWithUSER(OnShowTournamentUsers, user.uid);
    }

    public void OnShowTournamentUsers(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Show tournament users result: " + response.DataAsText);
        tournamentData = JsonUtility.FromJson<TournamentJSON>(response.DataAsText);
        // Each participant is drawn with the friend template and always flagged as a friend
        // connection.
        foreach (var item in tournamentData.result.TournamentUsers) {
            Instantiate(friendsPrefab, usersRoot.transform).GetComponent<FriendTemplate>().Initialize(item.User, (int)User_SetUserConnection_ConnectionTypes.FRIEND);
        }
    }

    private void ChoseTournament(HTTPRequest request, HTTPResponse response) {
        tournaments = JsonUtility.FromJson<TournamentListJSON>(response.DataAsText).result;
        Debug.Log("Welcome tournament data: " + response.DataAsText);
        // The list is indexed by the player's league_id, so entry i is taken to be the tournament
        // for league i.
        ShowWelcomeTournament(tournaments[user.userInfo.league_id]);
    }

    public void ShowWelcomeTournament(TournamentListData data) {
        bool isTournamentStarted = data.status == 1;
        TimeSpan tournamentEnd = TimeSpan.Zero;
        TimeSpan tournamentStart = TimeSpan.Zero;
        int enterCost;

        // Before the start, the countdown is measured from started_at instead, and the unused span
        // stays zero.
        if (isTournamentStarted) {
            DateTime globalTime = UBuild.ServiceLocator.GetInstance().UnixToLocalTime((ulong) data.finished_at);
            tournamentEnd = DateTime.Now - globalTime;
        } else {
            DateTime globalTime = UBuild.ServiceLocator.GetInstance().UnixToLocalTime((ulong) data.started_at);
            tournamentStart = DateTime.Now - globalTime;
        }
        // The entry cost is picked from the tournament's bids at the index of the user's
        // League.id.
        enterCost = data.TournamentBids[user.League.id].bid_amount;
        ShowWelcomeTournament(data.TournamentType.tournament_type, data.tournament_type_id, isTournamentStarted, tournamentEnd, tournamentStart, enterCost);
    }

    public void ShowWelcomeTournament(string tournamentName, int tournamentId, bool isTournamentStarted, TimeSpan tournamentEnd, TimeSpan tournamentStart, int enterCost) {
        // The header shows only for a started tournament the player is in, and the entry button
        // only for a started one they are not in. Before the start, neither shows.
        header.gameObject.SetActive(isTournamentStarted && isPlayerInTournament);
        enterToTournamentText.text = string.Format("Войти в турнир за <color=#c36c00>{0} TS</color>", enterCost);
        enterToTournament.gameObject.SetActive(isTournamentStarted && !isPlayerInTournament);
        tournamentInfo.text = string.Format(
                "{0} турнир", tournamentName);
        // The image is chosen by tournament type id, not by the tournament's own id.
        tournamentImage.Refresh(tournamentId);
        if (isTournamentStarted) {
            tournamentTimer.text = string.Format(
                "Окончание через: {0}д {1}ч {2}м",
                Mathf.Abs(tournamentEnd.Days), Mathf.Abs(tournamentEnd.Hours), Mathf.Abs(tournamentEnd.Minutes));
        }
        else {
            tournamentTimer.text = string.Format(
                "До старта следующиего турнира осталось {0}д {1}ч {2}м",
                Mathf.Abs(tournamentStart.Days), Mathf.Abs(tournamentStart.Hours), Mathf.Abs(tournamentStart.Minutes));
        }
    }

    public void EnterTournament() {
        EnterTournament(user.league_id);
    }
    /// <summary>
    /// Takes an index into tournaments, which ChoseTournament must have loaded. The bid index here
    /// is user.league_id, while ShowWelcomeTournament uses user.League.id.
    /// </summary>
    public void EnterTournament(int tournamentId) {
        int enterCost = tournaments[tournamentId].TournamentBids[user.league_id].bid_amount;
        serverRequestManager.Tournament_EnterTournament(OnEnterTournament, tournaments[tournamentId].id, user.uid, enterCost);
    }

    private void OnEnterTournament(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Enter to tournament result: " + response.DataAsText);
        // After the refresh replaces the user info, the first TournamentUsers entry gets the
        // league id. This makes Show's membership check, which needs a value above -1, pass before
        // Show redraws the page. It relies on the refreshed info holding at least one entry.
        isPlayerInTournament = true;
        user.RefreshInfo(() => {
            user.userInfo.TournamentUsers[0].tournament_id = user.userInfo.league_id;
            Show();
        });
    }

    /// /// /// ROOMS /// /// ///

    public void RefreshRooms() {
        // InstantiateRooms clears again when its reply arrives, so rooms that AddRoom adds in the
        // meantime are replaced by the fresh list.
        Clear(roomsRoot);
        ShowRooms();
    }

    public void ShowRooms() {
        // 3 is the tournament fight type, matching the filter in AddRoom and the room created in
        // OnCreateRoomClick.
        serverRequestManager.Game_FindActiveRooms(InstantiateRooms, 3, user.uid);
    }

    private void InstantiateRooms(HTTPRequest request, HTTPResponse response) {
        Debug.Log("Find tournament rooms result: " + response.DataAsText);
        RoomInfo[] data = JsonUtility.FromJson<RoomInfoArrayJSON>(response.DataAsText).result;
        Clear(roomsRoot);
        foreach (RoomInfo item in data) {
            // The player's own rooms are left out.
            if (item.Owner.id != user.uid) {
                Instantiate(roomPrefab, roomsRoot).GetComponent<RoomTemplate>().Initialize(item);
            }
        }
    }

    public void Clear(Transform root) {
        if (root.childCount == 0) {
            return;
        }
        // Children are gathered before destroying because Destroy is deferred to the end of the
        // frame, so they stay children until then.
        GameObject[] children = new GameObject[root.childCount];
        for (int i = 0; i < root.childCount; i++) {
            children[i] = root.GetChild(i).gameObject;
        }

        for (int i = 0; i < children.Length; i++) {
            Destroy(children[i]);
        }
    }

    public void AddRoom(ServerEventHandler.RoomCreatedJSON result) {
        // Rooms of other fight types are ignored. For tournament rooms, the full room info is
        // fetched before drawing.
        if (result.data.fight_type != 3) {
            return;
        }
         serverRequestManager.GetRoomInfo(InstantiateRoom, result.data.room_id);
    }

    public void InstantiateRoom(HTTPRequest request, HTTPResponse response) {
        RoomInfoJSON data = JsonUtility.FromJson<RoomInfoJSON>(response.DataAsText);
        Debug.Log(response.DataAsText);
        if (data.error_code != 0) {
            Debug.LogError(data.error_msg);
            return;
        }
        // The room the player is currently in is not listed.
        if (room.info != null && data.result.room_info.id == room.info.id) {
            return;
        }
        GameObject gameobj;
        // An invited room shows only to the invited player, using its own prefab. Open rooms, with
        // invited_user_id 0 or below, use the normal prefab.
        if (data.result.room_info.invited_user_id > 0 && data.result.room_info.invited_user_id == user.uid) {
            gameobj = Instantiate(invitedRoomPrefab, roomsRoot);
        }
        else if (data.result.room_info.invited_user_id > 0 && data.result.room_info.invited_user_id != user.uid) {
            return;
        }
        else {
            gameobj = Instantiate(roomPrefab, roomsRoot);
        }
        gameobj.GetComponent<RoomTemplate>().Initialize(data.result.room_info);
    }

    public void OnFilterUpdate() {
        if (roomsRoot.childCount < 1) {
            return;
        }
        // Each room template gets the slider range and decides for itself how to apply it.
        foreach (Transform child in roomsRoot) {
            child.GetComponent<RoomTemplate>().OnFilterUpdate(minMaxSlider.MinValue, minMaxSlider.MaxValue);
        }
    }

    public void OnCreateRoomClick() {
        lobbyLayer.EnableLayer();
        opponentAvatar.EnableCountdown();
        // The bid is the slider value times ten, rounded to an integer, so a slider at 2.3 sends
        // 23.
        serverRequestManager.Game_RoomCreate(newGamePage.CreateLobby, user.uid, 0, 3, 0, tournamentData.result.id, 1,
        Mathf.RoundToInt(bidAmountForNewRoom.value * 10), 0, 0, new int[] { });
    }
}
