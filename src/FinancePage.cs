/*
 * Shows the player's name and balance in one text line. The balance is updated from a server event
 * for this user or set directly, and every change rewrites the whole text.
 */
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.UI;

public class FinancePage : MonoBehaviour
{
    public Text infoText;

    ServerEventHandler serverEventHandler;
    User user;
    float balance = 0;
    string playerName = "";

    public void Initialize()
    {
        serverEventHandler = UBuild.ServiceLocator.GetInstance().serverEventHandler;
        user = UBuild.ServiceLocator.GetInstance().user;
        serverEventHandler.onUserChangeBalance += UpdateBalance;
    }

    public void UpdateBalance(UserChangeBalanceData data)
    {
        // Balance events for other users are ignored.
        if (data.user_id != user.uid) return;
        balance = data.balance;
        SetInfo();
    }

    public void UpdateBalance(float amount)
    {
        balance = amount;
        SetInfo();
    }

    public void UpdateName(string playerName)
    {
        this.playerName = playerName;
        SetInfo();
    }

    public void SetInfo()
    {
        // The balance is printed with no decimals and again times ten with two decimals, so a
        // balance of 12.6 shows "13" and "126.00".
        infoText.text = $"{playerName}, у вас: \n <color=#F8E03D><size=92>{balance:0}</size> <size=52>TS</size></color> \n <color=#77A865>({balance * 10:0.00}р.)</color>";
    }
}
