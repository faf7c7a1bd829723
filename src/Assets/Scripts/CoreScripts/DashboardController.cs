/*
 * Keeps one dashboard menu open at a time through currentMenu. The equation menu must succeed
 * before the main menu opens, and the Android back key goes from a sub-menu to the main menu, then
 * closes it.
 */
#region

using UnityEngine;

#endregion

public class DashboardController : MonoBehaviour
{
    public MenuEquation menuEquation;
    public ContentMenuMain mainMenu;
    public ContentMenuLoginAndKids loginAndKidsMenu;
    public AudioClip clickAudio;
    public CurrentKidWidget currentKidWidget;
    public AbstractContentMenu currentMenu;
    public bool allMenuClosed = true;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
            Back();
    }

    public void RequestToOpenDashboard()
    {
        menuEquation.Show(ShowDashboardOnEquationSuccess);
    }

    private void ShowDashboardOnEquationSuccess()
    {
        // The count is read before the increment, so only the 0 to 1 entry counts as first.
        bool isFirstEntry = AccountManager.Instance.user.nbTimesEnteredDashboard == 0;
        AccountManager.Instance.user.nbTimesEnteredDashboard++;
        AccountManager.Instance.SaveUserData();

        SetCurrentMenu(mainMenu);

        // A first entry while signed out shows the account tip. Later entries show the rate popup
        // until it is seen. A first entry while connected shows neither.
        if(isFirstEntry && ! AccountManager.Instance.IsConnected())
            mainMenu.ShowCreateAccountTipAfterDelay();
        else if(!isFirstEntry && ! AccountManager.Instance.HasSeenRateUsPopup) 
            StartCoroutine(mainMenu.ShowRateUsPopupAfterDelay());
    }

    public void ShowDashboardToConnect()
    {
        SetCurrentMenu(mainMenu);
        StartCoroutine(mainMenu.ChangeKidAfterDelay(1));
    }

    public void SetCurrentMenu(AbstractContentMenu pNewMenu)
    {
        // The old menu is hidden only when it differs, so passing the open menu again keeps it
        // visible; null closes everything.
        if (currentMenu != pNewMenu && currentMenu != null) currentMenu.SetVisibility(false);
        if (pNewMenu != null)
            pNewMenu.SetVisibility(true);
        currentMenu = pNewMenu;
    }

    public void Back()
    {
        if (currentMenu == mainMenu)
        {
            SetCurrentMenu(null);
            currentKidWidget.Refresh();
        }
        else if (currentMenu != null)
        {
            SetCurrentMenu(mainMenu);
        }
    }

    public void PlayClickSound()
    {
        SoundManager.Instance.PlaySound(clickAudio);
    }
}
