/*
 * Holds the logged-in user's profile as flat fields plus the full UserInfo record. SetUserInfo
 * copies a server reply into both and pushes name, rating, league and balance to the profile,
 * sidebar and top menu. That needs Initialize to have run first, so those references are fetched
 * from the service locator. RefreshInfo reloads the record by uid and runs its callback once the
 * copy and UI update are done.
 */
using BestHTTP;
using BestHTTP.Authentication;
using System;
using UnityEngine;

public class User : MonoBehaviour {
    /// <summary>
    /// -1 marks a value not yet loaded from the server.
    /// </summary>
    public int uid = -1;
    public string userName = "anonymous";
    public string first_name = "";
    public string last_name = "";
    public string email = "";
    public string profile_img;
    public string password;
    public string locale;
    public string currency;
    public int balance = -1;
    public int game_rate = -1;
    public float win_rate = -1;
    public int socket_id;
    public int created_at;
    public int updated_at;
    public int account_type = -1;
    public int league_id = -1;
    public int tournament_id = -1;
    public bool is_online;
    public League League;
    public bool just_created;
    private Profile profile;
    private Sidebar sidebar;
    private TopMenu topMenu;
    private ServerRequestManager serverRequestManager;
    private Login login;
    public UserInfo userInfo;

    public void Initialize() {
        profile = UBuild.ServiceLocator.GetInstance().profile;
        sidebar = UBuild.ServiceLocator.GetInstance().sidebar;
        topMenu = UBuild.ServiceLocator.GetInstance().topMenu;
        serverRequestManager = UBuild.ServiceLocator.GetInstance().serverRequestManager;
        login = UBuild.ServiceLocator.GetInstance().login;
    }

    /// <summary>
    /// The record is kept by reference as userInfo. Later edits to it, such as TournamentPage's,
    /// show through User.userInfo but not in the copied flat fields.
    /// </summary>
    public void SetUserInfo(UserInfoFromJson userInfo) {
        uid = userInfo.result.id;
        userName = userInfo.result.name;
        first_name = userInfo.result.first_name;
        last_name = userInfo.result.last_name;
        email = userInfo.result.email;
        profile_img = userInfo.result.profile_img;
        password = userInfo.result.password;
        locale = userInfo.result.locale;
        currency = userInfo.result.currency;
        balance = userInfo.result.balance;
        game_rate = userInfo.result.game_rate;
        win_rate = userInfo.result.win_rate;
        socket_id = userInfo.result.socket_id;
        created_at = userInfo.result.created_at;
        updated_at = userInfo.result.updated_at;
        account_type = userInfo.result.account_type;
        league_id = userInfo.result.league_id;
        is_online = userInfo.result.is_online;
        League = userInfo.result.League;
        just_created = userInfo.result.just_created;
        this.userInfo = userInfo.result;

        // Needs League from the reply to be present, because its name is read here.
        profile.SetInfo(userName, game_rate, League.league_name, this.userInfo.league_id);
        sidebar.SetInfo(userName, game_rate);
        topMenu.money.text = balance.ToString();
    }

    public void RefreshInfo(Action callback) {
        // Uses the current uid, so a user must already be set. The callback runs only after
        // SetUserInfo, so it sees the new data.
        serverRequestManager.GetUserInfo((HTTPRequest request, HTTPResponse response) => {
            UserInfoFromJson userInfo = JsonUtility.FromJson<UserInfoFromJson>(response.DataAsText);
            SetUserInfo(userInfo);
            callback();
        }, uid);
    }
}
