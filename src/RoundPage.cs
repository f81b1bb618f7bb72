/*
 * Runs the question screen of a round. A round-started event for this room requests the round's
 * questions. When they arrive, the round layer is enabled, the flow is handed to the player
 * avatars, a countdown starts and the current question is shown. Each answer is posted with the
 * time left, and the page moves on to the next of six questions. A next-round event resets the
 * question index and the flow so the next round begins from its first question.
 */
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UBuild;

public class RoundPage : MonoBehaviour
{
    /// <summary>
    /// Round length in seconds; the countdown starts from this value and the progress fill is
    /// measured against it.
    /// </summary>
    public float roundTime = 30;
    public Image timerIndicator;
    public Text timerText;
    public Text answer1;
    public Text answer2;
    public Text answer3;
    public Text answer4;
    public Text question;
    public Text roundNumber;
    public QuestionResultIndicator[] resultPlayerIndicators;
    public QuestionResultIndicator[] resultOpponentIndicators;

    private ServerRequestManager serverRequestManager;
    private ServerEventHandler serverEventHandler;
    private Room room;
    private User user;

    private float timer = 30;
    public Flow[] flow;
    public UIManagerEventHelper roundLayer;

    [SerializeField]
    private int currentQuestionId = 0;
    private RoundPage roundPage;

    private PlayerAvatarsMenu playerAvatars;

    public void Initialize()
    {
        serverEventHandler = ServiceLocator.GetInstance().serverEventHandler;
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
        room = ServiceLocator.GetInstance().room;
        user = ServiceLocator.GetInstance().user;
        roundPage = ServiceLocator.GetInstance().roundPage;
        playerAvatars = ServiceLocator.GetInstance().playerAvatars;

        serverEventHandler.onRoomRoundStarted += GetAndWriteQuestions;
        serverEventHandler.onRoomNextRound += StartNextRound;
    }

    public void StartNextRound(RoomNextRoundData data)
    {
        if (room.info == null || data.room_id != room.info.id || room.state == Room.State.FIGHT_FINISHED)
            return;

        roundNumber.text = string.Format("Раунд {0}", room.currentRound);

        Reset(false);
    }

    public void SendAnswer(int answerId)
    {
        // No answer is sent after question index 5, since a round has six questions, indices 0 to
        // 5.
        if (roundPage.currentQuestionId > 5)
            return;

        // answerId is the index, 0 to 3, of the pressed button; the request carries the server ids
        // of both the flow entry and the chosen answer, plus the time left.
        serverRequestManager.Game_SetAnswer(OnSetAnswer, room.info.id, user.uid, flow[currentQuestionId].id, timer, flow[currentQuestionId].Question.Answers[answerId].id);
        StartNextQuestion();
    }

    public void OnSetAnswer(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log(response.DataAsText);
    }

    private void StartNextQuestion()
    {
        currentQuestionId++;
        SetFlow(currentQuestionId, flow);
    }

    private void GetAndWriteQuestions(ServerEventHandler.RoomRoundStartedJSON data)
    {
        if (room.info == null || data.data.room_id != room.info.id)
            return;
        serverRequestManager.GetQuestions(WriteFlowInfo, room.info.id, user.uid);
        roundNumber.text = string.Format("Раунд {0}", data.data.current_round);
    }

    private void WriteFlowInfo(HTTPRequest request, HTTPResponse response)
    {
        roundLayer.EnableLayer();
        Debug.Log(response.DataAsText);
        flow = JsonUtility.FromJson<FlowJSON>(response.DataAsText).result;
        
        playerAvatars.InitializeFlow(flow);
        StartGame();
    }

    private void StartGame()
    {
        timer = roundTime;
        // The last round's countdown is stopped, so one countdown runs at a time.
        StopAllCoroutines();
        StartCoroutine(TimerCorutine());

        SetFlow(currentQuestionId, flow);
    }

    private void SetFlow(int questionId, Flow[] data)
    {
        // Indices above 5 leave the last question on screen; each question is expected to have
        // four answers.
        if (questionId > 5) return;
        question.text = data[questionId].Question.question_text;
        answer1.text = data[questionId].Question.Answers[0].answer_text;
        answer2.text = data[questionId].Question.Answers[1].answer_text;
        answer3.text = data[questionId].Question.Answers[2].answer_text;
        answer4.text = data[questionId].Question.Answers[3].answer_text;
    }

    IEnumerator TimerCorutine()
    {
        // Runs once per frame until timer reaches zero. The text shows whole seconds, truncated,
        // and the fill grows from 0 to 1. For example, roundTime 30 with 12 seconds left gives (30
        // - 12) / 30 = 0.6.
        while (timer > 0)
        {
            yield return new WaitForEndOfFrame();
            timer -= Time.deltaTime;
            timerText.text = ((int)timer).ToString();
            timerIndicator.fillAmount = (roundTime - timer) / roundTime;
        }
    }

    public void Reset(bool isResetRound)
    {
        flow = null;

        currentQuestionId = 0;
        timer = roundTime;
    }
}
