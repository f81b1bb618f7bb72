/*
 * Fills two UI lists with a user's statistics. ShowStatistic empties both container transforms and
 * then sends two separate server requests. Each callback parses its JSON reply and adds one
 * template per entry under its own container. Both lists use the same prefab. Initialize must run
 * first so the request manager from the service locator is set.
 */
using UnityEngine;
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP;

public class StatisticPage : MonoBehaviour {
    public GameObject statisticTemplatePrefab;
    public Transform statisticTemplatesRoot;
    public Transform statisticTopicTemplatesRoot;
    private User user;
    private ServerRequestManager serverRequestManager;

    public void Initialize() {
        user = UBuild.ServiceLocator.GetInstance().user;
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
    }

    /// <summary>
    /// The two replies may arrive in either order. Each callback only touches its own container.
    /// </summary>
    public void ShowStatistic(int userId) {
        Clear(statisticTemplatesRoot);
        Clear(statisticTopicTemplatesRoot);
        
        serverRequestManager.GetUserStatistic(OnGetStatistic, userId);
        serverRequestManager.GetUserStatisticTopics(OnGetStatisticTopics, userId);
    }

    private void OnGetStatistic(HTTPRequest request, HTTPResponse response) {
        // A null response means the request got no reply, so nothing is drawn and the list stays
        // empty.
        if (response == null) return;
        Debug.Log("GetStatistic reuslt: " + response.DataAsText);

        UserStatisticData[] statistic = JsonUtility.FromJson<UserStatisticJSON>(response.DataAsText).result;
        foreach (var item in statistic) {
            var gameobj = Instantiate(statisticTemplatePrefab, statisticTemplatesRoot);
            gameobj.GetComponent<StatisticTemplate>().Initialize(item);
        }
    }
    
    private void OnGetStatisticTopics(HTTPRequest request, HTTPResponse response) {
        if (response == null) return;
        Debug.Log("GetStatisticTopics reuslt: " + response.DataAsText);
        UserStatisticTopicData[] statistic = JsonUtility.FromJson<UserStatisticTopicsJSON>(response.DataAsText).result;
        
        foreach (var item in statistic) {
            // Topic entries with no category name get no row.
            if (string.IsNullOrEmpty(item.category_name)){
                continue;
            }
            var gameobj = Instantiate(statisticTemplatePrefab, statisticTopicTemplatesRoot);
            gameobj.GetComponent<StatisticTemplate>().Initialize(item);
        }
    }

    public void Clear(Transform root) {
        if (root.childCount == 0) {
            return;
        }
        // Children are copied to an array first and destroyed afterwards, so the loop walks a
        // fixed list rather than the live hierarchy.
        GameObject[] children = new GameObject[root.childCount];
        for (int i = 0; i < root.childCount; i++) {
            children[i] = root.GetChild(i).gameObject;
        }

        for (int i = 0; i < children.Length; i++) {
            Destroy(children[i]);
        }
    }
}
