/*
 * Adds the title-bar controller to a dashboard menu. The first SpecificContentMenuController among
 * the menu's children, inactive ones included, is found lazily and cached. Its hide delay replaces
 * the menu's own, so the menu stays active until the bar's hide animation has had time to end.
 */
using UnityEngine;

// A menu opened from the main dashboard menu, with its title bar sliding in and out.
public abstract class AbstractSpecificContentMenu : AbstractContentMenu
{
    protected SpecificContentMenuController specificController;

    protected virtual void Start()
    {
        this.FindController();
    }

    protected SpecificContentMenuController FindController()
    {
        if (this.specificController == null)
        {
            SpecificContentMenuController[] controllers = this.GetComponentsInChildren<SpecificContentMenuController>(true);
            if (controllers.Length > 0)
                this.specificController = controllers[0];
        }
        return this.specificController;
    }

    public override float DelayHide
    {
        get
        {
            SpecificContentMenuController controller = this.FindController();
            return controller != null ? controller.DelayHide : base.DelayHide;
        }
    }

    public override void SetVisibility(bool pIsShown)
    {
        if (pIsShown)
        {
            // Showing activates the menu first, so its child controller is active when told to
            // show. Hiding tells the controller first, then starts the delayed deactivation, which
            // only runs while the menu is still active.
            base.SetVisibility(true);
            if (this.FindController() != null)
                this.specificController.SetVisibility(true);
        }
        else
        {
            if (this.FindController() != null)
                this.specificController.SetVisibility(false);
            base.SetVisibility(false);
        }
    }
}
