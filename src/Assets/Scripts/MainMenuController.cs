/*
 * Runs the main menu. It plays the theme, starts each mode's scene through LoadSceneWithDelay, and
 * locks the competition, garage and bonus modes until the full version is bought. Update polls
 * AccountManager.InApp each frame to hide lock overlays and purchase buttons. It also retries
 * FullVersionIAP.Init every two seconds while the game is neither bought nor connected. A purchase
 * goes through MenuEquation first, and only on success does BuyEquationPassed start the purchase
 * and show the wait canvas, with a failure callback that opens the internet error popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    public GameObject internetErrorPopup;

    public GameObject buyPopup;

    public GameObject CompButtonBlock;
    public GameObject GarageButtonBlock;
    public GameObject BonusButtonBlock;

    public GameObject FullUnlockButton;
    public GameObject RestorePurchaseButton;

    public CheatButton cheatButton;

    public MenuEquation equationMenu;

    public GameObject pleaseWaitCanvas;

    public Text priceText;

    public DashboardController dashboardRef;
    public GameObject dashBoardTop;

    public GameObject schoolEdition;

    public AudioClip menuTheme;
    public AudioClip buttonClick;

    public FullVersionIAP iapManager;

    /// <summary>
    /// Seconds gathered toward the next reconnect attempt. It is reset to 0 on each attempt.
    /// </summary>
    private float timeSinceLastConnect;
    private const float TIME_BETWEEN_CONNECT_ATTEMPTS = 2f;
	
    /// <summary>
    /// GameObject.Find only finds active objects, so CanvasPopupWaiting must start active in the
    /// scene for this lookup to succeed. It is then hidden.
    /// </summary>
    void Awake()
    {
        GameObject objInfo = GameObject.Find("CanvasPopupWaiting");

        objInfo.SetActive(false);
    }

    void Start ()
    {
        // Simply tell the Account Manager to load the kid state from the server the next time it has the chance
        AccountManager.Instance.forceUserUpdate = true;

        SoundManager.Instance.PlaySound(menuTheme);

        iapManager = FullVersionIAP.Instance;

        // School edition builds show the extra schoolEdition object.
        if (iapManager.isSchoolEdition)
        {
            schoolEdition.SetActive(true);
        }
    }

    void Update()
    {
        // After a purchase each lock or purchase button is deactivated. The activeSelf check means
        // SetActive runs only once per object.
        if (CompButtonBlock.activeSelf && AccountManager.Instance.InApp())
        {
            CompButtonBlock.SetActive(false);
        }

        if (GarageButtonBlock.activeSelf && AccountManager.Instance.InApp())
        {
            GarageButtonBlock.SetActive(false);
        }

        if (FullUnlockButton.activeSelf && AccountManager.Instance.InApp())
        {
            FullUnlockButton.SetActive(false);
        }

        if (BonusButtonBlock.activeSelf && AccountManager.Instance.InApp())
        {
            BonusButtonBlock.SetActive(false);
        }

        if(RestorePurchaseButton.activeSelf && AccountManager.Instance.InApp())
        {
            RestorePurchaseButton.SetActive(false);
        }

        // Keep trying to connect to purchasing if not connected yet
        if (!AccountManager.Instance.InApp() && !FullVersionIAP.Instance.IsConnected())
        {
            timeSinceLastConnect += Time.deltaTime;

            if(timeSinceLastConnect > TIME_BETWEEN_CONNECT_ATTEMPTS)
            {
                timeSinceLastConnect = 0.0f;

                FullVersionIAP.Instance.Init();
            }
        }

        // Editor-only shortcut: pressing A deletes all saved PlayerPrefs.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.A))
        {
            PlayerPrefs.DeleteAll();
        }

        // Escape, which is the Android back button, closes the buy popup first and then the
        // internet error popup. It quits only from the bare menu, with no dashboard menu or top
        // bar open.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Go through any open popup first
                if (buyPopup.activeInHierarchy)
                {
                    ToggleBuyPopup(false);
                }
                // Internet error
                else if (internetErrorPopup.activeInHierarchy)
                {
                    internetErrorPopup.SetActive(false);
                }
                // Main menu
                else if (dashboardRef.currentMenu == null && !dashBoardTop.activeInHierarchy && !buyPopup.activeInHierarchy && !internetErrorPopup.activeInHierarchy)
                {
                    Application.Quit();
                }
            }
        }
    }
    
    /// <summary>
    /// Always opens TrackGame in normal mode. If the cheat button was held past 5 s, it first
    /// unlocks track level 64 and competition level 20, saves, and starts a RequestChain with
    /// ChainAndFetch.
    /// </summary>
    public void ClassicButtonPressed()
    {
        SoundManager.Instance.PlaySound(buttonClick);
        iTween.PunchScale(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.75f);

        // Do the cheat
        if (cheatButton.holdTime > 5f)
        {
            FullVersionIAP.Instance.Cheat();

            AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel = 64;
            AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel = 20;
            AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
            AccountManager.Instance.SaveUserData();

            RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
        }

        // Cleared here and set by BonusButtonPressed, so an earlier bonus visit does not carry
        // over into the normal track game.
        AccountManager.Instance.isBonusLevelUI = false;
        StartCoroutine(LoadSceneWithDelay("TrackGame"));
    }

    /// <summary>
    /// A player who has not bought the game gets the buy popup instead of the scene. The garage and
    /// bonus buttons follow the same rule.
    /// </summary>
    public void CompetitionButtonPressed()
    {
        iTween.PunchScale(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.75f);
        SoundManager.Instance.PlaySound(buttonClick);

        if(AccountManager.Instance.InApp())
        {
            StartCoroutine(LoadSceneWithDelay("CompetitionGame"));
        }
        else
        {
            ToggleBuyPopup(true);
        }
    }

    public void GarageButtonPressed()
    {
        iTween.PunchScale(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.75f);
        SoundManager.Instance.PlaySound(buttonClick);

        if (AccountManager.Instance.InApp())
        {
            StartCoroutine(LoadSceneWithDelay("Garage"));
        }
        else
        {
            ToggleBuyPopup(true);
        }
    }

    public void BonusButtonPressed()
    {
        iTween.PunchScale(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.75f);
        SoundManager.Instance.PlaySound(buttonClick);

        if (AccountManager.Instance.InApp())
        {
            AccountManager.Instance.isBonusLevelUI = true;
            StartCoroutine(LoadSceneWithDelay("TrackGame"));
        }
        else
        {
            ToggleBuyPopup(true);
        }

    }

    /// <summary>
    /// The price text is refreshed both when the popup opens and when it closes.
    /// </summary>
    public void ToggleBuyPopup(bool enabled)
    {
        priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
        buyPopup.SetActive(enabled);
    }

    /// <summary>
    /// Without a purchasing connection the internet popup is shown instead of the equation.
    /// </summary>
    public void BuyButtonPressed()
    {
        SoundManager.Instance.PlaySound(buttonClick);

        if (FullVersionIAP.Instance.IsConnected())
        {
            equationMenu.Show(new MenuEquation.StatusUpdateSuccess(BuyEquationPassed));
        }
        else
        {
            internetErrorPopup.SetActive(true);
        }
    }

    public void RestoreButtonPressed()
    {
        SoundManager.Instance.PlaySound(buttonClick);

        if (FullVersionIAP.Instance.IsConnected())
        {
            FullVersionIAP.Instance.RestorePurchases();
        }
        else
        {
            internetErrorPopup.SetActive(true);
        }
    }

    /// <summary>
    /// Called by MenuEquation on success. The wait canvas stays up until something calls
    /// CloseWaitCanvas.
    /// </summary>
    private void BuyEquationPassed()
    {
        FullVersionIAP iapManager = FullVersionIAP.Instance;
        iapManager.BuyFullVersion(new FullVersionIAP.FailureCallBack(OpenInternetPopup));
        pleaseWaitCanvas.SetActive(true);
    }

    public void CloseWaitCanvas()
    {
        pleaseWaitCanvas.SetActive(false);
    }

    private void OpenInternetPopup()
    {
        internetErrorPopup.SetActive(true);
    }

    /// <summary>
    /// The wait gives the punch animation and click sound time to play before the scene switches.
    /// </summary>
    private IEnumerator LoadSceneWithDelay(string sceneName)
    {
        yield return Yielders.Get(1f);
        SceneManager.LoadScene(sceneName);
    }
}
