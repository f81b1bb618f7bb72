/*
 * These tests cover chat: the room chat during a game, the list of private conversations with
 * their history, and the unread counter. The signed-in player types and sends through UI commands,
 * while a second account writes straight to the server with Peer.Post. Each test waits until the
 * expected number of message objects is under a root, then compares their texts by side.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Chat: the room, private conversations, the unread counter.</summary>
    public class ChatTests
    {
        /// <summary>
        /// This picks the children whose name starts with the side prefix ("player" or "opponent"),
        /// keeping their order, and returns their ChatMessage texts. Every matching child is
        /// expected to carry a ChatMessage.
        /// </summary>
        private static string[] Messages(Transform root, string side) =>
            root.Cast<Transform>().Where(t => t.name.StartsWith(side)).Select(t => t.GetComponent<ChatMessage>().messageText.text).ToArray();

        [Fact]
        public void RoomChatShowsBothPlayersOnTheirSides()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            int room = g.JoinRoomOf(boris);
            // The room's conversation id is known only after joining, and the peer's message below
            // needs it in its path.
            g.Until(() => g.L.room.conversationId > 0);
            g.Do("type ChatPanel[0].textField Привет", "tap ChatPanel[0].SendMessageGame");
            // Type 1 together with the room id marks this as a room message; the private messages
            // further down use type 0 and room_id 0.
            boris.Post($"/chat/add-message/{g.L.room.conversationId}", "user_id", boris.Uid, "message", "Здравствуй", "type", 1, "room_id", room);
            Transform root = g.L.roomChatPanel.messagesRoot;
            g.Until(() => root.childCount == 2);
            Assert.Equal(new[] { "Привет" }, Messages(root, "player"));
            Assert.Equal(new[] { "Здравствуй" }, Messages(root, "opponent"));
        }

        [Fact]
        public void PrivateChatListsConversationsShowsHistoryAndNewMessages()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            // The peer opens a conversation with the signed-in uid, and the new id is read from
            // result.conversation.id in the reply.
            int conversation = (int)boris.Post("/chat/add-conversation", "user_id", boris.Uid, "receiver_user_id", g.User.uid)["result"]["conversation"]["id"];
            boris.Post($"/chat/add-message/{conversation}", "user_id", boris.Uid, "message", "Привет", "type", 0, "room_id", 0);
            // Side menu button 3 opens Chats, and Refresh reloads the list. Single then requires
            // exactly one dialog, the peer's, with its new-message indicator shown.
            g.Do("tap SideMenuPageButton[3].EnableLayerWithFastgameCheck Chats", "tap ChatPageList.Refresh");
            g.Until(() => g.Entries<ChatDialogTemplate>(g.L.chatPageList.dialogsRoot).Any(d => d.newMessageIndicator.activeSelf));
            Assert.Equal("Борис", g.Entries<ChatDialogTemplate>(g.L.chatPageList.dialogsRoot).Single().authorName.text);

            g.Do("tap ChatDialogTemplate[0].OnPointerClick");
            // Opening the dialog switches to the Chat layer, which must show the one earlier
            // message on the opponent side.
            g.Until(() => g.Layer == Layer.Chat && g.L.chatPage.messagesRoot.childCount == 1);
            Assert.Equal(new[] { "Привет" }, Messages(g.L.chatPage.messagesRoot, "opponent"));
            g.Do("type ChatPanel[0].textField Как дела?", "tap ChatPanel[0].SendMessagePrivate");
            boris.Post($"/chat/add-message/{conversation}", "user_id", boris.Uid, "message", "Хорошо", "type", 0, "room_id", 0);
            // Live messages are checked under the chat panel's own root, not under the chat page
            // root that held the history.
            Transform root = g.L.chatPage.chatPanel.messagesRoot;
            g.Until(() => root.childCount == 2);
            Assert.Equal(new[] { "Как дела?" }, Messages(root, "player"));
            Assert.Equal(new[] { "Хорошо" }, Messages(root, "opponent"));
        }

        [Fact]
        public void UnreadCounterFollowsNotificationsAndHidesAtNone()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            int conversation = (int)boris.Post("/chat/add-conversation", "user_id", boris.Uid, "receiver_user_id", g.User.uid)["result"]["conversation"]["id"];
            boris.Post($"/chat/add-message/{conversation}", "user_id", boris.Uid, "message", "Раз", "type", 0, "room_id", 0);
            boris.Post($"/chat/add-message/{conversation}", "user_id", boris.Uid, "message", "Два", "type", 0, "room_id", 0);
            // Two unread messages must show the counter with the text "2" while the player is
            // signed in.
            g.Until(() => g.L.dialogsCounter.gameObject.activeSelf && g.L.dialogsCounter.counterText.text == "2");

            // After a fresh start and a new sign-in, the counter must read 2 again.
            g.Start();
            g.Do($"type Login.email {anna.Email}", "type Login.password secret", "tap Login.TryLogin");
            g.Until(() => g.L.dialogsCounter.count == 2 && g.L.dialogsCounter.gameObject.activeSelf);
            // The test expects that fetching the conversation info for the player's uid clears the
            // unread messages, so that the next UpdateCounter hides the counter.
            anna.Post($"/chat/get-conversation-info/{conversation}", "user_id", g.User.uid);
            g.Do("tap NotificationsCounter.UpdateCounter");
            g.Until(() => !g.L.dialogsCounter.gameObject.activeSelf);
        }
    }
}
