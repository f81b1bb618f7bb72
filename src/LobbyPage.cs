/*
 * Runs the lobby for the current room as a three-state machine: Disabled, Waiting and Countdown.
 * When another user joins this room, the room info is fetched, the room's player and opponent are
 * filled, and the countdown starts. When the countdown ends, the start layer opens and, if
 * room.isMyRoom is true, topic selection is requested. Each transition also sets room.state, and
 * leaving Countdown for Waiting stops the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPage : MonoBehaviour
{
    [SerializeField] LobbyPage.LobbyState state;

    public GameObject waiting;
    public GameObject countdown;
    public Text countdownText;
    public GameObject commit;
    public GameObject choice;

    public AvatarPageElement player;
    public AvatarPageElement opponent;
    public Text bankAmount;

    public float waitingCounter;
    public float timer;

    public UIManagerEventHelper uiLayerToStartGame;
    public AvatarImage opponentAvatar;
    public Texture2D vopros;

    User user;
    ServerRequestManager serverRequestManager;
    Room room;
    CategorySetPage categorySetPage;
    public void Initialize()
    {
        ServerEventHandler serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        serverEventHandler.onRoomUserJoined += OnUserJoined;
        user = UBuild.ServiceLocator.GetInstance().user;
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        room = UBuild.ServiceLocator.GetInstance().room;
        categorySetPage = UBuild.ServiceLocator.GetInstance().categorySetPage;
        // Sets the countdown text once at startup from timer. The coroutine rewrites it on each
        // countdown.
        countdownText.text = $"Оппонент найден, игра начнётся через <color=#ffc122>{timer:0}</color> секунд";
    }

    public void OnUserJoined(ServerEventHandler.RoomUserJoinedJSON data)
    {
        // A room info request is sent only when the join is into the current room and the joiner
        // is another user.
        bool isMyRoom = room.info != null && room.info.id == data.data.room_id;
        bool isThatNotMe = user.uid != data.data.user_joined;
        if (isThatNotMe && isMyRoom)
        {
            serverRequestManager.GetRoomInfo(WriteInfoIntoLobby, data.data.room_id);
        }
    }

    public void WriteInfoIntoLobby(HTTPRequest request, HTTPResponse response)
    {
        RoomInfoJSON rootObject = JsonUtility.FromJson<RoomInfoJSON>(response.DataAsText);
        Debug.Log(response.DataAsText);
        if (rootObject.error_code != 0)
        {
            Debug.LogError(rootObject.error_msg);
            return;
        }
        room.info = rootObject.result.room_info;
        room.settings = rootObject.result.settings;
        room.depositAmount = rootObject.result.room_info.deposit_amount;
        // The player and opponent roles follow whether this user owns the room.
        if (user.uid == rootObject.result.room_info.Owner.id)
        {
            room.player = rootObject.result.room_info.Owner;
            room.opponent = rootObject.result.room_info.Oponent;
        }
        else
        {
            room.player = rootObject.result.room_info.Oponent;
            room.opponent = rootObject.result.room_info.Owner;
        }
        SetInfo(room.player.name, room.player.game_rate, room.opponent.name, room.opponent.game_rate, rootObject.result.room_info.deposit_amount);
        string imageUrl;
        int opponentId;
        // When the opponent has no image URL, the placeholder texture is shown.
        if (room.isMyRoom)
        {
            imageUrl = rootObject.result.room_info.Oponent.profile_img;
            opponentId = rootObject.result.room_info.Oponent.id;
        }
        else
        {
            imageUrl = rootObject.result.room_info.Owner.profile_img;
            opponentId = rootObject.result.room_info.Owner.id;
        }
        if (!String.IsNullOrEmpty(imageUrl)) opponentAvatar.Show(imageUrl, opponentId);
        else opponentAvatar.image.texture = vopros;

        // The room conversation is set up before the countdown starts.
        room.InitializeConversation();
        ToCountdownState();
    }

    public void SetInfo(string playerName, int playerRating, string opponentName, int opponentRaiting, int bankAmount)
    {
        player.SetInfo(playerName, playerRating);
        opponent.SetInfo(opponentName, opponentRaiting);
        this.bankAmount.text = bankAmount.ToString();
    }

    #region states

    [System.Serializable]
    public enum LobbyState
    {
        Disabled, Waiting, Countdown
    }

    void disableAllStateIndicators()
    {
        waiting.SetActive(false);
        countdown.SetActive(false);
        commit.SetActive(false);
        choice.SetActive(false);
    }

    public void ToDisabledState()
    {
        switch (state)
        {
            case LobbyState.Disabled:
                Debug.LogWarning("LobbyPage already in disabled state");
                break;
            case LobbyState.Waiting:
                state = LobbyState.Disabled;
                disableAllStateIndicators();
                break;
            // Leaving Countdown restores the counter to the full timer but does not stop
            // coroutines. When this runs at the end of the countdown coroutine, that coroutine has
            // already finished its wait.
            case LobbyState.Countdown:
                state = LobbyState.Disabled;
                disableAllStateIndicators();
                waitingCounter = timer;
                break;
        }
    }

    public void ToWaitingState()
    {
        switch (state)
        {
            case LobbyState.Disabled:
                state = LobbyState.Waiting;
                waiting.SetActive(true);
                room.state = Room.State.WAITING_IN_LOBBY;
                break;
            case LobbyState.Waiting:
                Debug.LogWarning("LobbyPage already in waiting state");
                break;
            case LobbyState.Countdown:
                // Stops both the countdown and its timer coroutine, so the start layer does not
                // open after a return to Waiting.
                StopAllCoroutines();
                state = LobbyState.Waiting;
                disableAllStateIndicators();
                waiting.SetActive(true);
                waitingCounter = timer;
                room.state = Room.State.WAITING_IN_LOBBY;
                break;
        }
    }

    public void ToCountdownState()
    {
        switch (state)
        {
            case LobbyState.Waiting:
                state = LobbyState.Countdown;
                disableAllStateIndicators();
                countdown.SetActive(true);
                ResetTimer();
                room.state = Room.State.WAITING_START_ROUND;
                StartCoroutine(waitBeforeStartPlayCorutine());
                break;
            // No indicators are disabled here, so any indicator left active outside these
            // transitions stays visible.
            case LobbyState.Disabled:
                state = LobbyState.Countdown;
                countdown.SetActive(true);
                ResetTimer();
                room.state = Room.State.WAITING_START_ROUND;
                StartCoroutine(waitBeforeStartPlayCorutine());
                break;
            case LobbyState.Countdown:
                Debug.LogWarning("LobbyPage already in countdown state");
                break;
        }
    }

    void ResetTimer()
    {
        // The owner waits half as long. With timer 10, the owner counts 5 seconds and the joiner
        // counts 10.
        if (room.isMyRoom) waitingCounter = timer / 2;
        else waitingCounter = timer;
    }

    #endregion

    IEnumerator waitBeforeStartPlayCorutine()
    {
        if (room.isMyRoom) countdownText.text = $"Оппонент найден, игра начнётся через <color=#ffc122>{timer/2:0}</color> секунд";
        else countdownText.text = $"Оппонент найден, игра начнётся через <color=#ffc122>{timer:0}</color> секунд";
        // Waits until TimerCorutine finishes before disabling the lobby and opening the start
        // layer.
        yield return StartCoroutine(TimerCorutine());
        ToDisabledState();
        uiLayerToStartGame.EnableLayer();
        if (room.isMyRoom)
        {
            // Only when room.isMyRoom is true is topic selection requested, with StartSelectTopic
            // as the callback.
            serverRequestManager.Game_SelectTopic(categorySetPage.StartSelectTopic, room.info.id, user.uid);
            room.state = Room.State.CHOOSE_TOPICS;
        }
    }

    IEnumerator TimerCorutine()
    {
        // waitingCounter is a float, so 3.5 takes four ticks and ends at -0.5.
        while (waitingCounter > 0)
        {
            yield return new WaitForSeconds(1);
            waitingCounter--;
            countdownText.text = $"Оппонент найден, игра начнётся через <color=#ffc122>{waitingCounter:0}</color> секунд";
        }
    }

    /// <summary>
    /// Stops the countdown, resets the counter and leaves the lobby in the Disabled state. If the
    /// lobby is already Disabled, only a warning is logged.
    /// </summary>
    public void Reset()
    {
        // Without this, a running countdown would continue to its end and enable
        // uiLayerToStartGame.
        StopAllCoroutines();
        waitingCounter = timer;
        ToDisabledState();
    }
}
