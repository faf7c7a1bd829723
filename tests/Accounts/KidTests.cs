/*
 * Exercises the kid list on the device and on the fake server, and the chain request that sends
 * flagged kid changes. Kids are added, switched, renamed and deleted through the widget, the name
 * editor and the kid list menu. A fresh launch holds one local kid named Kid, and SignIn puts an
 * account and its kids on the server and fetches them. Adding or editing from the widget passes
 * the equation first. A change made while a chain is away, or while the chain cannot be sent,
 * keeps its flag; a restart reads kids, progress and language back from storage.
 */
using System.Linq;
using LearnApps;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityHost;
using Xunit;

namespace Accounts
{
    public class KidTests
    {
        /// <summary>
        /// Names lists local first names, deleted kids too when asked; ServerNames lists what the
        /// fake server holds under the test token.
        /// </summary>
        static string[] Names(bool includeDeleted = false) => AccountManager.Instance.ListKids(includeDeleted).Select(k => k.FirstName).ToArray();
        static string[] ServerNames() => LearnAppsServer.Kids(AccountScene.Token).Select(k => k.firstname).ToArray();

        /// <summary>
        /// Inactive rows are searched too, so a row hidden by the search filter can still be found;
        /// Single fails if two rows share a name.
        /// </summary>
        static KidNameItem Item(AccountScene s, string name) =>
            s.kids.content.GetComponentsInChildren<KidNameItem>(true).Single(i => i.Kid.FirstName == name);

        [Fact]
        public void WidgetAddsSwitchesRenamesAndDeletesKidsAfterTheEquationAndSendsThem()
        {
            Game.Launch();
            AccountScene.SignIn("Lea");
            var s = AccountScene.Build();
            Assert.Equal("Lea", s.widget.lblKid.text);
            // With only Lea there is no other kid to move to, so the right arrow is hidden.
            Assert.False(s.widget.btnRight.activeSelf);

            s.widget.AddKid();
            s.SolveEquation();
            // The editor opened to add a kid hides its delete button.
            Assert.False(s.editor.btnDelete.activeSelf);
            s.editor.txtKidName.text = "Noah";
            s.editor.Validate();
            Host.Run(0.5f);
            Assert.Equal("Noah", s.widget.lblKid.text);
            // Noah is added and made current, so both arrows show; ChangeKid(true) moves from Noah
            // to Lea and ChangeKid(false) back to Noah.
            Assert.True(s.widget.btnLeft.activeSelf && s.widget.btnRight.activeSelf);
            Assert.Equal(new[] { "Lea", "Noah" }, ServerNames());
            s.widget.ChangeKid(true);
            Assert.Equal("Lea", s.widget.lblKid.text);
            s.widget.ChangeKid(false);
            Assert.Equal("Noah", AccountManager.Instance.CurrentKid.FirstName);

            s.widget.EditKid();
            s.SolveEquation();
            // Editing opens the editor with the current kid's name filled in.
            Assert.Equal("Noah", s.editor.txtKidName.text);
            s.editor.txtKidName.text = "Noa";
            s.editor.Validate();
            Host.Run(0.5f);
            Assert.Equal("Noa", s.widget.lblKid.text);
            Assert.Equal(new[] { "Lea", "Noa" }, ServerNames());

            s.widget.EditKid();
            s.SolveEquation();
            // With two kids the delete button shows; after deleting Noah, Lea is current, the left
            // arrow hides and Noah is gone locally, even counting deleted kids, and on the server.
            Assert.True(s.editor.btnDelete.activeSelf);
            s.editor.DeleteConfirmed();
            Host.Run(0.5f);
            Assert.Equal("Lea", s.widget.lblKid.text);
            Assert.False(s.widget.btnLeft.activeSelf);
            Assert.Equal(new[] { "Lea" }, Names(true));
            Assert.Equal(new[] { "Lea" }, ServerNames());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AddingAKidWithoutAnAccountOpensTheDashboardsConnectPrompt()
        {
            Game.Launch();
            var s = AccountScene.Build();
            s.widget.AddKid();
            s.SolveEquation();
            Host.Run(1.2f);

            // Without an account the editor does not stay open: the dashboard's main menu shows
            // offline with the why-login popup, no kid is added and nothing is sent.
            Assert.False(s.editor.gameObject.activeSelf);
            Assert.Same(s.main, s.dashboard.currentMenu);
            Assert.True(s.main.panOffline.activeSelf);
            Assert.True(s.main.panWhyLoginPopup.gameObject.activeSelf);
            Assert.Equal(new[] { "Kid" }, Names());
            Assert.Empty(LearnAppsServer.Requests);
        }

        [Fact]
        public void KidListFiltersBySearchAndSelectingAKidMakesItCurrentAndReturnsToTheMenu()
        {
            Game.Launch();
            AccountScene.SignIn("Lea", "Noah", "Mia");
            var s = AccountScene.Build();

            s.dashboard.SetCurrentMenu(s.main);
            s.main.ChangeKid();
            Assert.Same(s.kidsMenu, s.dashboard.currentMenu);
            // There is one row per fetched kid, and Lea, the current kid, is marked selected.
            Assert.Equal(3, s.kids.content.childCount);
            Assert.True(Item(s, "Lea").IsSelected);

            // The filter ignores case, so "NO" leaves Noah as the only active row.
            s.kids.txtSearchField.text = "NO";
            s.kids.RefreshSearchFilter();
            Assert.Equal(new[] { "Noah" }, s.kids.content.GetComponentsInChildren<KidNameItem>().Select(i => i.Kid.FirstName));

            s.kids.txtSearchField.text = "";
            s.kids.RefreshSearchFilter();
            // Clicking Mia's row with the filter cleared makes her current, unselects Lea and
            // returns to the main menu, whose kid label follows.
            Item(s, "Mia").OnPointerClick(new PointerEventData(EventSystem.current));
            Host.Run(0.5f);
            Assert.Equal("Mia", AccountManager.Instance.CurrentKid.FirstName);
            Assert.False(Item(s, "Lea").IsSelected);
            Assert.Same(s.main, s.dashboard.currentMenu);
            Assert.Equal("Mia", s.main.lblCurrentKid.text);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void KidListCreatesAndDeletesKidsOnTheServerButNeverTheLastOne()
        {
            Game.Launch();
            AccountScene.SignIn("Lea");
            var s = AccountScene.Build();
            s.dashboard.SetCurrentMenu(s.kidsMenu);
            s.kids.CreateNewKid();
            s.editor.txtKidName.text = "Noah";
            s.editor.Validate();
            Host.Run(0.5f);
            // A new kid's row is placed first in the list.
            Assert.Equal("Noah", s.kids.content.GetChild(0).GetComponent<KidNameItem>().Kid.FirstName);
            Assert.Equal(new[] { "Lea", "Noah" }, ServerNames());

            Item(s, "Noah").EditKid();
            Assert.True(s.editor.btnDelete.activeSelf);
            s.editor.Delete();
            // Delete only asks, naming the kid in the question; DeleteConfirmed is what removes
            // it.
            Assert.Equal("Delete Noah?", s.editor.lblDelete.text);
            s.editor.DeleteConfirmed();
            Host.Run(0.5f);
            Assert.Equal(1, s.kids.content.childCount);

            Item(s, "Lea").EditKid();
            // With one kid left the delete button is hidden, and even calling DeleteConfirmed
            // directly leaves Lea in place on the device and the server.
            Assert.False(s.editor.btnDelete.activeSelf);
            s.editor.DeleteConfirmed();
            Host.Run(0.5f);
            Assert.Equal(new[] { "Lea" }, Names(true));
            Assert.Equal(new[] { "Lea" }, ServerNames());
        }

        [Theory]
        [InlineData("A", false)]
        [InlineData("Al", true)]
        [InlineData("Abcdefghijklmnopqrst", true)]
        [InlineData("Abcdefghijklmnopqrstu", false)]
        public void KidNamesNeedTwoToTwentyCharacters(string name, bool accepted)
        {
            Game.Launch();
            AccountScene.SignIn();
            var s = AccountScene.Build();
            s.widget.AddKid();
            s.SolveEquation();
            s.editor.txtKidName.text = name;
            s.editor.Validate();
            Host.Run(0.5f);

            // Names of 2 to 20 characters add the kid and close the editor; 1 or 21 characters add
            // nothing and leave the editor open.
            Assert.Equal(accepted, Names().Contains(name));
            Assert.Equal(!accepted, s.editor.gameObject.activeSelf);
        }

        [Fact]
        public void KidsAndTheirProgressAreSavedAndReadBackAtTheNextLaunch()
        {
            Game.Launch();
            var account = AccountManager.Instance;
            Assert.Equal(new[] { "Kid" }, Names());
            KidData lea = account.CreateLocalKid("Lea", null);
            // The kid's progress, the current kid and the language are all changed before the
            // restart.
            lea.state.currency = 7;
            lea.state.levelsCompletionStars[3][2] = true;
            account.CurrentKid = lea;
            account.SetLanguage("fr");

            // Host.Reset with the persistent data path restarts the app while keeping what was
            // stored, so the new AccountManager reads it back.
            Host.Reset(Application.persistentDataPath);
            var again = AccountManager.Instance;
            Assert.Equal(new[] { "Kid", "Lea" }, Names());
            Assert.Equal("Lea", again.CurrentKid.FirstName);
            Assert.Equal(7, again.CurrentKid.state.currency);
            Assert.True(again.CurrentKid.state.levelsCompletionStars[3][2]);
            Assert.Equal("fr", again.Language());
        }

        [Fact]
        public void ChainSendsFlaggedKidsThenClearsTheFlagsAndDropsDeletedKids()
        {
            Game.Launch();
            AccountScene.SignIn();
            LearnAppsServer.AddKid(AccountScene.Token, "id-Old", "Old", "");
            var account = AccountManager.Instance;
            KidData lea = account.CreateLocalKid("Lea", null);
            // Lea is new locally and flagged for creation; Old matches a server kid by id and is
            // flagged for deletion while current.
            lea.FlagUpdate = KidFlagUpdate.STATE_CREATE;
            KidData old = account.CreateLocalKid("Old", null);
            old.id = "id-Old";
            old.FlagUpdate = KidFlagUpdate.STATE_DELETE;
            account.CurrentKid = old;

            ResponseRequest answer = null;
            RequestManager.Instance.RequestChain(r => answer = r, RequestChainType.ChainOnly);
            account.RenameKid("Lea", "Leah"); // while the chain is away: still to be sent after it
            Host.Run(0.2f);

            Assert.True(answer.SuccessRequest());
            // The server gets Lea under the name she had when the chain left and loses Old;
            // locally Old is dropped even from the deleted list, Leah keeps her create flag and
            // every other kid's flag is cleared.
            Assert.Equal(new[] { "Lea" }, ServerNames());
            Assert.Equal(new[] { "Kid", "Leah" }, Names(true));
            Assert.All(account.ListKids(true), k => Assert.Equal(k == lea ? KidFlagUpdate.STATE_CREATE : KidFlagUpdate.STATE_NONE, k.FlagUpdate));
            // Deleting the current kid makes Kid current.
            Assert.Equal("Kid", account.CurrentKid.FirstName);
        }

        // No account, a token the server refuses, no server: the callback still comes and the changes stay to be sent.
        [Theory]
        [InlineData(null, true, "")]
        [InlineData("old-token", true, "unauthorized")]
        [InlineData(AccountScene.Token, false, "refused")]
        public void ChainThatCannotBeSentEndsInItsCallbackAndKeepsTheFlags(string token, bool serverUp, string error)
        {
            Game.Launch();
            LearnAppsServer.AddAccount(AccountScene.Email, AccountScene.Token);
            if (token != null) AccountManager.Instance.SetAccount(AccountScene.Email, token);
            // Pointing the server host at port 1 on the local machine makes the connection fail,
            // and the error then reports it as refused.
            if (!serverUp) AppSettings.serverHost = "http://127.0.0.1:1/";
            AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_DELETE;

            ResponseRequest answer = null;
            RequestManager.Instance.RequestChain(r => answer = r, RequestChainType.ChainAndFetch);
            Host.Run(0.2f);

            // With no account the callback reports success, and Contains with an empty string
            // passes whatever the error text; the other two rows report failure.
            Assert.Equal(error == "", answer.SuccessRequest());
            Assert.Contains(error, answer.Error().ToLower());
            // In every row the only kid keeps its delete flag.
            Assert.Equal(KidFlagUpdate.STATE_DELETE, AccountManager.Instance.ListKids(true).Single().FlagUpdate);
            // An unauthorized error makes CheckUnauthorizedException throw an
            // UnauthorizedAccessException whose message is "unauthorized".
            if (error == "unauthorized")
                Assert.Equal("unauthorized", Assert.Throws<UnauthorizedAccessException>(() => CheckErrorResponse.CheckUnauthorizedException(answer.Error())).Message);
        }
    }
}
