/*
 * Tracks one pointer per object. While nothing is held, Update looks for a touch that began, or a
 * mouse press, over this object's 2D collider and takes it through NewTouch. While held, Update
 * only reads that pointer's position each frame until it is released, then calls OnTouchUp.
 * Subclasses react through OnTouchDown and OnTouchUp and read ScreenPosition or WorldPosition. The
 * mouse is checked only in frames with no touch at all.
 */
using UnityEngine;

// Follows the one pointer (a finger, or the mouse) that went down on this object's collider.
public class MultiTouchObject : MonoBehaviour
{
    /// <summary>
    /// Stands for the mouse in fingerId, both here and in SwipableObject.
    /// </summary>
    public const int MOUSE_ID = -1;

    private int fingerId = MOUSE_ID;
    private bool isTouched;
    private bool isLock;
    private Vector3 screenPosition;

    public int FingerId
    {
        get { return fingerId; }
    }

    // A locked object takes no new touch.
    public bool IsLock
    {
        set { isLock = value; }
    }

    public Vector3 ScreenPosition
    {
        get { return screenPosition; }
    }

    public Vector3 WorldPosition
    {
        get
        {
            Vector3 world = Camera.main.ScreenToWorldPoint(screenPosition);
            // Depth is dropped so the point lies in the z = 0 plane.
            world.z = 0;
            return world;
        }
    }

    public virtual void OnTouchDown()
    {
    }

    public virtual void OnTouchUp()
    {
    }

    // Takes that pointer now, as if it had gone down on this object.
    public void NewTouch(int pFingerId)
    {
        fingerId = pFingerId;
        isTouched = true;
        ReadPointer(fingerId, ref screenPosition);
        OnTouchDown();
    }

    // Lets the pointer go without OnTouchUp; FingerId keeps its value.
    public void CancelTouch()
    {
        isTouched = false;
    }

    protected virtual void Update()
    {
        if (isTouched)
        {
            if (!ReadPointer(fingerId, ref screenPosition))
            {
                isTouched = false;
                OnTouchUp();
            }
            // A held object never looks for a new pointer, even when unlocked, until its pointer
            // is released or CancelTouch is called.
            return;
        }

        if (isLock)
            return;

        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                // Only the first touch this frame that began over the collider is taken.
                if (touch.phase == TouchPhase.Began && IsUnder(touch.position))
                {
                    NewTouch(touch.fingerId);
                    return;
                }
            }
        }
        else if (Input.GetMouseButtonDown(0) && IsUnder(Input.mousePosition))
        {
            NewTouch(MOUSE_ID);
        }
    }

    // Reads where the pointer is; false once it is released.
    private static bool ReadPointer(int pFingerId, ref Vector3 pPosition)
    {
        if (pFingerId == MOUSE_ID)
        {
            pPosition = Input.mousePosition;
            return Input.GetMouseButton(0);
        }

        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.fingerId == pFingerId)
            {
                pPosition = touch.position;
                return touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            }
        }
        // A finger that is no longer among the current touches counts as released.
        return false;
    }

    private bool IsUnder(Vector3 pScreenPosition)
    {
        Camera cam = Camera.main;
        if (cam == null)
            return false;

        Vector3 world = cam.ScreenToWorldPoint(pScreenPosition);
        // Every 2D collider at the point is checked, so an object lying behind another one still
        // receives the touch.
        foreach (Collider2D hit in Physics2D.OverlapPointAll(world))
        {
            if (hit.gameObject == gameObject)
                return true;
        }
        return false;
    }
}
