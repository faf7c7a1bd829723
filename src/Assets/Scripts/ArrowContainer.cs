/*
 * Holds one slot of the arrow sequence and moves arrows out of slots and between them. A filled
 * slot keeps its direction, sprite, rotation, loop flag and the ArrowButton it came from. The
 * direction is tested x first, then y, then the loop flag, and a zero direction without the flag
 * means the key. ReturnArrowToButton and MoveArrowToNewContainer only spawn a flying copy that
 * travels at UI_ELEMENTS_VELOCITY, while StartButtonDrag empties the slot and spawns an arrow for
 * dragging. ShiftDown reorders slots in the shared _arrowContainers list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ArrowContainer : EventTrigger {

	/// <summary>
	/// Read by ShiftDown to decide whether the next slot must move first. StartButtonDrag sets it
	/// to true, and MoveArrowToNewContainer sets it to false on the target.
	/// </summary>
	public bool _isEmpty = true;

	public float arrowRotation;

	public ArrowButton associatedButton;

	/// <summary>
	/// Unit direction, for example (-1,0) for left or (0,1) for up. The value (0,0) stands for
	/// either the loop or the key, and isLoopArrow tells the two apart.
	/// </summary>
	public Vector2 arrowDirection = new Vector2(0f,0f);

	public Image arrowImage;

    public bool isLoopArrow;

	private TrackGameManager gameManager;

	// Use this for initialization
	void Start () {
		gameManager = TrackGameManager.Instance;
	}

	/// <summary>
	/// Gives the arrow back to its palette button. It re-enables the button, adds one to the
	/// matching level count, shows the new count, then flies a copy from this slot to the button.
	/// The key keeps no count and its label is set back to 1. Nothing here clears this slot's own
	/// fields.
	/// </summary>
	public void ReturnArrowToButton()
	{
        Debug.Log("ReturnArrowToButton");

		associatedButton.EnableArrow();

        GameObject newArrow;

		// x is tested before y. A left arrow (-1,0) stops at the first test, while an up arrow
		// (0,1) reaches its branch only after both x tests fail.
		if (arrowDirection.x == -1)
		{
			newArrow = (GameObject)Instantiate(gameManager.LeftArrowPrefab, transform.position, associatedButton.transform.localRotation);
			gameManager._currentLevel._availableLeftArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableLeftArrows.ToString();
		}
		else if (arrowDirection.x == 1)
		{
			newArrow = (GameObject)Instantiate(gameManager.RightArrowPrefab, transform.position, associatedButton.transform.localRotation);
			gameManager._currentLevel._availableRightArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableRightArrows.ToString();
		}

		else if (arrowDirection.y == -1)
		{
			newArrow = (GameObject)Instantiate(gameManager.DownArrowPrefab, transform.position, associatedButton.transform.localRotation);
			gameManager._currentLevel._availableDownArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableDownArrows.ToString();
		}
		else if (arrowDirection.y == 1)
		{
			newArrow = (GameObject)Instantiate(gameManager.UpArrowPrefab, transform.position, associatedButton.transform.localRotation);
			gameManager._currentLevel._availableUpArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableUpArrows.ToString();
		}

        else if(isLoopArrow)
        {
            newArrow = (GameObject)Instantiate(gameManager.LoopArrowPrefab, transform.position, associatedButton.transform.localRotation);
            gameManager._currentLevel._availableLoopArrows++;
            associatedButton.counterText.text = gameManager._currentLevel._availableLoopArrows.ToString();
        }

        else
        {
            newArrow = (GameObject)Instantiate(gameManager.KeyPrefab, transform.position, associatedButton.transform.localRotation);

            associatedButton.counterText.text = "1";
        }

		// The copy is given the button's world scale, and its 2D collider is turned off while it
		// flies.
		newArrow.transform.localScale = associatedButton.transform.lossyScale;
			
		newArrow.GetComponent<BoxCollider2D>().enabled = false;

        float distance = Vector2.Distance(transform.position, associatedButton.transform.position);
        // Travel time keeps the speed fixed: 3 units at a velocity of 6 gives 0.5 s for the tween.
        // The same value is passed to the copy's DestroyArrow coroutine.
        float travelTime = distance / gameManager.UI_ELEMENTS_VELOCITY;

        iTween.MoveTo(newArrow, iTween.Hash("x", associatedButton.transform.position.x, "y", associatedButton.transform.position.y, "time", travelTime));

        newArrow.GetComponent<ArrowController>().StartCoroutine("DestroyArrow", travelTime);

    }

	/// <summary>
	/// Flies a copy of this slot's arrow to targetContainer. It then copies direction, sprite,
	/// rotation, source button and loop flag into the target, marks the target filled and shows its
	/// first child's Image. Nothing here empties this slot.
	/// </summary>
	public void MoveArrowToNewContainer(GameObject targetContainer)
	{
        Debug.Log("Move Arrow to new container");

        GameObject newArrow;

        if (arrowDirection.x == -1)
        {
            newArrow = (GameObject)Instantiate(gameManager.LeftArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }
        else if (arrowDirection.x == 1)
        {
            newArrow = (GameObject)Instantiate(gameManager.RightArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }

        else if (arrowDirection.y == -1)
        {
            newArrow = (GameObject)Instantiate(gameManager.DownArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }
        else if (arrowDirection.y == 1)
        {
            newArrow = (GameObject)Instantiate(gameManager.UpArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }

        else if (isLoopArrow)
        {
            newArrow = (GameObject)Instantiate(gameManager.LoopArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }

        else
        {
            newArrow = (GameObject)Instantiate(gameManager.KeyPrefab, transform.position, associatedButton.transform.localRotation);
        }

        newArrow.transform.localScale = associatedButton.transform.lossyScale;

        newArrow.GetComponent<BoxCollider2D>().enabled = false;

        // Distance is measured to the target slot, not the button, so longer moves take
        // proportionally longer.
        float distance = Vector2.Distance(transform.position, targetContainer.transform.position);
        float travelTime = distance / gameManager.UI_ELEMENTS_VELOCITY;

        iTween.MoveTo(newArrow, iTween.Hash("x", targetContainer.transform.position.x, "y", targetContainer.transform.position.y, "time", travelTime));

        newArrow.GetComponent<ArrowController>().StartCoroutine("DestroyArrow", travelTime);

        // The target must have an ArrowContainer. These fields are what StartButtonDrag and
        // ReturnArrowToButton later read there.
        targetContainer.GetComponent<ArrowContainer>().arrowDirection = arrowDirection;
        targetContainer.GetComponent<ArrowContainer>().arrowImage.sprite = arrowImage.sprite;
        targetContainer.GetComponent<ArrowContainer>().arrowRotation = arrowRotation;
        targetContainer.GetComponent<ArrowContainer>().associatedButton = associatedButton;
        targetContainer.GetComponent<ArrowContainer>().isLoopArrow = isLoopArrow;

		targetContainer.GetComponent<ArrowContainer>()._isEmpty = false;

		GameObject imageChild = targetContainer.transform.GetChild(0).gameObject;

        imageChild.GetComponent<Image>().enabled = true;
	}

	/// <summary>
	/// A press starts the drag with the same pointer id, so the new arrow can follow the finger
	/// that pressed.
	/// </summary>
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		StartButtonDrag(eventData.pointerId);
    }

    /// <summary>
    /// Does nothing for an empty slot (no sprite), once the race has started, or when no source
    /// button is set. Otherwise it clears the slot first, then spawns the prefab for the old
    /// direction and hands it to ArrowController as if it were picked from the button.
    /// </summary>
    public void StartButtonDrag(int pId)
    {
		if (arrowImage.sprite == null || gameManager._raceStarted || associatedButton == null)
		{
			return;
		}

		arrowImage.sprite = null;
		arrowImage.enabled = false;

		_isEmpty = true;

		GameObject newArrow;

        if (arrowDirection.x == -1)
        {
            newArrow = (GameObject)Instantiate(gameManager.LeftArrowPrefab, transform.position, associatedButton.transform.localRotation);    
        }
        else if (arrowDirection.x == 1)
        {
            newArrow = (GameObject)Instantiate(gameManager.RightArrowPrefab, transform.position, associatedButton.transform.localRotation);    
        }

        else if (arrowDirection.y == -1)
        {
            newArrow = (GameObject)Instantiate(gameManager.DownArrowPrefab, transform.position, associatedButton.transform.localRotation);    
        }
        else if (arrowDirection.y == 1)
        {
            newArrow = (GameObject)Instantiate(gameManager.UpArrowPrefab, transform.position, associatedButton.transform.localRotation);    
        }
        else if(isLoopArrow)
        {
            newArrow = (GameObject)Instantiate(gameManager.LoopArrowPrefab, transform.position, associatedButton.transform.localRotation);
        }
        else
        {
            newArrow = (GameObject)Instantiate(gameManager.KeyPrefab, transform.position, associatedButton.transform.localRotation);
        }

        // Reset only after the prefab choice, because that choice still needs the old direction.
        arrowDirection = new Vector3(0f,0f,0f);
		
		newArrow.transform.localScale = associatedButton.transform.lossyScale;

		ArrowController arrowCtrl = newArrow.GetComponent<ArrowController>();

        // Init ties the arrow to its button, and originalContainer records the slot it left.
        // NewTouch with pId then binds it to the pressing pointer.
        arrowCtrl.Init(associatedButton);

		arrowCtrl.originalContainer = gameObject;

		arrowCtrl.NewTouch(pId);
	}

	/// <summary>
	/// Moves this slot one place later in _arrowContainers, first pushing the next slot on if it is
	/// filled, so a gap opens at indexInList. Example: with [A,B,C], calling A.ShiftDown(0) where B
	/// is filled and C is empty first swaps B and C to give [A,C,B]. A then swaps with C to give
	/// [C,A,B]. Each swap also exchanges the two world positions.
	/// </summary>
	public void ShiftDown(int indexInList)
	{
        // The last slot has no later place and stays where it is.
        if(indexInList >= gameManager._arrowContainers.Count - 1)
        {
            return;
        }

        if(!gameManager._arrowContainers[indexInList + 1].GetComponent<ArrowContainer>()._isEmpty)
        {
            gameManager._arrowContainers[indexInList + 1].GetComponent<ArrowContainer>().ShiftDown(indexInList + 1);
        }

        // Shift to the right..
        Vector3 posTemp = gameManager._arrowContainers[indexInList + 1].transform.position;

        gameManager._arrowContainers[indexInList + 1].transform.position = transform.position;
        transform.position = posTemp;

        // Reassign in the list
        gameManager._arrowContainers[indexInList] = gameManager._arrowContainers[indexInList + 1];
        gameManager._arrowContainers[indexInList + 1] = gameObject;


       	// When the first slot moves, the two objects also swap their own Image sprites, so the
       	// sprite first shown at position 0 stays at position 0.
       	if (indexInList == 0)
        {
            Sprite sprTemp = gameManager._arrowContainers[indexInList + 1].GetComponent<Image>().sprite;

            gameManager._arrowContainers[indexInList + 1].GetComponent<Image>().sprite = gameManager._arrowContainers[indexInList].GetComponent<Image>().sprite;

            gameManager._arrowContainers[indexInList].GetComponent<Image>().sprite = sprTemp;
        }
	}
}
