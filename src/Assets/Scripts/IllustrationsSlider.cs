/*
 * A carousel that shows illustrations by swapping two image objects, driven by swipes from the
 * base class and by an auto-advance timer. Each slide loads the hidden image with the new sprite,
 * highlights its dot and tweens both images, then swaps the references so that illustrationOne
 * again names the shown image. The timer first fires 20 s after enabling and is rescheduled to 10
 * s after every slide. The sliding flag blocks swipes while a slide runs. Indices wrap within 0 to
 * 2, so three sprites and three dots are needed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
public class IllustrationsSlider : SwipableObject
{
	public List<Sprite> illustrations = new List<Sprite>();
	public List<Image> illustrationsDots = new List<Image>();
	public Transform illustrationOneStartPos;
	public Transform illustrationTwoStartPos;
	public Transform illustrationSlideOutPos;
	public Transform illustrationSlideInPos;
	public GameObject illustrationOne;
	public GameObject illustrationTwo;
	/// <summary>
	/// Index of the sprite and dot currently shown.
	/// </summary>
	int illustrationsIndex = 0;
	Color blueDots = new Color(0.17f,0.65f,0.95f);
	bool sliding = false;
	bool isAutoSliding = true;
	bool canSlide = true;

	int currentIllus = 0;

	void OnEnable()
	{
		Invoke("ChangeSlide", 20);
	}

	void OnDisable()
	{
		CancelInvoke("ChangeSlide");
	}



	/// <summary>
	/// Ignored while a slide is running; a negative x runs SlidePrev, a positive x runs SlideNext,
	/// and zero does nothing.
	/// </summary>
	protected override void DoSwipe(Vector3 swipe)
	{
		if(!sliding)
		{

			if(swipe.x < 0)
			{
				Debug.Log ("prev");
				StartCoroutine(SlidePrev());
			}
			else if(swipe.x > 0)
			{
				Debug.Log("next");
				StartCoroutine(SlideNext());
			}
		}
	}

	void ChangeSlide()
	{
		StartCoroutine(SlidePrev());
	}


	/// <summary>
	/// Increments the index and wraps 2 to 0, since 2 + 1 = 3 is greater than 2. The shown image
	/// slides out while the hidden one, already holding the new sprite, moves to the visible start.
	/// Afterwards the old image is parked at the second start position.
	/// </summary>
	IEnumerator SlidePrev()
	{
		sliding = true;
		int prevIndex = illustrationsIndex +1;
		if(prevIndex > 2)
		{
			prevIndex = 0;
		}
		illustrationTwo.GetComponent<Image>().sprite = illustrations[prevIndex];
		for(int i = 0;i<illustrationsDots.Count;i++)
		{
			illustrationsDots[i].color =  Color.white;
		}
		illustrationsDots[prevIndex].color = blueDots;
		iTween.MoveTo(illustrationOne,illustrationSlideOutPos.position, 1);
		yield return Yielders.EndOfFrame;
		iTween.MoveTo(illustrationTwo,illustrationOneStartPos.position, 1);
		// 1.25 s outlasts the 1 s tweens, so both have finished before positions are reset.
		yield return Yielders.Get(1.25f);
		illustrationOne.transform.position = illustrationTwoStartPos.position;
		GameObject tempGo = illustrationOne;
		illustrationOne = illustrationTwo;
		illustrationTwo = tempGo;
		illustrationsIndex = prevIndex;
		// Restarts the countdown so the next automatic slide comes 10 s after this one, whether
		// this slide came from a swipe or from the timer.
		CancelInvoke("ChangeSlide");
		Invoke("ChangeSlide",10);
		sliding = false;
	}

	/// <summary>
	/// Decrements the index and wraps 0 to 2. The hidden image is placed at the slide-out position
	/// before it is tweened to the visible start.
	/// </summary>
	IEnumerator SlideNext()
	{
		sliding = true;
		for(int i = 0;i<illustrationsDots.Count;i++)
		{
			illustrationsDots[i].color =  Color.white;
		}
		int nextIndex = illustrationsIndex -1;
		if(nextIndex < 0)
		{
			nextIndex = 2;
		}


		illustrationTwo.GetComponent<Image>().sprite = illustrations[nextIndex];
		illustrationsDots[nextIndex].color = blueDots;

		iTween.MoveTo(illustrationOne,illustrationSlideInPos.position, 1);
		yield return Yielders.EndOfFrame;
		illustrationTwo.transform.position = illustrationSlideOutPos.position;
		iTween.MoveTo(illustrationTwo,illustrationOneStartPos.position, 1);
		yield return Yielders.Get(1.25f);
		illustrationTwo.transform.position = illustrationOneStartPos.position;
		GameObject tempGo = illustrationTwo;
		illustrationTwo = illustrationOne;
		illustrationOne = tempGo;
		illustrationsIndex = nextIndex;
		CancelInvoke("ChangeSlide");
		Invoke("ChangeSlide",10);
		sliding = false;
	}

}
