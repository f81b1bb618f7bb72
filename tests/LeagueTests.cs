/*
 * Drives the league and tournament pages end to end against a hosted game with a second peer. The
 * league test checks the participants, the league name, the timer and the bet overlay's first
 * three bid variants. It then expects a bid to join the peer's league room at that amount. The
 * tournament test enters a tournament and checks the participant line, the bank text and the
 * charge. It then filters rooms by minimum bid, creates a type 3 room and logs in again to see the
 * tournament image.
 */
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The league and the tournament.</summary>
    public class LeagueTests
    {
        /// <summary>
        /// The wait ends once the player's own name appears among the participants, so the league
        /// data has loaded before the text checks.
        /// </summary>
        [Fact]
        public void LeagueShowsItsClusterAndABidJoinsAnOpenLeagueRoom()
        {
            using var g = new Game();
            Peer boris = Peer.SignUp(g, "Борис");
            g.SignUp("Анна Петрова");
            g.Do("tap SideMenuPageButton[5].EnableLayerWithFastgameCheck League", "tap LeaguePage.Show");
            g.Until(() => g.Entries<FriendTemplate>(g.L.leaguePage.participaintsRoot).Any(p => p.friendName.text == "Анна Петрова"));
            Assert.Contains("Бронзовая лига", g.L.leaguePage.leagueNameFormat.text);
            Assert.StartsWith("До конца лиги осталось", g.L.leaguePage.endsTimer.text);
            Assert.True(g.L.leaguePage.startFight.interactable);

            g.Do("tap LeaguePage.OnStartFight");
            Assert.True(g.L.betOverlay.gameObject.activeSelf);
            // The overlay shows only the first three bid variants, in server order, as plain
            // numbers.
            int[] bids = g.L.leaguePage.info.LeagueBidVariants.Select(b => b.bid_amount).ToArray();
            Assert.Equal(bids.Take(3).Select(b => b.ToString()), g.L.betOverlay.bets.Select(t => t.text));

            // The peer opens a type 2 room at the second bid. Tapping bet index 1 is expected to
            // join that exact room, checked by its id.
            int room = boris.CreateRoom(bids[1], type: 2);
            g.Do("tap BetOverlay.OnBetClick 1");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info?.id == room);
        }

        [Fact]
        public void TournamentIsEnteredForItsCostAndListsItsRooms()
        {
            using var g = new Game();
            Peer boris = Peer.SignUp(g, "Борис");
            boris.Post("/tournament/enter-tournament/2", "user_id", boris.Uid);
            Peer anna = g.SignUp("Анна Петрова");
            g.Do("tap SideMenuPageButton[6].EnableLayerWithFastgameCheck Tournament", "tap TournamentPage.Show");
            g.Until(() => g.L.tournamentPage.enterToTournamentText.text.Contains("TS"));
            Assert.True(g.L.tournamentPage.enterToTournament.activeSelf);
            Assert.StartsWith("Окончание через", g.L.tournamentPage.tournamentTimer.text);

            g.Do("tap TournamentPage.EnterTournament");
            // The wait needs one user row and loaded tournament data. The participant line then
            // reports one participant in the top 100%, and the money no longer reads 1000, so the
            // entry cost was charged.
            g.Until(() => g.L.tournamentPage.usersRoot.childCount == 1 && g.L.tournamentPage.tournamentData != null);
            Assert.Equal("Всего 1 участник, вы входите в 100% лучших", g.L.tournamentPage.usersCountInfo.text);
            Assert.Contains("Нынешний банк", g.L.tournamentPage.tournamentTimer.text);
            Assert.NotEqual("1000", g.L.topMenu.money.text);
            Assert.False(g.L.tournamentPage.enterToTournamentText.gameObject.activeInHierarchy);

            // A room with a bid of 50 is listed, and raising the filter minimum to 60 must hide
            // it.
            int room = boris.CreateRoom(50, type: 3);
            g.Until(() => g.Entries<RoomTemplate>(g.L.tournamentPage.roomsRoot).Any(r => r.roomId == room));
            g.Do("type MinMax.min 60");
            Assert.Empty(g.Entries<RoomTemplate>(g.L.tournamentPage.roomsRoot));
            g.Do("tap TournamentPage.OnCreateRoomClick");
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info?.fight_type == 3);
            // After Start the player logs in by email and password, and the tournament image is
            // expected to resolve to tournament1 in the new session.
            g.Start();
            g.Do($"type Login.email {anna.Email}", "type Login.password secret", "tap Login.TryLogin");
            g.Until(() => g.L.tournamentPage.tournamentImage.image.sprite?.name == "tournament1");
        }
    }
}
