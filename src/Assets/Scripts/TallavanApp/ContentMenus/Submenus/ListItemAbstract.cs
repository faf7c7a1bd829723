/*
 * Base for clickable list rows. A click calls Select, and a pointer down starts drag tracking that
 * Update polls each frame. It feeds the mouse position in world space to UpdateDrag and reports
 * entering or leaving any UI under the pointer. The drag ends when mouse button 0 is released, and
 * while CanUse is false neither clicks nor drags start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class ListItemAbstract : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    private bool canUse = true;
    
    /// <summary>
    /// Set by OnPointerDown and cleared on mouse-up; Update does nothing while it is false.
    /// </summary>
    private bool inDrag;
    private bool onUI;
    protected bool isDragInLocker;

    public void OnPointerClick (PointerEventData e)
    {
        if (this.CanUse)
            this.Select();       
    }

    public void OnPointerDown (PointerEventData e)
    {
        if (this.CanUse)
        {
            this.inDrag = true;
            this.onUI = false;
            this.DragStart();
        }
    }

    void Update()
    {
        if(this.inDrag)
        {
            // Reads Input.mousePosition through Camera.main rather than the event data.
            Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            this.UpdateDrag(worldPos);

            // On rentre sur un element de l'inventaire.
            if(!this.onUI && IsPointerOverUIObject())
            {
                // onUI limits enter and leave to one call per crossing.
                this.onUI = true;

                this.DragEnterUI();
            }

            // On sort des éléments de l'inventaire.
            if(this.onUI && !IsPointerOverUIObject())
            {
                this.onUI = false;
                this.DragLeaveUI();
            }

            // Drag stop.
            if(Input.GetMouseButtonUp(0))
            {
                this.DragEnd();
                this.inDrag = false;
                this.onUI = false;
            }
        }
    }

    private bool IsPointerOverUIObject()   
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        
        System.Collections.Generic.List<RaycastResult> results = new System.Collections.Generic.List<RaycastResult>();
        
        EventSystem.current.RaycastAll(pointerData, results);
        // Any raycast hit counts, whatever object it belongs to.
        return results.Count > 0;
    }

    public abstract void Select();
    public abstract void DragStart();
    public abstract void UpdateDrag(Vector2 pWorldPosition);
    public abstract void DragEnd();
    public abstract void DragEnterUI();
    public abstract void DragLeaveUI();

    public bool OnUI
    {
        get { return this.onUI; }
    }
    
    public bool CanUse
    {
        get { return this.canUse; }
        set { this.canUse = value; }
    }
}
