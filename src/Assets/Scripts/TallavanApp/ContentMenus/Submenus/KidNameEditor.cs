/*
 * Shared modal for naming a kid. ShowToCreate and ShowToEdit store one result callback and fade
 * the panel in with the name field focused. Validate reports the typed name once its length is 2
 * to 20. Delete opens a confirmation showing the original name, and DeleteConfirmed reports that
 * name with the delete flag; each result hides the panel. Cancelling the confirmation only slides
 * it out and reports nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KidNameEditor : MonoBehaviour
{    
    public InputField txtKidName;
    public GameObject btnDelete;
    public UISlide panConfirmDelete;
    public Text lblDelete;
    /// <summary>
    /// Empty when creating; otherwise the name given to ShowToEdit, reported back on delete even if
    /// the field was edited.
    /// </summary>
    private string originalName;
    
    public event StatusUpdateResult OnResult;
    public delegate void StatusUpdateResult(string pKidName, bool pSuccess, bool pDelete);
    public void SetResultObserver(StatusUpdateResult methode)
    {
        // Assigns rather than adds, so each show replaces the previous caller's callback.
        this.OnResult = methode;
    }
    
    // Use this for initialization
    void Start ()
    {
    }

    #region CREATE KID
    public void ShowToCreate(StatusUpdateResult pCallBack)
    {
        this.originalName = string.Empty;
        this.txtKidName.text = string.Empty;
        this.btnDelete.SetActive(false);
        this.SetResultObserver(pCallBack);
        this.Show();
    }
    #endregion CREATE KID
    
    #region EDIT KID
    public void ShowToEdit(string pKidName, StatusUpdateResult pCallBack)
    {
        this.originalName = pKidName;
        this.txtKidName.text = pKidName;
        this.SetResultObserver(pCallBack);
        // Delete is offered only when the account has more than one kid.
        this.btnDelete.SetActive(AccountManager.Instance.ListKids(false).Count > 1);
        this.Show();
    }
    #endregion EDIT KID
    
    
    private void Show()
    {
        this.panConfirmDelete.gameObject.SetActive(false);
        this.GetComponent<UIFade>().FadeIn();
        
        // A synthetic click plus selecting the field gives it focus without a tap.
        this.txtKidName.OnPointerClick(new PointerEventData(EventSystem.current));
        EventSystem.current.SetSelectedGameObject(this.txtKidName.gameObject, new BaseEventData(EventSystem.current));
    }
    
    public void Hide()
    {
        this.GetComponent<UIFade>().FadeOut();
    }
    
    public void Validate()
    {
        // Inclusive bounds: a 2-letter name is accepted, while a 1- or 21-letter name is ignored
        // and the editor stays open without a callback.
        if (this.txtKidName.text.Length>=2 && this.txtKidName.text.Length<=20)
        {
            if (OnResult!=null)
                OnResult.Invoke(this.txtKidName.text, true, false);
            this.Hide();
        }
    }
    
    public void Delete()
    {
        this.panConfirmDelete.SlideIn();
        // The [KID] placeholder takes the original name, not the current field text.
        this.lblDelete.text = TranslationManager.Instance.Translate("deleteKid").Replace("[KID]", this.originalName);
    }
    
    public void DeleteConfirmed()
    {
        if (OnResult!=null)
            OnResult.Invoke(this.originalName, true, true);
        this.Hide();
    }
    
    public void DeleteCanceled()
    {
        this.panConfirmDelete.SlideOut();
    }
}
