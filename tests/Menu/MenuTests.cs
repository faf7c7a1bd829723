// The main menu with its purchase store, the parental gate and the purchase switch.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Menu
{
    public class MenuTests
    {
        internal static string Active => SceneManager.GetActiveScene().name;
        static bool InApp => AccountManager.Instance.InApp();

        // The store object kept from the first scene, with its wait canvas and restore-failed popup.
        static void Store(bool school = false)
        {
            var iap = Scenes.Add<FullVersionIAP>("FullVersionIAP");
            // Set before the store's first frame; the init theory expects a school edition to
            // count as paid with nothing stored.
            iap.isSchoolEdition = school;
            // Both popups start hidden; the restore theory reads them back through
            // FullVersionIAP.Instance.
            iap.canvasPleaseWait = Scenes.Obj("PleaseWait", iap.transform, false);
            iap.popupRestorePurchaseFailed = Scenes.Obj("RestoreFailed", iap.transform, false);
        }

        // The store, then the main menu with its buttons wired as in the scene.
        internal static MainMenuController OpenMenu(bool school = false)
        {
            // Only MainMenu has a real builder; the three targets hold just a camera, so a test
            // can assert which one became active.
            Host.RegisterScene("MainMenu", Scenes.MainMenu);
            foreach (string s in new[] { "TrackGame", "CompetitionGame", "Garage" }) Host.RegisterScene(s, () => Host.CreateMainCamera());
            Host.Build(() => Store(school));
            Host.LoadScene("MainMenu");
            var menu = Object.FindObjectOfType<MainMenuController>();
            // Each name pairs with its controller handler; Click later finds the button by that
            // name.
            var calls = new (string, UnityAction)[] { ("Classic", menu.ClassicButtonPressed), ("Competition", menu.CompetitionButtonPressed),
                ("Garage", menu.GarageButtonPressed), ("Bonus", menu.BonusButtonPressed), ("Buy", menu.BuyButtonPressed), ("Restore", menu.RestoreButtonPressed) };
            Host.Build(() =>
            {
                foreach (var (name, call) in calls)
                {
                    var b = Scenes.Add<Button>(name, menu.transform.parent);
                    // Buttons sit 150 apart by sibling index at y 400, so each Click presses a
                    // distinct point.
                    b.transform.localPosition = new Vector3(150 * b.transform.GetSiblingIndex(), 400, 0);
                    b.onClick.AddListener(call);
                }
            });
            Host.Step();
            return menu;
        }

        internal static void Click(string name)
        {
            // Down and up are set in separate frames, so the press and the release each get a
            // frame of their own.
            Vector3 at = GameObject.Find(name).transform.position;
            Host.SetMouse(at, true); Host.Step();
            Host.SetMouse(at, false); Host.Step();
        }

        static void Press(KeyCode key) { Host.SetKey(key, true); Host.Step(); Host.SetKey(key, false); Host.Step(); }

        static MenuEquation NewEquation()
        {
            MenuEquation eq = null;
            // The equation is created inside Host.Build and handed out through the captured local.
            Host.Build(() => eq = Scenes.Equation(Scenes.Add<Canvas>("Canvas").transform));
            return eq;
        }

        static void Answer(MenuEquation eq, int offset = 0)
        {
            // The product is typed as tens then units: 7 * 8 = 56 enters 5 and 6; offset 1 makes
            // 57, offset 10 makes 66.
            int product = int.Parse(eq.txtNumber1.text) * int.Parse(eq.txtNumber2.text) + offset;
            eq.EnterAnswer(product / 10);
            eq.EnterAnswer(product % 10);
        }

        [Fact]
        public void MainMenuPlaysTheThemeAndClassicLoadsTheTrackGame()
        {
            Game.Launch();
            // Set beforehand so the test shows that Classic clears it.
            AccountManager.Instance.isBonusLevelUI = true;
            var menu = OpenMenu();

            Assert.Null(GameObject.Find("CanvasPopupWaiting"));
            Assert.Contains(menu.menuTheme, SoundManager.Instance.audioSource.OneShots);
            AccountManager.Instance.SaveUserData();
            Press(KeyCode.A);
            Assert.NotEqual("", PlayerPrefs.GetString(AccountManager.PREFS_KEY));
            Click("Classic");
            // The scene switch has to fall between 0.8 and 1.1 seconds after the click.
            Host.Run(0.8f);
            Assert.Equal("MainMenu", Active);
            Host.Run(0.3f);
            Assert.Equal("TrackGame", Active);
            Assert.False(AccountManager.Instance.isBonusLevelUI);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("Competition", "CompetitionGame", false)]
        [InlineData("Garage", "Garage", false)]
        [InlineData("Bonus", "TrackGame", true)]
        public void LockedButtonsOpenTheBuyPopupUntilPaid(string button, string scene, bool bonusUI)
        {
            Game.Launch();
            // The buy popup shows the store's localized price text exactly as given.
            FakeStore.LocalizedPrice = "2,99 €";
            var menu = OpenMenu();

            Click(button);
            Assert.True(menu.buyPopup.activeSelf);
            Assert.Equal("2,99 €", menu.priceText.text);
            // A locked button leaves the scene unchanged even after 1.5 seconds.
            Host.Run(1.5f);
            Assert.Equal("MainMenu", Active);

            AccountManager.Instance.SetInApp(true);
            // One frame after the purchase flag is set hides all three lock blocks plus the buy
            // and restore buttons.
            Host.Step();
            foreach (var block in new[] { menu.CompButtonBlock, menu.GarageButtonBlock, menu.BonusButtonBlock, menu.FullUnlockButton, menu.RestorePurchaseButton })
                Assert.False(block.activeSelf);
            Click(button);
            Host.Run(1.1f);
            Assert.Equal(scene, Active);
            // Only Bonus leads to TrackGame with the bonus level UI flag set.
            Assert.Equal(bonusUI, AccountManager.Instance.isBonusLevelUI);
        }

        [Fact]
        public void AndroidBackClosesTheBuyPopupThenQuits()
        {
            Game.Launch();
            var menu = OpenMenu();
            Click("Competition");

            // The first Escape only closes the popup; the second, with nothing open, asks to quit.
            Press(KeyCode.Escape);
            Assert.False(menu.buyPopup.activeSelf);
            Assert.False(Host.QuitRequested);
            Press(KeyCode.Escape);
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void HoldingTheCheatButtonOverFiveSecondsUnlocksTheLevelsOnClassic()
        {
            Game.Launch();
            OpenMenu();
            // Touch 0 at the screen origin is held through 5.1 seconds, then touch 1 taps Classic
            // for one frame while touch 0 stays down.
            var cheat = new Touch(0, Vector2.zero);
            Host.SetTouches(cheat);
            Host.Run(5.1f);
            Host.SetTouches(cheat, new Touch(1, GameObject.Find("Classic").transform.position));
            Host.Step();
            Host.SetTouches(cheat);
            Host.Step();

            // The cheat sets the last unlocked track level to 64 and competition level to 20, and
            // stores the purchase hash under "IAP".
            Assert.Equal(64, AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel);
            Assert.Equal(20, AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel);
            Assert.Equal(FullVersionIAP.ComputeIAPHash(), PlayerPrefs.GetString("IAP"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BuyAsksTheEquationAndUnlocksOnlyWithAStoreReceipt(bool receipt)
        {
            Game.Launch();
            var menu = OpenMenu();
            // Without a receipt the store purchase does not complete, so InApp stays false.
            if (receipt) FakeStore.SetReceipt(FullVersionIAP.kProductFullGameIAP);

            Click("Buy");
            Assert.True(menu.equationMenu.IsShown());
            Assert.False(InApp);
            // Buy only shows the parental gate; nothing is bought until it is answered.
            Answer(menu.equationMenu);
            Host.Run(1.5f);

            Assert.Equal(receipt, InApp);
            var reloaded = Object.FindObjectOfType<MainMenuController>();
            // Either way the menu is reloaded into a new controller, which needs one frame before
            // its lock block reflects InApp.
            Assert.NotEqual(menu, reloaded);
            Host.Step();
            Assert.Equal(!receipt, reloaded.CompButtonBlock.activeSelf);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TrackGameBuyAsksTheEquationFirstAndTheUnpaidStoreKeepsItLocked()
        {
            Game.Launch();
            Host.Build(() => Store());
            var m = TrackScene.Build();

            // On the track scene Buy also opens the gate first; with no receipt the purchase stays
            // off, yet the scene is reloaded into a new manager.
            m.BuyButtonPressed();
            Assert.True(m.equationMenu.IsShown());
            Answer(m.equationMenu);
            Host.Run(1.5f);
            Assert.False(InApp);
            Assert.NotEqual(m, TrackGameManager.Instance);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(null, false, false)]
        [InlineData("hash", false, true)]
        [InlineData("IAPPurchased", false, false)]
        [InlineData(null, true, true)]
        public void InitUnlocksFromTheStoredPurchaseHashOrTheSchoolEdition(string stored, bool school, bool paid)
        {
            Game.Launch();
            // The flag starts opposite to the expected result, so each case proves that startup
            // sets it from the stored hash or the edition rather than keeping it.
            AccountManager.Instance.SetInApp(!paid);
            // Only the computed hash unlocks; any other stored string, such as "IAPPurchased",
            // leaves the game locked.
            if (stored != null) PlayerPrefs.SetString("IAP", stored == "hash" ? FullVersionIAP.ComputeIAPHash() : stored);
            var menu = OpenMenu(school);

            Assert.Equal(paid, InApp);
            Assert.Equal(school, menu.schoolEdition.activeSelf);
            Assert.Equal(!paid, menu.CompButtonBlock.activeSelf);
        }

        [Theory]
        [InlineData(RuntimePlatform.IPhonePlayer, false, true, false)]
        [InlineData(RuntimePlatform.IPhonePlayer, true, false, true)]
        [InlineData(RuntimePlatform.Android, true, false, false)]
        public void RestoreOnIOSUnlocksWithAReceiptElseShowsTheFailedPopup(RuntimePlatform platform, bool receipt, bool failed, bool paid)
        {
            Game.Launch();
            // Restore acts on iOS: with a receipt it unlocks, without one it shows the failed
            // popup; Android with a receipt neither unlocks nor shows it.
            Host.SetPlatform(platform);
            OpenMenu();
            if (receipt) FakeStore.SetReceipt(FullVersionIAP.kProductFullGameIAP);

            Click("Restore");
            Assert.Equal(failed, FullVersionIAP.Instance.popupRestorePurchaseFailed.activeSelf);
            // The wait canvas is hidden again once the click is handled, in every case.
            Assert.False(FullVersionIAP.Instance.canvasPleaseWait.activeSelf);
            Assert.Equal(paid, InApp);
        }

        [Fact]
        public void EquationShowsAProductAndCallsBackAfterTheSuccessBlink()
        {
            Game.Launch();
            var eq = NewEquation();
            bool passed = false;
            eq.Show(() => passed = true);

            Assert.True(eq.gameObject.activeSelf && eq.IsShown());
            Answer(eq);
            // A right answer shows success at once; the callback fires between 1.1 and 1.4
            // seconds, the gate hides then, and the click-out zone half a second later.
            Assert.True(eq.imgSuccess.activeSelf);
            Host.Run(1.1f);
            Assert.False(passed);
            Assert.True(Host.RunUntil(() => passed, 0.3f));
            Assert.False(eq.IsShown());
            Host.Run(0.5f);
            Assert.False(eq.clickOutZone.gameObject.activeSelf);
        }

        [Fact]
        public void EquationNumbersHaveASmallSumAndATwoDigitProductAndEscapeHides()
        {
            Game.Launch();
            var eq = NewEquation();
            // A hundred draws check that each factor lies in 1..9 and each product in 15..99, so
            // Answer always types two digits.
            for (int i = 0; i < 100; i++)
            {
                eq.Show(null);
                int a = int.Parse(eq.txtNumber1.text), b = int.Parse(eq.txtNumber2.text);
                Assert.InRange(a, 1, 9);
                Assert.InRange(b, 1, 9);
                Assert.InRange(a + b, 2, 12);
                Assert.InRange(a * b, 15, 99);
            }
            Press(KeyCode.Escape);
            Assert.False(eq.IsShown());
        }

        [Theory]
        [InlineData(1)]
        [InlineData(10)]
        public void AWrongAnswerShowsTheErrorClearsItAndTheGateStaysOpen(int offset)
        {
            Game.Launch();
            var eq = NewEquation();
            bool passed = false;
            eq.Show(() => passed = true);

            // Offset 1 spoils the units digit and offset 10 the tens digit; both must show the
            // error.
            Answer(eq, offset);
            Assert.True(eq.imgError.activeSelf);
            eq.EnterAnswer(3); // a digit during the error is not kept
            // After 1.1 seconds the error is cleared, both answer fields are empty and the gate
            // stays open for another try.
            Host.Run(1.1f);
            Assert.False(eq.imgError.activeSelf);
            Assert.Equal("", eq.txtAnswer1.text + eq.txtAnswer2.text);
            Assert.True(eq.IsShown());
            Assert.False(passed);

            Answer(eq);
            // A correct second try still passes within 1.5 seconds.
            Assert.True(Host.RunUntil(() => passed, 1.5f));
        }

        [Fact]
        public void InAppTogglerFlipsThePurchaseAndItsLabel()
        {
            Game.Launch();
            Text label = null;
            InAppToggler toggler = null;
            Host.Build(() => label = Scenes.Add<Text>("Label", (toggler = Scenes.Add<InAppToggler>("InAppToggler")).transform));
            // After Launch the purchase is off, and one frame writes that into the label.
            Host.Step();
            Assert.Equal("InApp Purchase: Off", label.text);

            // Each toggle flips the account's InApp flag and rewrites the label at once, without a
            // frame.
            toggler.ToggleInAppPurchases();
            Assert.True(InApp);
            Assert.Equal("InApp Purchase: On", label.text);
            toggler.ToggleInAppPurchases();
            Assert.False(InApp);
            Assert.Equal("InApp Purchase: Off", label.text);
        }
    }
}
