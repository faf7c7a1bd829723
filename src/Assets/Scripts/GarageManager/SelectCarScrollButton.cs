/*
 * Press-and-hold arrow for the garage car list. While pressed, it keeps setting the GarageManager
 * scroll rect's velocity, and every frame it shows or hides its side's arrow by how near the list
 * is to that end. A name containing Right makes it the Up button for the right arrow; any other
 * name makes it Down, for the left arrow.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectCarScrollButton : EventTrigger
{
    public ScrollDirection scrollDirection;

    [SerializeField] public GameObject leftArrow;
    [SerializeField] public GameObject rightArrow;

    private GarageManager garageManager;
    private bool buttonClicked;

    public bool isLeftArrowActive = true;
    public bool isRightArrowActive = true;

    private void Start()
    {
        garageManager = FindObjectOfType<GarageManager>();

        if (name.Contains("Right"))
            scrollDirection = ScrollDirection.Up;
        else
            scrollDirection = ScrollDirection.Down;
    }

    private void Update()
    {
        if (buttonClicked)
            if (scrollDirection == ScrollDirection.Up && garageManager.selectCarScrollRect.horizontalNormalizedPosition < 1)
            {
                // At exactly 0, the position is nudged to 0.001 before the velocity is set; Down
                // mirrors this with 0.999.
                garageManager.selectCarScrollRect.horizontalNormalizedPosition =
                    Mathf.Max(0.001f, garageManager.selectCarScrollRect.horizontalNormalizedPosition);

                // Speed is 500 times the integer value of scrollDirection, so the enum values set
                // both direction and size.
                garageManager.selectCarScrollRect.velocity = new Vector2((int) scrollDirection * 500f, 0);
            }
            else if (scrollDirection == ScrollDirection.Down && garageManager.selectCarScrollRect.horizontalNormalizedPosition > 0)
            {
                garageManager.selectCarScrollRect.horizontalNormalizedPosition =
                    Mathf.Min(0.999f, garageManager.selectCarScrollRect.horizontalNormalizedPosition);

                garageManager.selectCarScrollRect.velocity = new Vector2((int) scrollDirection * 500f, 0);
            }


        // The flags make SetActive run only on a change; at exactly 0.99 neither branch fires, so
        // the arrow keeps its state.
        if (isRightArrowActive && scrollDirection == ScrollDirection.Up && garageManager.selectCarScrollRect.horizontalNormalizedPosition > 0.99)
        {
            garageManager.rightArrow.SetActive(false);
            isRightArrowActive = false;
        }
        else if(!isRightArrowActive && scrollDirection == ScrollDirection.Up && garageManager.selectCarScrollRect.horizontalNormalizedPosition < 0.99)
        {
            garageManager.rightArrow.SetActive(true);
            isRightArrowActive = true;
        }

        if (isLeftArrowActive && scrollDirection == ScrollDirection.Down && garageManager.selectCarScrollRect.horizontalNormalizedPosition < 0.01)
        {
            garageManager.leftArrow.SetActive(false);
            isLeftArrowActive = false;
        }
        else if(!isLeftArrowActive && scrollDirection == ScrollDirection.Down && garageManager.selectCarScrollRect.horizontalNormalizedPosition > 0.01)
        {
            garageManager.leftArrow.SetActive(true);
            isLeftArrowActive = true;
        }
    }

    /// <summary>
    /// Holding the pointer on the button sets the flag, and releasing it clears the flag.
    /// </summary>
    public override void OnPointerDown(PointerEventData data)
    {
        buttonClicked = true;
    }

    public override void OnPointerUp(PointerEventData data)
    {
        buttonClicked = false;
    }
}
