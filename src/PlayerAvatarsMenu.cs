/*
 * Ties the result indicators under both avatars to the current room. Initialize subscribes to room
 * events: a round start shows the indicators, a round or fight end hides them, each only when the
 * event's room id matches room.info, and a user joining fills the opponent avatar. InitializeFlow
 * gives every indicator the user id and question id that QuestionResultIndicator.OnUpdateFlow
 * later matches against answers.
 */
using Assets.Brareto.Scripts.DataTypes;
using UBuild;
using UnityEngine;

public class PlayerAvatarsMenu : MonoBehaviour
{
    public Flow[] flow;

    public AvatarPageElement playerAvatar;
    public AvatarPageElement opponentAvatar;

    public QuestionResultIndicator[] resultPlayerIndicators;
    public QuestionResultIndicator[] resultOpponentIndicators;

    private Room room;
    private ServerEventHandler serverEventHandler;

    public void Initialize()
    {
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;
        room = ServiceLocator.GetInstance().room;

        serverEventHandler.onRoomRoundFinished += (data) =>
        {
            IndicatorsSetActive_FromEvent(false, data.room_id);
        };
        serverEventHandler.onRoomFightFinished += (data) =>
        {
            IndicatorsSetActive_FromEvent(false, data.room_id);
        };
        serverEventHandler.onRoomRoundStarted += (json) =>
        {
            IndicatorsSetActive_FromEvent(true, json.data.room_id);
        };

        serverEventHandler.onRoomUserJoined += (json) =>
        {
            if (room.info != null && json.data.room_id == room.info.id)
            {
                opponentAvatar.DisableCountdown();
                opponentAvatar.SetInfo(room.opponent.name, room.opponent.game_rate);
            }
        };

        IndicatorsSetActive(false);
    }

    public void IndicatorsSetActive_FromEvent(bool isActive, int roomId)
    {
        // Events that arrive before any room is set, or that belong to another room, are ignored.
        if (room.info == null || roomId != room.info.id)
            return;
        IndicatorsSetActive(isActive);
    }

    public void IndicatorsSetActive(bool isActive)
    {
        // Toggles the parent of each array's first indicator, so both arrays need at least one
        // element and their indicators must share that parent.
        resultPlayerIndicators[0].transform.parent.gameObject.SetActive(isActive);
        resultOpponentIndicators[0].transform.parent.gameObject.SetActive(isActive);
    }

    public void InitializeFlow(Flow[] data)
    {
        flow = data;

        // In a room this player created, as NewGamePage marks it, the player is the primary user
        // and the opponent the slave; otherwise the roles swap.
        if (room.isMyRoom)
        {
            for (int i = 0; i < resultPlayerIndicators.Length; i++)
            {
                resultPlayerIndicators[i].userId = room.info.primary_user_id;
                // Indicator i takes the i-th question, so flow needs at least as many entries as
                // each array.
                resultPlayerIndicators[i].questionId = flow[i].question_id;
            }

            for (int i = 0; i < resultOpponentIndicators.Length; i++)
            {
                resultOpponentIndicators[i].userId = room.info.slave_user_id;
                resultOpponentIndicators[i].questionId = flow[i].question_id;
            }
        }
        else
        {
            for (int i = 0; i < resultPlayerIndicators.Length; i++)
            {
                resultPlayerIndicators[i].userId = room.info.slave_user_id;
                resultPlayerIndicators[i].questionId = flow[i].question_id;
            }

            for (int i = 0; i < resultOpponentIndicators.Length; i++)
            {
                resultOpponentIndicators[i].userId = room.info.primary_user_id;
                resultOpponentIndicators[i].questionId = flow[i].question_id;
            }
        }
    }

    public void Reset()
    {
        IndicatorsSetActive(false);
    }
}
