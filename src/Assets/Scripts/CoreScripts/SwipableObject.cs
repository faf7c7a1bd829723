/*
 * Detects one swipe at a time. Update records where a pointer went down; when that same finger, or
 * the mouse, is released, Up measures the distance. If the distance is long enough, Up calls
 * DoSwipe for subclasses. While a pointer is down, newly beginning touches are ignored, and the
 * mouse is used only in frames without touches.
 */
using UnityEngine;

// A pointer that goes down and comes up further away than a small distance is a swipe.
public class SwipableObject : MonoBehaviour
{
    public float minSwipeScreenRatio = 0.05f;

    private bool isDown;
    private int fingerId;
    private Vector3 downPosition;

    protected virtual void Update()
    {
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (!isDown && touch.phase == TouchPhase.Began)
                {
                    Down(touch.fingerId, touch.position);
                }
                else if (isDown && touch.fingerId == fingerId
                         && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
                {
                    Up(touch.position);
                }
            }
        }
        else if (!isDown && Input.GetMouseButtonDown(0))
        {
            Down(MultiTouchObject.MOUSE_ID, Input.mousePosition);
        }
        else if (isDown && fingerId == MultiTouchObject.MOUSE_ID && !Input.GetMouseButton(0))
        {
            Up(Input.mousePosition);
        }
    }

    private void Down(int pFingerId, Vector3 pPosition)
    {
        isDown = true;
        fingerId = pFingerId;
        downPosition = pPosition;
    }

    private void Up(Vector3 pPosition)
    {
        isDown = false;
        Vector3 delta = pPosition - downPosition;
        delta.z = 0;
        // The threshold scales with screen width: on a 1080-pixel-wide screen with the default
        // 0.05, the move must exceed 54 pixels. z is zeroed first, so only the distance in the
        // screen plane counts.
        if (delta.magnitude > Screen.width * minSwipeScreenRatio)
            DoSwipe(delta);
    }

    protected virtual void DoSwipe(Vector3 pDelta)
    {
    }
}
