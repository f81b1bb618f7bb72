/*
 * Lists players ranked by rating or by win rate for a chosen range key. Show remembers the key,
 * clears the list and asks the server for the ranking that matches currentType. The reply
 * callbacks rebuild the list from userPrefab under usersRoot and set each row up as a non-friend
 * FriendTemplate. Enabling the page repeats the last request, and the rate-type setters switch
 * only the type and its highlight.
 */
using UnityEngine;

using BestHTTP;
using Assets.Brareto.Scripts.DataTypes;

using UBuild;

public class RatingsPage : MonoBehaviour {
    public GameObject userPrefab;

    public Transform usersRoot;

    public GameObject[] ratingsDiapasonHighlights;

    /// <summary>
    /// Range key sent to the server; it is reused until Show receives another one.
    /// </summary>
    private string lastChoisedDiapason = "50_100";

    public RatingType currentType = RatingType.SimpleRating;

    public GameObject winrateHighlight;
    public GameObject ratingHighlight;

    [System.Serializable]
    public enum RatingType
    {
        SimpleRating,
        Winrate
    }

    private ServerRequestManager serverRequestManager;

    private void OnEnable()
    {
        Show(lastChoisedDiapason);
    }

    public void Initialize()
    {
        serverRequestManager = ServiceLocator.GetInstance().serverRequestManager;
    }

    public void Show(string diapason)
    {
        lastChoisedDiapason = diapason;

        switch (currentType)
        {
            case RatingType.SimpleRating:
                ShowRating(diapason);
                break;
            case RatingType.Winrate:
                ShowWinrate(diapason);
                break;
        }
    }

    public void Show()
    {
        Show(lastChoisedDiapason);
    }

    private void ShowRating(string diapason)
    {
        Clear(usersRoot);
        serverRequestManager.GetRates(OnGetRating, diapason);
    }

    private void ShowWinrate(string diapason)
    {
        Clear(usersRoot);
        serverRequestManager.GetWinRates(OnGetWinrate, diapason);
    }

    public void HighlightDiapasonButton(GameObject newHighlight)
    {
        // Turns every range highlight off before showing the chosen one, so only the chosen
        // highlight among them stays visible.
        foreach (var item in ratingsDiapasonHighlights)
        {
            item.SetActive(false);
        }

        newHighlight.SetActive(true);
    }

    private void OnGetRating(HTTPRequest request, HTTPResponse response)
    {
        var json = JsonUtility.FromJson<RatingJSON>(response.DataAsText);
        // Clearing again here means each reply replaces whatever rows are present, including rows
        // from an earlier reply.
        Clear(usersRoot);

        if (json.result.Length == 0)
            return;
        foreach (var user in json.result)
        {
            GameObject newUser = Instantiate(userPrefab, usersRoot);
            newUser.GetComponent<FriendTemplate>().Initialize(user, (int)User_SetUserConnection_ConnectionTypes.NONE);
            newUser.GetComponent<FriendTemplate>().isAlreadyFriend = false;
        }
    }

    private void OnGetWinrate(HTTPRequest request, HTTPResponse response)
    {
        var json = JsonUtility.FromJson<WinRateJSON>(response.DataAsText);
        Clear(usersRoot);

        if (json.result.Length == 0)
            return;
        foreach (var user in json.result)
        {
            GameObject newUser = Instantiate(userPrefab, usersRoot);
            // Win-rate entries are cast to UserInfo so the same FriendTemplate setup takes them.
            newUser.GetComponent<FriendTemplate>().Initialize((UserInfo)user, (int)User_SetUserConnection_ConnectionTypes.NONE);
            newUser.GetComponent<FriendTemplate>().isAlreadyFriend = false;
        }
    }

    /// <summary>
    /// Collects every child into an array first and then destroys them, so the destroy loop works
    /// from a fixed list; an empty root returns at once.
    /// </summary>
    public void Clear(Transform root)
    {
        if (root.childCount == 0)
            return;

        GameObject[] allChildren = new GameObject[root.childCount];

        for (int i = 0; i < root.childCount; i++)
        {
            allChildren[i] = root.GetChild(i).gameObject;
        }

        for (int i = 0; i < allChildren.Length; i++)
        {
            Destroy(allChildren[i]);
        }
    }

    /// <summary>
    /// No request is sent here; the list keeps the old type's rows until Show runs again.
    /// </summary>
    public void SetRateType_SimpleRating()
    {
        currentType = RatingType.SimpleRating;

        ratingHighlight.gameObject.SetActive(true);
        winrateHighlight.gameObject.SetActive(false);
    }

    public void SetRateType_Winrate()
    {
        currentType = RatingType.Winrate;

        ratingHighlight.gameObject.SetActive(false);
        winrateHighlight.gameObject.SetActive(true);
    }
}
