// Unity's part: the objects of each scene the start loads (the scenes themselves are Unity assets and not here).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;

public static class Scenes
{
    public static void RegisterAll()
    {
        // Host loads scenes by these names. Program calls RegisterAll before Host.LoadFirstScene,
        // so both builders exist when the first scene is loaded.
        Host.RegisterScene("Loading", Loading);
        Host.RegisterScene("MainMenu", MainMenu);
    }

    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        // Every object gets a RectTransform so it can sit under a Canvas as a UI element. Passing
        // false to SetParent keeps its local position, rotation and scale rather than its world
        // ones.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        // Objects created inactive, such as the popups, stay hidden until their owner activates
        // them.
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    // First scene: the managers, FullVersionIAP, the loading screen with its content child.
    public static void Loading()
    {
        Host.CreateMainCamera();
        // The GAv3 object is kept across scene loads. GoogleAnalyticsSingleton forwards to
        // GoogleAnalyticsV3.instance and drops its calls while that is null.
        Object.DontDestroyOnLoad(Add<GoogleAnalyticsV3>("GAv3").gameObject);
        var iap = Add<FullVersionIAP>("FullVersionIAP");
        iap.canvasPleaseWait = Obj("CanvasPleaseWait", iap.transform, false);
        iap.popupRestorePurchaseFailed = Obj("PopupRestorePurchaseFailed", iap.transform, false);
        var loading = Add<LoadingScreenTallavanVideoController>("LoadingScreen");
        Obj("Content", loading.transform);
    }

    public static void MainMenu()
    {
        Host.CreateMainCamera();
        Add<EventSystem>("EventSystem");
        Obj("CanvasPopupWaiting");
        var canvas = Add<Canvas>("Canvas").transform;
        var menu = Add<MainMenuController>("MainMenuController", canvas);
        menu.internetErrorPopup = Obj("InternetErrorPopup", canvas, false);
        menu.buyPopup = Obj("BuyPopup", canvas, false);
        // The price text is a child of the buy popup, so it is shown and hidden together with it.
        menu.priceText = Add<Text>("Price", menu.buyPopup.transform);
        menu.CompButtonBlock = Obj("CompButtonBlock", canvas);
        menu.GarageButtonBlock = Obj("GarageButtonBlock", canvas);
        menu.BonusButtonBlock = Obj("BonusButtonBlock", canvas);
        menu.FullUnlockButton = Obj("FullUnlockButton", canvas);
        menu.RestorePurchaseButton = Obj("RestorePurchaseButton", canvas);
        menu.cheatButton = Add<CheatButton>("CheatButton", canvas);
        menu.pleaseWaitCanvas = Obj("PleaseWaitCanvas", canvas, false);
        menu.schoolEdition = Obj("SchoolEdition", canvas, false);
        menu.dashBoardTop = Obj("DashboardTop", canvas, false);
        // The equation menu is built before the dashboard so that the same MenuEquation can be
        // handed to both the main menu and the dashboard.
        menu.equationMenu = Equation(canvas);
        menu.dashboardRef = Add<DashboardController>("Dashboard", canvas);
        menu.dashboardRef.menuEquation = menu.equationMenu;
        menu.menuTheme = Host.CreateClip("MenuTheme", 60f);
        menu.buttonClick = Host.CreateClip("ButtonClick", 0.2f);
    }

    public static MenuEquation Equation(Transform parent)
    {
        // Built inactive. Its texts and images are its children, and the success and error images
        // start hidden.
        var equation = Add<MenuEquation>("MenuEquation", parent, false);
        var t = equation.transform;
        equation.txtNumber1 = Add<Text>("Number1", t);
        equation.txtNumber2 = Add<Text>("Number2", t);
        equation.txtAnswer1 = Add<Text>("Answer1", t);
        equation.txtAnswer2 = Add<Text>("Answer2", t);
        equation.imgSuccess = Obj("Success", t, false);
        equation.imgError = Obj("Error", t, false);
        equation.popup = Obj("Popup", t);
        equation.clickOutZone = Add<UIFade>("ClickOutZone", t);
        return equation;
    }
}
