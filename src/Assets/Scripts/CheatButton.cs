/*
 * Measures how long the pointer has stayed over this UI element: each frame adds the frame time to
 * holdTime while the flag is set, and resets it to zero otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CheatButton : EventTrigger
{
    /// <summary>
    /// Public so other code can read the seconds accumulated so far.
    /// </summary>
    public float holdTime;
    bool pointerDown = false;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
    {   
	    if(pointerDown == true)
        {
            holdTime = holdTime + Time.deltaTime;
        }
        else
        {
            holdTime = 0;
        }
    }

    public override void OnPointerEnter(PointerEventData data)
    {
        pointerDown = true;
    }

    public override void OnPointerExit(PointerEventData data)
    {
        pointerDown = false;
    }
}
