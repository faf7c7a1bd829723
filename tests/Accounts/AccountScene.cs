// Unity's part for the account tests: the dashboard objects that the kid menus, feedback, log out and the more-apps icon read.
using LearnApps;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Accounts
{
    public class AccountScene
    {
        /// <summary>
        /// Tests in all the account files sign in with these values, and the token is also the key
        /// under which the fake server keeps an account's kids.
        /// </summary>
        public const string Email = "parent@example.com", Token = "token-1";

        /// <summary>
        /// Build creates each of these components and keeps it here so tests can call its methods
        /// and read its widgets.
        /// </summary>
        public DashboardController dashboard;
        public ContentMenuMain main;
        public ContentMenuLoginAndKids kidsMenu;
        public KidManagement kids;
        public CurrentKidWidget widget;
        public KidNameEditor editor;
        public MenuEquation equation;
        public ContentMenuSendFeedback feedback;
        public MoreAppsIcon moreApps;

        // An account on the server, this device signed in to it and, as at launch, its kids fetched.
        public static void SignIn(params string[] serverKids)
        {
            // The fake server learns the account first, then each kid under its token with an id
            // of "id-" plus the name, so "Lea" gets "id-Lea".
            LearnAppsServer.AddAccount(Email, Token);
            foreach (string name in serverKids) LearnAppsServer.AddKid(Token, "id-" + name, name, "");
            AccountManager.Instance.SetAccount(Email, Token);
            // With no server kids nothing is fetched, so signing in records no request on the fake
            // server, which tests that count requests rely on.
            if (serverKids.Length == 0) return;
            AccountManager.Instance.forceUserUpdate = true;
            RequestManager.Instance.RequestFetch(null);
            // Running 0.2 seconds gives the fetch time to come back before the caller builds the
            // scene or asserts.
            Host.Run(0.2f);
        }

        public static AccountScene Build(bool withMoreApps = false)
        {
            var s = new AccountScene();
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                Scenes.Add<EventSystem>("EventSystem");
                Scenes.Add<GoogleAnalyticsV3>("GAv3");
                var canvas = Scenes.Add<Canvas>("Canvas").transform;
                s.equation = Scenes.Equation(canvas);

                // The name editor starts inactive, and both the widget and the kid list open this
                // one instance, so its fields are filled here only once.
                var e = s.editor = Scenes.Add<KidNameEditor>("KidNameEditor", canvas, false);
                e.gameObject.AddComponent<UIFade>();
                e.txtKidName = A<InputField>("Name", e);
                e.btnDelete = O("Delete", e);
                e.panConfirmDelete = A<UISlide>("ConfirmDelete", e);
                e.lblDelete = A<Text>("Question", e.panConfirmDelete);

                var d = s.dashboard = Scenes.Add<DashboardController>("Dashboard", canvas);
                d.menuEquation = s.equation;
                // One object fills the dashboard's main-menu slot, this scene's field and the
                // local variable; it starts inactive until the dashboard shows it.
                var m = d.mainMenu = s.main = A<ContentMenuMain>("MainMenu", d, false);
                m.panTop = A<UISlide>("Top", m); m.panBottom = A<UISlide>("Bottom", m);
                m.panWhyLoginPopup = A<UISlide>("WhyLogin", m, false);
                m.panOnline = O("Online", m); m.panOffline = O("Offline", m);
                m.lblEmailConnected = A<Text>("Email", m.panOnline.transform);
                m.lblCurrentKid = A<Text>("CurrentKid", m);
                m.btnSwitchKid = O("SwitchKid", m); m.btnAddKid = O("AddKid", m);

                // The login-and-kids menu is stored in the dashboard, in the main menu and in this
                // scene, and starts inactive like the main menu.
                var l = d.loginAndKidsMenu = m.contentMenuLoginAndKids = s.kidsMenu = A<ContentMenuLoginAndKids>("LoginAndKids", d, false);
                l.panLogin = O("Login", l);
                l.txtEmail = A<InputField>("LoginEmail", l.panLogin.transform); l.txtPassword = A<InputField>("Password", l.panLogin.transform);
                l.lblError = A<Text>("Error", l.panLogin.transform);
                var k = l.kidManagement = s.kids = A<KidManagement>("KidManagement", l);
                k.content = O("Content", k).transform;
                k.txtSearchField = A<InputField>("Search", k);
                k.kidNameEditor = e; k.dashboardController = d;
                // The row is built once at the scene root and turned into a prefab, from which the
                // kid list makes one row per kid under its content.
                var item = Scenes.Add<KidNameItem>("KidNameItem");
                item.imgBackground = A<Image>("Background", item); item.imgKid = A<Image>("Kid", item); item.imgEdit = A<Image>("Edit", item);
                item.lblKidName = A<Text>("Name", item);
                k.kidNameItemPrefab = Host.Prefab(item.gameObject).transform;

                var w = d.currentKidWidget = s.widget = Scenes.Add<CurrentKidWidget>("CurrentKidWidget", canvas);
                w.menuEquation = s.equation; w.kidNameEditor = e; w.dashboardController = d;
                w.lblKid = A<Text>("Kid", w);
                w.btnLeft = O("Left", w); w.btnRight = O("Right", w);

                var f = s.feedback = A<ContentMenuSendFeedback>("SendFeedback", d);
                f.panSend = A<UIFade>("Send", f);
                // The sent panel starts hidden; feedback tests expect it shown and the send panel
                // hidden after a successful post.
                f.panSent = A<UIFade>("Sent", f, false);
                f.btnSend = A<UISlide>("SendButton", f);
                f.txtEmail = A<InputField>("Email", f); f.txtPhone = A<InputField>("Phone", f); f.txtFeedback = A<InputField>("Message", f);
                f.imgCoordError = O("EmailError", f); f.imgFeedbackError = O("MessageError", f);

                // Only the more-apps tests ask for the icon; its panel is the object the icon
                // moves, and the added Image is where the downloaded sprite goes.
                if (withMoreApps)
                {
                    var panel = Scenes.Obj("MoreAppsPanel", canvas);
                    s.moreApps = A<MoreAppsIcon>("MoreAppsIcon", panel.transform);
                    s.moreApps.gameObject.AddComponent<Image>();
                    s.moreApps.parentPanel = panel; s.moreApps.menuEquation = s.equation;
                }
            });
            // A single step after Host.Build lets the new components run their first frame before
            // any test reads them.
            Host.Step();
            return s;
        }

        /// <summary>
        /// A adds a component of type T on a new child of the parent, and its flag can create the
        /// object inactive; O adds a bare child object.
        /// </summary>
        static T A<T>(string name, Component parent, bool active = true) where T : Component => Scenes.Add<T>(name, parent.transform, active);
        static GameObject O(string name, Component parent) => Scenes.Obj(name, parent.transform);

        // The parent answers the equation shown, then its success animation ends.
        public void SolveEquation()
        {
            // Fails the test at once if no equation is on screen, rather than typing into a hidden
            // one.
            Assert.True(equation.gameObject.activeSelf);
            // Multiplies the two numbers shown and enters the product one digit at a time, each
            // char minus '0' giving its value: 3 and 4 give "12", entered as 1 then 2.
            string product = (int.Parse(equation.txtNumber1.text) * int.Parse(equation.txtNumber2.text)).ToString();
            foreach (char digit in product) equation.EnterAnswer(digit - '0');
            // The 1.5-second run lets the success animation finish before the test goes on.
            Host.Run(1.5f);
        }
    }
}
