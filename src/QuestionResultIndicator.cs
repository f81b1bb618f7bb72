/*
 * Marks one question of one player as won or lost. Initialize takes the Image on this object and
 * subscribes to flow updates, which set the win or lose sprite, and to next-round and
 * fight-finished events, which reset it to neutral.
 */
using UnityEngine;
using UnityEngine.UI;
using UBuild;
using Assets.Brareto.Scripts.DataTypes;

public class QuestionResultIndicator : MonoBehaviour
{
    public int userId;
    public int questionId;

    public Sprite neutral;
    public Sprite win;
    public Sprite lose;

    public Image image;

    public bool isWin;

    private ServerEventHandler serverEventHandler;

    public void Initialize()
    {
        image = GetComponent<Image>();
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;

        serverEventHandler.onRoomUpdateFlow += OnUpdateFlow;
        serverEventHandler.onRoomNextRound += (data) =>
        {
            Reset();
        };
        serverEventHandler.onRoomFightFinished += (data) =>
        {
            Reset();
        };
    }

    public void OnUpdateFlow(RoomUpdateFlow data)
    {
        // userId and questionId come from PlayerAvatarsMenu.InitializeFlow; answers for any other
        // pair are ignored.
        if (data.answerer_user_id == userId && data.fight_flow.question_id == questionId)
        {
            image.sprite = data.fight_flow.is_right ? win : lose;
            isWin = data.fight_flow.is_right;
        }
    }

    public void Reset()
    {
        image.sprite = neutral;
        isWin = false;
    }
}
