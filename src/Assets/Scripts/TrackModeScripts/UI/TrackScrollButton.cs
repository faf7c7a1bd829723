/*
 * Hold-to-scroll button for the arrow list. Pointer down and pointer up toggle a flag, and on
 * every frame while the flag is set, Update pushes the manager's ArrowContainerScrollRect at a
 * constant velocity until its position nears the end of travel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public enum ScrollDirection
{
	Up = -1,
	Down = 1
}

[System.Serializable]
public class TrackScrollButton : EventTrigger {

	public ScrollDirection scrollDirection;
	TrackGameManager gameManager;
	bool buttonClicked;
	// Use this for initialization
	void Start () {

		gameManager = TrackGameManager.Instance;
		// The direction comes from the object's name and overrides the inspector value: any name
		// containing "Up" (case-sensitive) scrolls Up, and every other name scrolls Down.
		if (gameObject.name.Contains ("Up")) {
			scrollDirection = ScrollDirection.Up;
		} else {
			scrollDirection = ScrollDirection.Down;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (buttonClicked) {
				if (scrollDirection == ScrollDirection.Up && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition < 0.95f) {
					Debug.Log (gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
					gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Max (0.001f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition); //prevents bug of fast scrolioll 
					// The enum value sets the sign, so Up gives a y velocity of -300 and Down
					// gives +300. Pushing stops above 0.95 for Up and below 0.05 for Down.
					gameManager.ArrowContainerScrollRect.velocity = new Vector2 (0, (int)scrollDirection * 300);
				} else if (scrollDirection == ScrollDirection.Down && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.05f) {
					gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Min (0.999f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
					gameManager.ArrowContainerScrollRect.velocity = new Vector2 (0, (int)scrollDirection * 300);
				}
			}
		}




	public override void OnPointerDown(PointerEventData data)
		{
			
			buttonClicked = true;		
		}

	public override void OnPointerUp(PointerEventData data)
		{
			
			buttonClicked = false;
		}


		
	}
