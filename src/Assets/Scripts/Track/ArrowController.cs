/*
 * Handles one dragged arrow piece that the player drops into a slot of the arrow program. On
 * release, the arrow snaps into the first tagged container within snap range that also lies
 * between the scroll buttons. It writes its direction, rotation, button and loop flag into that
 * container, pushes out any arrow already there, and then destroys itself. If no container takes
 * it, it flies back to its button, which gets the count back, and it is destroyed when it arrives.
 * While the arrow is dragged, trigger callbacks light the matching guide and scroll the container
 * list. Init must run before any touch, because it sets the manager and the button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
public class ArrowController : MultiTouchDragableObject
{
	
	/// <summary>
	/// Static, so every arrow instance shares this one lock around the read-modify-write of a
	/// container's contents.
	/// </summary>
	private static readonly object locker = new object();
	public  AudioClip snapSound;
	
	private TrackGameManager gameManager;
	
	public Vector3 direction;
	public GameObject originalContainer;
	public float rotation;
	public bool isLoop;
	/// <summary>
	/// World-space distance between the arrow and a container's centre within which a drop snaps
	/// into that container.
	/// </summary>
	public float MAX_SNAP_DISTANCE = 0.7f;
	/// <summary>
	/// A container whose x lies less than this distance from the scroll-down button counts as near
	/// the list's end, so a drop there nudges the list onward.
	/// </summary>
	private float MAX_SNAP_SCROLL_DISTANCE = 4.5f;
	public bool _isStaticButton;
	
	private ArrowButton arrowButton;
	
	
	// Use this for initialization
	void  Start (){
		
	}
	
	/// <summary>
	/// Must be called before the first touch; OnTouchUp and the trigger callbacks read both fields
	/// without checks.
	/// </summary>
	public void Init(ArrowButton associatedButton){
		gameManager = TrackGameManager.Instance;
		arrowButton = associatedButton;
	}
	
	public override void OnTouchDown(){
		base.OnTouchDown();
		// On the level 2 step of the second tutorial, picking up an up arrow sets its stock to
		// zero and shows that count on the button; any other tutorial touch ends the first hand
		// tutorial.
		if(gameManager.tutorialPlaying || gameManager.secondTutorialPlaying){
			if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 
			   && gameManager._currentLevel._levelID == 2
			   && gameManager.secondTutorialPlaying){
				gameManager.StopSecondHandTutorial();
				if(direction.y == 1){
					gameManager._currentLevel._availableUpArrows = 0;
					arrowButton.counterText.text = gameManager._currentLevel._availableUpArrows.ToString();
				}
			}else{
				gameManager.StopFirstHandTutorial();
			}
		}
	}
	
	public override void OnTouchUp(){
		base.OnTouchUp();
		
		// Containers are found by tag, and the first one in range that passes the x check wins;
		// the method returns right after a snap, so at most one container is filled.
		var arrowContainers = GameObject.FindGameObjectsWithTag("ArrowContainer");
		foreach(GameObject container in arrowContainers){
			float distance = Vector2.Distance(transform.position,container.transform.position);
			if(distance <= MAX_SNAP_DISTANCE){
				
				// The arrow's own x must be strictly between the two scroll buttons; a drop over a
				// container outside that band falls through to the return-to-button path.
				if(transform.position.x > gameManager.ScrollUpButton.transform.position.x
				   && transform.position.x <gameManager.ScrollDownButton.transform.position.x){
					GameObject newContainerForArrow;
					
					// An arrow with direction (0,0), such as a loop arrow, always goes into the
					// first container, and anything already there is shifted down first, whichever
					// container it was dropped on.
					if(direction.x == 0 && direction.y ==0){
						if(!gameManager._arrowContainers[0].GetComponent<ArrowContainer>()._isEmpty){
							gameManager._arrowContainers[0].GetComponent<ArrowContainer>().ShiftDown(0);
						}
						newContainerForArrow = gameManager._arrowContainers[0];
					}else{
						newContainerForArrow = container;
					}
					
					lock(locker){
						GameObject arrowIcon = newContainerForArrow.transform.GetChild(0).gameObject;
						// The slot is occupied. If the arrow was dragged out of a container that
						// is now empty, a directional occupant swaps into that container.
						// Otherwise, or when the occupant has direction (0,0), the occupant goes
						// back to its button.
						if(!newContainerForArrow.GetComponent<ArrowContainer>()._isEmpty){
							if(originalContainer != null && originalContainer.GetComponent<ArrowContainer>()._isEmpty){
								if(newContainerForArrow.GetComponent<ArrowContainer>().arrowDirection.x != 0 
								   || newContainerForArrow.GetComponent<ArrowContainer>().arrowDirection.y != 0){
									newContainerForArrow.GetComponent<ArrowContainer>().MoveArrowToNewContainer(originalContainer);
								}else{
									newContainerForArrow.GetComponent<ArrowContainer>().ReturnArrowToButton();
								}
							}else{
								newContainerForArrow.GetComponent<ArrowContainer>().ReturnArrowToButton();
							}
						}
						
						// These fields must be written after the occupant has been moved out, so
						// they don't overwrite data the move still reads.
						newContainerForArrow.GetComponent<ArrowContainer>()._isEmpty = false;
						newContainerForArrow.GetComponent<ArrowContainer>().arrowDirection = direction;
						newContainerForArrow.GetComponent<ArrowContainer>().arrowRotation = rotation;
						newContainerForArrow.GetComponent<ArrowContainer>().associatedButton = arrowButton;
						newContainerForArrow.GetComponent<ArrowContainer>().isLoopArrow = isLoop;
						
						// The container's icon child (child 0) takes this arrow's sprite and
						// becomes visible.
						arrowIcon.GetComponent<UnityEngine.UI.Image>().sprite = gameObject.GetComponent<SpriteRenderer>().sprite;
						arrowIcon.GetComponent<UnityEngine.UI.Image>().enabled = true;
						
						// In the level 2 tutorial, filling the first flashing container moves on
						// to the next tutorial step, and filling the second one only stops its
						// flashing.
						if(gameManager.tutorialPlaying || gameManager.secondTutorialPlaying){
							if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 
							   && gameManager._currentLevel._levelID == 2){							
								if(gameManager.isFirstContainerFlashing){
									gameManager.StopFlashContainer();
									gameManager.StartCoroutine("SecondHandTutorialTwo");
								}
								else if(gameManager.isSecondContainerFlashing){
									gameManager.StopFlashSecondContainer();
								}
							}else if(gameManager.isFirstContainerFlashing){
								gameManager.StopFlashContainer();
							}
						}
					}
					
					SoundManager.Instance.PlaySound(snapSound);

					// Example: scroll-down button at x 10 and container at x 7 gives 3 < 4.5; if
					// the list is also above 0.15, an upward velocity of 400 scrolls it on.
					if(gameManager.ScrollDownButton.transform.position.x - newContainerForArrow.transform.position.x < MAX_SNAP_SCROLL_DISTANCE 
					   && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.15){
						gameManager.ArrowContainerScrollRect.velocity = new Vector2(0, 400);
					}					
					// Destroy takes effect at the end of the frame, so the tutorial check below
					// still runs in this call.
					Destroy(gameObject);
					
					//Look if First Tutorial is playing
					if( gameManager.tutorialHand.activeInHierarchy){
						//Look if all containers are not empty
						var arrowContainersTuto = gameManager._arrowContainers;
						foreach(GameObject con in  arrowContainersTuto){
							if(con.GetComponent<ArrowContainer>()._isEmpty){
								return;
							}
						}
						
						gameManager.StartCoroutine("StartButtonTutorial");
					}
					// Returning here keeps a snapped arrow from also running the return-to-button
					// code below.
					return;
				}
			}
		}
		
		// During the first tutorial the count is not given back, and the arrow is neither locked
		// nor destroyed; it only flies back.
		if(!gameManager.tutorialPlaying){
			// Checked in this order: x first, then y, then the loop flag. A (0,0) non-loop arrow
			// has no counter, so its button just shows "1".
			if(direction.x == -1){
				gameManager._currentLevel._availableLeftArrows++;	
				arrowButton.counterText.text = gameManager._currentLevel._availableLeftArrows.ToString();
			}else if(direction.x == 1){
				gameManager._currentLevel._availableRightArrows++;	
				arrowButton.counterText.text = gameManager._currentLevel._availableRightArrows.ToString();
			}else if(direction.y == -1){
				gameManager._currentLevel._availableDownArrows++;	
				arrowButton.counterText.text = gameManager._currentLevel._availableDownArrows.ToString();
			}else if(direction.y == 1){
				gameManager._currentLevel._availableUpArrows++;	
				arrowButton.counterText.text = gameManager._currentLevel._availableUpArrows.ToString();
			}else if(isLoop){
				gameManager._currentLevel._availableLoopArrows++;	
				arrowButton.counterText.text = gameManager._currentLevel._availableLoopArrows.ToString();
			}else{
				arrowButton.counterText.text = "1";
			}
			
			arrowButton.EnableArrow();		
			
			//Disable collider to prevent double clicking
			gameObject.GetComponent<BoxCollider2D>().enabled = false;
			
		}
		
		// Flight time is distance divided by speed. For example, 3 units at a velocity of 6 gives
		// 0.5 s, and the destroy delay below uses the same value, so the arrow disappears as it
		// reaches the button.
		float distanceToButton = Vector2.Distance(transform.position,arrowButton.transform.position);
		iTween.MoveTo(gameObject, iTween.Hash( "x", arrowButton.transform.position.x, "y", arrowButton.transform.position.y, "time",distanceToButton/gameManager.UI_ELEMENTS_VELOCITY));
		if(!gameManager.tutorialPlaying){
			IsLock = true;
			StartCoroutine("DestroyArrow",distanceToButton/gameManager.UI_ELEMENTS_VELOCITY);
		}
	}
	
	/// <summary>
	/// Disabling the component does not stop this coroutine, which still destroys the object after
	/// the delay.
	/// </summary>
	public IEnumerator DestroyArrow(float delay){
		this.enabled = false;
		yield return new WaitForSeconds(delay);
		Destroy(this.gameObject);
	}
	
	public void OnTriggerEnter2D(Collider2D collider){
		var go = collider.gameObject;
		if(go.GetComponent<ArrowContainer>() != null){
			var index = gameManager._arrowContainers.IndexOf(go);
			// A guide is played only when the container's index is within the current level's
			// guide count.
			if(index+1 <= gameManager._currentLevel.arrowGuides.Count){
				gameManager._currentLevel.arrowGuides[index].GetComponentInChildren<Animator>().Play("GuideActive");
			}
		}
	}
	public void OnTriggerStay2D(Collider2D collider){
		// While the arrow rests on a scroll zone, the list keeps getting a constant velocity until
		// it is near that end (0.95 or 0.05). The position is first kept off the exact 0 or 1
		// edge.
		if(collider.gameObject.name.Contains("ScrollUp") && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition < 0.95f){       
			gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Max(0.01f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
			gameManager.ArrowContainerScrollRect.velocity = new Vector2(0, -300);
		}
        else if (collider.gameObject.name.Contains("ScrollDown")  && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.05f) {
			gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Min(0.99f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
			gameManager.ArrowContainerScrollRect.velocity = new Vector2(0, 300);
		}
	}
	
	public void OnTriggerExit2D(Collider2D collider){
		var go = collider.gameObject;
		if(go.GetComponent<ArrowContainer>() != null){
			var index = gameManager._arrowContainers.IndexOf(go);
			if(index+1 <= gameManager._currentLevel.arrowGuides.Count){
				gameManager._currentLevel.arrowGuides[index].GetComponentInChildren<Animator>().Play("GuideIdle");
			}
		}
	}

}
