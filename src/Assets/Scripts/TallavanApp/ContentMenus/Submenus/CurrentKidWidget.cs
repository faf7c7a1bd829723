/*
 * Shows the current kid's name with left/right arrows that cycle through the account's kids; the
 * arrows appear only with more than one kid. Adding and editing both pass through menuEquation,
 * whose confirmation opens the shared kidNameEditor. Its result creates, renames or flags a kid
 * for deletion in AccountManager, saves, requests a ChainAndFetch sync and refreshes the widget.
 * Adding while offline sends the user to the dashboard's connect screen instead.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CurrentKidWidget : MonoBehaviour
{
    public MenuEquation menuEquation;
    public KidNameEditor kidNameEditor;
    public DashboardController dashboardController;
    public Text lblKid;
    public GameObject btnLeft;
    public GameObject btnRight;
    
    // Use this for initialization
    void Start ()
    {
        this.Refresh();
    }
    
    public void Refresh()
    {
        // Refresh current kid.
        this.SetCurrentKid();
        
        bool multipleKids = AccountManager.Instance.ListKids(false).Count > 1;
        this.btnLeft.SetActive(multipleKids);
        this.btnRight.SetActive(multipleKids);
    }
    
    public void ChangeKid(bool pGoRight)
    {
        // Stays -1 when the current kid is not found by reference in the list.
        int currentKidIndex = -1;
        List<KidData> availableKids = AccountManager.Instance.ListKids(false);

        int iPosition = 0;
        foreach (KidData kid in availableKids)
        {
            if (kid == AccountManager.Instance.CurrentKid)
                currentKidIndex = iPosition;
            
            iPosition++;
        }
        
        // Wraps at both ends. With three kids, right from index 2 gives 0 and left from 0 gives 2.
        // From -1 (not found), right gives 0, and left gives -2, which wraps to the last kid.
        if (pGoRight)
        {
            currentKidIndex++;
            if (currentKidIndex >= availableKids.Count)
                currentKidIndex = 0;
        } else
        {
            currentKidIndex--;
            if (currentKidIndex < 0)
                currentKidIndex = availableKids.Count-1;
        }
        AccountManager.Instance.CurrentKid = availableKids[currentKidIndex];
        this.Refresh();
    }
    
    private void SetCurrentKid()
    {
        this.lblKid.text = AccountManager.Instance.CurrentKid.FirstName;
    }
    
    
    
    #region ADD KID
    public void AddKid()
    {
        this.menuEquation.Show(this.OnAddKidConfirmed);
    }

    private void OnAddKidConfirmed()
    {
        if (AccountManager.Instance.IsConnected())
            this.kidNameEditor.ShowToCreate(this.OnCreatedNewKidConfirmed);
        else
            this.dashboardController.ShowDashboardToConnect();
    }
    
    private void OnCreatedNewKidConfirmed(string pNewName, bool pSuccess, bool pDelete)
    {
        if (pSuccess && !pDelete)
        {
            // The new kid becomes current before its create flag is set and saved; the sync
            // request follows the save.
            KidData newKid = AccountManager.Instance.CreateLocalKid(pNewName, null);
            AccountManager.Instance.CurrentKid = newKid;
            newKid.FlagUpdate = KidFlagUpdate.STATE_CREATE;
            AccountManager.Instance.SaveUserData();
            RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
            
            this.Refresh();
        }
    }
    #endregion ADD KID
    
    #region EDIT KID
    
    public void EditKid()
    {
        this.menuEquation.Show(this.OnEditKidConfirmed);
    }
    
    private void OnEditKidConfirmed()
    {
        // The label text is passed as the original name, which the editor returns on delete.
        this.kidNameEditor.ShowToEdit(this.lblKid.text, this.OnEditedKidConfirmed);
    }
    
    private void OnEditedKidConfirmed(string pNewName, bool pSuccess, bool pDelete)
    {
        if (pSuccess)
        {
            KidData kid = AccountManager.Instance.CurrentKid;
            if (pDelete)
            {
                // The kid is flagged and saved first, so the replacement current kid is chosen
                // with the flag already set.
                kid.FlagUpdate = KidFlagUpdate.STATE_DELETE;
                AccountManager.Instance.SaveUserData();
                RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
                AccountManager.Instance.SetCurrentKidFirstNonDelete();
            } else
            {
                // Renamed using the kid's stored firstname as the old name; forceUserUpdate is set
                // before saving.
                AccountManager.Instance.RenameKid(kid.firstname, pNewName);
                AccountManager.Instance.forceUserUpdate = true;
                AccountManager.Instance.SaveUserData();
                RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
            }
            this.Refresh();
        }
    }
    #endregion EDIT KID
}
