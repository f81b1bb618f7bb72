/*
 * Opens a Socket.IO connection when the component starts and turns named server events into typed
 * C# events that other scripts subscribe to. Each handler strips the event name from the incoming
 * packet, parses the remaining JSON with Unity's JsonUtility into a wrapper class whose data field
 * holds the payload, applies a small validity check, logs, and raises the matching event only when
 * it has subscribers. Some events hand subscribers the whole wrapper and others only its inner
 * data, so a subscriber's parameter type follows the event declaration. The manager is created in
 * Start and closed in OnDestroy.
 */
using System;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using UnityEngine;

using Assets.Brareto.Scripts.DataTypes;

#pragma warning disable 108,114

public class ServerEventHandler : MonoBehaviour
{
    /// <summary>
    /// Read once, in InitializeSocketIO during Start, so an Inspector value must be in place before
    /// Start; changing it later does not reconnect.
    /// </summary>
    public string socketUrl = "ws://203.0.113.10:8485/socket.io/";
    /// <summary>
    /// Stays null until Start runs, which is why OnDestroy checks it before closing.
    /// </summary>
    private SocketManager socketManager;

    /// <summary>
    /// Handlers raise these only when at least one subscriber is attached, so subscribing late just
    /// misses earlier packets; nothing is queued or replayed.
    /// </summary>
    public event Action<RoomCreatedJSON> onRoomCreated;
    public event Action<RoomOverdueJSON> onRoomOverdue;
    public event Action<RoomUserJoinedJSON> onRoomUserJoined;
    public event Action<RoomRoundStartedJSON> onRoomRoundStarted;
    public event Action<RoomUpdateFlow> onRoomUpdateFlow;
    public event Action<RoomRoundFinishedData> onRoomRoundFinished;
    public event Action<RoomNextRoundData> onRoomNextRound;
    public event Action<FightFinishedData> onRoomFightFinished;
    public event Action<OnRoomFightFinishedRateJSON> onRoomFightFinishedRate;
    public event Action<UserChangeBalanceData> onUserChangeBalance;
    public event Action<ChatMessageData> onChatMessage;
    public event Action<UserBalanceIncreasedJSON> onUserBalanceIncreased;
    public event Action<FightRequestJSON> onFightRequest;
    public event Action<FightCanceledData> onFightCanceled;
    public event Action<ChatNotificationData> onChatNotification;

    private void Start()
    {
        InitializeSocketIO();
    }

    /// <summary>
    /// The connection and its handlers end with the component.
    /// </summary>
    private void OnDestroy()
    {
        // The null check covers a component that is destroyed before Start ever ran.
        if (socketManager != null) socketManager.Close();
    }

    private void InitializeSocketIO()
    {
        // new Uri throws on a malformed socketUrl, which would stop every handler below from being
        // registered.
        socketManager = new SocketManager(new Uri(socketUrl));
        // Each registration binds a server event name to one handler; a name with no registration
        // here is silently ignored by this component.
        socketManager.Socket.On("fight-room:room-created", this.OnRoomCreated);
        socketManager.Socket.On("fight-room:room-overdue", this.OnRoomOverdue);
        socketManager.Socket.On("fight-room:room-user-joined", this.OnRoomUserJoined);
        socketManager.Socket.On("fight-room:room-round-started", this.OnRoomRoundStarted);
        socketManager.Socket.On("fight-room:update-flow", this.OnRoomUpdateFlow);
        socketManager.Socket.On("fight-room:room-round-finished", this.OnRoomRoundFinished);
        socketManager.Socket.On("fight-room:set-topic-next-round", this.OnRoomNextRound);
        socketManager.Socket.On("user-notifications:room-fight-finished", this.OnRoomFightFinished);
        socketManager.Socket.On("user-notifications:room-fight-finished-rate", this.OnRoomFightFinishedRate);
        socketManager.Socket.On("user-notifications:change-balance", this.OnUserChangeBalance);
        // These three event names all feed the same handler and the same onChatMessage event, so
        // subscribers cannot tell which channel a message arrived on.
        socketManager.Socket.On("conversation:new-chat-message", this.OnChatMessage);
        socketManager.Socket.On("room-chat:new-room-message", this.OnChatMessage);
        socketManager.Socket.On("chat:new-chat-message", this.OnChatMessage);
        // Chat notifications use a separate payload type and event from the chat messages above,
        // even though the event name mentions a chat message.
        socketManager.Socket.On("user-notifications:new-chat-message", this.OnChatNotification);
        socketManager.Socket.On("user-notifications:balance-increased", this.OnUserBalanceIncreased);
        socketManager.Socket.On("user-notifications:fight-request", this.OnFightRequest);
        socketManager.Socket.On("fight-room:room-fight-canceled", this.OnFightCanceled);
    }

    /// <summary>
    /// Parses the payload as ChatNotificationJSON and forwards only its inner data; unlike the
    /// other handlers it applies no null check before reading data's fields.
    /// </summary>
    private void OnChatNotification(Socket socket, Packet packet, params object[] args)
    {
        // The true argument asks BestHTTP to also drop the array marks around the arguments,
        // leaving a single JSON object that JsonUtility can parse.
        var json = JsonUtility.FromJson<ChatNotificationJSON>(packet.RemoveEventName(true));
        var data = json.data;
        Debug.Log(packet.RemoveEventName(true));
        Debug.LogFormat("Chat notification! new messages:" + data.count_new_messages + ", user id: " + data.user_id);
        if (onChatNotification != null) onChatNotification(data);
    }

    private void OnRoomCreated(Socket socket, Packet packet, params object[] args)
    {
        var json = JsonUtility.FromJson<RoomCreatedJSON>(packet.RemoveEventName(true));
        Debug.Log(packet.RemoveEventName(true));
        // && binds tighter than ||, so this rejects a null wrapper, or a payload where both ids
        // are negative; for example room_id -1 with fight_type 2 passes and is forwarded.
        if (json == null || json.data.room_id <= -1 && json.data.fight_type <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after some room created");
            return;
        }

        Debug.LogFormat("Created new room. New room id: " + json.data.room_id + ", fight type: " + json.data.fight_type);
        if (onRoomCreated != null) onRoomCreated(json);
    }

    private void OnRoomOverdue(Socket socket, Packet packet, params object[] args)
    {
        var json = JsonUtility.FromJson<RoomOverdueJSON>(packet.RemoveEventName(true));
        // Any negative room_id is treated as invalid; 0 is accepted.
        if (json == null || json.data.room_id <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after some room overdue");
            return;
        }

        Debug.LogFormat("Room overdued. Room id: " + json.data.room_id);
        if (onRoomOverdue != null) onRoomOverdue(json);
    }

    private void OnRoomUserJoined(Socket socket, Packet packet, params object[] args)
    {
        Debug.Log("AAAAAAAAAAAAAAAAAAAAAA someone come to FUCKING room");
        // Logs the raw payload, event name included, before parsing.
        Debug.Log(packet.Payload);

        var json = JsonUtility.FromJson<RoomUserJoinedJSON>(packet.RemoveEventName(true));
        if (json == null || json.data.room_id <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after some user joined to room");
            return;
        }

        Debug.LogFormat("User joined to room. Room id: " + json.data.room_id + ", Joined user: " + json.data.user_joined);
        if (onRoomUserJoined != null) onRoomUserJoined(json);
    }

    private void OnRoomRoundStarted(Socket socket, Packet packet, params object[] args)
    {
        var json = JsonUtility.FromJson<RoomRoundStartedJSON>(packet.RemoveEventName(true));
        // Either a negative room id or a negative round rejects the packet; a round of 0 passes.
        if (json == null || json.data.room_id <= -1 || json.data.current_round <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after round started");
            return;
        }

        Debug.LogFormat("Round started. Room id: " + json.data.room_id + ", Current round: " + json.data.current_round);
        if (onRoomRoundStarted != null) onRoomRoundStarted(json);
    }

    /// <summary>
    /// JsonUtility fills only public fields whose names match JSON keys exactly, so these classes
    /// expect a shape like {"data":{"room_id":5,"fight_type":1}}; a missing int key stays 0 and
    /// therefore passes the -1 checks.
    /// </summary>
    [Serializable]
    public class RoomCreatedJSON
    {
        public RoomCreatedData data;
    }

    [Serializable]
    public class RoomCreatedData
    {
        public int room_id;
        public int fight_type;
    }

    [Serializable]
    public class RoomOverdueJSON
    {
        public RoomOverdueData data;
    }

    [Serializable]
    public class RoomOverdueData
    {
        public int room_id;
    }

    [Serializable]
    public class RoomUserJoinedJSON
    {
        public RoomUserJoinedData data;
    }

    [Serializable]
    public class RoomUserJoinedData
    {
        public int room_id;
        public int user_joined;
    }

    [Serializable]
    public class RoomRoundStartedJSON
    {
        public RoomRoundStartedData data;
    }

    [Serializable]
    public class RoomRoundStartedData
    {
        public int room_id;
        public int current_round;
    }

    /// <summary>
    /// Only a null wrapper is rejected; its inner data is forwarded without checking any field.
    /// </summary>
    private void OnRoomUpdateFlow(Socket socket, Packet packet, params object[] args)
    {
        var json = JsonUtility.FromJson<RoomUpdateFlowJSON>(packet.RemoveEventName(true));
        if (json == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after flow update");
            return;
        }

        Debug.LogFormat("Flow updated. Room id: ");
        Debug.LogWarning("UpdateFlow info!: " + packet.RemoveEventName(true));
        if (onRoomUpdateFlow != null) onRoomUpdateFlow(json.data);
    }

    private void OnRoomRoundFinished(Socket socket, Packet packet, params object[] args)
    {
        // json.data is read before any null check, so the check below validates only the inner
        // object.
        var json = JsonUtility.FromJson<RoomRoundFinishedJSON>(packet.RemoveEventName(true));
        var data = json.data;
        // Rejects missing data or a negative room id; current_round, winner and scores are
        // forwarded as parsed.
        if (data == null || data.room_id <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after round finished");
            return;
        }

        Debug.LogFormat("Round finished. Room id: " + data.room_id + ", Current round: " + data.current_round + ", Winner id: " +
            data.winner_id + ", Win type: " + data.win_type + ", Primary user score: " + data.primary_user_score + ", Slave user score: " +
            data.slave_user_score);
        if (onRoomRoundFinished != null) onRoomRoundFinished(data);
    }

    private void OnRoomNextRound(Socket socket, Packet packet, params object[] args)
    {
        // As with round finished, the check below applies to the inner data, not to the wrapper.
        var json = JsonUtility.FromJson<RoomNextRoundJSON>(packet.RemoveEventName(true));
        var data = json.data;
        Debug.Log("NEXT ROUND DATA: " + packet.RemoveEventName(true));
        if (data == null || data.room_id <= -1)
        {
            Debug.LogWarningFormat("Invalid incoming data after next round started");
            return;
        }

        Debug.LogFormat("Next round started. Room id: " + data.room_id);
        if (onRoomNextRound != null) onRoomNextRound(data);
    }

    private void OnRoomFightFinished(Socket socket, Packet packet, params object[] args)
    {
        // The only validation is that data exists; no field of the finished fight is checked.
        var json = JsonUtility.FromJson<RoomFightFinishedJSON>(packet.RemoveEventName(true));
        var data = json.data;
        if (data == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after fight finished");
            return;
        }

        Debug.Log(packet.RemoveEventName(true));
        Debug.LogFormat("Fight finished. Room id: ");
        if (onRoomFightFinished != null) onRoomFightFinished(data);
    }

    private void OnRoomFightFinishedRate(Socket socket, Packet packet, params object[] args)
    {
        // The whole wrapper is forwarded, so subscribers read the payload through its data field
        // themselves.
        var json = JsonUtility.FromJson<OnRoomFightFinishedRateJSON>(packet.RemoveEventName(true));
        if (json == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after fight finished rate");
            return;
        }

        Debug.LogFormat("Fight finished rate. Room id: ");
        if (onRoomFightFinishedRate != null) onRoomFightFinishedRate(json);
    }

    private void OnUserChangeBalance(Socket socket, Packet packet, params object[] args)
    {
        // Forwards the inner data once it exists; the raw payload is logged only after the check
        // passes.
        var json = JsonUtility.FromJson<UserChangeBalanceJSON>(packet.RemoveEventName(true));
        var data = json.data;
        if (data == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after change balance");
            return;
        }

        Debug.Log(packet.RemoveEventName(true));
        if (onUserChangeBalance != null) onUserChangeBalance(data);
    }

    private void OnFightCanceled(Socket socket, Packet packet, params object[] args)
    {
        // Parses into FightCanceledJson and forwards its inner data to onFightCanceled
        // subscribers.
        var json = JsonUtility.FromJson<FightCanceledJson>(packet.RemoveEventName(true));
        var data = json.data;
        if (data == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after change balance");
            return;
        }

        Debug.Log("Fight canceled data: " + packet.RemoveEventName(true));
        if (onFightCanceled != null) onFightCanceled(data);
    }

    private void OnUserBalanceIncreased(Socket socket, Packet packet, params object[] args)
    {
        // Like the rate and fight request handlers, this forwards the whole wrapper rather than
        // its data.
        var json = JsonUtility.FromJson<UserBalanceIncreasedJSON>(packet.RemoveEventName(true));
        if (json == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after balance increased");
            return;
        }

        Debug.LogFormat("Balance increased. Room id: ");
        if (onUserBalanceIncreased != null) onUserBalanceIncreased(json);
    }

    [Serializable]
    public class UserBalanceIncreasedJSON
    {
        public UserBalanceIncreasedData data;
    }

    /// <summary>
    /// The nested key in the JSON must be spelled increasedBalanceData for JsonUtility to fill this
    /// field.
    /// </summary>
    [Serializable]
    public class UserBalanceIncreasedData
    {
        public UserDataIncreased increasedBalanceData;
    }

    private void OnChatMessage(Socket socket, Packet packet, params object[] args)
    {
        // Shared by all three chat event names registered above, so each payload must fit
        // ChatMessageJSON.
        var json = JsonUtility.FromJson<ChatMessageJSON>(packet.RemoveEventName(true));
        var data = json.data;

        if (data == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after chat message");
            return;
        }

        Debug.LogFormat("Chat message. Room id: ");

        if (onChatMessage != null) onChatMessage(data);
    }

    [Serializable]
    public class FightRequestJSON
    {
        public FightRequestData data;
    }

    /// <summary>
    /// The request payload is expected under data.message, parsed into the Message type.
    /// </summary>
    [Serializable]
    public class FightRequestData
    {
        public Message message;
    }

    /// <summary>
    /// Rejects only a null wrapper and logs nothing on success, then hands the whole wrapper to
    /// subscribers.
    /// </summary>
    private void OnFightRequest(Socket socket, Packet packet, params object[] args)
    {
        var json = JsonUtility.FromJson<FightRequestJSON>(packet.RemoveEventName(true));
        if (json == null)
        {
            Debug.LogWarningFormat("Invalid incoming data after fight request");
            return;
        }

        if (onFightRequest != null) onFightRequest(json);
    }
}
