/*
 * Shows the end-of-fight panel for the current room. The message is either a surrender by the
 * other side or a final score with the winner and the rating change. Both handlers ignore events
 * for any room other than room.info, and a surrender also marks the room state as finished.
 */
using UnityEngine;
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine.UI;

public class GameoverPage : MonoBehaviour 
{
    public Text winnerName;
    public Text rateDelta;
    public UIManagerEventHelper gameoverLayer;
    public AvatarImage avatarImage;

    User user;
    Room room;
    ServerEventHandler serverEventHandler;

    public void Initialize()
    {
        user = UBuild.ServiceLocator.GetInstance().user;
        room = UBuild.ServiceLocator.GetInstance().room;
        serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        serverEventHandler.onRoomFightFinished += OnGameover;
        serverEventHandler.onFightCanceled += OnFightCanceled;
    }

    public void OnFightCanceled(FightCanceledData data)
    {
        // The panel does not open when this user is the one who canceled.
        if (room.info == null || data.room_id != room.info.id || data.canceled_user_id == user.uid) return;
        // Hides the rating line's grandparent, because a surrender message shows no rating change.
        // OnGameover turns it back on.
        rateDelta.transform.parent.parent.gameObject.SetActive(false);
        gameoverLayer.EnableLayer();
        string opponentName = room.isMyRoom ? room.info.Oponent.name : room.info.Owner.name;
        this.winnerName.text = $"Игрок {opponentName} сдался";
        room.state = Room.State.FIGHT_FINISHED;
    }

    public void OnGameover(FightFinishedData data)
    {
        if (room.info == null || data.room_id != room.info.id) return;
        rateDelta.transform.parent.parent.gameObject.SetActive(true);
        gameoverLayer.EnableLayer();
        int playerScore;
        int opponentScore;
        string winnerName = "Anonymous";
        bool isPlayerWinner = false;
        // The owner is the primary user, so the scores swap when the player joined someone else's
        // room.
        if (room.isMyRoom)
        {
            // Example: when room.isMyRoom is false, with primary 5 and slave 3, the text reads
            // "3:5", player first.
            playerScore = data.primary_user_score;
            opponentScore = data.slave_user_score;
        }
        else
        {
            opponentScore = data.primary_user_score;
            playerScore = data.slave_user_score;
        }
        // If winner_id matches neither side, the name stays "Anonymous", no avatar is shown, and
        // the wording is the losing one.
        if (data.winner_id == room.player.id)
        {
            winnerName = room.player.name;
            avatarImage.Show(room.player.profile_img, room.player.id);
            isPlayerWinner = true;
        }
        else if (data.winner_id == room.opponent.id)
        {
            winnerName = room.opponent.name;
            avatarImage.Show(room.opponent.profile_img, room.opponent.id);
            isPlayerWinner = false;
        }

        string winnerText;
        // A win_type of 1 replaces the score line with the draw text, but the rating wording still
        // follows winner_id.
        if (data.win_type == 1)
        {
            winnerText = "Ничья";
        }
        else
        {
            winnerText = $"Со счётом <color=#ffaa10> {playerScore}:{opponentScore}</color> побеждает {winnerName}";
        }
        this.winnerName.text = winnerText;

        string rateDeltaText = isPlayerWinner ? "Вы получили {0} баллов рейтинга" : "Вы потеряли {0} баллов рейтинга";
        // The sign is dropped and the wording carries the direction, so a rate_delta of -15 with a
        // lost fight reads "потеряли 15".
        rateDelta.text = System.String.Format(rateDeltaText, System.Math.Abs(data.rate_delta));
    }
}
