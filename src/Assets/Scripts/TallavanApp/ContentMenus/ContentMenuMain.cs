/*
 * Drives the main dashboard menu. Showing it slides the top and bottom panels in, shows every
 * balloon found beneath it, and refreshes the online or offline panel from AccountManager; hiding
 * it slides those panels out again. Button handlers open external pages, the support mail, the
 * rate popup or the store listing. Kid switching either moves to the login-and-kids menu through
 * the parent DashboardController or, when offline, wobbles the offline panel and shows the login
 * tip. ShowCreateAccountTipAfterDelay and ChangeKidAfterDelay share that tip panel, and each sets
 * its delayIn before sliding it in.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ContentMenuMain : AbstractContentMenu
{
    public static string facebookURL = "https://www.facebook.com/LearnApps/";
    public static string twitterURL = "https://twitter.com/learnapps";
    public static string blogURL = "http://www.learnapps.example";
    
    public UISlide panTop;
    public UISlide panBottom;
    public UISlide panWhyLoginPopup;
    public GameObject panOnline;
    public GameObject panOffline;
    public Text lblEmailConnected;
    public Text lblCurrentKid;
    public GameObject btnSwitchKid;
    public GameObject btnAddKid;
    public ContentMenuLoginAndKids contentMenuLoginAndKids;
    public RateUsPopup rateUsPopup;
    /// <summary>
    /// Balloon cache gathered on the first show, with inactive children included. It stays null
    /// until then, so hiding before any show skips the balloons.
    /// </summary>
    private Ballon[] tabBallons;
    
    void Start()
    {
    }

    
    public override void SetVisibility(bool pIsShown)
    {
        base.SetVisibility(pIsShown);
        if (pIsShown)
        {
            this.panTop.SlideIn();
            this.panBottom.SlideIn();
            if (this.tabBallons == null)
                this.tabBallons = this.GetComponentsInChildren<Ballon>(true);
            foreach (Ballon ball in this.tabBallons)
                ball.Show();

            this.RefreshCurrentConnection();
            
        } else
        {
            this.panTop.SlideOut();
            this.panBottom.SlideOut();
            // The login tip is only slid out here, so closing the menu also dismisses a tip opened
            // by either tip method.
            this.panWhyLoginPopup.SlideOut();
            if (this.tabBallons != null)
                foreach (Ballon ball in this.tabBallons)
                    ball.Hide();
        }
        
    }
    
    /// <summary>
    /// Syncs the online/offline panels, the email label and the kid buttons with the account state.
    /// It runs on each show and after Logout.
    /// </summary>
    private void RefreshCurrentConnection()
    {
        bool connected = AccountManager.Instance.IsConnected();
        this.panOnline.SetActive(connected);
        this.panOffline.SetActive(!connected);
        if (connected)
        {
            this.lblEmailConnected.text = AccountManager.Instance.GetEmailAccount();
        }
        // Add is offered when offline or when the account lists at most one kid. For example,
        // connected with three kids hides it.
        this.btnAddKid.SetActive(!connected || AccountManager.Instance.ListKids(false).Count <= 1);
        // Reads the state set on the line above, so these two lines must stay in order. Switch is
        // the inverse of Add's activeInHierarchy, which is also false when a parent of Add is
        // inactive.
        this.btnSwitchKid.SetActive(!this.btnAddKid.activeInHierarchy);
        this.lblCurrentKid.text = AccountManager.Instance.CurrentKid.FirstName;
    }
    
    
    /// <summary>
    /// Leaves delayIn at 1 afterwards; ChangeKidAfterDelay sets it back to 0 before its own
    /// slide-in.
    /// </summary>
    public void ShowCreateAccountTipAfterDelay()
    {
        this.panWhyLoginPopup.delayIn = 1;
        this.panWhyLoginPopup.SlideIn();
    }
    
     /// <summary>
     /// Coroutine that runs only when passed to StartCoroutine, then opens the rate popup 1.5
     /// seconds later.
     /// </summary>
     public IEnumerator ShowRateUsPopupAfterDelay()
    {
        yield return new WaitForSeconds(1.5f);
        this.ShowRateUsPopup();
    }

    


    #region START GO FUNCTIONS
    public void GoFacebook()
    {
        Application.OpenURL(facebookURL);
    }

    public void GoTwitter()
    {
        Application.OpenURL(twitterURL);
    }

    public void GoBlog()
    {
        Application.OpenURL(blogURL);
    }

    public void GoMail()
    {
        string mailTo = "support@learnapps.example";
        string subject = "Busy Music";
        string body = string.Empty;
        // Only the subject is escaped; the body is empty, so nothing follows body=.
        Application.OpenURL("mailto:" + mailTo + "?subject=" + System.Uri.EscapeDataString(subject) + "&body=" + body);
    }

    public void ShowRateUsPopup()
    {
        this.rateUsPopup.IsVisible = true;
    }

    public void GoRateUs()
    {   
        string url = "http://www.learnapps.example";

        // Both branches overwrite the initial url, so the link depends only on the build flag. The
        // market scheme opens the Android store app.
        if (AppSettings.isAmazonBuild)
            url = "http://www.amazon.com/gp/mas/dl/android?p=com.learnapps.babycoding";
        else
            url = "market://details?id=com.learnapps.babycoding";

        Application.OpenURL(url);
    }
    #endregion END GO FUNCTION
    
    public void ChangeKid()
    {
        // The delay only affects the offline branch; the connected branch switches menus at once.
        StartCoroutine(this.ChangeKidAfterDelay(0f));
    }
    
    public IEnumerator ChangeKidAfterDelay(float pDelay)
    {
        // If account connected, then go to management screen.
        if (AccountManager.Instance.IsConnected())
        {

            this.gameObject.GetComponentInParent<DashboardController>().SetCurrentMenu(this.contentMenuLoginAndKids);
        }
        else
        {
            // Let other menu's disappear befor showing tooltip.
            yield return new WaitForSeconds(pDelay);

            // Wobble button
            iTween.PunchScale(this.panOffline.gameObject, new Vector3(0.5f, 0.5f, 0f), 1.5f);

            // Show login tooltip.
            this.panWhyLoginPopup.delayIn = 0f;
            // Slides in only when the tip is not already active, so a repeated press while it
            // shows just wobbles the panel again.
            if (!this.panWhyLoginPopup.gameObject.activeInHierarchy)
                this.panWhyLoginPopup.SlideIn();
        }
    }

    public void ShowLoginMenu()
    {
        // Does nothing unless the complete version is purchased.
        if (AccountManager.Instance.HasPurchasedCompleteVersion)
            this.transform.GetComponentInParent<DashboardController>().SetCurrentMenu(this.contentMenuLoginAndKids);
    }

    public void Logout()
    {
        // The chain request is issued before the local LogOut. The panels are refreshed afterwards
        // so they show the offline state.
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndLogOut);
        AccountManager.Instance.LogOut();
        this.RefreshCurrentConnection();
    }

}
