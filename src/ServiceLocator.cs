/*
 * Holds a public reference to every game part and a static instance through which parts find each
 * other. Awake sets that instance before any Initialize call, so a part can reach the locator
 * while it initializes, and then it initializes in a fixed order: user and login first, each
 * result indicator after playerAvatars, and the chat page's panel before the page. Every part that
 * Awake calls must be set beforehand, since each is dereferenced without a check. AfterLogin
 * pushes the signed-in user's name and balance to the finance page and runs the login-dependent
 * steps; ResetRoom clears the battle parts.
 */
using System;
using UnityEngine;

namespace UBuild
{
    /// <summary>
    /// Serializable so that arrays of it show in the inspector; Scene builds them with indexes 1 to
    /// 3.
    /// </summary>
    [Serializable]
    public class IndexedSprite
    {
        public int index;
        public Sprite sprite;
    }

    /// <summary>
    /// The start of the game. The scene gives it a reference to every part; on Awake it registers
    /// itself and calls each part's Initialize() once. Parts find each other through it.
    /// </summary>
    public class ServiceLocator : MonoBehaviour
    {
        /// <summary>
        /// Static, so the last locator to wake replaces any earlier one; it is null until then.
        /// </summary>
        private static ServiceLocator instance;

        public User user;
        public Room room;
        public ServerRequestManager serverRequestManager;
        public ServerEventHandler serverEventHandler;
        public InterfaceManager interfaceManager;
        public Login login;
        public Profile profile;
        public Sidebar sidebar;
        public TopMenu topMenu;
        public FastgamePage fastgamePage;
        public FinancePage financePage;
        public NotificationOverlay notificationOverlay;
        public RoundResultsPage roundResultsPage;
        public CategorySetPage categorySetPage;
        public LobbyPage lobbyPage;
        public RoundPage roundPage;
        public PlayerAvatarsMenu playerAvatars;
        public PayU payU;
        public NewGamePage newGamePage;
        public YesNoOverlay yesNoOverlay;
        public YesNoExitFromBattleOverlay yesNoExitFromBattleOverlay;
        public BetOverlay betOverlay;
        public LeaguePage leaguePage;
        public ChatPage chatPage;
        public SubcategoryPage subcategoryPage;
        public ConfirmCategoryPage confirmCategoryPage;
        public StatisticPage statisticPage;
        public UserPage userPage;
        public AvatarPageElement opponentAvatar;

        public string[] leagueNames;
        public IndexedSprite[] leagueSprites;
        public IndexedSprite[] tournamentSprites;

        /// <summary>
        /// Header only labels the inspector; these fields work like the ones above.
        /// </summary>
        [Header("Parts that only the locator starts")]
        public RegisterPage registerPage;
        public GuestPage guestPage;
        public TournamentPage tournamentPage;
        public EndOfRoundPage endOfRoundPage;
        public GameoverPage gameoverPage;
        public ChatPanel roomChatPanel;
        public ChatPageList chatPageList;
        public NotificationsCounter dialogsCounter;
        public NotificationsCounter fastgameCounter;
        public FriendsPage friendsPage;
        public Cashio cashio;
        public RatingsPage ratingsPage;
        public PersonalSettingsPage personalSettingsPage;
        public PasswordPage passwordPage;
        public FacebookShare facebookShare;
        public LeagueImage[] leagueImages;

        /// <summary>
        /// Returns null when called before any locator has woken.
        /// </summary>
        public static ServiceLocator GetInstance()
        {
            return instance;
        }

        private void Awake()
        {
            // Set first so that parts calling GetInstance inside their Initialize already get this
            // locator.
            instance = this;

            user.Initialize();
            login.Initialize();
            registerPage.Initialize();
            guestPage.Initialize();
            fastgamePage.Initialize();
            tournamentPage.Initialize();
            room.Initialize();
            lobbyPage.Initialize();
            playerAvatars.Initialize();
            // The indicators are initialized after the menu that holds them, and both arrays must
            // be non-null.
            foreach (QuestionResultIndicator indicator in playerAvatars.resultPlayerIndicators) indicator.Initialize();
            foreach (QuestionResultIndicator indicator in playerAvatars.resultOpponentIndicators) indicator.Initialize();
            roundPage.Initialize();
            roundResultsPage.Initialize();
            categorySetPage.Initialize();
            endOfRoundPage.Initialize();
            gameoverPage.Initialize();
            newGamePage.Initialize();
            roomChatPanel.Initialize();
            // The chat page's own panel is ready before the page initializes.
            chatPage.chatPanel.Initialize();
            chatPage.Initialize();
            chatPageList.Initialize();
            dialogsCounter.Initialize();
            fastgameCounter.Initialize();
            topMenu.Initialize();
            profile.Initialize();
            financePage.Initialize();
            friendsPage.Initialize();
            leaguePage.Initialize();
            betOverlay.Initialize();
            cashio.Initialize();
            ratingsPage.Initialize();
            statisticPage.Initialize();
            personalSettingsPage.Initialize();
            passwordPage.Initialize();
            facebookShare.Initialize();
        }

        /// <summary>Wires what needs the signed-in user.</summary>
        public void AfterLogin()
        {
            // Reads user.userName and user.balance, so call it once the user is filled.
            cashio.OnLogin();
            financePage.UpdateName(user.userName);
            financePage.UpdateBalance(user.balance);
            personalSettingsPage.InitializeAfterLogin();
            dialogsCounter.UpdateCounter();
            // These are the profile and tournament images that Scene puts in leagueImages.
            foreach (LeagueImage leagueImage in leagueImages) leagueImage.Initialize();
        }

        /// <summary>The battle parts start clean for a room the player joins.</summary>
        public void AfterJoinRoom()
        {
            ResetRoom();
        }

        public void ResetRoom()
        {
            room.Reset();
            lobbyPage.Reset();
            roundPage.Reset(true);
            roundResultsPage.Reset();
            categorySetPage.Reset();
            roomChatPanel.Reset();
            playerAvatars.Reset();
            opponentAvatar.Reset();
        }

        public DateTime UnixToLocalTime(ulong seconds)
        {
            // The seconds become a UTC instant shown in the machine's time zone; values beyond the
            // range DateTimeOffset supports make FromUnixTimeSeconds throw
            // ArgumentOutOfRangeException.
            return DateTimeOffset.FromUnixTimeSeconds((long)seconds).LocalDateTime;
        }
    }
}
