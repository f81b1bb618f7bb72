/*
 * Unit checks on single components built by Part, alongside hosted-game scenarios for branches and
 * error paths. The component tests pin round-winner scoring, the inclusive bid filter, answer
 * index bounds, statistic bar fill, payload rejection, the notification counter and the draw
 * screen. The hosted tests cover avatar retries and file names, which rooms the games list shows,
 * and ignoring events and chat from other rooms, users or conversations. They also cover server
 * errors on bids, friend search without results and inactive leagues.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Brareto.Scripts.DataTypes;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths the game rests on.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Each call makes a new GameObject named after the type, so every part is separate.
        /// </summary>
        private static T Part<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// Scores add up across calls on the same page. Equal results give both sides a point and
        /// show both images. Three right answers against two give the player a point, and two
        /// against three then give the opponent one, ending at 2 to 2.
        /// </summary>
        [Fact]
        public void RoundWinnerScoresForTheBetterSideAndForBothOnADraw()
        {
            RoundResultsPage page = Part<RoundResultsPage>();
            Image player = Part<Image>(), opponent = Part<Image>();
            bool[] three = { true, true, true, false, false, false }, two = { true, false, true, false, false, false };
            // A clone is passed so that the draw must come from equal contents, not from the same
            // array instance.
            page.SetWinner(player, opponent, three, (bool[])three.Clone());
            Assert.Equal((true, true, 1, 1), (player.gameObject.activeSelf, opponent.gameObject.activeSelf, page.playerWinScore, page.opponentWinScore));
            page.SetWinner(player, opponent, three, two);
            Assert.Equal((true, false, 2, 1), (player.gameObject.activeSelf, opponent.gameObject.activeSelf, page.playerWinScore, page.opponentWinScore));
            page.SetWinner(player, opponent, two, three);
            Assert.Equal((false, true, 2, 2), (player.gameObject.activeSelf, opponent.gameObject.activeSelf, page.playerWinScore, page.opponentWinScore));
        }

        [Fact]
        public void BidFilterBoundsAreInclusive()
        {
            RoomTemplate entry = Part<RoomTemplate>();
            entry.roomInfo = new RoomInfo { bid_amount = 100 };
            // A bid of 100 with min and max both 100 stays shown, while 101–200 and 0–99 hide it.
            // Both bounds are inclusive, and one step past either side excludes the room.
            entry.OnFilterUpdate(100, 100);
            Assert.True(entry.gameObject.activeSelf);
            entry.OnFilterUpdate(101, 200);
            Assert.False(entry.gameObject.activeSelf);
            entry.OnFilterUpdate(0, 99);
            Assert.False(entry.gameObject.activeSelf);
        }

        [Fact]
        public void AnswerExistsOnlyInsideTheAnswers()
        {
            var question = new Question { Answers = new[] { new Answer { answer_text = "а" }, new Answer { answer_text = "б" }, new Answer { answer_text = "в" } } };
            // Indices -1 and 3 fall outside a three-answer list. AnswerText returns an empty
            // string out of range instead of throwing, and a question without answers has no index
            // 0.
            Assert.Equal(new[] { false, true, true, false }, new[] { -1, 0, 2, 3 }.Select(question.AnswerExists));
            Assert.Equal(("в", ""), (question.AnswerText(2), question.AnswerText(3)));
            Assert.False(new Question().AnswerExists(0));
        }

        [Fact]
        public void StatisticRowsFillTheirBarsByPercentAndRightAnswers()
        {
            StatisticTemplate row = Part<StatisticTemplate>();
            row.statisticName = Part<Text>();
            row.valueText = Part<Text>();
            row.valueBarGameobj = new GameObject("bar");
            row.valueBar = Part<Image>();
            row.isPercentValue = true;
            // A value of 40 shows as 40% and fills 0.4 of the bar, so percent values are divided
            // by 100.
            row.Initialize(new UserStatisticData { statistic_value = 40, UserStatType = new UserStatType { statistic_name = "Побед" } });
            Assert.Equal(("40%", 0.4f), (row.valueText.text, row.valueBar.fillAmount));
            // Topic rows use right answers over right plus wrong: 3 of 4 gives 75% and 0.75.
            row.Initialize(new UserStatisticTopicData { category_name = "История", total_right_answers = 3, total_wrong_answers = 1 });
            Assert.Equal(("75%", 0.75f), (row.valueText.text, row.valueBar.fillAmount));
            // With no answers at all the row shows 100% rather than dividing by zero.
            row.Initialize(new UserStatisticTopicData { category_name = "История", total_right_answers = 0, total_wrong_answers = 0 });
            Assert.Equal("100%", row.valueText.text);
        }

        [Fact]
        public void ServerEventHandlerDropsInvalidPayloads()
        {
            // Nine events feed one counter. Negative ids, a negative round and empty objects must
            // raise none of them.
            ServerEventHandler events = FrameTests.Handler();
            int raised = 0;
            events.onRoomCreated += e => raised++;
            events.onRoomOverdue += e => raised++;
            events.onRoomRoundStarted += e => raised++;
            events.onRoomRoundFinished += e => raised++;
            events.onRoomNextRound += e => raised++;
            events.onRoomFightFinished += e => raised++;
            events.onUserChangeBalance += e => raised++;
            events.onChatMessage += e => raised++;
            events.onFightCanceled += e => raised++;
            FrameTests.Raise(events, "OnRoomCreated", "{\"data\":{\"room_id\":-1,\"fight_type\":-1}}");
            FrameTests.Raise(events, "OnRoomOverdue", "{\"data\":{\"room_id\":-1}}");
            FrameTests.Raise(events, "OnRoomRoundStarted", "{\"data\":{\"room_id\":3,\"current_round\":-1}}");
            foreach (string channel in new[] { "OnRoomRoundFinished", "OnRoomNextRound", "OnRoomFightFinished", "OnUserChangeBalance", "OnChatMessage", "OnFightCanceled" })
                FrameTests.Raise(events, channel, "{}");
            Assert.Equal(0, raised);
            // A valid room id with fight_type -1 does raise, so OnRoomCreated rejects by room id
            // and not by fight type.
            FrameTests.Raise(events, "OnRoomCreated", "{\"data\":{\"room_id\":5,\"fight_type\":-1}}");
            Assert.Equal(1, raised);
        }

        [Fact]
        public void NotificationsCounterHidesAtZero()
        {
            NotificationsCounter counter = Part<NotificationsCounter>();
            counter.counterText = Part<Text>();
            // Counting 2, 1, 0 hides the counter at zero. One increment shows it again, and
            // SetCounter(0) hides it directly.
            counter.SetCounter(2);
            Assert.Equal((true, "2"), (counter.gameObject.activeSelf, counter.counterText.text));
            counter.DecrementCounter();
            counter.DecrementCounter();
            Assert.Equal((false, 0), (counter.gameObject.activeSelf, counter.count));
            counter.IncrementCounter();
            Assert.True(counter.gameObject.activeSelf);
            counter.SetCounter(0);
            Assert.False(counter.gameObject.activeSelf);
        }

        [Fact]
        public void AvatarDownloadIsRetriedThenShowsThePlaceholderAndKeepsNamesInsideTheDataFolder()
        {
            using var g = new Game();
            AvatarImage avatar = g.L.userPage.avatarImage;
            // With requests sent to this local port, downloads are expected to fail and fall back
            // to the placeholder.
            g.L.serverRequestManager.baseUrl = "http://127.0.0.1:9";
            // A cached file named by uid and the path's last segment is put in the data folder.
            // Showing a path with parent segments reads that file, so only the final name is used.
            File.WriteAllBytes(Path.Combine(g.DataPath, "3_avatar_outside.png"), new byte[] { 7 });
            avatar.Show("x/../../../outside.png", 3);
            Assert.Equal(new byte[] { 7 }, ((Texture2D)avatar.image.texture).data);
            var log = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(log);
            try
            {
                avatar.Show("uploads/3_avatar.jpg", 3);
                g.Until(() => avatar.image.texture == avatar.vopros);
            }
            finally
            {
                Console.SetError(console);
            }
            // One Show is expected to log four request attempts before the placeholder texture
            // appears.
            Assert.Equal(4, log.ToString().Split("Request to http://127.0.0.1:9/").Length - 1);
        }

        [Fact]
        public void GamesListLeavesOutOwnRoomsAndRoomsInvitedForOthers()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис"), vera = Peer.SignUp(g, "Вера");
            boris.CreateRoom(50, invited: vera.Uid);
            // Of the three peer rooms, only the one invited for this player should appear, and as
            // an invited-room template.
            int forMe = boris.CreateRoom(60, invited: g.User.uid);
            g.Do("tap NewGamePage.OnCreateClick");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info != null);
            // This room arrives while the player is in the lobby, which checks that later rooms
            // are filtered too.
            boris.CreateRoom(70, invited: vera.Uid);
            g.Wait(0.5f);
            g.Do("tap SideMenuPageButton[0].EnableLayerWithFastgameCheck Fastgame");
            g.Wait(1);
            RoomTemplate entry = g.Entries<RoomTemplate>(g.L.fastgamePage.roomTemplateRoot).Single();
            Assert.Equal((forMe, "invitedRoomTemplatePrefab(Clone)"), (entry.roomId, entry.name));
        }

        [Fact]
        public void AnotherRoomsEventsLeaveThePlayerWhereTheyAre()
        {
            // An overdue time of one second lets the peer's room expire within the five-second
            // wait.
            using var g = new Game(overdueSeconds: "1");
            g.SignUp("Анна Петрова");
            int room = Peer.SignUp(g, "Борис").CreateRoom(50);
            g.Until(() => g.L.fastgamePage.roomTemplateRoot.childCount > 0);
            g.Do("tap SideMenuPageButton[1].EnableLayerWithFastgameCheck Profile");
            g.Until(() => g.L.fastgamePage.roomTemplateRoot.childCount == 0, 5);
            Assert.Equal(Layer.Profile, g.Layer);

            // Events that name the expired room must neither move the player off Profile nor set a
            // current room.
            foreach (string channel in new[] { "OnRoomUserJoined", "OnRoomRoundStarted", "OnRoomRoundFinished", "OnRoomNextRound", "OnRoomFightFinished" })
                FrameTests.Raise(g.L.serverEventHandler, channel, $"{{\"data\":{{\"room_id\":{room},\"user_joined\":1,\"current_round\":1,\"winner_id\":1}}}}");
            Assert.Equal((Layer.Profile, null), (g.Layer, g.L.room.info));
        }

        [Fact]
        public void ThePlayerWhoDoesNotChooseGetsNoCategories()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            int room = g.JoinRoomOf(Peer.SignUp(g, "Борис"));
            g.Until(() => g.Layer == Layer.CategorySet);
            // Selecting topics for the player who does not choose must leave the category list
            // empty and the room state other than CHOOSE_TOPICS.
            g.L.serverRequestManager.Game_SelectTopic(g.L.categorySetPage.StartSelectTopic, room, g.User.uid);
            g.Wait(0.5f);
            Assert.Equal(0, g.L.categorySetPage.categorySetRoot.childCount);
            Assert.NotEqual(global::Room.State.CHOOSE_TOPICS, g.L.room.state);
        }

        [Fact]
        public void BidAboveTheBalanceShowsTheServersError()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            // The bids that follow are expected to exceed the balance after this operation of 900.
            // Creating and joining must both fail with the server's message and leave the player
            // on Fastgame without a room.
            anna.Post($"/payment/create/{anna.Uid}", "operation_user_id", anna.Uid, "operation_type", 1, "operation_sum", 900);
            g.Do("type NewGamePage.betSlider 50", "tap NewGamePage.OnCreateClick");
            g.Until(() => g.L.notificationOverlay.gameObject.activeSelf);
            Assert.NotEmpty(g.L.notificationOverlay.text.text);
            Assert.Equal((Layer.Fastgame, null), (g.Layer, g.L.room.info));

            g.L.notificationOverlay.gameObject.SetActive(false);
            Peer.SignUp(g, "Борис").CreateRoom(500);
            g.Until(() => g.L.fastgamePage.roomTemplateRoot.childCount > 0);
            g.Do("tap RoomTemplate[0].OnPointerClick");
            g.Until(() => g.L.notificationOverlay.gameObject.activeSelf);
            Assert.Equal((Layer.Fastgame, null), (g.Layer, g.L.room.info));
        }

        [Fact]
        public void MessagesOfAnotherRoomOrConversationAreNotShown()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис"), vera = Peer.SignUp(g, "Вера");
            int room = g.JoinRoomOf(boris);
            g.Until(() => g.L.room.conversationId > 0);
            // This conversation is between the two peers only. A message in it with another room
            // id must not reach the room chat.
            int other = (int)vera.Post("/chat/add-conversation", "user_id", vera.Uid, "receiver_user_id", boris.Uid)["result"]["conversation"]["id"];
            vera.Post($"/chat/add-message/{other}", "user_id", vera.Uid, "message", "Чужое", "type", 1, "room_id", room + 100);
            g.L.chatPage.Show(new UserInfo { id = boris.Uid, uid = boris.Uid, name = "Борис", league_id = 0 });
            g.Until(() => g.L.chatPage.conversationId > 0);
            vera.Post($"/chat/add-message/{other}", "user_id", vera.Uid, "message", "Чужое", "type", 0, "room_id", 0);
            boris.Post($"/chat/add-message/{g.L.chatPage.conversationId}", "user_id", boris.Uid, "message", "Своё", "type", 0, "room_id", 0);
            g.Until(() => g.L.chatPage.chatPanel.messagesRoot.childCount == 1);
            // The extra wait gives any misrouted message time to arrive before the room chat is
            // counted.
            g.Wait(0.3f);
            Assert.Equal(0, g.L.roomChatPanel.messagesRoot.childCount);
            Assert.Equal("Своё", g.L.chatPage.chatPanel.messagesRoot.GetChild(0).GetComponent<ChatMessage>().messageText.text);
        }

        [Fact]
        public void BalanceEventsOfAnotherUserChangeNothing()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис"), vera = Peer.SignUp(g, "Вера");
            // Money moves between two peers only. Once the receiver's balance is 1250, the
            // player's top menu, slider maximum and finance text must still show 1000.
            boris.Post($"/payment/create/{boris.Uid}", "operation_user_id", vera.Uid, "operation_type", 2, "operation_sum", 250);
            g.Until(() => vera.Balance == 1250);
            g.Wait(0.3f);
            Assert.Equal(("1000", 1000f), (g.L.topMenu.money.text, g.L.cashio.slider.maxValue));
            Assert.Contains("1000", g.L.financePage.infoText.text);
        }

        [Fact]
        public void FriendSearchDoesNothingWhenEmptyAndKeepsTheListWithoutResults()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            anna.Connect(boris, 0);
            g.OpenFriends(1);
            // An empty search, then a name with no match; both must leave the one existing friend
            // listed.
            g.Do("tap FriendsPage.OnFindFriend", "type FriendsPage.friendNameInput Никого", "tap FriendsPage.OnFindFriend");
            g.Wait(0.5f);
            Assert.Equal("Борис", g.Entries<FriendTemplate>(g.L.friendsPage.friendsRoot).Single().friendName.text);
        }

        [Fact]
        public void InactiveLeagueDisablesTheFightAndNoOpenRoomCreatesOne()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            // Status 1 is expected to disable the fight button and show the offline marker. The
            // Show tap reloads the league, after which choosing bet 0 with no open room creates a
            // room of fight type 2.
            g.L.leaguePage.Show(new LeagueInfoData { status = 1, league_name = "Бронзовая лига" });
            Assert.Equal((false, true), (g.L.leaguePage.startFight.interactable, g.L.leaguePage.offline.gameObject.activeSelf));

            g.Do("tap LeaguePage.Show");
            g.Until(() => g.L.leaguePage.startFight.interactable);
            g.Do("tap LeaguePage.OnStartFight", "tap BetOverlay.OnBetClick 0");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info?.fight_type == 2);
        }

        [Fact]
        public void DrawIsShownWithoutAWinner()
        {
            using var g = new Game();
            g.L.room.info = new RoomInfo { id = 5 };
            g.L.room.player = new Player { id = 1, name = "Анна" };
            g.L.room.opponent = new Player { id = 2, name = "Борис" };
            // winner_id 0 with win_type 1 must switch to Gameover and show the draw text instead
            // of a player's name.
            g.L.gameoverPage.OnGameover(new FightFinishedData { room_id = 5, win_type = 1, winner_id = 0, rate_delta = 0 });
            Assert.Equal((Layer.Gameover, "Ничья"), (g.Layer, g.L.gameoverPage.winnerName.text));
        }
    }
}
