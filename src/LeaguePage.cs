/*
 * Shows the user's league page. The chain is: league info request, league display, adding the user
 * to a cluster, the cluster participants request, and a list of participant entries. Only a league
 * with status 0 gets a timer, an active fight button and the participant requests. The bid
 * variants from the info reply are kept for the bet overlay.
 */
using BestHTTP;
using UnityEngine;
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine.UI;
using System;

public class LeaguePage : MonoBehaviour
{
    public Text leagueNameFormat;
    public Text endsTimer;
    public Text offline;
    public Text condition;
    public Button startFight;
    public Transform participaintsRoot;
    public GameObject friendPrefab;

    ParticipaintsData[] participaints;
    public LeagueInfoData info;

    ServerRequestManager serverRequestManager;
    User user;
    TimeSpan remains;
    BetOverlay betOverlay;
    LeagueBidVariant[] bidsInfo;

    public void Initialize()
    {
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        user = UBuild.ServiceLocator.GetInstance().user;
        betOverlay = UBuild.ServiceLocator.GetInstance().betOverlay;
    }

    public void Show()
    {
        serverRequestManager.League_GetInfo(OnGetLeagueInfo, user.league_id);
    }

    void OnGetLeagueInfo(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Get league info result: " + response.DataAsText);
        info = JsonUtility.FromJson<LeagueInfoJSON>(response.DataAsText).result;
        // bidsInfo stays null until the first info reply arrives, and OnStartFight passes it to
        // the overlay as it is.
        bidsInfo = info.LeagueBidVariants;
        Show(info);
    }

    public void Show(LeagueInfoData league)
    {
        leagueNameFormat.text = $"Сразиться за лигу: <color=#f9e30a>{league.league_name}</color>";
        if (league.status == 0)
        {
            DateTime endTime = UBuild.ServiceLocator.GetInstance().UnixToLocalTime((ulong)league.is_active_to_date);

            // Before the end time this difference is negative, and Mathf.Abs turns each part into
            // a magnitude. An end 2 days 3 hours away gives -2d -3h, which is shown as "2д, 3ч".
            remains = DateTime.Now - endTime;
            endsTimer.gameObject.SetActive(true);
            offline.gameObject.SetActive(false);
            condition.gameObject.SetActive(true);
            startFight.interactable = true;
            endsTimer.text = $"До конца лиги осталось: {Mathf.Abs(remains.Days)}д, {Mathf.Abs(remains.Hours)}ч, {Mathf.Abs(remains.Minutes)}м <color=#9fcf8c></color>";
            // Adding the user to a cluster starts the participant chain, and GetParticipaints uses
            // the league id and cluster number from that reply.
            serverRequestManager.League_AddUserToCluster(GetParticipaints, user.uid);
        }
        else
        {
            // With any other status, the existing participant entries are left as they are.
            offline.gameObject.SetActive(true);
            endsTimer.gameObject.SetActive(false);
            condition.gameObject.SetActive(false);
            startFight.interactable = false;
        }
        
    }

    void GetParticipaints(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Add to cluster result: " + response.DataAsText);
        AddToClusterResultData result = JsonUtility.FromJson<AddToClusterResultJSON>(response.DataAsText).result;
        serverRequestManager.League_GetClusterParticipant(ShowParticipaints, result.league_id, result.cluster_number);
    }

    void ShowParticipaints(HTTPRequest request, HTTPResponse response)
    {
        // The list is cleared before parsing, so an empty or missing result leaves it empty.
        Clear();
        Debug.Log("Get participaints result: " + response.DataAsText);
        participaints = JsonUtility.FromJson<ParticipaintsJSON>(response.DataAsText).result;
        if (participaints == null || participaints.Length == 0) return;
        foreach (ParticipaintsData participaint in participaints)
        {
            // Participants reuse the friend entry prefab with type NONE, so none is shown as
            // blocked.
            Instantiate(friendPrefab, participaintsRoot).GetComponent<FriendTemplate>().Initialize(participaint.User, (int)User_SetUserConnection_ConnectionTypes.NONE);
        }
    }

    public void OnStartFight()
    {
        betOverlay.Show(bidsInfo);
    }

    public void Clear()
    {
        if (participaintsRoot.childCount == 0) return;
        GameObject[] gameObjectsToRemove = new GameObject[participaintsRoot.childCount];
        for (int i = 0; i < participaintsRoot.childCount; i++)
        {
            gameObjectsToRemove[i] = participaintsRoot.GetChild(i).gameObject;
        }
        for (int i = 0; i < gameObjectsToRemove.Length; i++)
        {
            Destroy(gameObjectsToRemove[i]);
        }
    }
}
