/*
 * Turns a touch down and up into a click when the touch barely moved, then runs the OnClicked hook
 * and notifies OnClickComplete subscribers with this GameObject.
 */
#region

using JetBrains.Annotations;
using UnityEngine;

#endregion

public class MultiTouchButton : MultiTouchObject
{
    public delegate void StatusUpdateOnClicked(GameObject obj);

    private Vector3 posOnTouchDown;

    public event StatusUpdateOnClicked OnClickComplete;

    public void AddObserverOnClicked( StatusUpdateOnClicked methode)
    {
        OnClickComplete += methode.Invoke;
    }

    private void Start()
    {
    }

    public override void OnTouchDown()
    {
        posOnTouchDown = ScreenPosition;
    }

    public override void OnTouchUp()
    {
        var dist = Vector2.Distance(ScreenPosition, posOnTouchDown);
        // Tolerance is 5% of screen width; on a 1080-pixel-wide screen, up to 54 pixels still
        // counts as a click.
        if (dist <= Screen.width * 0.05f)
        {
            OnClicked();

            if (OnClickComplete != null) OnClickComplete(gameObject);
        }
    }

    protected virtual void OnClicked()
    {
    }
}
