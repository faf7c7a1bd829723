/*
 * Checks the parents' dashboard built by DashboardScene: the equation that opens it and the main
 * menu's links and popups. It also covers switching menus, the back key, the language flags, the
 * music switch and the pages the web menus open. Each test launches the game, builds the scene and
 * opens the dashboard when it needs a menu. Host.Run or Host.Step then lets animations play. The
 * asserts read active objects, opened URLs and the user data saved in PlayerPrefs, which Saved
 * reads back from its stored XML.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Dashboard
{
    public class DashboardTests
    {
        static UserData Saved() => AccountManager.FromXml<UserData>(PlayerPrefs.GetString(AccountManager.PREFS_KEY));
        /// <summary>
        /// Flags are told apart by alpha: the current language's flag at 1 and the others at 0.4.
        /// </summary>
        static float Alpha(Button flag) => flag.colors.normalColor.a;

        [Fact]
        public void TheEquationOpensTheMainMenuWithTheTipItsLinksOpenAndBackClosesIt()
        {
            Game.Launch();
            var s = DashboardScene.Build();
            s.Dash.RequestToOpenDashboard();
            Host.Run(1f);
            // Asking to open shows the equation first, and the main menu stays hidden until it is
            // solved.
            Assert.True(s.Dash.menuEquation.gameObject.activeSelf);
            Assert.False(s.Main.gameObject.activeSelf);

            s.SolveEquation();
            var main = s.Main;
            Assert.Same(main, s.Dash.currentMenu);
            Assert.True(main.gameObject.activeSelf && s.Ballon.gameObject.activeSelf);
            // On a first entry without an account the main menu shows the offline panel, the
            // add-kid button, the default kid's name and the why-login popup, and counts one
            // entry.
            Assert.True(main.panOffline.activeSelf && main.btnAddKid.activeSelf);
            Assert.False(main.panOnline.activeSelf || main.btnSwitchKid.activeSelf);
            Assert.Equal("Kid", main.lblCurrentKid.text);
            Assert.True(main.panWhyLoginPopup.gameObject.activeSelf);
            Assert.Equal(1, Saved().nbTimesEnteredDashboard);

            main.GoFacebook(); main.GoTwitter(); main.GoBlog(); main.GoMail(); main.GoRateUs();
            // Each link method opens one URL, in the order called.
            Assert.Equal(new[] { ContentMenuMain.facebookURL, ContentMenuMain.twitterURL, ContentMenuMain.blogURL,
                "mailto:support@learnapps.example?subject=Busy%20Music&body=", "market://details?id=com.learnapps.babycoding" }, Host.OpenedUrls);

            // Back clears the current menu at once, but the menu hides only after its 0.6-second
            // animation.
            s.Dash.Back();
            Assert.Null(s.Dash.currentMenu);
            Host.Run(0.6f);
            Assert.False(main.gameObject.activeSelf);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(true, 0, false, false)]  // first entry, connected: no tip, no popup
        [InlineData(false, 1, false, true)]  // a later entry: the rate-us popup
        [InlineData(true, 3, true, false)]   // popup already seen
        public void FirstEntryShowsTheTipWhenNotConnectedLaterOnesTheRateUsPopupUntilSeen(bool connected, int entries, bool seen, bool rateUs)
        {
            Game.Launch();
            var account = AccountManager.Instance;
            account.user.nbTimesEnteredDashboard = entries;
            account.HasSeenRateUsPopup = seen;
            if (connected)
            {
                account.SetAccount("parent@example.com", "token-1");
                account.CreateLocalKid("Tom", null);
            }
            var s = DashboardScene.Build();
            s.OpenDashboard();
            Host.Run(1.6f);

            var main = s.Main;
            // No row is a first entry without an account, so the why-login popup never shows.
            Assert.False(main.panWhyLoginPopup.gameObject.activeSelf);
            Assert.Equal(rateUs, main.rateUsPopup.panRateUs.gameObject.activeSelf);
            // The seen flag is saved when it was already set or when the popup shows now, and each
            // opening adds one entry.
            Assert.Equal(seen || rateUs, Saved().hasSeenRateUsPopup);
            Assert.Equal(entries + 1, Saved().nbTimesEnteredDashboard);
            Assert.Equal(connected, main.panOnline.activeSelf);
            Assert.Equal(connected, main.btnSwitchKid.activeSelf);
            Assert.Equal(connected ? "parent@example.com" : "", main.lblEmailConnected.text);
        }

        [Fact]
        public void RateUsPopupShowsOnF12AndHidesOnEscape()
        {
            Game.Launch();
            var rate = DashboardScene.Build().Main.rateUsPopup;
            // F12 shows the popup with its click-out panel and marks it seen; Escape hides both
            // within 1.1 seconds.
            DashboardScene.Press(KeyCode.F12);
            Assert.True(rate.panRateUs.gameObject.activeSelf && rate.panClickOut.gameObject.activeSelf);
            Assert.True(Saved().hasSeenRateUsPopup);

            DashboardScene.Press(KeyCode.Escape);
            Host.Run(1.1f);
            Assert.False(rate.panRateUs.gameObject.activeSelf || rate.panClickOut.gameObject.activeSelf);
        }

        [Fact]
        public void SwitchingHidesTheOldMenuAndAndroidBackReturnsToTheMainMenuThenCloses()
        {
            Game.Launch();
            var s = DashboardScene.Build();
            s.OpenDashboard();
            s.Dash.SetCurrentMenu(s.Settings);
            Host.Run(0.6f);
            Assert.True(s.Settings.gameObject.activeSelf);
            Assert.False(s.Main.gameObject.activeSelf);

            // On iPhone Escape leaves the open menu as it is; on Android it acts as the back key.
            Host.SetPlatform(RuntimePlatform.IPhonePlayer);
            DashboardScene.Press(KeyCode.Escape);
            Assert.Same(s.Settings, s.Dash.currentMenu);

            Host.SetPlatform(RuntimePlatform.Android);
            AccountManager.Instance.RenameKid("Kid", "Zoe");
            DashboardScene.Press(KeyCode.Escape);
            Assert.Same(s.Main, s.Dash.currentMenu);
            Assert.True(s.Main.gameObject.activeSelf);
            Host.Run(0.9f); // the title bar slides out before the menu hides
            Assert.True(s.Settings.gameObject.activeSelf);
            Host.Run(0.2f);
            Assert.False(s.Settings.gameObject.activeSelf);

            DashboardScene.Press(KeyCode.Escape);
            Assert.Null(s.Dash.currentMenu);
            // The widget shows the renamed kid once the dashboard has closed.
            Assert.Equal("Zoe", s.Dash.currentKidWidget.lblKid.text);
            Host.Run(0.6f);
            Assert.False(s.Main.gameObject.activeSelf);
        }

        [Fact]
        public void ChoosingALanguageRetranslatesAndMarksItsFlagAndTheMusicSwitchMutesTheSound()
        {
            Game.Launch();
            var s = DashboardScene.Build();
            s.OpenDashboard();
            s.Dash.SetCurrentMenu(s.Settings);
            Host.Step();
            // Before any choice the title is English and the English flag is the marked one.
            Assert.Equal("Delete [KID]?", DashboardScene.Title(s.Settings));
            Assert.Equal(1f, Alpha(s.English));
            Assert.Equal(0.4f, Alpha(s.French), 3);

            // Clicking French switches the translation, saves the choice and retranslates the open
            // menu's title.
            DashboardScene.Click(s.French);
            Assert.Equal("fr", TranslationManager.Instance.GetLanguageCode());
            Assert.Equal("fr", Saved().language);
            Assert.Equal("Supprimer [KID] ?", DashboardScene.Title(s.Settings));
            Assert.Equal(0.4f, Alpha(s.English), 3);
            Assert.Equal(1f, Alpha(s.French));

            var sound = SoundManager.Instance.audioSource;
            // Turning music off saves sound as false and mutes the source, so PlayClickSound adds
            // no one-shot; turning it back on unmutes and adds exactly one.
            DashboardScene.Click(s.Settings.chkMusic);
            Assert.False(Saved().sound);
            Host.Step();
            int played = sound.OneShots.Count;
            s.Dash.PlayClickSound();
            Assert.True(sound.mute);
            Assert.Equal(played, sound.OneShots.Count);

            DashboardScene.Click(s.Settings.chkMusic);
            Assert.True(Saved().sound);
            Host.Step();
            s.Dash.PlayClickSound();
            Assert.False(sound.mute);
            Assert.Equal(played + 1, sound.OneShots.Count);
        }

        [Fact]
        public void TheSavedLanguageMarksItsFlagAndMenusShownAgainFollowASwitch()
        {
            Game.Launch();
            AccountManager.Instance.SetLanguage("fr");
            var s = DashboardScene.Build();
            s.OpenDashboard();
            s.Dash.SetCurrentMenu(s.MoreApps);
            Host.Step();
            // A language saved before the dashboard opens already applies to the first menu shown,
            // and its flag is the marked one.
            Assert.Equal("Supprimer [KID] ?", DashboardScene.Title(s.MoreApps));

            s.Dash.SetCurrentMenu(s.Settings);
            Host.Run(1.1f);
            Assert.False(s.MoreApps.gameObject.activeSelf);
            Assert.Equal(1f, Alpha(s.French));
            Assert.Equal(0.4f, Alpha(s.English), 3);
            DashboardScene.Click(s.English);
            Assert.Equal("en", Saved().language);

            // A menu shown again after the switch takes the new language.
            s.Dash.SetCurrentMenu(s.MoreApps);
            Assert.Equal("Delete [KID]?", DashboardScene.Title(s.MoreApps));
        }

        [Fact]
        public void WebMenusOpenTheirPageOnceShownAfterTheirStart()
        {
            Game.Launch();
            var s = DashboardScene.Build();
            s.OpenDashboard();
            s.Dash.SetCurrentMenu(s.MoreApps);
            // A web menu opens nothing when it is made current; its page opens once time runs, and
            // switching to the privacy menu opens that page and hides the more-apps menu.
            Assert.Empty(Host.OpenedUrls);
            Host.Run(1.1f);
            s.Dash.SetCurrentMenu(s.Privacy);
            Host.Run(1.1f);
            Assert.Equal(new[] { "https://www.learnapps.example/embed/catalog/en/LearnApps",
                "https://assets.learnapps.example/prod/legal/legal-en.html" }, Host.OpenedUrls);
            Assert.False(s.MoreApps.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("fr", "legal-fr")]
        [InlineData("de", "legal-en")]
        public void PrivacyPolicyIsTheFrenchLegalPageOnlyForFrench(string language, string page)
        {
            Game.Launch();
            AccountManager.Instance.SetLanguage(language);
            var s = DashboardScene.Build();
            s.OpenDashboard();
            s.Dash.SetCurrentMenu(s.Privacy);
            Host.Step();
            // Only French gets the French legal page; other languages, German here, get the
            // English one.
            Assert.Equal(new[] { "https://assets.learnapps.example/prod/legal/" + page + ".html" }, Host.OpenedUrls);
        }
    }
}
