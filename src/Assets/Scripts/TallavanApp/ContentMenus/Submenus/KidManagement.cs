/*
 * Lists the account's kids as KidNameItem rows under content, rebuilt with the search cleared on
 * every enable. Selecting a row runs OnItemSelected, including the automatic selection of the
 * current kid during a rebuild. It makes that kid current, flags it for update, saves, requests a
 * ChainAndFetch sync and deselects the other rows. Creation goes through the shared kidNameEditor,
 * and a row's own edit flow requests deletion through DeleteItem. lstKidItems holds the row
 * transforms used by the filter, the selection loop and deletion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class KidManagement : MonoBehaviour
{
    public Transform kidNameItemPrefab;
    public Transform content;
    public KidNameEditor kidNameEditor;
    public DashboardController dashboardController;
    public InputField txtSearchField;
    private List<Transform> lstKidItems;
    
    void OnEnable()
    {
        this.txtSearchField.text = string.Empty;
        this.RefreshFriendList();
    }

    public void RefreshFriendList()
    {
        // Clean list.
        if (this.lstKidItems != null)
            foreach (Transform item in this.lstKidItems)
                Destroy(item.gameObject);

        this.lstKidItems = new List<Transform>();
        KidNameItem selectedItem = null;
        foreach (KidData kid in AccountManager.Instance.ListKids(false))
        {
            KidNameItem item = this.CreateItem(kid);
            
            if (AccountManager.Instance.CurrentKid == kid)
                selectedItem = item;
        }

        // Select current kid.
        if (selectedItem != null)
            selectedItem.IsSelected = true;
    }
    
    public void RefreshSearchFilter()
    {
        foreach (Transform item in this.lstKidItems)
        {
            KidNameItem kidItem = item.GetComponent<KidNameItem>();
            // Case-insensitive substring match; an empty search matches every name, so all rows
            // show.
            bool isValide = kidItem.Kid.FirstName.ToLower().Contains(this.txtSearchField.text.ToLower());
            item.gameObject.SetActive(isValide);
        }
    }
    
    private KidNameItem CreateItem(KidData pKidData)
    {
        // Add new kid item.
        Transform newItem = (Transform)Instantiate(this.kidNameItemPrefab);
        // The instance is activated explicitly, and its scale is reset after SetParent, which by
        // default keeps world scale.
        newItem.gameObject.SetActive(true);
        newItem.SetParent(this.content);
        newItem.localScale = Vector3.one;
        KidNameItem kidItem = newItem.GetComponent<KidNameItem>();
        kidItem.Initialize(pKidData, this);
        kidItem.AddSelectedObserver(this.OnItemSelected);
        this.lstKidItems.Add(newItem);
        
        return kidItem;
    }
    
    public void OnItemSelected(KidNameItem pItem)
    {
        AccountManager.Instance.CurrentKid = pItem.Kid;

        // Update if not the same name.
        AccountManager.Instance.RenameKid(pItem.Kid.firstname, pItem.lblKidName.text);

        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);

        // Unselect all items but the selected one.
        foreach(Transform item in this.lstKidItems)
        {
            KidNameItem kidItem = item.GetComponent<KidNameItem>();
            // Setting false never fires OnSelected, so this loop does not recurse.
            if (kidItem != pItem)
                kidItem.IsSelected = false;
        }
    }

    #region CREATE KID
    public void CreateNewKid()
    {
        this.kidNameEditor.ShowToCreate(this.OnCreatedNewKidConfirmed);
    }

    private void OnCreatedNewKidConfirmed(string pNewName, bool pSuccess, bool pDelete)
    {
        if (pSuccess && !pDelete)
        {
            // The search is cleared first so the filter does not hide the new row.
            this.txtSearchField.text = string.Empty;
            this.RefreshSearchFilter();
            KidData newKid = AccountManager.Instance.CreateLocalKid(pNewName, null);
            newKid.FlagUpdate = KidFlagUpdate.STATE_CREATE;
            AccountManager.Instance.SaveUserData();
            RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
            
            KidNameItem kidItem = this.CreateItem(newKid);
            // The new row is not selected, so the current kid stays unchanged; the row is moved to
            // the top and punched.
            kidItem.IsSelected = false;
            kidItem.GetComponent<RectTransform>().SetAsFirstSibling();
            iTween.PunchScale(kidItem.gameObject, new Vector3(0.65f, 0.65f, 0f), 1.4f);
        }
    }
    #endregion CREATE KID

    #region DELETE KID
    public void DeleteItem(KidNameItem pKidItem)
    {
        // Refuses when only one row remains; the count includes rows hidden by the search filter.
        if (this.lstKidItems.Count > 1)
        {
            // Removed before the reselect loop so the deleted row cannot be reselected. Selecting
            // the replacement fires OnItemSelected, with another save and sync.
            this.lstKidItems.Remove(pKidItem.transform);
            KidData kid = pKidItem.Kid;

            kid.FlagUpdate = KidFlagUpdate.STATE_DELETE;
            AccountManager.Instance.SaveUserData();
            RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
            
            if (kid == AccountManager.Instance.CurrentKid)
            {
                AccountManager.Instance.SetCurrentKidFirstNonDelete();
                
                foreach(Transform item in this.lstKidItems)
                {
                    KidNameItem kidItem = item.GetComponent<KidNameItem>();
                    if (kidItem.Kid == AccountManager.Instance.CurrentKid)
                        kidItem.IsSelected = true;
                }
            }
            
            Destroy(pKidItem.gameObject);
        }
    }
    #endregion DELETE KID
    
    /// <summary>
    /// Started by a row's Select on the row itself; returns to the previous dashboard menu 0.4 s
    /// later.
    /// </summary>
    public IEnumerator BackToMenuAfterSelection()
    {
        yield return new WaitForSeconds(0.4f);
        this.dashboardController.Back();
    }
}
