/*
 * One row of the kid list. Initialize binds it to a KidData and the owning KidManagement, and
 * IsSelected recolors it and notifies observers. A click, through the base class, selects the row
 * and returns to the previous menu. Editing opens the shared kidNameEditor: a rename updates the
 * label and the account, while a delete goes to KidManagement.DeleteItem. The base drag hooks do
 * nothing here.
 */
using UnityEngine;
using UnityEngine.UI;

public class KidNameItem : ListItemAbstract
{
    public Image imgBackground;
    public Image imgKid;
    public Image imgEdit;
    public Text lblKidName;
    private bool isSelected;
    private KidData kidData;
    private KidManagement kidManagement;
    
    public event StatusUpdateSelected OnSelected;
    public delegate void StatusUpdateSelected(KidNameItem pKidNameItem);
    public void AddSelectedObserver(StatusUpdateSelected methode)
    {
        // Observers accumulate with +=, and each one is called on every selection.
        this.OnSelected += methode;
    }
    
    // Use this for initialization
    void Start ()
    {
    }
    
    public void Initialize(KidData pKidData, KidManagement pKidManagement)
    {
        this.kidData = pKidData;
        this.kidManagement = pKidManagement;
        
        // A null kid leaves the label empty.
        if (pKidData == null)
        {
            this.lblKidName.text = string.Empty;
        } else
        {
            this.lblKidName.text = pKidData.FirstName;
        }
    }

    public KidData Kid
    {
        get { return this.kidData; }
    }

    public bool IsSelected
    {
        get { return this.isSelected; }
        set
        {
            this.isSelected = value;
            // Fires OnSelected on every set to true, even if already selected; deselection only
            // changes colors.
            if (this.isSelected)
            {
                this.imgBackground.color = new Color(0.23921569f, 0.4862745f, 1f);
                this.imgKid.color = Color.white;
                this.imgEdit.color = Color.white;
                this.lblKidName.color = Color.white;
                
                iTween.PunchScale(this.gameObject, new Vector3(-0.5f, -0.5f, 0f), 1.4f);
                
                if (this.OnSelected != null)
                    this.OnSelected.Invoke(this);
                
            } else
            {
                this.imgBackground.color = Color.white;
                this.imgKid.color = new Color(0.53333336f, 0.61960787f, 0.6745098f);
                this.imgEdit.color = new Color(0.23921569f, 0.4862745f, 1f);
                this.lblKidName.color = new Color(0.1f, 0.1f, 0.1f);
            }
        }
    }
    
    #region EDIT KID
    public void EditKid()
    {
        this.kidManagement.kidNameEditor.ShowToEdit(this.lblKidName.text, this.OnEditEnded);
    }

    private void OnEditEnded(string pNewName, bool pSuccess, bool pDelete)
    {
        if (pSuccess)
        {
            // DeleteItem refuses when this is the last row, and the row then stays.
            if (pDelete)
                this.kidManagement.DeleteItem(this);
            else
            {
                this.lblKidName.text = pNewName;
                // The stored firstname serves as the old name for the account rename.
                AccountManager.Instance.RenameKid(this.kidData.firstname, pNewName);
                AccountManager.Instance.forceUserUpdate = true;
                AccountManager.Instance.SaveUserData();
                RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
            }
        }
    }
    #endregion EDIT KID
    
    public override void Select()
    {
        this.IsSelected = true;
        // The return coroutine runs on this row's own object.
        this.StartCoroutine(this.kidManagement.BackToMenuAfterSelection());
    }
    
    public override void DragStart()
    {
    }

    public override void UpdateDrag(Vector2 pWorldPosition)
    {
    }

    public override void DragEnd()
    {
    }

    public override void DragLeaveUI()
    {
    }

    public override void DragEnterUI()
    {
    }

}
