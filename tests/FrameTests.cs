/*
 * Checks the game's UI frame and how server events are dispatched. One test signs a player up in a
 * hosted Game and switches layers through page buttons. It checks which layer objects, highlights,
 * animator triggers and texts follow, then destroys the event handler's object and expects the
 * socket to close. The other test feeds one packet to each server channel of a detached
 * ServerEventHandler. It expects every subscribed event to fire in order with the right parsed
 * field. RulesTests reuses Handler and Raise to send payloads without a live socket.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Brareto.Scripts.DataTypes;
using BestHTTP.SocketIO;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The frame of the game and the server events.</summary>
    public class FrameTests
    {
        /// <summary>
        /// Declining the category confirmation should land on CategorySet, with the Fastgame layer
        /// object switched off and the CategorySet object switched on.
        /// </summary>
        [Fact]
        public void PagesSwitchLayersAndTheFrameShowsWhatItIsTold()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            g.Do("tap ConfirmCategoryPage.SetNo");
            Assert.Equal(Layer.CategorySet, g.Layer);
            Assert.Equal(new[] { false, true }, new[] { g.Scene.LayerObject(Layer.Fastgame).activeSelf, g.Scene.LayerObject(Layer.CategorySet).activeSelf });
            g.Do("tap UIManagerEventHelper[0].EnableLayer");
            // Page button index 4 opens Ratings. The wait needs both the layer change and an empty
            // users root, so the assertions run only after the ratings page has settled.
            g.Do("tap SideMenuPageButton[4].EnableLayerWithFastgameCheck Ratings");
            g.Until(() => g.L.ratingsPage.usersRoot.childCount == 0 && g.Layer == Layer.Ratings);
            // Only the pressed button's highlight may be on. Button 0 is checked to show that the
            // earlier highlight was cleared.
            Assert.True(g.L.sidebar.pageButtons[4].highlight.activeSelf);
            Assert.False(g.L.sidebar.pageButtons[0].highlight.activeSelf);

            // Show and Hide must reach the sidebar animator as two triggers in that order. The
            // TopMenu arguments set the menu button visible, the back button hidden and the name
            // text, all checked as one tuple.
            g.Do("tap Sidebar.Show", "tap Sidebar.Hide", "tap TopMenu.Show true false Друзья");
            Assert.Equal(new List<string> { "Show", "Hide" }, g.L.sidebar.animator.triggers);
            Assert.Equal((true, false, "Друзья"), (g.L.topMenu.menuButton.activeSelf, g.L.topMenu.backButton.activeSelf, g.L.topMenu.nameIndicator.text));
            g.Do("tap NotificationOverlay.Show Готово");
            Assert.True(g.L.notificationOverlay.gameObject.activeSelf);
            // The show dump must hold the overlay text's path and value, so the text reaches the
            // visible widget and not just the field.
            Assert.Contains("NotificationOverlay/text: Готово", g.Do("show"));

            // The layer is passed as its integer value. A bet slider value of 7 is expected to
            // read as 70 TS, a factor of ten.
            g.Do("tap InterfaceManager.EnableLayer " + (int)Layer.Fastgame, "type NewGamePage.betSlider 7");
            Assert.Equal("70 TS", g.L.newGamePage.betSlider.GetComponent<SliderValueChanger>().text.text);
            // The league image starts on league1, and Refresh(3) swaps the sprite to league3, so
            // the sprite name follows the number passed in.
            Assert.Equal("league1", g.L.profile.leagueImage.image.sprite.name);
            g.L.profile.leagueImage.Refresh(3);
            Assert.Equal("league3", g.L.profile.leagueImage.image.sprite.name);

            // Destroying the handler's GameObject and waiting a tenth of a second is expected to
            // leave the socket Closed, so the handler's teardown ends the connection.
            UnityEngine.Object.Destroy(g.L.serverEventHandler.gameObject);
            g.Wait(0.1f);
            Assert.Equal(SocketManager.States.Closed, g.Socket().State);
        }

        [Fact]
        public void EachServerChannelIsParsedAndRaised()
        {
            // A detached handler receives packets only through Raise, so no live connection can
            // add events.
            ServerEventHandler events = Handler();
            var raised = new List<string>();
            // Each subscriber records a channel keyword plus one field from the parsed argument.
            // The final list thus proves both that the event fired and that the JSON reached the
            // right field.
            events.onRoomCreated += e => raised.Add("created " + e.data.room_id + " " + e.data.fight_type);
            events.onRoomOverdue += e => raised.Add("overdue " + e.data.room_id);
            events.onRoomUserJoined += e => raised.Add("joined " + e.data.user_joined);
            events.onRoomRoundStarted += e => raised.Add("started " + e.data.current_round);
            events.onRoomUpdateFlow += e => raised.Add("flow " + e.fight_flow.question_id);
            events.onRoomRoundFinished += e => raised.Add("finished " + e.win_type);
            events.onRoomNextRound += e => raised.Add("next " + e.room_id);
            events.onRoomFightFinished += e => raised.Add("fight " + e.rate_delta);
            events.onRoomFightFinishedRate += e => raised.Add("rate " + e.data.fightFinishedData.winner_id);
            events.onUserChangeBalance += e => raised.Add("balance " + e.balance);
            events.onChatMessage += e => raised.Add("chat " + e.message.body);
            events.onUserBalanceIncreased += e => raised.Add("increased " + e.data.increasedBalanceData.add_sum);
            events.onFightRequest += e => raised.Add("request " + e.data.message.room_id);
            events.onFightCanceled += e => raised.Add("canceled " + e.canceled_user_id);
            events.onChatNotification += e => raised.Add("notification " + e.count_new_messages);
            // Each payload is wrapped as a data object before raising. Subscribers that read
            // e.data versus fields directly show which events expose the wrapper and which unwrap
            // it.
            foreach (var (channel, data) in new[]
            {
                ("OnRoomCreated", "{\"room_id\":7,\"fight_type\":1}"), ("OnRoomOverdue", "{\"room_id\":7}"),
                ("OnRoomUserJoined", "{\"room_id\":7,\"user_joined\":3}"), ("OnRoomRoundStarted", "{\"room_id\":7,\"current_round\":2}"),
                ("OnRoomUpdateFlow", "{\"room_id\":7,\"fight_flow\":{\"question_id\":11},\"answerer_user_id\":3}"),
                ("OnRoomRoundFinished", "{\"room_id\":7,\"win_type\":\"0\"}"), ("OnRoomNextRound", "{\"room_id\":7}"),
                ("OnRoomFightFinished", "{\"room_id\":7,\"rate_delta\":-10}"), ("OnRoomFightFinishedRate", "{\"fightFinishedData\":{\"winner_id\":3}}"),
                ("OnUserChangeBalance", "{\"user_id\":3,\"balance\":5}"), ("OnChatMessage", "{\"message\":{\"body\":\"Привет\",\"User\":{}}}"),
                ("OnUserBalanceIncreased", "{\"increasedBalanceData\":{\"add_sum\":9}}"), ("OnFightRequest", "{\"message\":{\"user_id\":3,\"room_id\":7}}"),
                ("OnFightCanceled", "{\"room_id\":7,\"canceled_user_id\":3}"), ("OnChatNotification", "{\"user_id\":3,\"count_new_messages\":4}"),
            })
                Raise(events, channel, "{\"data\":" + data + "}");
            // The order matches the array, so each event is raised synchronously inside Raise. A
            // win_type sent as the string "0" comes out as 0.
            Assert.Equal(new List<string> { "created 7 1", "overdue 7", "joined 3", "started 2", "flow 11", "finished 0", "next 7", "fight -10",
                "rate 3", "balance 5", "chat Привет", "increased 9", "request 7", "canceled 3", "notification 4" }, raised);
        }

        /// <summary>A handler of its own, on an inactive object, so it never connects.</summary>
        public static ServerEventHandler Handler()
        {
            // The object is deactivated before the component is added. Adding it to an active
            // object would let the component start up right away.
            var holder = new GameObject("events");
            holder.SetActive(false);
            return holder.AddComponent<ServerEventHandler>();
        }

        /// <summary>Hands a packet to one of the handler's channels as the socket does.</summary>
        public static void Raise(ServerEventHandler events, string channel, string argument)
        {
            // Channels are private instance methods found by name, so channel strings must match
            // method names exactly. An unknown name yields null, and Invoke then throws a
            // NullReferenceException.
            MethodInfo handler = typeof(ServerEventHandler).GetMethod(channel, BindingFlags.NonPublic | BindingFlags.Instance);
            // The arguments mimic the socket callback: a null socket, a Packet whose JSON array
            // holds an event name followed by the argument, and an empty argument array. The
            // handler therefore sees the data only through the packet.
            handler.Invoke(events, new object[] { null, new Packet("[\"event\"," + argument + "]"), Array.Empty<object>() });
        }
    }
}
