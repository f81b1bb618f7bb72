// The host's part in place of the Unity scene file: builds the game's scene in code, as the scene
// would have held it (one object a layer with its pages, the managers on an object that stays
// active, the prefabs of list entries, every inspector reference filled), then activates it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UBuild;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Declaration order is the id: Scene builds InterfaceManager.layers in this order, so each
    /// value (Login 0, Lobby 3, Settings 22) is its layer's index and layerToEnableId, and Commands
    /// casts currentLayer back to it; inserting a member shifts every id after it.
    /// </summary>
    public enum Layer
    {
        Login, Register, Fastgame, Lobby, CategorySet, Subcategory, ConfirmCategory, Round, RoundResults, Gameover,
        Profile, Statistic, Friends, UserPage, Chats, Chat, Ratings, League, Tournament, Finance, Cashio, WithdrawOk, Settings
    }

    /// <summary>
    /// The constructor builds the whole tree under an inactive Root and fills the references, and
    /// only Start activates it, so ServiceLocator's Awake finds every part wired before it
    /// initializes them.
    /// </summary>
    public class Scene
    {
        /// <summary>The layer each inspector field of type UIManagerEventHelper points at.</summary>
        private static readonly Dictionary<string, Layer> layerFields = new Dictionary<string, Layer>
        {
            ["categoryElement_SubcategoryPage"] = Layer.Subcategory, ["categorySet"] = Layer.CategorySet,
            ["categorySetLayer"] = Layer.CategorySet, ["chatPageLayer"] = Layer.Chat, ["chooseTopicsLayer"] = Layer.CategorySet,
            ["clickFriendLayer"] = Layer.UserPage, ["confirmBan"] = Layer.ConfirmCategory, ["confirmCategory"] = Layer.ConfirmCategory,
            ["dailogPageLayer"] = Layer.Chat, ["fastgameLayer"] = Layer.Fastgame, ["fastgamePageLayer"] = Layer.Fastgame,
            ["fightFinishedLayer"] = Layer.Gameover, ["gameoverLayer"] = Layer.Gameover, ["layerAfterSignUp"] = Layer.Fastgame,
            ["lobbyLayer"] = Layer.Lobby, ["profileLayer"] = Layer.UserPage, ["roundFinishedLayer"] = Layer.RoundResults,
            ["roundLayer"] = Layer.Round, ["roundPageLayer"] = Layer.RoundResults, ["roundPlayLayer"] = Layer.Round,
            ["statisticPageLayer"] = Layer.Statistic, ["uiLayerToStartGame"] = Layer.CategorySet, ["withdrawOkLayer"] = Layer.WithdrawOk,
        };

        /// <summary>
        /// Types that Reference adds as they are, on a child named after the field, without filling
        /// their own fields.
        /// </summary>
        private static readonly Type[] elements =
            { typeof(Text), typeof(InputField), typeof(Slider), typeof(Image), typeof(RawImage), typeof(Button), typeof(Dropdown), typeof(ScrollRect), typeof(Animator) };

        /// <summary>
        /// Types that Reference adds on a child and then fills in turn, so their own fields get
        /// children too.
        /// </summary>
        private static readonly Type[] subParts =
            { typeof(AvatarImage), typeof(LeagueImage), typeof(AvatarPageElement), typeof(MinMax), typeof(ChatPanel) };

        /// <summary>
        /// Three entries, as many as the league sprites the constructor builds.
        /// </summary>
        public static readonly string[] LeagueNames = { "Бронзовая лига", "Серебряная лига", "Золотая лига" };

        /// <summary>
        /// Commands sees only the objects below this one.
        /// </summary>
        public GameObject Root { get; }
        /// <summary>
        /// A second inactive top-level object that holds the list-entry templates outside Root;
        /// nothing here activates it, and Commands does not list it.
        /// </summary>
        public GameObject Prefabs { get; }
        public ServiceLocator Locator { get; }
        /// <summary>
        /// One helper per Layer, filled in the constructor and read by Reference and by Commands'
        /// Convert.
        /// </summary>
        public Dictionary<Layer, UIManagerEventHelper> Layers { get; } = new Dictionary<Layer, UIManagerEventHelper>();

        public Scene(string serverAddress)
        {
            Root = new GameObject("Scene");
            // Kept inactive so that no component under Root wakes while references are still
            // empty.
            Root.SetActive(false);
            Prefabs = new GameObject("Prefabs");
            Prefabs.SetActive(false);

            // InterfaceManager toggles only the layer objects, so switching layers leaves this
            // services object on.
            GameObject services = Child(Root, "Services");
            Locator = services.AddComponent<ServiceLocator>();
            var interfaceManager = services.AddComponent<InterfaceManager>();
            GameObject ui = Child(Root, "UI");
            // Created in Enum.GetValues order, which for these sequential values is declaration
            // order, so each index equals its Layer value.
            interfaceManager.layers = Enum.GetValues<Layer>().Select(layer => Child(ui, layer.ToString())).ToArray();
            foreach (GameObject layer in interfaceManager.layers)
            {
                // Every layer starts hidden; only Login is turned on below.
                layer.SetActive(false);
                Layers[Enum.Parse<Layer>(layer.name)] = layer.AddComponent<UIManagerEventHelper>();
                // A helper's target id is its own index; for example, the Lobby helper gets 3.
                Layers[Enum.Parse<Layer>(layer.name)].layerToEnableId = Array.IndexOf(interfaceManager.layers, layer);
            }
            // Leaves the state that InterfaceManager.EnableLayer would leave for Login, without
            // calling it.
            interfaceManager.layers[(int)Layer.Login].SetActive(true);
            interfaceManager.currentLayer = (int)Layer.Login;

            ServiceLocator l = Locator;
            l.interfaceManager = interfaceManager;
            l.leagueNames = LeagueNames;
            // Sprites indexed 1 to 3 and named league1 to league3; the tournament sprites follow
            // the same pattern.
            l.leagueSprites = Enumerable.Range(1, 3).Select(i => new IndexedSprite { index = i, sprite = new Sprite { name = "league" + i } }).ToArray();
            l.tournamentSprites = Enumerable.Range(1, 3).Select(i => new IndexedSprite { index = i, sprite = new Sprite { name = "tournament" + i } }).ToArray();

            // Services: the managers and the parts without a page.
            l.user = services.AddComponent<User>();
            l.serverRequestManager = services.AddComponent<ServerRequestManager>();
            l.serverRequestManager.baseUrl = serverAddress;
            l.serverEventHandler = services.AddComponent<ServerEventHandler>();
            // UriBuilder keeps the host and port and replaces the scheme with ws and the path with
            // /socket.io/, so an http or https address on port 8485 becomes a ws address on the
            // same host and port.
            l.serverEventHandler.socketUrl = new UriBuilder(serverAddress) { Scheme = "ws", Path = "/socket.io/" }.Uri.ToString();
            services.AddComponent<TestGetRooms>().baseUrl = serverAddress;
            l.payU = services.AddComponent<PayU>();
            l.facebookShare = services.AddComponent<FacebookShare>();
            services.AddComponent<FacebookInviteToApp>();

            // Battle header over the layers: the lobby's and the round's avatars, and the six result indicators of each side.
            GameObject round = LayerObject(Layer.Round);
            // Placed under Root rather than a layer, so the header stays out of layer switching;
            // Fill has already made its avatars.
            l.playerAvatars = Part<PlayerAvatarsMenu>(Root);
            // Reference returns nothing for arrays, so the indicator rows are built and set by
            // hand.
            l.playerAvatars.resultPlayerIndicators = Indicators(l.playerAvatars.gameObject, "playerResults");
            l.playerAvatars.resultOpponentIndicators = Indicators(l.playerAvatars.gameObject, "opponentResults");
            l.opponentAvatar = l.playerAvatars.opponentAvatar;
            // Room sits on the services object rather than coming from Part, so its row parents
            // are set first and Fill then runs by hand; because they are already set, Fill keeps
            // them.
            l.room = services.AddComponent<Room>();
            // The first indicator's parent is the row object that Indicators made.
            l.room.playerResults = l.playerAvatars.resultPlayerIndicators[0].transform.parent;
            l.room.opponentResults = l.playerAvatars.resultOpponentIndicators[0].transform.parent;
            Fill(l.room);
            // The round page holds the same indicator objects as the header.
            l.roundPage = Part<RoundPage>(round, page =>
            {
                page.resultPlayerIndicators = l.playerAvatars.resultPlayerIndicators;
                page.resultOpponentIndicators = l.playerAvatars.resultOpponentIndicators;
            });
            // This panel belongs to the round layer; the chat page gets its own.
            l.roomChatPanel = Part<ChatPanel>(round);

            // Frame of the game, over every layer.
            l.sidebar = Part<Sidebar>(Root, sidebar => sidebar.pageButtons = new[]
                { Layer.Fastgame, Layer.Profile, Layer.Friends, Layer.Chats, Layer.Ratings, Layer.League, Layer.Tournament, Layer.Finance, Layer.Cashio, Layer.Settings }
                .Select(layer => Part<SideMenuPageButton>(sidebar.gameObject, button => button.gameObject.name = "Button" + layer)).ToArray());
            // highlight comes from Fill as a plain child and starts hidden, so no page button
            // begins highlighted.
            foreach (SideMenuPageButton button in l.sidebar.pageButtons) button.highlight.SetActive(false);
            l.topMenu = Part<TopMenu>(Root);
            l.dialogsCounter = Part<NotificationsCounter>(Root, counter => counter.type = NotificationsCounter.Type.DIALOGS);
            l.fastgameCounter = Part<NotificationsCounter>(Root, counter => counter.type = NotificationsCounter.Type.FASTGAME);
            // Of the two counters, only the dialogs one starts visible.
            l.fastgameCounter.gameObject.SetActive(false);
            // Overlays hang under Root and start inactive.
            l.notificationOverlay = Overlay<NotificationOverlay>();
            l.yesNoOverlay = Overlay<YesNoOverlay>();
            l.yesNoExitFromBattleOverlay = Overlay<YesNoExitFromBattleOverlay>();
            // The question text is an extra child of the overlay, not a filled field.
            Child(l.yesNoExitFromBattleOverlay.gameObject, "question").AddComponent<Text>().text = "Выйти из боя? Бой будет проигран.";
            // The texts are named bets0, bets1 and bets2 and are set in setUp, since Fill leaves
            // arrays alone.
            l.betOverlay = Overlay<BetOverlay>(overlay => overlay.bets = Texts(overlay.gameObject, "bets", 3));

            // The pages, one layer each.
            l.login = Part<Login>(LayerObject(Layer.Login), login => login.afterLoginUILayerId = (int)Layer.Fastgame);
            Part<FacebookLoginPage>(LayerObject(Layer.Login));
            l.guestPage = Part<GuestPage>(LayerObject(Layer.Login));
            l.registerPage = Part<RegisterPage>(LayerObject(Layer.Register));
            // Set in setUp so that Fill, which only fills null fields, keeps this configured
            // MinMax instead of adding a plain one.
            l.fastgamePage = Part<FastgamePage>(LayerObject(Layer.Fastgame), page => page.minMaxSlider = Filter(page.gameObject));
            // Listeners that a scene file would hold are added in code; filter changes call
            // OnFilterUpdate.
            l.fastgamePage.minMaxSlider.onValueChanged.AddListener(l.fastgamePage.OnFilterUpdate);
            l.newGamePage = Part<NewGamePage>(LayerObject(Layer.Fastgame));
            // betSlider was made by Fill; BetSlider gives it a range and a value text.
            BetSlider(l.newGamePage.betSlider);
            l.lobbyPage = Part<LobbyPage>(LayerObject(Layer.Lobby), page =>
            {
                page.player = l.playerAvatars.playerAvatar;
                page.opponent = l.opponentAvatar;
                page.timer = 6;
                // countdown and its countdownText are assigned before Fill runs, so Fill leaves
                // them.
                page.countdownText = Child(page.countdown = Child(page.gameObject, "countdown"), "countdownText").AddComponent<Text>();
            });
            // waiting, commit and choice come from Fill as plain children; all four states start
            // hidden.
            foreach (GameObject state in new[] { l.lobbyPage.waiting, l.lobbyPage.countdown, l.lobbyPage.commit, l.lobbyPage.choice }) state.SetActive(false);
            l.categorySetPage = Part<CategorySetPage>(LayerObject(Layer.CategorySet));
            l.subcategoryPage = Part<SubcategoryPage>(LayerObject(Layer.Subcategory));
            l.confirmCategoryPage = Part<ConfirmCategoryPage>(LayerObject(Layer.ConfirmCategory));
            l.roundResultsPage = Part<RoundResultsPage>(LayerObject(Layer.RoundResults), page =>
            {
                // Each round root gets twelve Images, player1 to player6 and opponent1 to
                // opponent6.
                page.firstRoundResultsPlayer = Images(page.firstRoundRoot = Child(page.gameObject, "firstRoundRoot"), "player");
                page.firstRoundResultsOpponent = Images(page.firstRoundRoot, "opponent");
                page.secondRoundResultsPlayer = Images(page.secondRoundRoot = Child(page.gameObject, "secondRoundRoot"), "player");
                page.secondRoundResultsOpponent = Images(page.secondRoundRoot, "opponent");
                page.thirdRoundResultsPlayer = Images(page.thirdRoundRoot = Child(page.gameObject, "thirdRoundRoot"), "player");
                page.thirdRoundResultsOpponent = Images(page.thirdRoundRoot, "opponent");
            });
            // A second part on the RoundResults layer, so it is shown and hidden with that layer.
            l.endOfRoundPage = Part<EndOfRoundPage>(LayerObject(Layer.RoundResults), page => page.timer = 5);
            // rateDelta sits three levels down, under rateBlock and rateRow.
            l.gameoverPage = Part<GameoverPage>(LayerObject(Layer.Gameover), page =>
                page.rateDelta = Child(Child(Child(page.gameObject, "rateBlock"), "rateRow"), "rateDelta").AddComponent<Text>());
            l.profile = Part<Profile>(LayerObject(Layer.Profile));
            l.statisticPage = Part<StatisticPage>(LayerObject(Layer.Statistic));
            l.friendsPage = Part<FriendsPage>(LayerObject(Layer.Friends));
            // friendPrefab matches no named case in Prefab, so its template is a FriendTemplate,
            // marked here as an existing friend.
            l.friendsPage.friendPrefab.GetComponent<FriendTemplate>().isAlreadyFriend = true;
            l.userPage = Part<UserPage>(LayerObject(Layer.UserPage));
            l.chatPageList = Part<ChatPageList>(LayerObject(Layer.Chats));
            // The private chat's own panel, separate from the round's; ServiceLocator initializes
            // it before the page.
            l.chatPage = Part<ChatPage>(LayerObject(Layer.Chat), page => page.chatPanel = Part<ChatPanel>(page.gameObject, panel => panel.isPrivateChat = true));
            l.ratingsPage = Part<RatingsPage>(LayerObject(Layer.Ratings), page => page.ratingsDiapasonHighlights =
                new[] { "0_50", "50_100", "100_150" }.Select(name => Child(page.gameObject, "highlight" + name)).ToArray());
            // Only the 50_100 range highlight starts visible.
            foreach (GameObject highlight in l.ratingsPage.ratingsDiapasonHighlights) highlight.SetActive(highlight.name == "highlight50_100");
            l.leaguePage = Part<LeaguePage>(LayerObject(Layer.League));
            l.tournamentPage = Part<TournamentPage>(LayerObject(Layer.Tournament), page =>
            {
                page.minMaxSlider = Filter(page.gameObject);
                page.enterToTournamentText = Child(page.enterToTournament = Child(page.gameObject, "enterToTournament"), "enterToTournamentText").AddComponent<Text>();
                page.opponentAvatar = l.opponentAvatar;
                // Set in setUp as a Tournament-type LeagueImage, so Fill leaves it.
                page.tournamentImage = Part<LeagueImage>(page.gameObject, image => image.typeOfImage = LeagueImage.TypeOfImage.Tournament);
            });
            l.tournamentPage.minMaxSlider.onValueChanged.AddListener(l.tournamentPage.OnFilterUpdate);
            BetSlider(l.tournamentPage.bidAmountForNewRoom);
            l.financePage = Part<FinancePage>(LayerObject(Layer.Finance));
            l.cashio = Part<Cashio>(LayerObject(Layer.Cashio));
            // Changes to both the slider and the currency control call OnSliderValueChanged, which
            // ignores the new value.
            l.cashio.slider.onValueChanged.AddListener(value => l.cashio.OnSliderValueChanged());
            l.cashio.currency.onValueChanged.AddListener(value => l.cashio.OnSliderValueChanged());
            // WithdrawOk has no part, only this fixed text.
            Child(LayerObject(Layer.WithdrawOk), "done").AddComponent<Text>().text = "Заявка на вывод принята";
            l.personalSettingsPage = Part<PersonalSettingsPage>(LayerObject(Layer.Settings));
            // Settings holds two parts side by side.
            l.passwordPage = Part<PasswordPage>(LayerObject(Layer.Settings));
            // Profile's leagueImage comes from Fill; AfterLogin initializes both images.
            l.leagueImages = new[] { l.profile.leagueImage, l.tournamentPage.tournamentImage };
        }

        /// <summary>Activates the scene, as Unity does when it has loaded it: ServiceLocator starts.</summary>
        public void Start()
        {
            // Called once, after the constructor; Program calls it before reading any command.
            Root.SetActive(true);
        }

        /// <summary>
        /// Every Layer has an entry, so this lookup finds one for any member.
        /// </summary>
        public GameObject LayerObject(Layer layer) => Layers[layer].gameObject;

        private static GameObject Child(GameObject parent, string name)
        {
            // A new object is active itself; whether it is active in the hierarchy depends on its
            // ancestors.
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        /// <summary>A part on an object of its own, its references filled after <paramref name="setUp"/>.</summary>
        private T Part<T>(GameObject parent, Action<T> setUp = null) where T : Component
        {
            // The object takes the type's name, e.g. LobbyPage, and setUp runs before Fill so that
            // whatever setUp assigns is kept.
            T component = Child(parent, typeof(T).Name).AddComponent<T>();
            setUp?.Invoke(component);
            Fill(component);
            return component;
        }

        private T Overlay<T>(Action<T> setUp = null) where T : Component
        {
            T overlay = Part(Root, setUp);
            overlay.gameObject.SetActive(false);
            return overlay;
        }

        /// <summary>Fills each inspector reference still empty: an element on a child named after the
        /// field, the layer a layer field names, a blank sprite, or a list entry's prefab.</summary>
        private void Fill(Component component)
        {
            // Walks from the concrete type up to, but not including, MonoBehaviour; DeclaredOnly
            // reads each level's own fields, private ones included, once.
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only the fields an inspector would show: public fields and private
                    // [SerializeField] ones.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    // A value that is already set, whether by setUp, an initializer or an earlier
                    // Fill, is kept.
                    if (field.GetValue(component) != null) continue;
                    object value = Reference(component.gameObject, field);
                    // Types that Reference does not handle, such as numbers and arrays, stay as
                    // they are.
                    if (value != null) field.SetValue(component, value);
                }
            }
        }

        private object Reference(GameObject owner, FieldInfo field)
        {
            Type type = field.FieldType;
            // The field's name must be a key of layerFields, or the lookup throws; lobbyLayer, for
            // example, yields the Lobby helper.
            if (type == typeof(UIManagerEventHelper)) return Layers[layerFields[field.Name]];
            if (type == typeof(Sprite)) return new Sprite { name = field.Name };
            if (type == typeof(UnityEngine.Events.UnityEvent)) return new UnityEngine.Events.UnityEvent();
            if (type == typeof(Texture2D)) return new Texture2D(2, 2);
            // A name ending in Prefab gets a template under Prefabs; any other name gets a plain
            // child named after the field.
            if (type == typeof(GameObject)) return field.Name.EndsWith("Prefab") ? Prefab(owner, field.Name) : Child(owner, field.Name);
            if (type == typeof(Transform)) return Child(owner, field.Name).transform;
            if (elements.Contains(type)) return Child(owner, field.Name).AddComponent(type);
            if (subParts.Contains(type))
            {
                Component part = Child(owner, field.Name).AddComponent(type);
                Fill(part);
                return part;
            }
            return null;
        }

        private GameObject Prefab(GameObject owner, string fieldName)
        {
            // Cases are tried from the top: the case-insensitive room test comes before the
            // Message test, so roomMessagePrefab would be a RoomTemplate, and unmatched names fall
            // back to FriendTemplate.
            Type entry = fieldName switch
            {
                "categoryPrefab" => typeof(CategoryElement),
                "subcategoryPrefab" => typeof(SubcategoryElement),
                "dialogPrefab" => typeof(ChatDialogTemplate),
                "statisticTemplatePrefab" => typeof(StatisticTemplate),
                _ when fieldName.Contains("room", StringComparison.OrdinalIgnoreCase) => typeof(RoomTemplate),
                _ when fieldName.Contains("Message") => typeof(ChatMessage),
                _ => typeof(FriendTemplate),
            };
            // Each call makes its own template named after the field, even when two owners share a
            // field name.
            GameObject prefab = Child(Prefabs, fieldName);
            Fill(prefab.AddComponent(entry));
            // The template's new-message indicator and block mask start hidden.
            if (entry == typeof(ChatDialogTemplate)) prefab.GetComponent<ChatDialogTemplate>().newMessageIndicator.SetActive(false);
            if (entry == typeof(FriendTemplate)) prefab.GetComponent<FriendTemplate>().blockMask.SetActive(false);
            return prefab;
        }

        private static QuestionResultIndicator[] Indicators(GameObject parent, string name)
        {
            GameObject root = Child(parent, name);
            // Six children, question1 to question6, each with an Image and an indicator that has
            // neutral, win and lose sprites.
            return Enumerable.Range(0, 6).Select(i =>
            {
                GameObject indicator = Child(root, "question" + (i + 1));
                indicator.AddComponent<Image>();
                QuestionResultIndicator result = indicator.AddComponent<QuestionResultIndicator>();
                result.neutral = new Sprite { name = "neutral" };
                result.win = new Sprite { name = "win" };
                result.lose = new Sprite { name = "lose" };
                return result;
            }).ToArray();
        }

        /// <summary>
        /// Names count from 1, e.g. player1 to player6.
        /// </summary>
        private static Image[] Images(GameObject parent, string name) =>
            Enumerable.Range(1, 6).Select(i => Child(parent, name + i).AddComponent<Image>()).ToArray();

        /// <summary>
        /// Names count from 0, unlike Images: bets0, bets1 and so on.
        /// </summary>
        private static Text[] Texts(GameObject parent, string name, int count) =>
            Enumerable.Range(0, count).Select(i => Child(parent, name + i).AddComponent<Text>()).ToArray();

        /// <summary>The bid filter of a games list: two sliders over 0..1000 TS.</summary>
        private MinMax Filter(GameObject page)
        {
            MinMax filter = Child(page, "minMaxSlider").AddComponent<MinMax>();
            // maximum is set before Fill, which then adds the min and max Sliders as children.
            filter.maximum = 1000;
            filter.format = "от {0:0} до {1:0} TS";
            Fill(filter);
            foreach (Slider slider in new[] { filter.min, filter.max })
            {
                // Both sliders reach up to 1000, the filter's maximum.
                slider.maxValue = filter.maximum;
            }
            return filter;
        }

        /// <summary>A bid slider: its value times ten is the bid, shown beside it.</summary>
        private static void BetSlider(Slider slider)
        {
            // A range of 1 to 50 gives bids of 10 to 500; the slider starts at 1, a bid of 10.
            slider.minValue = 1;
            slider.maxValue = 50;
            slider.value = 1;
            var shown = slider.gameObject.AddComponent<SliderValueChanger>();
            shown.text = Child(slider.gameObject, "value").AddComponent<Text>();
            // The value is shown once now, because the listener below only reacts to later
            // changes.
            shown.SetNewValue(slider);
            slider.onValueChanged.AddListener(value => shown.SetNewValue(slider));
        }
    }
}
