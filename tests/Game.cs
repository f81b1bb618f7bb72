/*
 * Runs one game client end to end for tests. Game picks a free loopback port, starts the node
 * script stubs/server/server.js on it with short round and overdue timings, then builds and starts
 * the host scene and blocks until its Socket.IO connection is open. Test steps go through Do,
 * which runs typed commands through Commands and advances one engine frame after each, and through
 * Until and Wait, which run engine frames until a condition holds or time passes. Peer plays the
 * other side by posting forms straight to the same server, so the fight helpers interleave the
 * player's taps with Peer calls. Parallel runs are off because the Engine calls are static and
 * QUIZ_DATA_PATH is a process-wide environment variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using BestHTTP.SocketIO;
using Host;
using UBuild;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One game as the host starts it (Host's scene, typed taps), against a server stand-in of its
    /// own on a free port with short timings.
    /// </summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test binaries to the folder holding QuizDuel.slnx; the
        /// server script path and its working directory are relative to it.
        /// </summary>
        public static readonly string Repo = FindRepo();

        private readonly Process server;
        public readonly string Address;
        /// <summary>
        /// A new directory name for each Game, handed to the scene through QUIZ_DATA_PATH in Start
        /// and deleted in Dispose.
        /// </summary>
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "quiz-test-" + Guid.NewGuid().ToString("N"));
        public Scene Scene;
        public Commands Commands;

        public ServiceLocator L => Scene.Locator;
        public User User => L.user;
        /// <summary>
        /// currentLayer is cast as is, so the -1 it holds before any layer is enabled reads as an
        /// unnamed Layer value.
        /// </summary>
        public Layer Layer => (Layer)L.interfaceManager.currentLayer;

        public Game(string overdueSeconds = "30")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the OS pick a free port; the listener is stopped so the server can bind
            // that port itself.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("node", $"stubs/server/server.js {port}")
            {
                WorkingDirectory = Repo,
                RedirectStandardOutput = true,
                Environment = { ["ROUND_DELAY_SECONDS"] = "0.3", ["ROOM_OVERDUE_SECONDS"] = overdueSeconds },
            };
            server = Process.Start(start);
            // The first line the server writes is taken as its sign that it is listening; the text
            // itself is not checked.
            var listening = server.StandardOutput.ReadLineAsync();
            Assert.True(listening.Wait(15000), "the server stand-in did not start");
            Address = "http://127.0.0.1:" + port;
            Start();
        }

        /// <summary>Starts the scene anew, as the next start of the app on the same device.</summary>
        public void Start()
        {
            // On a restart, the previous scene's socket is closed before a new Scene replaces it.
            if (Scene != null) Socket().Close();
            Environment.SetEnvironmentVariable("QUIZ_DATA_PATH", DataPath);
            Engine.Start();
            Scene = new Scene(Address);
            Scene.Locator.lobbyPage.timer = 2;
            Scene.Start();
            Commands = new Commands(Scene);
            // Start returns only once the socket is open; Until runs frames while waiting, so
            // connection events posted to the main thread are handled.
            Until(() => Socket() != null && Socket().State == SocketManager.States.Open);
        }

        /// <summary>
        /// Reads the private socketManager field of ServerEventHandler by reflection; it can be
        /// null before the handler creates it, which is why Start checks for null first.
        /// </summary>
        public SocketManager Socket() => (SocketManager)typeof(ServerEventHandler)
            .GetField("socketManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(L.serverEventHandler);

        /// <summary>Runs typed taps as the host does; returns what the last one printed.</summary>
        public string Do(params string[] lines)
        {
            string output = "";
            foreach (string line in lines)
            {
                output = Commands.Run(line);
                // Output starting with "no " or "unknown" counts as a command that failed, and the
                // test fails with that text.
                Assert.False(output.StartsWith("no ") || output.StartsWith("unknown"), output);
                // One frame after each command, as in the host loop, so each tap's effects land
                // before the next command runs.
                Engine.Frame();
            }
            return output;
        }

        public void Until(Func<bool> condition, float seconds = 10)
        {
            // RunUntil returns false when the seconds run out, and the test then fails.
            Assert.True(Engine.RunUntil(condition, seconds), "timed out waiting");
        }

        public void Wait(float seconds) => Engine.Run(seconds);

        /// <summary>Signs a new player up through the register page.</summary>
        public Peer SignUp(string name)
        {
            // A random unique email, so repeated sign-ups against the same server never collide.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            Do($"type RegisterPage.playerName {name}", $"type RegisterPage.email {email}", "type RegisterPage.password secret", "tap RegisterPage.TrySignUp");
            // Sign-up counts as done only when the uid is positive, the name matches and the
            // Fastgame layer is shown.
            Until(() => User.uid > 0 && User.userName == name && Layer == Layer.Fastgame);
            return new Peer(Address, User.uid, name, email);
        }

        /// <summary>The peer opens a game with a bid of 50 TS and the player joins it from the games list.</summary>
        public int JoinRoomOf(Peer peer)
        {
            int room = peer.CreateRoom(50);
            Until(() => L.fastgamePage.roomTemplateRoot.childCount > 0);
            // Taps the first row of the games list, so the peer's room must be the first row
            // listed.
            Do("tap RoomTemplate[0].OnPointerClick");
            Until(() => L.room.info != null);
            return room;
        }

        /// <summary>Opens a game with a bid of 50 TS that the peer joins; the player waits in the topic choice.</summary>
        public int OpenFightWith(Peer peer)
        {
            Do("type NewGamePage.betSlider 5", "tap NewGamePage.OnCreateClick");
            Until(() => L.room.info != null && L.room.isMyRoom);
            // The room id is read from the player's own room before the peer joins it.
            int room = L.room.info.id;
            peer.Join(room);
            // ChooseTopic taps category rows by index, so this waits until they have been built.
            Until(() => Layer == Layer.CategorySet && L.categorySetPage.categorySetRoot.childCount > 0);
            return room;
        }

        /// <summary>Chooses the first topic of the first category and bans the last two, by taps.</summary>
        public void ChooseTopic()
        {
            // With count categories the taps choose row 0 and its first topic, then ban rows
            // count-2 and count-1, each confirmed; for example, with 6 categories rows 4 and 5 are
            // banned.
            int count = L.categorySetPage.data.Length;
            Do("tap CategoryElement[0].OnPointerClick", "tap SubcategoryElement[0].Click",
                $"tap CategoryElement[{count - 2}].OnPointerClick", "tap ConfirmCategoryPage.SetYes",
                $"tap CategoryElement[{count - 1}].OnPointerClick", "tap ConfirmCategoryPage.SetYes");
            WaitForQuestions();
        }

        public void WaitForQuestions() => Until(() => Layer == Layer.Round && L.roundPage.flow != null);

        /// <summary>Answers the six questions on screen by taps, all right or all wrong.</summary>
        public void Answer(bool right)
        {
            for (int i = 0; i < 6; i++)
            {
                var answers = L.roundPage.flow[i].Question.Answers;
                // Sends the index of the first answer whose is_right equals right; when no answer
                // matches, FindIndex gives -1, which is sent as is.
                Do("tap RoundPage.SendAnswer " + Array.FindIndex(answers, a => a.is_right == right));
            }
        }

        /// <summary>Plays a whole fight that the player opened: the player wins every round.</summary>
        public Peer PlayFight(Peer peer)
        {
            int room = OpenFightWith(peer);
            for (int round = 1; round <= 3; round++)
            {
                // The player chooses the topic in rounds 1 and 3 by taps, and the peer chooses in
                // round 2 over HTTP.
                if (round == 2)
                {
                    Until(() => L.room.currentRound == 2);
                    // Waits 0.6 s, twice the ROUND_DELAY_SECONDS given to the server, before the
                    // peer asks for topics.
                    Wait(0.6f);
                    peer.ChooseTopic(room);
                    WaitForQuestions();
                }
                else if (round == 3)
                {
                    Until(() => L.room.currentRound == 3 && Layer == Layer.CategorySet && L.categorySetPage.categorySetRoot.childCount > 0);
                    ChooseTopic();
                }
                else ChooseTopic();
                Answer(true);
                peer.Answer(room, false);
                // Each round ends when currentRound moves past it, so after round 3 this waits for
                // 4 before the Gameover check.
                Until(() => L.room.currentRound == round + 1);
            }
            Until(() => Layer == Layer.Gameover);
            return peer;
        }

        /// <summary>Opens the friends list and waits for its rows.</summary>
        public void OpenFriends(int rows)
        {
            Do("tap SideMenuPageButton[2].EnableLayerWithFastgameCheck Friends", "tap FriendsPage.RefreshFriends");
            // childCount counts every child, inactive ones included, so rows must match that
            // total.
            Until(() => L.friendsPage.friendsRoot.childCount == rows);
        }

        /// <summary>
        /// Searches every engine object and returns the first component of type T; First throws
        /// when none has one.
        /// </summary>
        public T Component<T>() where T : Component => Engine.Objects.Select(o => o.GetComponent<T>()).First(c => c != null);

        public T[] Entries<T>(Transform root) where T : Component =>
            Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i)).Where(t => t != null && t.gameObject.activeInHierarchy)
                .Select(t => t.GetComponent<T>()).ToArray();

        public void StopServer()
        {
            // Kill only when the process still runs; WaitForExit then makes sure it has ended
            // before the data folder is deleted.
            if (!server.HasExited) server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            // Errors here are ignored (for example, when there is no scene), so the server is
            // still stopped and the folder removed.
            try { Socket()?.Close(); } catch (Exception) { }
            StopServer();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }

        private static string FindRepo()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "QuizDuel.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>The other side of a game: a player who calls the server stand-in over plain HTTP.</summary>
    public class Peer
    {
        /// <summary>
        /// One HttpClient shared by all peers; every call blocks on .Result.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        public readonly string Address;
        public readonly int Uid;
        public readonly string Name;
        public readonly string Email;

        public Peer(string address, int uid, string name, string email)
        {
            Address = address;
            Uid = uid;
            Name = name;
            Email = email;
        }

        public static Peer SignUp(Game game, string name)
        {
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            // Splits the name on spaces: "Ann Lee" gives Ann and Lee, a single word gives an empty
            // last name, and words after the second are dropped.
            string[] parts = name.Split(' ');
            JsonNode reply = Send(game.Address, "/users/sign-up", "first_name", parts[0], "last_name", parts.Length > 1 ? parts[1] : "",
                "email", email, "password", "secret", "account_type", "0");
            return new Peer(game.Address, (int)reply["result"]["uid"], name, email);
        }

        public JsonNode Post(string path, params object[] fields) => Send(Address, path, fields);

        public JsonNode Get(string path) => JsonNode.Parse(client.GetStringAsync(Address + path).Result);

        private static JsonNode Send(string address, string path, params object[] fields)
        {
            // fields alternate name and value, and each is turned into a string with ToString; an
            // odd trailing field is dropped by the integer division.
            var form = new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2)
                .Select(i => new System.Collections.Generic.KeyValuePair<string, string>(fields[2 * i].ToString(), fields[2 * i + 1].ToString())));
            return JsonNode.Parse(client.PostAsync(address + path, form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Makes the other player this one's friend (type 0) or blocked (type 1).</summary>
        public void Connect(Peer other, int type) => Post($"/users/set-user-connection/{Uid}", "type", type, "connected_user_id", other.Uid);

        public void Join(int room) => Post($"/fight/join/{room}", "rid", room, "user_id", Uid);

        /// <summary>Chooses the round's topic (the first category's first topic) and bans the last two categories.</summary>
        public void ChooseTopic(int room)
        {
            JsonArray categories = Post($"/fight/play/{room}/start_select_topic", "rid", room, "user_id", Uid)["result"].AsArray();
            // categories[^2] and categories[^1] are the last two categories, sent as one
            // comma-joined id list.
            Post($"/fight/play/{room}/set_selected_topics", "rid", room, "user_id", Uid, "current_topic_id", categories[0]["Topics"][0]["id"],
                "blocked_topic_ids", $"{categories[^2]["id"]},{categories[^1]["id"]}");
        }

        /// <summary>Answers the round's six questions, all right or all wrong.</summary>
        public void Answer(int room, bool right)
        {
            // One set_answer call for each question the server returns, each with time_spent 3.
            foreach (JsonNode flow in Post($"/fight/play/{room}/get_questions", "rid", room, "user_id", Uid)["result"].AsArray())
            {
                JsonNode answer = flow["Question"]["Answers"].AsArray().First(a => (bool)a["is_right"] == right);
                Post($"/fight/play/{room}/set_answer", "rid", room, "user_id", Uid, "fight_flow_id", flow["id"], "answer_id", answer["id"], "time_spent", 3);
            }
        }

        /// <summary>
        /// Fetched from the server on every read and never cached.
        /// </summary>
        public int Balance => (int)Get("/users/get-user-info/" + Uid)["result"]["balance"];

        /// <summary>Opens a fast game with this bid; returns the room id.</summary>
        public int CreateRoom(int bid, int invited = 0, int type = 1) => (int)Post("/fight/create", "primary_user_id", Uid, "slave_user_id", invited > 0 ? invited : -1,
            "fight_type", type, "fight_tournament_id", type == 3 ? 1 : 0, "bid_amount", bid, "deposit_amount", 0, "current_topic_id", 0, "invited_user_id", invited)["result"]["room_info"]["id"];
    }
}
