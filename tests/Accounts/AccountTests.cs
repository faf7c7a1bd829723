/*
 * Checks the feedback form, log-out, the dashboard's login and the more-apps icon against the fake
 * server. Each test launches the game, signs in when it needs an account, builds AccountScene and
 * calls the methods its buttons would call. Host.Run then advances time so requests and animations
 * finish. The asserts read what LearnAppsServer recorded, which panels are active and whether
 * Host.Exceptions stayed empty. Each recorded request is a JSON body whose task field names the
 * server task.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using LearnApps;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Accounts
{
    public class AccountTests
    {
        /// <summary>
        /// Reads the task number from a recorded JSON body, so a run of requests can be compared as
        /// a list of task kinds.
        /// </summary>
        static int Task(string body) => JsonDocument.Parse(body).RootElement.GetProperty("task").GetInt32();

        [Fact]
        public void FeedbackPostsTheMessageWithTheAccountAndDeviceAndShowsTheSentPanel()
        {
            Game.Launch();
            // SignIn with no kids sends no fetch, so the feedback post is the only recorded
            // request and Single below holds.
            AccountScene.SignIn();
            var s = AccountScene.Build();
            var f = s.feedback;
            // The form's address starts out filled with the signed-in account's address.
            Assert.Equal(AccountScene.Email, f.txtEmail.text);

            f.txtPhone.text = "555-0100";
            f.txtFeedback.text = "The red car is great";
            f.SendFeedback();
            Host.Run(1.5f);

            JsonElement sent = JsonDocument.Parse(LearnAppsServer.Requests.Single()).RootElement;
            Assert.Equal((int)TypeTask.TASK_SUPPORT, sent.GetProperty("task").GetInt32());
            Assert.Equal(AccountScene.Token, sent.GetProperty("token").GetString());
            JsonElement p = sent.GetProperty("params");
            // The params object carries the three fields under these names; the client field
            // checked next holds game, version, device and the current kid's name and id,
            // separated by newlines.
            Assert.Equal(new[] { AccountScene.Email, "555-0100", "The red car is great" }, new[] { "email", "phone", "message" }.Select(k => p.GetProperty(k).GetString()));
            KidData kid = AccountManager.Instance.CurrentKid;
            Assert.Equal("Game: BabyCoding\nVersion:1.0\nDevice: " + SystemInfo.deviceName + " " + SystemInfo.deviceModel + " " + SystemInfo.operatingSystem
                + "\nKid: " + kid.firstname + " " + kid.id, p.GetProperty("client").GetString());

            Assert.True(f.panSent.gameObject.activeSelf);
            Assert.False(f.panSend.gameObject.activeSelf);
            // After posting, the message box is emptied.
            Assert.Equal("", f.txtFeedback.text);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("", "Hello", true)]
        [InlineData("parent@example", "Hello", true)]
        [InlineData("parent.example.com", "Hello", true)]
        [InlineData("parent@example.com", "", false)]
        public void FeedbackRefusesABadAddressOrAnEmptyMessage(string email, string message, bool addressError)
        {
            Game.Launch();
            var s = AccountScene.Build();
            var f = s.feedback;
            f.txtEmail.text = email;
            f.txtFeedback.text = message;
            f.SendFeedback();
            Host.Run(0.5f);

            // The first three rows have a missing or malformed address and raise only the address
            // mark; the last has a good address and no message and raises only the message mark.
            Assert.Equal(addressError, f.imgCoordError.activeSelf);
            Assert.Equal(!addressError, f.imgFeedbackError.activeSelf);
            // After three more seconds both marks have gone again, and no row ever reaches the
            // server.
            Host.Run(3f);
            Assert.False(f.imgCoordError.activeSelf || f.imgFeedbackError.activeSelf);
            Assert.Empty(LearnAppsServer.Requests);
        }

        [Fact]
        public void LogoutSendsTheChangesThenLogsOutAndShowsTheOfflinePanel()
        {
            Game.Launch();
            AccountScene.SignIn();
            var s = AccountScene.Build();
            // Flagging the current kid as changed makes log-out send a chain request with that
            // change before the logout request itself, in that order.
            AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
            s.dashboard.SetCurrentMenu(s.main);
            Assert.True(s.main.panOnline.activeSelf);
            Assert.Equal(AccountScene.Email, s.main.lblEmailConnected.text);

            s.main.Logout();
            Host.Run(0.2f);

            Assert.Equal(new[] { (int)TypeTask.TASK_CHAIN, (int)TypeTask.TASK_LOGOUT }, LearnAppsServer.Requests.Select(Task));
            // Only the last request, the logout, is checked for the token.
            Assert.Contains("\"token\":\"" + AccountScene.Token + "\"", LearnAppsServer.Requests.Last());
            Assert.False(AccountManager.Instance.IsConnected());
            Assert.True(s.main.panOffline.activeSelf);
            Assert.False(s.main.panOnline.activeSelf);
        }

        [Fact]
        public void LoginFromTheDashboardSendsTheDevicesKidsAndTakesTheAccounts()
        {
            Game.Launch();
            LearnAppsServer.AddAccount(AccountScene.Email, AccountScene.Token, "secret");
            LearnAppsServer.AddKid(AccountScene.Token, "id-Lea", "Lea", "");
            var s = AccountScene.Build();
            var l = s.kidsMenu;
            // The equation stands between the parent and the dashboard, so it is solved before the
            // main menu can be used.
            s.dashboard.RequestToOpenDashboard();
            s.SolveEquation();
            Assert.True(s.main.panOffline.activeSelf);
            // Before SetInApp(true) asking for the login leaves the main menu current; only
            // afterwards does the login-and-kids menu open, with its login panel shown and the kid
            // list hidden.
            s.main.ShowLoginMenu();
            Assert.Same(s.main, s.dashboard.currentMenu);
            AccountManager.Instance.SetInApp(true);
            s.main.ShowLoginMenu();
            Assert.Same(l, s.dashboard.currentMenu);
            Assert.True(l.panLogin.activeSelf);
            Assert.False(s.kids.gameObject.activeSelf);

            l.txtEmail.text = AccountScene.Email;
            l.txtPassword.text = "wrong";
            // A wrong password shows the error label and leaves the device signed out.
            l.Login();
            Host.Run(0.2f);
            Assert.True(l.lblError.gameObject.activeSelf);
            Assert.False(AccountManager.Instance.IsConnected());

            l.txtPassword.text = "secret";
            l.Login();
            Host.Run(0.3f);
            Assert.Equal(AccountScene.Token, AccountManager.Instance.TokenAccount());
            Assert.False(l.panLogin.activeSelf);
            // After login the list shows the device's own kid first and the account's kid after
            // it, while the server holds them the other way round, its Lea first and then the
            // device's Kid.
            Assert.Equal(new[] { "Kid", "Lea" }, s.kids.content.GetComponentsInChildren<KidNameItem>().Select(i => i.Kid.FirstName));
            Assert.Equal(new[] { "Lea", "Kid" }, LearnAppsServer.Kids(AccountScene.Token).Select(k => k.firstname));
            s.dashboard.Back();
            Assert.True(s.main.panOnline.activeSelf);
            Assert.Equal(AccountScene.Email, s.main.lblEmailConnected.text);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void MoreAppsIconShowsTheSpotlightAndOpensItsStorePageAfterTheEquation()
        {
            Game.Launch();
            var s = AccountScene.Build(withMoreApps: true);
            Transform panel = s.moreApps.parentPanel.transform;
            // The panel starts off screen at x 600 and slides to 0 only after the spotlight and
            // icon downloads, which the 1.5-second run allows.
            Assert.Equal(600f, panel.position.x, 1);
            Host.Run(1.5f);

            Assert.Contains("/embed/spot/en/android/BabyCoding", LearnAppsServer.Gets);
            Assert.Contains("/embed/icon.png", LearnAppsServer.Gets);
            Assert.NotNull(s.moreApps.GetComponent<Image>().sprite);
            Assert.Equal(0f, panel.position.x, 1);
            // The icon is cached as a file in persistent data and its URL is kept in PlayerPrefs;
            // the next test relies on both.
            Assert.True(File.Exists(Application.persistentDataPath + "/MoreApps.png"));
            Assert.Equal(LearnAppsServer.BaseUrl + "embed/icon.png", PlayerPrefs.GetString("MoreAppsIcon"));

            // Tapping the icon before the equation opens no URL; the store page opens only once
            // the parent has solved it.
            s.moreApps.OpenAppStoreUrl();
            Assert.Empty(Host.OpenedUrls);
            s.SolveEquation();
            Assert.Equal(new[] { LearnAppsServer.BaseUrl + "store/android/spotlight" }, Host.OpenedUrls);
        }

        [Fact]
        public void MoreAppsIconReusesTheCachedIconWhileItsUrlIsUnchanged()
        {
            Game.Launch();
            AccountScene.Build(withMoreApps: true);
            Host.Run(1.5f);
            // Clearing the server's record of gets and restarting with Host.Reset while keeping
            // persistent data leaves only the cached file and saved URL from the first run.
            LearnAppsServer.Reset();

            Host.Reset(Application.persistentDataPath);
            var s = AccountScene.Build(withMoreApps: true);
            Host.Run(1.5f);

            // Because the saved URL is unchanged the icon is not fetched again, yet a sprite is
            // still set and the panel still slides in.
            Assert.DoesNotContain("/embed/icon.png", LearnAppsServer.Gets);
            Assert.Equal(1, s.moreApps.GetComponent<Image>().sprite.texture.width);
            Assert.Equal(0f, s.moreApps.parentPanel.transform.position.x, 1);
        }
    }
}
