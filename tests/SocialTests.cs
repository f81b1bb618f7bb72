/*
 * Drives a running game through UI taps and peer HTTP calls to check the friends list, the user
 * page and the ratings list. Each test builds a fresh Game, signs up the local user and one or
 * more peers, and creates connections from the first user. It then taps UI elements by path and
 * uses Until to wait for asynchronous server results before asserting on layers, texts and active
 * flags.
 */
using System.Linq;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>Friends, the user page, ratings.</summary>
    public class SocialTests
    {
        /// <summary>
        /// Rebuilds the row list on every call, so each assertion sees the rows present at that
        /// moment rather than a stale snapshot.
        /// </summary>
        private static FriendTemplate[] Rows(Game g) => g.Entries<FriendTemplate>(g.L.friendsPage.friendsRoot);

        [Fact]
        public void FriendsListMasksBlockedOnesAndSearchFindsUsers()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            Peer vera = Peer.SignUp(g, "Вера");
            // A connection type of 0 makes a friend and 1 makes a block, matching the mask checks
            // below.
            anna.Connect(boris, 0);
            anna.Connect(vera, 1);
            g.OpenFriends(2);
            Assert.False(Rows(g).Single(r => r.friendName.text == "Борис").blockMask.activeSelf);
            Assert.True(Rows(g).Single(r => r.friendName.text == "Вера").blockMask.activeSelf);

            g.Do("type FriendsPage.friendNameInput вер", "tap FriendsPage.OnFindFriend");
            // The search replaces the list with matches for the typed prefix. The single hit must
            // not be marked as already a friend, even though a block connection to that user
            // exists.
            g.Until(() => Rows(g).Length == 1 && Rows(g)[0].friendName.text == "Вера" && !Rows(g)[0].isAlreadyFriend);
        }

        [Fact]
        public void UserPageShowsTheUserAndItsButtonsAct()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            anna.Connect(boris, 0);
            g.OpenFriends(1);
            g.Do("tap FriendTemplate[0].OnPointerClick");
            // A new user is expected to start at rating 1000 in the first league.
            Assert.Equal((Layer.UserPage, "Борис", "1000", "Бронзовая лига"), (g.Layer, g.L.userPage.userName.text, g.L.userPage.rating.text, g.L.userPage.league.text));
            Assert.Equal((false, true), (g.L.userPage.addFriendButton.activeSelf, g.L.userPage.removeFriendButton.activeSelf));
            Assert.Same(g.L.userPage.vopros, g.L.userPage.avatarImage.image.texture);

            // Returns -1 when no connection to the second user exists, and Single throws if more
            // than one exists.
            int Connection() => anna.Get($"/users/get-user-connections/{anna.Uid}/0")["result"].AsArray()
                .Where(c => (int)c["connected_user_id"] == boris.Uid).Select(c => (int)c["connection_type"]).DefaultIfEmpty(-1).Single();
            // Block, Unblock and AddFriend run in sequence, each awaited until the server shows
            // type 1, no connection, then type 0.
            g.Do("tap UserPage.Block");
            g.Until(() => Connection() == 1);
            g.Do("tap UserPage.Unblock");
            g.Until(() => Connection() == -1);
            g.Do("tap UserPage.AddFriend");
            g.Until(() => Connection() == 0);
            g.Do("tap UserPage.ShowStatistic");
            g.Until(() => g.Layer == Layer.Statistic && g.L.statisticPage.statisticTemplatesRoot.childCount > 0);

            // Returns to the user page before the peer sends a message, so Write opens a chat that
            // already holds exactly one message.
            g.Do("tap InterfaceManager.EnableLayer " + (int)Layer.UserPage);
            boris.Post("/chat/add-message/" + (int)boris.Post("/chat/add-conversation", "user_id", boris.Uid, "receiver_user_id", anna.Uid)["result"]["conversation"]["id"],
                "user_id", boris.Uid, "message", "Привет", "type", 0, "room_id", 0);
            g.Do("tap UserPage.Write");
            g.Until(() => g.Layer == Layer.Chat && g.L.chatPage.messagesRoot.childCount == 1);
            Assert.Equal("Борис", g.L.chatPage.userName.text);
            g.Do("tap ChatMessage.onUserpicClick");
            Assert.Equal(Layer.UserPage, g.Layer);

            g.Do("tap UserPage.Challenge");
            // Cancelling the invite from the peer's side must close the room, return to the fast
            // game layer and restore the shown money to 1000.
            g.Until(() => g.Layer == Layer.Lobby && g.L.room.info != null);
            Assert.Equal(boris.Uid, g.L.room.info.invited_user_id);
            boris.Post($"/fight/play/{g.L.room.info.id}/cancel_room", "user_id", boris.Uid);
            g.Until(() => g.Layer == Layer.Fastgame && g.L.room.info == null && g.L.topMenu.money.text == "1000");
        }

        [Fact]
        public void RatingsListPlacesByRatingOrWinRateWithHighlights()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer.SignUp(g, "Борис");
            g.Do("tap SideMenuPageButton[4].EnableLayerWithFastgameCheck Ratings");
            // Opening ratings highlights only the middle range button.
            Assert.Equal(new[] { false, true, false }, g.L.ratingsPage.ratingsDiapasonHighlights.Select(h => h.activeSelf));
            g.Do("tap RatingsPage.Show 0_50");
            g.Until(() => g.Entries<FriendTemplate>(g.L.ratingsPage.usersRoot).Length == 2);
            g.Do("tap RatingsPage.SetRateType_Winrate", "tap RatingsPage.Show 0_1");
            g.Until(() => g.Entries<FriendTemplate>(g.L.ratingsPage.usersRoot).Length == 1);
            Assert.Equal((true, false), (g.L.ratingsPage.winrateHighlight.activeSelf, g.L.ratingsPage.ratingHighlight.activeSelf));
            // Highlighting moves to the first range button alone.
            g.Do("tap RatingsPage.HighlightDiapasonButton highlight0_50");
            Assert.Equal(new[] { true, false, false }, g.L.ratingsPage.ratingsDiapasonHighlights.Select(h => h.activeSelf));
        }
    }
}
