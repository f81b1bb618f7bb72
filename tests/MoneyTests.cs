/*
 * Covers money movement in the hosted game: the cash desk's conversion, deposit, withdrawal and
 * transfer, the balance events that update the top menu, finance page and slider, and the share
 * bonus. Console output and error are swapped for StringWriters to observe opened URLs and share
 * logs. They are restored in finally blocks so that later tests keep the real streams.
 */
using System;
using System.IO;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The cash desk, the balance, Facebook sharing.</summary>
    public class MoneyTests
    {
        [Fact]
        public void CashDeskConvertsDepositsWithdrawsAndSends()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            g.Do("tap SideMenuPageButton[8].EnableLayerWithFastgameCheck Cashio");
            // Waits until the currency dropdown has one option per currency and more than one
            // currency exists, so index 1 is valid next.
            g.Until(() => g.L.cashio.currency.options.Count == g.L.cashio.currencies?.Length && g.L.cashio.currencies.Length > 1);
            // The slider's maximum equals the starting balance of 1000.
            Assert.Equal(1000, g.L.cashio.slider.maxValue);
            g.Do("type Cashio.currency 1", "type Cashio.slider 100");
            Assert.Equal("100 <size=42>TS</size>", g.L.cashio.tsValue.text);
            // The converted value is 100 TS times the second currency's setting_value.
            // Convert.ToString formats it with the current culture.
            Assert.Equal(Convert.ToString(100 * g.L.cashio.currencies[1].setting_value), g.L.cashio.valuteValue.text);

            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                g.Do("tap Cashio.OnDepositClick");
                // The deposit opens a checkout URL, seen only in the console output. The money
                // still reads 1000 afterwards, so depositing does not credit the balance by
                // itself.
                g.Until(() => output.ToString().Contains("OpenURL http://shop.example/payu/checkout/"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("1000", g.L.topMenu.money.text);

            g.Do("tap Cashio.OnWithdrawClick");
            // Withdrawing 100 opens WithdrawOk and lowers the money to 900.
            g.Until(() => g.Layer == Layer.WithdrawOk && g.L.topMenu.money.text == "900");
            g.Do("tap InterfaceManager.EnableLayer " + (int)Layer.Cashio, $"type Cashio.tsRecivierUid {boris.Uid}", "tap Cashio.OnSendTSClick");
            g.Until(() => g.L.notificationOverlay.text.text == "TS доставлено" && g.L.topMenu.money.text == "800");
            // Sending 100 more lowers the player to 800 and raises the peer from 1000 to 1100.
            Assert.Equal(1100, boris.Balance);
        }

        [Fact]
        public void BalanceEventsOfThisUserMoveTopMenuFinanceAndSlider()
        {
            using var g = new Game();
            Peer anna = g.SignUp("Анна Петрова");
            Peer boris = Peer.SignUp(g, "Борис");
            // Operation type 2 of 250 from the peer to the player raises the player from 1000 to
            // 1250. The top menu, the finance text and the cash slider maximum all follow.
            boris.Post($"/payment/create/{boris.Uid}", "operation_user_id", anna.Uid, "operation_type", 2, "operation_sum", 250);
            g.Until(() => g.L.topMenu.money.text == "1250");
            Assert.Contains("1250", g.L.financePage.infoText.text);
            Assert.Equal(1250, g.L.cashio.slider.maxValue);
        }

        [Fact]
        public void ShareGivesTheBonusOnceStatisticAndInviteAnswer()
        {
            using var g = new Game();
            g.SignUp("Анна Петрова");
            g.Do("tap FacebookShare.OnShareClick");
            // The first share sets has_bonus and changes the money. A second share leaves it
            // unchanged after half a second, so the bonus is paid once.
            g.Until(() => g.User.userInfo.has_bonus && g.L.topMenu.money.text != "1000");
            string bonus = g.L.topMenu.money.text;
            g.Do("tap FacebookShare.OnShareClick");
            g.Wait(0.5f);
            Assert.Equal(bonus, g.L.topMenu.money.text);

            var log = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(log);
            try
            {
                // ShareStatistic writes its result to standard error, and the invite tap runs
                // inside the same capture.
                g.Do("tap FacebookShare.ShareStatistic", "tap FacebookInviteToApp.OnInviteClick");
            }
            finally
            {
                Console.SetError(console);
            }
            Assert.Contains("Share stat result: ", log.ToString());
        }
    }
}
