// Unity's part: the parents' dashboard objects its scripts read (the dashboard itself is a Unity asset and not here).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;

namespace Dashboard
{
    public class DashboardScene
    {
        /// <summary>
        /// Components the tests drive: Ballon is the tip under the main menu, and English and
        /// French are the flag buttons in settings.
        /// </summary>
        public DashboardController Dash;
        public ContentMenuMain Main;
        public ContentMenuSettings Settings;
        public ContentMenuMoreApps MoreApps;
        public ContentMenuPrivacyPolicy Privacy;
        public Ballon Ballon;
        public Button English, French;

        public static DashboardScene Build()
        {
            var s = new DashboardScene();
            // Everything is created inside the Host.Build callback, and the single Host.Step after
            // it lets the components run their first frame.
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                Scenes.Add<EventSystem>("EventSystem");
                var canvas = Scenes.Add<Canvas>("Canvas").transform;
                var dash = s.Dash = Scenes.Add<DashboardController>("Dashboard", canvas);
                dash.menuEquation = Scenes.Equation(canvas);
                // PlayClickSound plays this clip, and tests count the one-shots it adds.
                dash.clickAudio = Host.CreateClip("Click", 0.2f);

                var main = s.Main = dash.mainMenu = Scenes.Add<ContentMenuMain>("ContentMenuMain", dash.transform, false);
                var t = main.transform;
                main.panTop = Scenes.Add<UISlide>("PanTop", t);
                main.panBottom = Scenes.Add<UISlide>("PanBottom", t);
                main.panWhyLoginPopup = Scenes.Add<UISlide>("WhyLoginPopup", t, false);
                main.panOnline = Scenes.Obj("PanOnline", t);
                main.panOffline = Scenes.Obj("PanOffline", t);
                main.lblEmailConnected = Scenes.Add<Text>("Email", main.panOnline.transform);
                main.lblCurrentKid = Scenes.Add<Text>("CurrentKid", t);
                main.btnSwitchKid = Scenes.Obj("BtnSwitchKid", t);
                main.btnAddKid = Scenes.Obj("BtnAddKid", t);
                // The tip and both rate-us panels start inactive; tests expect the dashboard to
                // show them only on the right entries.
                s.Ballon = Scenes.Add<Ballon>("Ballon", t, false);
                var rate = main.rateUsPopup = Scenes.Add<RateUsPopup>("RateUsPopup", canvas);
                rate.panClickOut = Scenes.Add<UIFade>("ClickOut", rate.transform, false);
                rate.panRateUs = Scenes.Add<UISlide>("PanRateUs", rate.transform, false);

                var settings = s.Settings = Menu<ContentMenuSettings>("ContentMenuSettings", dash);
                settings.chkMusic = Scenes.Add<Toggle>("Music", settings.transform);
                // Toggling the music switch calls OnMusicSettingPressed whatever the switch's new
                // value.
                settings.chkMusic.onValueChanged.AddListener(on => settings.OnMusicSettingPressed());
                s.English = Country(settings, "en");
                s.French = Country(settings, "fr");
                s.MoreApps = Menu<ContentMenuMoreApps>("ContentMenuMoreApps", dash);
                s.Privacy = Menu<ContentMenuPrivacyPolicy>("ContentMenuPrivacyPolicy", dash);

                var widget = dash.currentKidWidget = Scenes.Add<CurrentKidWidget>("CurrentKidWidget", canvas);
                widget.lblKid = Scenes.Add<Text>("Kid", widget.transform);
                widget.btnLeft = Scenes.Obj("Left", widget.transform);
                widget.btnRight = Scenes.Obj("Right", widget.transform);
            });
            Host.Step();
            return s;
        }

        // A menu opened from the main menu, with its title bar.
        static T Menu<T>(string name, DashboardController dash) where T : AbstractSpecificContentMenu
        {
            // Each such menu starts inactive under the dashboard, and its title takes the
            // "deleteKid" translation, so tests can compare it with a known English or French
            // string.
            var menu = Scenes.Add<T>(name, dash.transform, false);
            var bar = Scenes.Add<SpecificContentMenuController>("TitleBar", menu.transform);
            bar.uiSlide = Scenes.Add<UISlide>("Slide", bar.transform);
            bar.lblTitle = Scenes.Add<Text>("Title", bar.transform).gameObject.AddComponent<TranslatedText>();
            bar.lblTitle.textId = "deleteKid";
            return menu;
        }

        /// <summary>
        /// The first Text in the menu, inactive ones included, is the title bar's label.
        /// </summary>
        public static string Title(AbstractSpecificContentMenu menu) => menu.GetComponentInChildren<Text>(true).text;

        static Button Country(ContentMenuSettings settings, string code)
        {
            // Each flag button gets a CountryButton for its language code, and clicking the button
            // calls SelectCountry.
            var button = Scenes.Add<Button>("Flag-" + code, settings.transform);
            var country = button.gameObject.AddComponent<CountryButton>();
            country.menuSettings = settings;
            country.countryCode = code;
            button.onClick.AddListener(country.SelectCountry);
            return button;
        }

        // The parent solves the equation shown before the dashboard opens.
        public void OpenDashboard()
        {
            Dash.RequestToOpenDashboard();
            SolveEquation();
        }

        public void SolveEquation()
        {
            // Enters the tens digit and then the units digit of the product: 6 and 7 give 42,
            // entered as 4 then 2, and the 1.5-second run lets the success animation end.
            var equation = Dash.menuEquation;
            int answer = int.Parse(equation.txtNumber1.text) * int.Parse(equation.txtNumber2.text);
            equation.EnterAnswer(answer / 10);
            equation.EnterAnswer(answer % 10);
            Host.Run(1.5f);
        }

        /// <summary>
        /// Button and Toggle both handle pointer clicks, so the cast reaches their click handler as
        /// a tap would.
        /// </summary>
        public static void Click(Selectable target) => ((IPointerClickHandler)target).OnPointerClick(new PointerEventData(EventSystem.current));

        public static void Press(KeyCode key)
        {
            // The key is held for one step and released for the next, so scripts that poll the
            // keyboard each frame see one press.
            Host.SetKey(key, true);
            Host.Step();
            Host.SetKey(key, false);
            Host.Step();
        }
    }
}
