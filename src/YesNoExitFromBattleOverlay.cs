/*
 * Confirmation overlay for leaving a fight. Show stores the layer and side-menu button to switch
 * to, and Yes cancels the current room's fight on the server, opens that layer, highlights the
 * button and only then resets the room.
 */
using UnityEngine;
using UBuild;

/// <summary>
/// Asks whether to leave the fight for another page. Yes gives up the fight.
/// </summary>
public class YesNoExitFromBattleOverlay : MonoBehaviour
{
    private UIManagerEventHelper layerToEnable;
    private SideMenuPageButton pageButton;

    public void Show(UIManagerEventHelper layerToEnable, SideMenuPageButton pageButton)
    {
        this.layerToEnable = layerToEnable;
        this.pageButton = pageButton;
        gameObject.SetActive(true);
    }

    public void Yes()
    {
        gameObject.SetActive(false);
        ServiceLocator locator = ServiceLocator.GetInstance();
        // The room id is read here, before ResetRoom runs at the end.
        locator.serverRequestManager.Game_RoomPlay_CancelFight(null, locator.user.uid, locator.room.info.id);
        layerToEnable.EnableLayer();
        locator.sidebar.highlightPageButtonOn(pageButton);
        locator.ResetRoom();
    }

    public void No()
    {
        gameObject.SetActive(false);
    }
}
