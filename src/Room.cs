/*
 * Holds the state of the one room the local player is in and updates it from server events.
 * Initialize takes the shared services from ServiceLocator and subscribes handlers. Each handler
 * ignores events whose room id differs from info.id, and all of them ignore events while info is
 * null. When a round finishes, both players' answers are read from the indicator children under
 * playerResults and opponentResults into per-round arrays. RoundResultsPage is then refreshed from
 * those arrays and the round counter moves on. Reset puts everything back to a closed room so the
 * object can be reused for the next fight.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using System;
using System.Collections.Generic;
using UBuild;
using UnityEngine;
using UnityEngine.UI;

public class Room : MonoBehaviour
{
    /// <summary>
    /// The room's phases; the server-event handlers in Initialize set ROUND_PLAY, ROUND_RESULT and
    /// FIGHT_FINISHED, and Reset returns the room to CLOSED.
    /// </summary>
    [Serializable]
    public enum State
    {
        CLOSED,
        WAITING_IN_LOBBY,
        WAITING_START_ROUND,
        CHOOSE_TOPICS,
        ROUND_PLAY,
        ROUND_RESULT,
        FIGHT_FINISHED
    }

    public RoomInfo info;
    public Settings settings;
    public Player player;
    public int depositAmount;
    public Player opponent;
    public bool isMyRoom;
    public State state;
    public int selectedCategoryId;
    public int selectedSubcategoryId;
    public List<int> blockedCategoryIds;
    public Transform playerResults;
    public Transform opponentResults;
    [HideInInspector]
    public int conversationId;

    private ServerEventHandler serverEventHandler;
    private ServerRequestManager serverRequestManager;
    private RoundResultsPage roundResultsPage;

    /// <summary>
    /// Round counter that starts at 1 and goes up once per finished-round event for this room; it
    /// selects which pair of result arrays WriteResults and RoundResultsPage.UpdateResult use.
    /// </summary>
    public int currentRound = 1;
    /// <summary>
    /// One flag per question of a round, six slots, true where that question was won.
    /// </summary>
    public bool[] firstRoundPlayerResult = new bool[6];
    public bool[] firstRoundOpponentResult = new bool[6];

    public bool[] secondRoundPlayerResult = new bool[6];
    public bool[] secondRoundOpponentResult = new bool[6];

    public bool[] thirdRoundPlayerResult = new bool[6];
    public bool[] thirdRoundOpponentResult = new bool[6];

    public UIManagerEventHelper fastgamePageLayer;

    public void Initialize()
    {
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        roundResultsPage = ServiceLocator.GetInstance().roundResultsPage;
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;

        serverEventHandler.onRoomFightFinished += data => 
        {
            if (info == null || data.room_id != info.id)
                return;
            state = State.FIGHT_FINISHED;
        };
        serverEventHandler.onRoomRoundFinished += data => 
        {
            if (info == null || data.room_id != info.id)
                return;

            // Order matters here: results are written and shown while currentRound still names the
            // round that just finished, and only then is it advanced. For example, after round 3
            // the round-3 arrays are filled and shown, currentRound becomes 4, and because 4 > 3
            // the fight is marked finished.
            WriteResults();
            roundResultsPage.UpdateResult();
            currentRound++;
            if (currentRound > 3)
            {
                state = State.FIGHT_FINISHED;
            }
            else
            {
                state = State.ROUND_RESULT;
            }
        };
        serverEventHandler.onRoomRoundStarted += json =>
        {
            if (info == null || json.data.room_id != info.id)
                return;
            state = State.ROUND_PLAY;
        };
        serverEventHandler.onRoomOverdue += json =>
        {
            if (info == null || info.id != json.data.room_id) return;

            // An overdue room is cleared through ServiceLocator and the fast game layer is shown
            // again.
            ServiceLocator.GetInstance().ResetRoom();
            fastgamePageLayer.EnableLayer();
        };
    }

    public void WriteResults()
    {
        // A round number outside 1 to 3 writes nothing.
        switch (currentRound)
        {
            case 1:
                WriteResult(firstRoundPlayerResult, playerResults);
                WriteResult(firstRoundOpponentResult, opponentResults);
                break;

            case 2:
                WriteResult(secondRoundPlayerResult, playerResults);
                WriteResult(secondRoundOpponentResult, opponentResults);
                break;

            case 3:
                WriteResult(thirdRoundPlayerResult, playerResults);
                WriteResult(thirdRoundOpponentResult, opponentResults);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Copies isWin from each child's QuestionResultIndicator by child index, so result needs at
    /// least as many slots as the root has children; the arrays here have six.
    /// </summary>
    public void WriteResult(bool[] result, Transform playerResultsRoot)
    {
        for (int i = 0; i < playerResultsRoot.childCount; i++)
        {
            result[i] = playerResultsRoot.GetChild(i).GetComponent<QuestionResultIndicator>().isWin;
        }
    }

    public void InitializeConversation()
    {
        // Asks the server for a conversation between the room's two users; the id arrives later in
        // OnConversationInitialized, so conversationId is not yet set when this returns.
        serverRequestManager.Chat_AddConversation(OnConversationInitialized, info.primary_user_id, info.slave_user_id);
    }

    private void OnConversationInitialized(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Conversation info: " + response.DataAsText);
        Conversation data = JsonUtility.FromJson<ConversationJSON>(response.DataAsText).result.conversation;
        Debug.Log("Conversation id is: " + data.id);
        conversationId = data.id;
    }

    public void Reset()
    {
        info = null;
        settings = null;
        player = null;
        opponent = null;
        // Ids, deposit and conversationId are set to -1 rather than 0, and new result arrays
        // replace the old ones instead of clearing them in place.
        depositAmount = -1;
        isMyRoom = false;
        state = State.CLOSED;
        selectedCategoryId = -1;
        selectedSubcategoryId = -1;
        blockedCategoryIds = null;
        currentRound = 1;
        firstRoundPlayerResult = new bool[6];
        firstRoundOpponentResult = new bool[6];

        secondRoundPlayerResult = new bool[6];
        secondRoundOpponentResult = new bool[6];

        thirdRoundPlayerResult = new bool[6];
        thirdRoundOpponentResult = new bool[6];

        conversationId = -1;
    }
}
