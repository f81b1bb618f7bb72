/*
 * Shows the balance, the page title, and the menu and back buttons. Initialize subscribes
 * UpdateMoneyAmount to balance-change events, and those events may concern any user.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;

public class TopMenu : MonoBehaviour {
    public Text money;
    public GameObject menuButton;
    public GameObject backButton;
    public Text nameIndicator;
    private ServerRequestManager serverRequestManager;
    private ServerEventHandler serverEventHandler;
    private User user;

    public void Initialize() {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        user = UBuild.ServiceLocator.GetInstance().user;
        serverEventHandler.onUserChangeBalance += UpdateMoneyAmount;
    }

    public void UpdateMoneyAmount(UserChangeBalanceData data) {
        // Events for other users are ignored. For the local user, both the shared User balance and
        // the displayed text are updated.
        if (user.uid == data.user_id) {
            user.balance = data.balance;
            money.text = data.balance.ToString();
        }
    }
    
    /// <summary>
    /// Each button's visibility is set independently of the other.
    /// </summary>
    public void Show(bool isShowMenuButton, bool isShowBackButton, string textToShow) {
        menuButton.SetActive(isShowMenuButton);
        backButton.SetActive(isShowBackButton);
        nameIndicator.text = textToShow;
    }
}
