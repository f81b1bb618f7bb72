/*
 * Shows the player's name, rating and league with its image, and opens the statistics layer for
 * the current user.
 */
using Assets.Brareto.Scripts.DataTypes;

using UBuild;

using UnityEngine;
using UnityEngine.UI;

public class Profile : MonoBehaviour
{
    public Text userName;
    public Text rating;
    public Text league;

    public UIManagerEventHelper statisticPageLayer;

    public LeagueImage leagueImage;

    private StatisticPage statisticPage;
    private User user;

    public void Initialize()
    {
        statisticPage = ServiceLocator.GetInstance().statisticPage;
        user = ServiceLocator.GetInstance().user;
    }

    public void SetInfo(string name, int rating, string league, int leagueId)
    {
        this.userName.text = name;
        this.rating.text = rating.ToString();
        this.league.text = league;

        leagueImage.Refresh(leagueId);
    }

    public void ShowStatistic()
    {
        // Statistics are requested for the cached User's uid before the layer is enabled, not for
        // whatever name SetInfo last showed.
        statisticPage.ShowStatistic(user.uid);
        statisticPageLayer.EnableLayer();
    }
}
