/*
 * Draws the score sheet between rounds from the result arrays kept in Room. UpdateResult uses
 * room.currentRound to choose which round block to fill and shows the blocks of every round up to
 * that one. It paints each question as a win or a loss and then decides the round's winner. Round
 * wins add up in playerWinScore and opponentWinScore and are shown as the game score. Reset
 * returns the page to the first-round layout with all scores at zero; Room calls UpdateResult
 * right after copying a finished round's results and before moving to the next round.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UBuild;

public class RoundResultsPage : MonoBehaviour
{
    public Sprite win;
    public Sprite lose;
    public Sprite neutral;

    public GameObject firstRoundRoot;
    public GameObject secondRoundRoot;
    public GameObject thirdRoundRoot;

    public Image[] firstRoundResultsPlayer;
    public Image[] firstRoundResultsOpponent;

    public Image[] secondRoundResultsPlayer;
    public Image[] secondRoundResultsOpponent;

    public Image[] thirdRoundResultsPlayer;
    public Image[] thirdRoundResultsOpponent;

    public Image firstRoundWinIndicatorPlayer;
    public Image firstRoundWinIndicatorOpponent;

    public Image secondRoundWinIndicatorPlayer;
    public Image secondRoundWinIndicatorOpponent;

    public Image thirdRoundWinIndicatorOpponent;
    public Image thirdRoundWinIndicatorPlayer;

    /// <summary>
    /// Question wins from the round last passed to SetWinner; each call overwrites them.
    /// </summary>
    public int playerScore;
    public int opponentScore;

    /// <summary>
    /// Round wins over the whole fight; only Reset sets them back to zero.
    /// </summary>
    public int playerWinScore;
    public int opponentWinScore;

    public Text gameScore;

    private Room room;

    public void Initialize()
    {
        room = ServiceLocator.GetInstance().room;
    }

    public void UpdateResult()
    {
        switch (room.currentRound)
        {
            case 1:
                firstRoundRoot.SetActive(true);
                secondRoundRoot.SetActive(false);
                thirdRoundRoot.SetActive(false);
                SetResult(firstRoundResultsPlayer, room.firstRoundPlayerResult);
                SetResult(firstRoundResultsOpponent, room.firstRoundOpponentResult);
                SetWinner(firstRoundWinIndicatorPlayer, firstRoundWinIndicatorOpponent, room.firstRoundPlayerResult, room.firstRoundOpponentResult);
                break;
            case 2:
                firstRoundRoot.SetActive(true);
                secondRoundRoot.SetActive(true);
                thirdRoundRoot.SetActive(false);
                SetResult(secondRoundResultsPlayer, room.secondRoundPlayerResult);
                SetResult(secondRoundResultsOpponent, room.secondRoundOpponentResult);
                SetWinner(secondRoundWinIndicatorPlayer, secondRoundWinIndicatorOpponent, room.secondRoundPlayerResult, room.secondRoundOpponentResult);
                break;
            case 3:
                firstRoundRoot.SetActive(true);
                secondRoundRoot.SetActive(true);
                thirdRoundRoot.SetActive(true);
                SetResult(thirdRoundResultsPlayer, room.thirdRoundPlayerResult);
                SetResult(thirdRoundResultsOpponent, room.thirdRoundOpponentResult);
                SetWinner(thirdRoundWinIndicatorPlayer, thirdRoundWinIndicatorOpponent, room.thirdRoundPlayerResult, room.thirdRoundOpponentResult);
                break;
            default:
                break;
        }

        // The score is written even when the round number is outside 1 to 3, so it still shows the
        // totals from earlier rounds.
        gameScore.text = string.Format("{0}:{1}", playerWinScore, opponentWinScore);
    }

    public void SetWinner(Image player, Image opponent ,bool[] playerResult, bool[] opponentResult)
    {
        // A tie shows both winner indicators and gives each side a round point; otherwise only the
        // side with more won questions is shown and scores. For example, 4 to 4 adds one to both
        // totals, and 2 to 5 adds one to the opponent only.
        playerScore = playerResult.Count(isWin => isWin == true);
        opponentScore = opponentResult.Count(isWin => isWin == true);

        if (playerScore == opponentScore)
        {
            player.gameObject.SetActive(true);
            opponent.gameObject.SetActive(true);
            playerWinScore++;
            opponentWinScore++;
        }
        else
        {
            if (playerScore > opponentScore)
            {
                player.gameObject.SetActive(true);
                opponent.gameObject.SetActive(false);
                playerWinScore++;
            }
        }
        if (opponentScore > playerScore)
        {
            player.gameObject.SetActive(false);
            opponent.gameObject.SetActive(true);
            opponentWinScore++;
        }
    }

    void SetResult(Image[] resultIndicators, bool[] results)
    {
        // Loops over the indicator images, so results needs at least as many entries; true gets
        // the win sprite and false the lose sprite.
        for (int i = 0; i < resultIndicators.Length; i++)
        {
            resultIndicators[i].sprite = results[i] ? win : lose; 
        }
    }

    public void Reset()
    {
        firstRoundRoot.SetActive(true);
        secondRoundRoot.SetActive(false);
        thirdRoundRoot.SetActive(false);

        playerScore = 0;
        opponentScore = 0;

        playerWinScore = 0;
        opponentWinScore = 0;
    }
}
