/*
 * Lets a drag scrub a paint-cannon animation by the pointer's horizontal screen fraction. In the
 * left half, the drag sets the animation time; crossing into the right half paints the car once.
 * The isPainting latch blocks repeat painting until the pointer returns past 0.44. Releasing the
 * pointer freezes the animator.
 */
using UnityEngine;

public class GarageCanonGrabber : MultiTouchDragableObject
{
    public GarageManager garageManagerRef;
    public Animator animator;

    private Vector3 normedMousePos;
    private bool isPainting = false;

    // Use this for initialization
    void Start()
    {

    }

    public override void OnTouchDown()
    {
        base.OnTouchDown();
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        // Speed 0 holds the animation on whatever frame Play leaves it at.
        animator.Play("CanonColor", 0, -1);
        animator.speed = 0;
    }

    protected override void OnDrag()
    {
        // The pointer is normalised to 0..1 of the screen, so the thresholds do not depend on
        // resolution.
        normedMousePos = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0);
        if (normedMousePos.x < 0.5f)
        {
            Debug.Log(normedMousePos.x);
            // The animation time is offset by 0.2: a pointer at x = 0.3 shows time 0.1.
            animator.Play("CannonColor", 0, normedMousePos.x -0.2f);
            if (normedMousePos.x > 0.44f)
                isPainting = false;
        }
        else if (!isPainting)
        {
            // Runs once per crossing into the right half; the latch is reset only between 0.44 and
            // 0.5.
            garageManagerRef.PaintNoAnime();
            isPainting = true;
        }
    }
}
