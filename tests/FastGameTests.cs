/*
 * These tests follow the fast game from the list of open rooms through the lobby, topic choice,
 * rounds and round results to the end of the fight, plus leaving, an overdue room and a challenge.
 * The signed-in player is driven through UI commands and Game helpers, while Peer accounts act on
 * the server directly with CreateRoom, Join, ChooseTopic, Answer and Post. Many assertions check
 * money and balances to follow the bets.
 */
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The fast game.</summary>
    public class FastGameTests
    {
        /// <summary>
        /// This returns the list entry for the given room id, or null when there is none. Tests use
        /// it to see an entry appear or disappear.
        /// </summary>
        private static RoomTemplate Room(Game g, int id) =>
            g.L.fastgamePage.roomTemplateRoot.Cast<UnityEngine.Transform>().Select(t => t.GetComponent<RoomTemplate>()).FirstOrDefault(r => r != null && r.roomId == id);

        [Fact]
        public void GamesListShowsOthersRoomsAndFollowsTheServer()
        {
            using var g = new Game();
            Peer boris = Peer.SignUp(g, "Борис");
            int first = boris.CreateRoom(50);
            g.Start();
            // The room list is fetched before any sign-in: the test waits until the TestGetRooms
            // data holds exactly one room.
            g.Until(() => g.Component<TestGetRooms>().data?.result?.Length == 1);
            g.SignUp("Анна Петрова");
            g.Until(() => Room(g, first) != null);
            // The entry shows the owner's name, the bet of 50 and the owner's rating of 1000.
            Assert.Equal(("Борис", "50", "1000"), (Room(g, first).playerName.text, Room(g, first).bet.text, Room(g, first).rating.text));

            int second = boris.CreateRoom(70);
            g.Until(() => Room(g, second) != null);
            // Once a third account joins the first room, that entry must vanish while the second
            // room stays listed.
            Peer.SignUp(g, "Вера").Join(first);
            g.Until(() => Room(g, first) == null && Room(g, second) != null);
        }

        [Fact]
        public void BidFilterHidesEntriesOutsideTheRange()
        {
            using var g = new Game();
            Peer boris = Peer.SignUp(g, "Борис");
            int cheap = boris.CreateRoom(50);
            int dear = boris.CreateRoom(300);
            g.SignUp("Анна Петрова");
            g.Until(() => Room(g, cheap) != null && Room(g, dear) != null);
            // A minimum of 100 must hide the room with bet 50 and keep the one with bet 300.
            g.Do("type MinMax.min 100");
            Assert.Equal((false, true), (Room(g, cheap).gameObject.activeSelf, Room(g, dear).gameObject.activeSelf));
            g.Do("type MinMax.max 800");
            Assert.False(Room(g, dear).gameObject.activeSelf);
        }

        [Fact]
        public void CreatingAGameWaitsInTheLobbyWithTheBank()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            // A slider value of 5 gives a bank of "50" and lowers money from 1000 to 950, so the
            // bet is taken when the game is created.
            g.Do("type NewGamePage.betSlider 5", "tap NewGamePage.OnCreateClick");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info != null && g.L.topMenu.money.text == "950");
            Assert.Equal(("Анна Петрова", "50"), (g.L.lobbyPage.player.playerName.text, g.L.lobbyPage.bankAmount.text));
            Assert.True(g.L.lobbyPage.waiting.activeSelf);
            Assert.Equal(global::Room.State.WAITING_IN_LOBBY, g.L.room.state);
        }

        [Fact]
        public void JoiningAGameShowsBothPlayersAndCountsDown()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            g.JoinRoomOf(Peer.SignUp(g, "Борис"));
            g.Until(() => g.Layer == Layer.Lobby && g.L.lobbyPage.countdown.activeSelf);
            // With both players in the lobby, the bank reads "100"; the joiner's room is not its
            // own, so isMyRoom is false.
            Assert.Equal(("Анна Петрова", "Борис", "100"), (g.L.lobbyPage.player.playerName.text, g.L.lobbyPage.opponent.playerName.text, g.L.lobbyPage.bankAmount.text));
            Assert.False(g.L.room.isMyRoom);
            // After the room is reset, 2.5 seconds of frames must not move the layer away from
            // Lobby.
            g.L.ResetRoom();
            g.Wait(2.5f);
            Assert.Equal(Layer.Lobby, g.Layer);
        }

        [Fact]
        public void OwnersLobbyFillsInWhenTheOpponentJoinsThenOpensTheTopicChoice()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            g.OpenFightWith(Peer.SignUp(g, "Борис"));
            Assert.Equal(("Борис", "100"), (g.L.lobbyPage.opponent.playerName.text, g.L.lobbyPage.bankAmount.text));
            // The topic choice must offer at least four categories.
            Assert.True(g.L.categorySetPage.categorySetRoot.childCount >= 4);
            g.Until(() => g.L.room.conversationId > 0);
        }

        [Fact]
        public void TopicAndTwoBansStartTheRoundOnThatTopic()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            int room = g.OpenFightWith(boris);
            // The last two categories are recorded before g.ChooseTopic; the test expects those
            // two to be the bans.
            int[] banned = g.Entries<CategoryElement>(g.L.categorySetPage.categorySetRoot).TakeLast(2).Select(c => c.data.id).ToArray();
            g.ChooseTopic();
            Assert.All(g.L.roundPage.flow, flow => Assert.Equal(g.L.room.selectedSubcategoryId, flow.Question.topic_id));

            g.Answer(true);
            boris.Answer(room, false);
            g.Until(() => g.L.room.currentRound == 2);
            g.Wait(0.6f);
            // The peer asks the server for the categories of round 2, and none of the banned ids
            // may be among them.
            var categories = boris.Post($"/fight/play/{room}/start_select_topic", "rid", room, "user_id", boris.Uid)["result"].AsArray();
            Assert.DoesNotContain(categories, c => banned.Contains((int)c["id"]));
        }

        [Fact]
        public void RoundShowsQuestionsSendsSixAnswersAndMarksResults()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            int room = g.OpenFightWith(boris);
            g.ChooseTopic();
            Assert.Equal("Раунд 1", g.L.roundPage.roundNumber.text);
            Assert.Equal(g.L.roundPage.flow[0].Question.question_text, g.L.roundPage.question.text);
            // The fourth answer label shows Answers[3], so the labels map to answer indexes 0 to
            // 3.
            Assert.Equal(g.L.roundPage.flow[0].Question.Answers[3].answer_text, g.L.roundPage.answer4.text);
            Assert.Equal(("Анна Петрова", "Борис"), (g.L.playerAvatars.playerAvatar.playerName.text, g.L.playerAvatars.opponentAvatar.playerName.text));
            Assert.True(g.L.playerAvatars.opponentAvatar.playerName.gameObject.activeInHierarchy);
            g.Wait(1.2f);
            // After 1.2 seconds the timer must have dropped below 30.
            Assert.True(int.Parse(g.L.roundPage.timerText.text) < 30);

            g.Do("tap RoundPage.SendAnswer 0");
            // One tap shows the next question at once, without a frame being run.
            Assert.Equal(g.L.roundPage.flow[1].Question.question_text, g.L.roundPage.question.text);
            for (int i = 1; i < 7; i++) g.Do("tap RoundPage.SendAnswer 0");
            g.Until(() => g.L.playerAvatars.resultPlayerIndicators.All(q => q.image.sprite == q.win || q.image.sprite == q.lose));
            var flows = boris.Post($"/fight/get-flows-info/{room}", "room_id", room, "user_id", g.User.uid)["result"].AsArray();
            // The player taps seven times, but the server must hold exactly six answered flows; -1
            // marks a flow without an answer.
            Assert.Equal(6, flows.Count(f => (int)f["answer_id"] != -1));

            boris.Answer(room, false);
            g.Until(() => g.L.playerAvatars.resultOpponentIndicators.All(q => q.image.sprite == q.lose) || g.L.room.currentRound == 2);
        }

        [Fact]
        public void RoundResultsShowTheCellsAndScoreThenTheChooserGetsTheCategories()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            int room = g.JoinRoomOf(boris);
            boris.ChooseTopic(room);
            g.WaitForQuestions();
            g.Answer(true);
            boris.Answer(room, false);
            g.Until(() => g.Layer == Layer.RoundResults);
            // The player answered right and the peer wrong, so the score after round 1 is "1:0",
            // with all player cells won and all opponent cells lost.
            Assert.Equal("1:0", g.L.roundResultsPage.gameScore.text);
            Assert.All(g.L.roundResultsPage.firstRoundResultsPlayer, cell => Assert.Same(g.L.roundResultsPage.win, cell.sprite));
            Assert.All(g.L.roundResultsPage.firstRoundResultsOpponent, cell => Assert.Same(g.L.roundResultsPage.lose, cell.sprite));
            Assert.Contains("Раунд 2", g.L.endOfRoundPage.nextRoundAwait.text);
            // The round results must then lead to CategorySet with categories filled in, the
            // screen for choosing the next topic.
            g.Until(() => g.Layer == Layer.CategorySet && g.L.categorySetPage.categorySetRoot.childCount > 0);
        }

        [Fact]
        public void FightEndShowsTheWinnerRatingAndBalance()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = g.PlayFight(Peer.SignUp(g, "Борис"));
            // The fight ends 3:0. The winner's money goes from 1000 to 1050 and the peer's from
            // 1000 to 950, so the bet of 50 moves from loser to winner.
            Assert.Contains("3:0", g.L.gameoverPage.winnerName.text);
            Assert.Contains("побеждает Анна Петрова", g.L.gameoverPage.winnerName.text);
            Assert.StartsWith("Вы получили", g.L.gameoverPage.rateDelta.text);
            g.Until(() => g.L.topMenu.money.text == "1050");
            Assert.Equal(950, boris.Balance);
        }

        [Fact]
        public void LeavingAFightAsksAndGivesUpWhileTheOpponentSeesTheSurrender()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            g.OpenFightWith(boris);
            // Going to Profile and tapping the fast game button must return to the CategorySet
            // layer where the fight stood.
            g.Do("tap InterfaceManager.EnableLayer " + (int)Layer.Profile, "tap SideMenuPageButton[0].OnFastameClick");
            Assert.Equal(Layer.CategorySet, g.Layer);

            g.Do("tap SideMenuPageButton[2].EnableLayerWithFastgameCheck Friends");
            // Leaving for another page during a fight must first show the exit prompt. Answering
            // Yes opens Friends, clears the room and lets the opponent win, which the opponent's
            // balance of 1050 shows.
            Assert.True(g.L.yesNoExitFromBattleOverlay.gameObject.activeSelf);
            g.Do("tap YesNoExitFromBattleOverlay.Yes");
            Assert.Equal(Layer.Friends, g.Layer);
            Assert.Null(g.L.room.info);
            g.Until(() => boris.Balance == 1050, 5);

            Peer vera = Peer.SignUp(g, "Вера");
            int room = g.OpenFightWith(vera);
            // When the opponent cancels the room, the player must reach Gameover with the
            // surrender text naming that opponent.
            vera.Post($"/fight/play/{room}/cancel_room", "user_id", vera.Uid);
            g.Until(() => g.Layer == Layer.Gameover);
            Assert.Equal("Игрок Вера сдался", g.L.gameoverPage.winnerName.text);
        }

        [Fact]
        public void OverdueRoomSendsTheWaitingOwnerBackToTheList()
        {
            // An overdue time of "1" makes the waiting room run out quickly; the owner returns to
            // the list with no room, and money goes back to 1000.
            using var g = new Game(overdueSeconds: "1");
            g.SignUp("Анна Петрова");
            g.Do("tap NewGamePage.OnCreateClick");
            g.Until(() => g.Layer == Layer.Lobby);
            g.Until(() => g.Layer == Layer.Fastgame && g.L.room.info == null, 5);
            g.Until(() => g.L.topMenu.money.text == "1000");
        }

        [Fact]
        public void ChallengeShowsTheCounterAndThePromptYesJoinsNoDeclines()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            // A room created with the player's uid as invited counts as a challenge: the counter
            // shows "1" and the prompt names the challenger. Answering No must bring the peer's
            // balance back to 1000.
            int declined = boris.CreateRoom(50, invited: g.User.uid);
            g.Until(() => g.L.yesNoOverlay.gameObject.activeSelf && g.L.fastgameCounter.gameObject.activeSelf);
            Assert.Equal(("1", "Борис бросил вам вызов. Принять?"), (g.L.fastgameCounter.counterText.text, g.L.yesNoOverlay.text.text));
            g.Do("tap YesNoOverlay.No");
            g.Until(() => boris.Balance == 1000);

            int accepted = boris.CreateRoom(50, invited: g.User.uid);
            g.Until(() => g.L.yesNoOverlay.gameObject.activeSelf);
            // Meanwhile a third account joins a different room of the same peer; Yes must still
            // lead to the lobby of the invited room.
            Peer.SignUp(g, "Вера").Join(boris.CreateRoom(60));
            g.Wait(0.5f);
            g.Do("tap YesNoOverlay.Yes");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info?.id == accepted);
        }
    }
}
