/*
 * Logs in with the typed email and password through RequestManager. On success it stores the
 * token, flags the device's kids and asks for a chain-and-fetch request, then refreshes which
 * panel is shown. Panels are refreshed before each showing, so the menu opens on the right one.
 */
using UnityEngine;
using UnityEngine.UI;

// The login and kids menu: offline its login panel, connected the account's kids (KidManagement refreshes the list when shown).
public class ContentMenuLoginAndKids : AbstractSpecificContentMenu
{
    public KidManagement kidManagement;
    public GameObject panLogin;
    public InputField txtEmail;
    public InputField txtPassword;
    public Text lblError;

    public override void SetVisibility(bool pIsShown)
    {
        if (pIsShown)
            this.RefreshPanels();
        base.SetVisibility(pIsShown);
    }

    private void RefreshPanels()
    {
        bool connected = AccountManager.Instance.IsConnected();
        this.panLogin.SetActive(!connected);
        this.lblError.gameObject.SetActive(false);
        this.kidManagement.gameObject.SetActive(connected);
    }

    public void Login()
    {
        this.lblError.gameObject.SetActive(false);
        RequestManager.Instance.RequestLogin(this.txtEmail.text, this.txtPassword.text, this.LoginCompleted);
    }

    private void LoginCompleted(ResponseRequest pResponse)
    {
        if (!pResponse.SuccessRequest())
        {
            Debug.Log("Login failed: " + pResponse.Error());
            this.lblError.gameObject.SetActive(true);
            return;
        }

        AccountManager account = AccountManager.Instance;
        // The token is read from the response data, and SetAccount saves it before the kids are
        // flagged.
        account.SetAccount(this.txtEmail.text, pResponse.Data()["token"].str);

        // Send this device's kids to the account, then take the account's.
        foreach (KidData kid in account.ListKids(false))
            if (kid.FlagUpdate == KidFlagUpdate.STATE_NONE)
                kid.FlagUpdate = KidFlagUpdate.STATE_CREATE;
        // Kids still at STATE_NONE now carry STATE_CREATE into the chain request. forceUserUpdate
        // lets UpdateKidsFromServer take the account's kids once. Saving first keeps both in
        // PlayerPrefs across a restart.
        account.forceUserUpdate = true;
        account.SaveUserData();
        // The callback refreshes the panels whatever the chain result.
        RequestManager.Instance.RequestChain(pChain => this.RefreshPanels(), RequestChainType.ChainAndFetch);
    }
}
