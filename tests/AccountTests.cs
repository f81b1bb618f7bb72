/*
 * These tests cover the account end to end: sign-in, registration, guest and token sign-in,
 * personal settings, password change, statistics and the avatar. Each test creates a Game, often
 * registers extra accounts with Peer.SignUp, and drives the UI with "type" and "tap" command
 * strings through Do. It then waits with Until or Wait for the asynchronous replies and asserts on
 * UI texts reached through g.L and on g.User. Several tests check that each server refusal
 * (unknown email, wrong password, taken email or name, stopped server) shows its own notification
 * text.
 */
using System;
using System.IO;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The account.</summary>
    public class AccountTests
    {
        [Fact]
        public void SignInShowsTheUserEverywhereAndKeepsTheCredentials()
        {
            using var g = new Game();
            Peer anna = Peer.SignUp(g, "Анна Петрова");
            // Sign-in with "secret" reaches the Fastgame layer, so "secret" is the password the
            // account was registered with.
            g.Do($"type Login.email {anna.Email}", "type Login.password secret", "tap Login.TryLogin");
            g.Until(() => g.Layer == Layer.Fastgame);
            // One sign-in must fill every place that shows the user. Name, rating "1000" and
            // league go on the profile, name and rating on the sidebar, money "1000" in the top
            // menu, and the name and the sum in the finance text.
            Assert.Equal(("Анна Петрова", "1000", "Бронзовая лига"), (g.L.profile.userName.text, g.L.profile.rating.text, g.L.profile.league.text));
            Assert.Equal(("Анна Петрова", "1000"), (g.L.sidebar.userName.text, g.L.sidebar.rating.text));
            Assert.Equal("1000", g.L.topMenu.money.text);
            Assert.Contains("Анна Петрова, у вас", g.L.financePage.infoText.text);
            Assert.Contains("1000", g.L.financePage.infoText.text);

            // After a fresh Start, the login fields must come back filled with the email and
            // password of the last successful sign-in.
            g.Start();
            Assert.Equal((anna.Email, "secret"), (g.L.login.email.text, g.L.login.password.text));
        }

        [Fact]
        public void SignInErrorsShowTheirNotification()
        {
            using var g = new Game();
            Peer anna = Peer.SignUp(g, "Анна Петрова");
            // The first attempt uses an email that no account has, so only the unknown-email
            // notification may appear.
            g.Do("type Login.email nobody@example.com", "type Login.password secret", "tap Login.TryLogin");
            g.Until(() => g.L.notificationOverlay.text.text == "Пользователь с этим email не найден!");
            g.Do($"type Login.email {anna.Email}", "type Login.password wrong", "tap Login.TryLogin");
            g.Until(() => g.L.notificationOverlay.text.text == "Неверный пароль!");
            g.StopServer();
            // The fields still hold the registered email and the wrong password. With the server
            // stopped, the only thing that changes the outcome is the lost connection, which has
            // its own notification. The layer must stay Login afterwards.
            g.Do("tap Login.TryLogin");
            g.Until(() => g.L.notificationOverlay.text.text == "Нет связи с сервером!");
            Assert.Equal(Layer.Login, g.Layer);
        }

        [Fact]
        public void RegisterSignsInAndOpensTheNextLayer()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            // The name typed at sign-up is split at the space: the first word becomes first_name
            // and the rest becomes last_name.
            Assert.Equal(("Анна", "Петрова"), (g.User.first_name, g.User.last_name));
            Assert.Equal("Анна Петрова", g.L.profile.userName.text);
        }

        [Fact]
        public void RegisterWithATakenEmailOrNameShowsItsNotification()
        {
            using var g = new Game();
            Peer anna = Peer.SignUp(g, "Анна Петрова");
            // The email belongs to the existing peer, so the taken-email notice must appear even
            // though the name is new. The second attempt then reuses the peer's name with a fresh
            // email to get the taken-name notice.
            g.Do("type RegisterPage.playerName Вера Петрова", $"type RegisterPage.email {anna.Email}", "type RegisterPage.password x", "tap RegisterPage.TrySignUp");
            g.Until(() => g.L.notificationOverlay.text.text == "Пользователь с таким email уже существует!");
            g.Do("type RegisterPage.playerName Анна Петрова", "type RegisterPage.email new@example.com", "tap RegisterPage.TrySignUp");
            g.Until(() => g.L.notificationOverlay.text.text == "Пользователь с таким именем уже существует!");
            // A uid of -1 means no account is signed in; neither rejected attempt may change it.
            Assert.Equal(-1, g.User.uid);
        }

        [Fact]
        public void GuestGetsAnAccountAndIsSignedIn()
        {
            using var g = new Game();
            g.Do("tap GuestPage.TrySignUpGuest");
            g.Until(() => g.User.uid > 0 && g.Layer == Layer.Fastgame && g.L.profile.userName.text == "Гость");
        }

        [Fact]
        public void FacebookSignInSendsTheTokenOnlyWhenThereIsOne()
        {
            using var g = new Game();
            // FB_ACCESS_TOKEN is not set yet, so the tap must not sign in: half a second later uid
            // is still -1.
            g.Do("tap FacebookLoginPage.FacebookLogin");
            g.Wait(0.5f);
            Assert.Equal(-1, g.User.uid);
            // A new Guid makes the token unique on every run, so each run gets a new account from
            // this token.
            Environment.SetEnvironmentVariable("FB_ACCESS_TOKEN", "token-" + Guid.NewGuid());
            try
            {
                g.Do("tap FacebookLoginPage.FacebookLogin");
                g.Until(() => g.User.uid > 0 && g.Layer == Layer.Fastgame);
                int uid = g.User.uid;
                // Logging out and in again with the same token must lead to the same uid.
                g.Do("tap FacebookLoginPage.FacebookLogout", "tap FacebookLoginPage.FacebookLogin");
                g.Wait(0.5f);
                Assert.Equal(uid, g.User.uid);
            }
            finally
            {
                // The variable is cleared in finally, so an assertion failure cannot leave a token
                // behind for the other tests.
                Environment.SetEnvironmentVariable("FB_ACCESS_TOKEN", null);
            }
        }

        [Fact]
        public void PersonalSettingsAreShownAndSaved()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            // Side menu button 9 opens Settings. Its fields must show the split first and last
            // name and the email of the new account.
            g.Do("tap SideMenuPageButton[9].EnableLayerWithFastgameCheck Settings");
            Assert.Equal(("Анна", "Петрова", anna.Email), (g.L.personalSettingsPage.firstName.text, g.L.personalSettingsPage.lastName.text, g.L.personalSettingsPage.email.text));
            g.Do("type PersonalSettingsPage.lastName Сидорова", "tap PersonalSettingsPage.SaveSettings");
            g.Until(() => g.L.notificationOverlay.text.text == "Данные сохранены" && g.User.last_name == "Сидорова");

            Peer boris = Peer.SignUp(g, "Борис");
            // This email already belongs to another account, so saving must fail. The test waits
            // for any notification other than the earlier success text, then checks that the user
            // still has the old email.
            g.Do($"type PersonalSettingsPage.email {boris.Email}", "tap PersonalSettingsPage.SaveSettings");
            g.Until(() => g.L.notificationOverlay.text.text != "Данные сохранены");
            Assert.Equal(anna.Email, g.User.email);
        }

        [Fact]
        public void PasswordChangeNeedsTheOldPassword()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            // A wrong old password gives some notification that is not the success text. The next
            // attempt retypes only the old field, so the new password "next" is still in place.
            g.Do("type PasswordPage.oldPassword wrong", "type PasswordPage.newPassword next", "tap PasswordPage.SavePassword");
            g.Until(() => !string.IsNullOrEmpty(g.L.notificationOverlay.text.text));
            Assert.NotEqual("Пароль изменён", g.L.notificationOverlay.text.text);
            g.Do("type PasswordPage.oldPassword secret", "tap PasswordPage.SavePassword");
            g.Until(() => g.L.notificationOverlay.text.text == "Пароль изменён");
        }

        [Fact]
        public void StatisticShowsARowPerStatisticAndPerCategory()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            // One fight gives the statistics something to show. The first category row must then
            // read "100%" with fillAmount 1, a full bar.
            g.PlayFight(Peer.SignUp(g, "Борис"));
            g.Do("tap SideMenuPageButton[1].EnableLayerWithFastgameCheck Profile", "tap Profile.ShowStatistic");
            g.Until(() => g.Layer == Layer.Statistic && g.L.statisticPage.statisticTopicTemplatesRoot.childCount > 0
                && g.L.statisticPage.statisticTemplatesRoot.childCount > 0);
            Assert.All(g.Entries<StatisticTemplate>(g.L.statisticPage.statisticTemplatesRoot), row => Assert.NotEmpty(row.statisticName.text));
            StatisticTemplate category = g.Entries<StatisticTemplate>(g.L.statisticPage.statisticTopicTemplatesRoot)[0];
            Assert.Equal(("100%", 1f), (category.valueText.text, category.valueBar.fillAmount));
        }

        [Fact]
        public void AvatarIsUploadedDownloadedOnceAndKept()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            string picture = Path.Combine(g.DataPath, "picture.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3, 4, 5 });
            // The upload is driven as a tap with the uid and the path of a five-byte file written
            // into the game's data path.
            g.Do($"tap ServerRequestManager.UploadImage_unimgpicker {g.User.uid} {picture}");
            g.Wait(0.5f);
            bool loaded = false;
            // RefreshInfo reloads the user from the server; its callback sets loaded, and
            // profile_img must be non-empty once the upload has been stored.
            g.User.RefreshInfo(() => loaded = true);
            g.Until(() => loaded && !string.IsNullOrEmpty(g.User.profile_img));

            AvatarImage avatar = g.L.userPage.avatarImage;
            avatar.Show(g.User.profile_img, g.User.uid);
            // The test waits until the shown texture is the avatar's own texture and that texture
            // has its data; the data must equal the five uploaded bytes.
            g.Until(() => avatar.image.texture == avatar.texture && avatar.texture.data != null);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, avatar.texture.data);

            // With the server stopped and the shown texture cleared, a second Show must set the
            // same bytes immediately, with no frame run. The image therefore has to come from what
            // the first download kept.
            g.StopServer();
            avatar.image.texture = null;
            avatar.Show(g.User.profile_img, g.User.uid);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((UnityEngine.Texture2D)avatar.image.texture).data);
        }
    }
}
