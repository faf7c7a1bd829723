/*
 * Moves the object with the touch point while held, keeping the object-to-touch offset from touch
 * down. Each physics step it eases toward that target. With zone restriction on, it refuses
 * targets inside DragRestriction-layer colliders and snaps back to the last allowed position if it
 * ends up inside one.
 */
using UnityEngine;

public class MultiTouchDragableObject : MultiTouchObject
{
    public Vector3 offsetWhileInDrag;
    public float DRAG_SPEED = 20;
    public bool applyZoneRestriction = true;

    private bool inDrag;

    // tmp var
    private Vector3 posOnTouchDown = Vector3.zero;
    private Vector3 posOnTouchUp = Vector3.zero;
    private Vector3 startPos;
    private Vector3 decalDrag;
    private Vector3 destPos = Vector3.zero;
    private Vector3 lastValidPosition;

    public override void OnTouchDown()
    {
        InDrag = true;
    }

    public override void OnTouchUp()
    {
        InDrag = false;
    }

    public bool InDrag
    {
        get { return inDrag; }
        set
        {
            inDrag = value;

            if (inDrag)
            {
                posOnTouchDown = WorldPosition;
                posOnTouchUp = new Vector3();
                // Example: an object at (2, 1, 0) touched at (1.5, 1, 0) gives (0.5, 0, 0), so the
                // object does not jump to center under the finger.
                decalDrag = new Vector3(transform.position.x, transform.position.y, 0) - WorldPosition;
            }
            else
            {
                posOnTouchUp = WorldPosition;
            }
        }
    }

    protected virtual void FixedUpdate()
    {
        var newPos = WorldPosition + decalDrag;
        if (inDrag) newPos += offsetWhileInDrag;
        if (inDrag)
        {
            if (applyZoneRestriction && IsInRestrictedZone(transform.position))
            {
                // stop moving
                transform.position = lastValidPosition;
            }
            else
            {
                lastValidPosition = transform.position;
                // A zero target is ignored, and a restricted target leaves the previous destPos in
                // place.
                if (newPos != Vector3.zero)
                {
                    if (!applyZoneRestriction || !IsInRestrictedZone(newPos))
                        destPos = newPos;
                }
                // In FixedUpdate, deltaTime is the fixed step, so with Unity's default 0.02 s and
                // a speed of 20 the object covers 40% of the remaining distance per step.
                transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * DRAG_SPEED);
            }
            OnDrag();
        }
    }

    protected virtual void OnDrag()
    {
    }

    private bool IsMovingTowardRestrictedZone(Vector2 pDirection)
    {
        LayerMask layerMask = 1 << LayerMask.NameToLayer("DragRestriction");
        RaycastHit2D[] raycasthits =
            Physics2D.RaycastAll(transform.position, pDirection, 1, layerMask);
        return raycasthits.Length > 0;
    }

    private bool IsInRestrictedZone(Vector2 pPosition)
    {
        LayerMask layerMask = 1 << LayerMask.NameToLayer("DragRestriction");

        Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(pPosition));

        RaycastHit2D[] raycasthits =
            Physics2D.GetRayIntersectionAll(ray, 100, layerMask);

        return raycasthits.Length > 0;
    }
}
