using System;
using UnityEngine;
using UnityEngine.UI;
using UBuild;

/// <summary>
/// Asks whether to accept an invitation to a room. No declines it: the room is cancelled.
/// </summary>
public class YesNoOverlay : MonoBehaviour
{
    public Text text;

    private Action onYes;
    private Action onNo;
    private int roomId;

    public void Show(string text, Action onYes, Action onNo, int roomId)
    {
        this.text.text = text;
        this.onYes = onYes;
        this.onNo = onNo;
        this.roomId = roomId;
        gameObject.SetActive(true);
    }

    public void Yes()
    {
        gameObject.SetActive(false);
        onYes();
    }

    public void No()
    {
        gameObject.SetActive(false);
        ServiceLocator.GetInstance().serverRequestManager.Game_RoomPlay_CancelFight(null, ServiceLocator.GetInstance().user.uid, roomId);
        if (onNo != null) onNo();
    }
}
