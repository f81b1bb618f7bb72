/*
 * Wraps each game-server endpoint in one method. Each method builds a BestHTTP request from
 * baseUrl plus a route, adds form fields and the same fixed credentials, and sends it without
 * waiting. Every method returns void, so the caller's OnRequestFinishedDelegate receives the
 * response when the library finishes. Methods that read the cached user need Awake to have run
 * first. GetUserInfo writes that user's uid, so later routes built from user.uid use the last id
 * fetched. Constructors given only a Uri and a callback use the library's default GET method.
 */
using UnityEngine;
using BestHTTP;
using BestHTTP.Forms;
using BestHTTP.Authentication;
using System;
using UnityEngine.UI;

public class ServerRequestManager : MonoBehaviour {

    /// <summary>
    /// Root of every route. Routes are appended as plain strings that start with a slash, so a
    /// trailing slash here would give a double slash in each path.
    /// </summary>
    public string baseUrl = "http://203.0.113.10:8485";
    /// <summary>
    /// Shared user object from the service locator, cached once. Several routes read its uid, and
    /// GetUserInfo overwrites that uid.
    /// </summary>
    private User user;
    private void Awake()
    {
        // Resolved only here, so any method that reads user before Awake has run throws
        // NullReferenceException.
        user = UBuild.ServiceLocator.GetInstance().user;
    }

    /// <summary>
    /// Posts the Facebook token as fb_token to the social sign-up route, and the reply reaches
    /// callback.
    /// </summary>
    public void SignWithFB(OnRequestFinishedDelegate callback, string fb_token) {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/signup-social/fb"), HTTPMethods.Post, callback);
        request.AddField("fb_token", fb_token);
        request.Credentials = cred;
        request.Send();
    }

    /// <summary>
    /// Same shape as SignWithFB, but it sends vk_token to the vk route.
    /// </summary>
    public void SignWithVK(OnRequestFinishedDelegate callback, string vk_token) {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/signup-social/vk"), HTTPMethods.Post, callback);
        request.AddField("vk_token", vk_token);
        request.Credentials = cred;
        request.Send();
    }

    #region Game
    /// <summary>
    /// room_id goes into both the route and the rid field, which makes this the same request as
    /// Game_GetQuestions.
    /// </summary>
    public void GetQuestions(OnRequestFinishedDelegate callback, int room_id, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + room_id + "/get_questions"), HTTPMethods.Post, callback);
        request.AddField("rid", room_id.ToString());
        request.AddField("user_id", user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region Game_Room
    /// <summary>
    /// GET request with the room id only in the path and no body.
    /// </summary>
    public void GetRoomInfo(OnRequestFinishedDelegate callback, int room_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/get-room-info/" + room_id), callback);
        request.Credentials = cred;
        request.Send();
    }
    /// <summary>
    /// Uses the cached user's uid and the fixed find-rooms/1 route, whereas Game_FindActiveRooms
    /// takes the path segment as an argument.
    /// </summary>
    public void GetAwailableRooms(OnRequestFinishedDelegate callback)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/find-rooms/1"), HTTPMethods.Post, callback);
        request.AddField("uid", user.uid.ToString());
        request.Credentials = cred;
        request.Send();
        // Logs the state right after Send, before any response has arrived.
        Debug.Log(request.State);
    }

   
    /// <summary>
    /// Same route and fields as Game_RoomJoin, except the user id comes from the cached user
    /// instead of a parameter.
    /// </summary>
    public void JoinRoom(OnRequestFinishedDelegate callback, int room_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/join/"+room_id), HTTPMethods.Post, callback);
        request.AddField("rid", room_id.ToString());
        request.AddField("user_id", user.uid.ToString());
        request.Credentials = cred;
        request.Send();
        Debug.Log(request.State);
    }
    #endregion

    public void Login(OnRequestFinishedDelegate callback, string email, string password)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Email and password go as plain form fields in the POST body.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/sign-in"), HTTPMethods.Post, callback);
        request.AddField("email", email);
        request.AddField("password", password);
        request.Credentials = cred;
        request.Send();
    }

    public void GetUserInfo(OnRequestFinishedDelegate callback, int uid)
    {
        // Overwrites the shared user's uid before sending, so it changes even if the request later
        // fails, and every later route built from user.uid uses this id.
        user.uid = uid;
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-user-info/" + uid), callback);  
        request.Credentials = cred;
        request.Send();
    }

    /// <summary>
    /// Creates a fight room from the given settings, with each int sent as its decimal string.
    /// </summary>
    public void Game_RoomCreate(OnRequestFinishedDelegate callback, int primary_user_id, int slave_user_id,
        int fight_type, int fight_league_id, int fight_tournament_id, int current_round,
        int bid_amount, int deposit_amount, int current_topic_id, int[] blocked_categories, int invited_user_id = -1)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/create"), HTTPMethods.Post, callback);

        request.AddField("primary_user_id", primary_user_id.ToString());
        request.AddField("slave_user_id", slave_user_id.ToString());
        // Bot difficulty is always sent as "0", and no parameter changes it.
        request.AddField("bot_difficulty_id", 0.ToString());
        request.AddField("fight_type", fight_type.ToString());
        request.AddField("fight_league_id", fight_league_id.ToString());
        request.AddField("fight_tournament_id", fight_tournament_id.ToString());
        request.AddField("current_round", current_round.ToString());
        request.AddField("bid_amount", bid_amount.ToString());
        request.AddField("deposit_amount", deposit_amount.ToString());
        request.AddField("current_topic_id", current_topic_id.ToString());
        // Joins the ids with commas, so {3, 7} becomes "3,7" and an empty array becomes an empty
        // field. A null array throws here, before anything is sent.
        request.AddField("blocked_categories", string.Join(",", blocked_categories));
        // Only positive ids are sent, so both the default -1 and 0 leave the field out.
        if (invited_user_id > 0)
        {
            request.AddField("invited_user_id", invited_user_id.ToString());
        }
        request.Credentials = cred;
        request.Send();
    }

    public void SignUp(OnRequestFinishedDelegate callback, string name, string email, string password, int account_type)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/sign-up"), HTTPMethods.Post, callback);
        string firstName = string.Empty;
        string lastName = string.Empty;

        // Splits on commas and spaces and keeps only the first and last pieces. "Ann Lee" gives
        // Ann and Lee, and "Ann Marie Lee" drops Marie. "Lee, Ann" splits into Lee, an empty piece
        // and Ann, giving first name Lee and last name Ann. "Ann " ends in an empty piece, so the
        // last name is empty.
        string[] split = name.Split(new Char[] { ',', ' ' });

        if(split.Length > 1)
        {
            firstName = split[0];
            lastName = split[split.Length - 1];
        }
        else
        {
            // A single word becomes the first name, and the last name stays empty.
            firstName = name;
        }

        request.AddField("first_name", firstName);
        request.AddField("last_name", lastName);
        request.AddField("email", email);
        request.AddField("password", password);
        request.AddField("account_type", account_type.ToString());
        request.Credentials = cred;
        request.Send();
    }

    /// <summary>
    /// Partial update of the cached user's profile at a route built from user.uid. A field is sent
    /// only when its argument is not the empty string, so an empty value means "leave unchanged"
    /// and cannot clear a field.
    /// </summary>
    public void User_Update(OnRequestFinishedDelegate callback, string firstName = "", string lastName = "", string email = "", string oldPassword = "", string newPassword = "")
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/update/" + user.uid), HTTPMethods.Post, callback);
        if(firstName != "")
            request.AddField("first_name", firstName);
        if (lastName != "")
            request.AddField("last_name", lastName);
        if(email != "")
            request.AddField("email", email);
        if(oldPassword != "")
            request.AddField("old_password", oldPassword);
        // The new password is sent under the key password, while the current one goes as
        // old_password.
        if (newPassword != "")
            request.AddField("password", newPassword);

        request.Credentials = cred;
        request.Send();
    }

    public void UserSearch(OnRequestFinishedDelegate callback, string usernameToFind)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/search"), HTTPMethods.Post, callback);
        // The search text is sent as search_string, unchanged.
        request.AddField("search_string", usernameToFind);

        request.Credentials = cred;
        request.Send();
    }

    #region Game
    public void Game_GetFlowsInfo(OnRequestFinishedDelegate callback, int room_id, int user_id = -1)
    {
        // /fight/get-flows-info/{id}
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // The room id is sent both in the path and as room_id.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/get-flows-info/" + room_id), HTTPMethods.Post, callback);
        request.AddField("room_id", room_id.ToString());
        // The test is > -1, unlike Game_RoomCreate's > 0, so a user id of 0 is sent and only
        // negative values such as the default -1 leave it out.
        if (user_id > -1)
        {
            request.AddField("user_id", user_id.ToString());
        }

        request.Credentials = cred;
        request.Send();
    }
    /// <summary>
    /// Counterpart of JoinRoom that takes the user id as an argument.
    /// </summary>
    public void Game_RoomJoin(OnRequestFinishedDelegate callback, int rid, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/join/"+ rid), HTTPMethods.Post, callback);
        request.AddField("rid", rid.ToString());
        request.AddField("user_id", user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    public void Game_FindActiveRooms(OnRequestFinishedDelegate callback, int fight_type, int uid)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // fight_type appears both in the path and as a form field.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/find-rooms/" + fight_type), HTTPMethods.Post, callback);
        request.AddField("fight_type", fight_type.ToString());
        request.AddField("uid", uid.ToString());
        request.Credentials = cred;
        request.Send();
    }
    public void Game_FindActiveRoomsLeague(OnRequestFinishedDelegate callback, int uid, int bid_amount, int invited_user_id = 0)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Targets the fixed find-rooms/2 route. invited_user_id is always sent, as 0 when the
        // caller omits it.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/find-rooms/2"), HTTPMethods.Post, callback);
        request.AddField("uid", uid.ToString());
        request.AddField("bid_amount", bid_amount.ToString());
        request.AddField("invited_user_id", invited_user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    public void Game_SelectTopic(OnRequestFinishedDelegate callback, int rid, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Posts to start_select_topic with the room id in both the path and rid.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + rid + "/start_select_topic"), HTTPMethods.Post, callback);
        request.AddField("rid", rid.ToString());
        request.AddField("user_id", user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    public void Game_SetTopics(OnRequestFinishedDelegate callback, int rid, int user_id, int current_topic_id, int[] blocked_topic_ids)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + rid + "/set_selected_topics"), HTTPMethods.Post, callback);
       // The room id travels only in the path here, and no rid field is added.
       request.AddField("user_id", user_id.ToString());
        request.AddField("current_topic_id", current_topic_id.ToString());
        // Reads exactly the first two ids, so {4, 9, 2} sends "4,9". An array with fewer than two
        // elements throws IndexOutOfRangeException before Send.
        request.AddField("blocked_topic_ids", blocked_topic_ids[0]+","+ blocked_topic_ids[1]);
        request.Credentials = cred;
        request.Send();
    }

    public void Game_GetQuestions(OnRequestFinishedDelegate callback, int rid, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + rid + "/get_questions"), HTTPMethods.Post, callback);
        request.AddField("rid", rid.ToString());
        request.AddField("user_id", user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    public void Game_SetAnswer(OnRequestFinishedDelegate callback, int rid, int user_id, int fight_flow_id, float time_spent, int answer_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + rid + "/set_answer"), HTTPMethods.Post, callback);
        request.AddField("rid", rid.ToString());
        request.AddField("user_id", user_id.ToString());
        request.AddField("fight_flow_id", fight_flow_id.ToString());
        // Rounds seconds up to a whole number, so 3.2 becomes "4" and 3.0 stays "3".
        request.AddField("time_spent", Mathf.CeilToInt(time_spent).ToString());
        request.AddField("answer_id", answer_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    public void Game_Finish(OnRequestFinishedDelegate callback, int rid, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/" + rid + "/finish_fight"), HTTPMethods.Post, callback);
        request.AddField("rid", rid.ToString());
        request.AddField("user_id", user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }



    public void League_GetInfo(OnRequestFinishedDelegate callback, int leagueId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // GET request keyed by the league id in the path.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/league/get-info/" + leagueId), callback);
        request.Credentials = cred;
        request.Send();
    }

    public void League_AddUserToCluster(OnRequestFinishedDelegate callback, int userId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Sent as GET with the user id in the path and no body.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/league/add-user-to-cluster/" + userId), callback);
        request.Credentials = cred;
        request.Send();
    }

    public void League_GetClusterParticipant(OnRequestFinishedDelegate callback, int legueId, int clusterId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Both ids go into the path, league first, so 3 and 12 give
        // /league/get-cluster-participants/3/12.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/league/get-cluster-participants/"+ legueId + "/" + clusterId), callback);
        request.Credentials = cred;
        request.Send();
    }

    #endregion


    #region Game Tournament

    public void Tournament_EnterTournament(OnRequestFinishedDelegate callback, int tournament_id, int user_id, int bid_amount)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // The tournament id goes into the path and is also sent as tournament_id.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/tournament/enter-tournament/" + tournament_id), HTTPMethods.Post, callback);
        request.AddField("tournament_id", tournament_id.ToString());
        request.AddField("user_id", user_id.ToString());
        request.AddField("bid_amount", bid_amount.ToString());

        request.Credentials = cred;
        request.Send();
    }


    public void Tournament_GetList(OnRequestFinishedDelegate callback)
    {
        // /tournament/get-tournaments
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/tournament/get-tournaments"), callback);
        request.Credentials = cred;
        request.Send();
    }

    public void Tournament_GetOneInfoWithUSER(OnRequestFinishedDelegate callback, int userId)
    {
        // /tournament/get-user-tournament/
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/tournament/get-user-tournament/" + userId), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region Chat

    public void Chat_GetConversationInfo(OnRequestFinishedDelegate callback, int conversation_id, int user_id, int type, int room_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/chat/get-conversation-info/"+ conversation_id), HTTPMethods.Post, callback);
        // user_id is always sent. type and room_id are sent only when greater than -1, so callers
        // pass -1 to leave them out.
        request.AddField("user_id", user_id.ToString());
        if(type > -1)
            request.AddField("type", type.ToString());
        if (room_id > -1)
            request.AddField("room_id", room_id.ToString());

        request.Credentials = cred;
        request.Send();
    }

    //добавление чата
    public void Chat_AddConversation(OnRequestFinishedDelegate callback, int user_id, int receiver_user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/chat/add-conversation"), HTTPMethods.Post, callback);
        request.AddField("user_id", user_id.ToString());
        request.AddField("receiver_user_id", receiver_user_id.ToString());

        request.Credentials = cred;
        request.Send();
    }

    //отправка смс в чат
    public void Chat_AddMessage(OnRequestFinishedDelegate callback, int conversation_id, int user_id, string message,
        int type, int room_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/chat/add-message/"+ conversation_id), HTTPMethods.Post, callback);
        request.AddField("user_id", user_id.ToString());
        request.AddField("message", message);
        // Unlike Chat_GetConversationInfo, type and room_id are always sent, negative values
        // included.
        request.AddField("type", type.ToString());
        request.AddField("room_id", room_id.ToString());

        request.Credentials = cred;
        request.Send();
    }

    //получение списка диалогов
    public void GetConversationsList(OnRequestFinishedDelegate callback, int user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // GET request with the user id in the path.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/chat/get-conversation-list/"+ user_id), callback);
        request.Credentials = cred;
        request.Send();
    }

   

    #endregion

    #region payment
    //payment/create/{uid} + данные 
    public void Payment_Create(OnRequestFinishedDelegate callback, int operation_user_id, int operation_type, int operation_sum,
        int state = -1, string bitcoinWallet = "", string currency = "")
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // The path uid is read from the service locator's current user on each call, not from the
        // cached field or from operation_user_id, so it may be a different id from
        // operation_user_id.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/payment/create/"+ UBuild.ServiceLocator.GetInstance().user.uid), HTTPMethods.Post, callback);
        request.AddField("operation_user_id", operation_user_id.ToString());
        request.AddField("operation_type", operation_type.ToString());
        request.AddField("operation_sum", operation_sum.ToString());
        // state is sent only when greater than -1. currency and the wallet are sent only when not
        // empty.
        if(state > -1)
            request.AddField("state", state.ToString());
        if(currency != "")
            request.AddField("currency", currency);
        if(bitcoinWallet != "")
            request.AddField("service_info", bitcoinWallet);

        request.Credentials = cred;
        request.Send();
    }

    public void Payment_GetCurrency(OnRequestFinishedDelegate callback)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // GET request for the currency list, using the fixed segment all.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/payment/get-currency/all"), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region user connection
    //users/get-user-connections/{uid}/
    public void User_GetUserConnections(OnRequestFinishedDelegate callback)
    {
        // The connection type is fixed at 0, so uid 42 gives the path
        // /users/get-user-connections/42/0.
        int type = 0;
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-user-connections/"+ user.uid+"/"+type), callback);
        request.Credentials = cred;
        request.Send();
    }

    //users/set-user-connection/{uid} + post connected_user_id - добанить аккаунт в списке контактов 
    public void User_SetUserConnection(OnRequestFinishedDelegate callback, int type, int connected_user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // The owner id comes from the cached user, while the type and the other account go as form
        // fields.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/set-user-connection/" + user.uid), HTTPMethods.Post, callback);
        request.AddField("type", type.ToString());
        request.AddField("connected_user_id", connected_user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }

    //users/delete-user-connection/{uid} + post connected_user_id - удалить аккаунт из списка контактов
    public void User_DeleteUserConnection(OnRequestFinishedDelegate callback, int type, int connected_user_id)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Same fields as User_SetUserConnection, sent to the delete route.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/delete-user-connection/" + user.uid), HTTPMethods.Post, callback);
        request.AddField("type", type.ToString());
        request.AddField("connected_user_id", connected_user_id.ToString());
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region Game_RoomPlay
    public void Game_RoomPlay_CancelFight(OnRequestFinishedDelegate callback, int userId, int roomId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // roomId goes in the path, and only the user id is sent in the body.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/fight/play/"+ roomId + "/cancel_room"), HTTPMethods.Post, callback);
        request.AddField("user_id", userId.ToString());
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region user statistic
    public void GetUserStatistic(OnRequestFinishedDelegate callback, int userId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-user-statistics/"+ userId), callback);
        request.Credentials = cred;
        request.Send();
    }

    public void GetUserStatisticTopics(OnRequestFinishedDelegate callback, int userId)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-user-statistics-categories/" + userId), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region rates
    public void GetRates(OnRequestFinishedDelegate callback, string diapason)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // diapason is appended as is, so any slash inside it adds path segments.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-users-rates/"+ diapason), callback);
        request.Credentials = cred;
        request.Send();
    }

    public void GetWinRates(OnRequestFinishedDelegate callback, string diapason)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/get-users-winrates/" + diapason), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region nofications
    public void GetNotifications(OnRequestFinishedDelegate callback, int uid)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // Notifications are fetched from a chat route with the uid in the path.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/chat/get-notifications/" + uid), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion

    #region images

    public void UploadImage_unimgpicker(OnRequestFinishedDelegate callback, int userId, string path)
    {
        BestHTTP.Authentication.Credentials cred = new BestHTTP.Authentication.Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/upload-photo/"+ userId), HTTPMethods.Post, callback);
        request.Credentials = cred;
        // Multipart encoding lets the binary file and the text field travel in one body.
        request.FormUsage = HTTPFormUsage.Multipart;
        // Reads the whole file synchronously before sending, so a missing or unreadable path
        // throws here and no request goes out. The upload is named from the user id, so 42 gives
        // 42_avatar.jpg.
        request.AddBinaryData("avatar", System.IO.File.ReadAllBytes(path), userId + "_avatar.jpg");
        // The public field is the literal text "true".
        request.AddField("public", "true");
        request.Send();
    }

    public void DownloadImage(OnRequestFinishedDelegate callback, string url)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // url is a path relative to baseUrl, so "img/a.jpg" becomes baseUrl + "/img/a.jpg", and a
        // leading slash would give a double slash.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/"+ url), HTTPMethods.Get, callback);
        request.Credentials = cred;
        // With streaming on, the body reaches the callback in fragments of up to 1 MiB rather than
        // as one buffer. DisableCache makes every call download again.
        request.UseStreaming = true;
        request.StreamFragmentSize = 1 * 1024 * 1024; // 1 megabyte
        request.DisableCache = true;
        request.Send();
    }
    #endregion

    #region bonus
    public void SetBonus(OnRequestFinishedDelegate callback, int uid)
    {
        Credentials cred = new Credentials("YOUR_API_USER", "YOUR_API_PASSWORD");
        // GET request for the uid in the path, with no body.
        HTTPRequest request = new HTTPRequest(new Uri(baseUrl + "/users/set_bonus/"+ uid), callback);
        request.Credentials = cred;
        request.Send();
    }
    #endregion
}
