/*
 * Drives one sidebar page button. It toggles the button's highlight colors and uses the shared
 * room state to decide whether a page switch can happen at once or must first ask the player to
 * leave a running fight. Both click handlers read the room and the interface manager through the
 * service locator. The sidebar calls HighlightOff on every button before HighlightOn, so only one
 * stays lit.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMenuPageButton : MonoBehaviour {

    public Text label;
    public RawImage icon;
    public Color defaultColor;
    public Color highlightColor;
    public GameObject highlight;

    /// <summary>
    /// Layer helpers for the quick-game page and each fight stage. OnFastameClick compares their
    /// layer ids with the current layer and enables the one that matches the room state.
    /// </summary>
    public UIManagerEventHelper fastgameLayer;
    public UIManagerEventHelper lobbyLayer;
    public UIManagerEventHelper chooseTopicsLayer;
    public UIManagerEventHelper roundPlayLayer;
    public UIManagerEventHelper roundFinishedLayer;
    public UIManagerEventHelper fightFinishedLayer;

    public void HighlightOn()
    {
        // activeInHierarchy serves as the "already highlighted" flag, so repeated calls do
        // nothing. If a parent is inactive, the flag reads false, so HighlightOn repaints anyway
        // and HighlightOff returns early.
        if (highlight.activeInHierarchy)
        {
            return;
        }

        label.color = highlightColor;
        icon.color = highlightColor;
        highlight.SetActive(true);

    }

    public void HighlightOff()
    {
        if (!highlight.activeInHierarchy)
        {
            return;
        }

        label.color = defaultColor;
        icon.color = defaultColor;
        highlight.SetActive(false);

    }

    /// <summary>
    /// A fight counts as in progress when the room has info with a positive id and is not waiting
    /// in the lobby. A finished fight and no fight both switch pages at once, highlight this button
    /// and reset the room. An unfinished fight instead shows the exit overlay with the target layer
    /// and this button.
    /// </summary>
    public void EnableLayerWithFastgameCheck(UIManagerEventHelper layerToEnable)
    {
        bool partOfTheBattle = UBuild.ServiceLocator.GetInstance().room.info != null && 
            UBuild.ServiceLocator.GetInstance().room.info.id > 0 &&
            UBuild.ServiceLocator.GetInstance().room.state != Room.State.WAITING_IN_LOBBY;

        bool battleFinished = UBuild.ServiceLocator.GetInstance().room.state == Room.State.FIGHT_FINISHED;
        

        if (partOfTheBattle && battleFinished)
        {
            layerToEnable.EnableLayer();
            UBuild.ServiceLocator.GetInstance().sidebar.highlightPageButtonOn(this);
            UBuild.ServiceLocator.GetInstance().ResetRoom();
        }
        else if (partOfTheBattle)
        {
            UBuild.ServiceLocator.GetInstance().yesNoExitFromBattleOverlay.Show(layerToEnable, this);
        }
        else
        {
            layerToEnable.EnableLayer();
            UBuild.ServiceLocator.GetInstance().sidebar.highlightPageButtonOn(this);
            UBuild.ServiceLocator.GetInstance().ResetRoom();
        }
    }

    /// <summary>
    /// Three outcomes. Inside a fight and on a fight layer, leaving asks for confirmation, unless
    /// the fight is finished, in which case the room is reset before the quick-game layer opens.
    /// Inside a fight but on another page, the click returns to the layer for the current room
    /// state. With no fight, the quick-game layer opens. This path never changes the sidebar
    /// highlight.
    /// </summary>
    public void OnFastameClick()
    {
        //Если фастгейм
        bool battleState = UBuild.ServiceLocator.GetInstance().room.info != null &&
            UBuild.ServiceLocator.GetInstance().room.info.id > 0 &&
            UBuild.ServiceLocator.GetInstance().room.state != Room.State.WAITING_IN_LOBBY;
        //Состояние менюшки
        bool battleLayer = UBuild.ServiceLocator.GetInstance().interfaceManager.currentLayer == lobbyLayer.layerToEnableId ||
            UBuild.ServiceLocator.GetInstance().interfaceManager.currentLayer == chooseTopicsLayer.layerToEnableId ||
            UBuild.ServiceLocator.GetInstance().interfaceManager.currentLayer == roundPlayLayer.layerToEnableId ||
            UBuild.ServiceLocator.GetInstance().interfaceManager.currentLayer == roundFinishedLayer.layerToEnableId ||
            UBuild.ServiceLocator.GetInstance().interfaceManager.currentLayer == fightFinishedLayer.layerToEnableId;

        bool gameFinished = UBuild.ServiceLocator.GetInstance().room.state == Room.State.FIGHT_FINISHED;


        if (battleState && battleLayer)
        {
            if (!gameFinished)
            {
                UBuild.ServiceLocator.GetInstance().yesNoExitFromBattleOverlay.Show(fastgameLayer, this);
            }
            else
            {
                UBuild.ServiceLocator.GetInstance().ResetRoom();
                fastgameLayer.EnableLayer();
            }

        }
        else if(battleState && !battleLayer)
        {
           
                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.WAITING_IN_LOBBY)
                {
                    lobbyLayer.EnableLayer();
                }

                // WAITING_START_ROUND reuses the lobby layer.
                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.WAITING_START_ROUND)
                {
                    lobbyLayer.EnableLayer();
                }

                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.CHOOSE_TOPICS)
                {
                    chooseTopicsLayer.EnableLayer();
                }

                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.ROUND_PLAY)
                {
                    roundPlayLayer.EnableLayer();
                }

                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.ROUND_RESULT)
                {
                    roundFinishedLayer.EnableLayer();
                }

                if (UBuild.ServiceLocator.GetInstance().room.state == Room.State.FIGHT_FINISHED)
                {
                    fightFinishedLayer.EnableLayer();
                }
        }
        else
        {
            fastgameLayer.EnableLayer();
        }
        
        


    }
}
