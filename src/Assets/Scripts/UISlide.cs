/*
 * Slides a UI panel between an opened position, read where it sits at Start, and a closed position
 * offset by its width and height times slideCloseDirection. SlideIn activates the object and
 * tweens it open after delayIn. SlideOut tweens it closed after delayOut and deactivates it when
 * the tween completes. When the object is not active in the hierarchy, both jump straight to the
 * end position. isLocal switches every position to local coordinates.
 */
using System.Collections;
using UnityEngine;

public class UISlide : MonoBehaviour
{
	public Vector2 slideCloseDirection;

	public float delayIn;
	public float delayOut;

	public float animationDurationIn = 1;
	public float animationDurationOut = 1;

	public iTween.EaseType easeTypeIn = iTween.EaseType.linear;
	public iTween.EaseType easeTypeOut = iTween.EaseType.linear;

	public bool closedAtStart;

	public bool isLocal;

	private Vector3 openedPosition;
	private Vector3 closedPosition;
	private float startDelay;

	private void Start()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		openedPosition = rectTransform.position;
		if (isLocal)
		{
			openedPosition = rectTransform.localPosition;
		}
		// The offset is rect size times canvas scale factor times direction; a 200-wide panel at
		// scale factor 1.5 with direction (-1, 0) closes 300 units to the left.
		closedPosition = openedPosition + new Vector3(
			rectTransform.rect.width * GetComponentInParent<Canvas>().scaleFactor * slideCloseDirection.x,
			rectTransform.rect.height * GetComponentInParent<Canvas>().scaleFactor * slideCloseDirection.y,
			0);

		if (closedAtStart)
		{
			// The world position is set first and then replaced by the local one when isLocal is
			// set.
			transform.position = closedPosition;
			if (isLocal)
			{
				transform.localPosition = closedPosition;
			}
			gameObject.SetActive(false);
		}
	}

	public void SlideIn()
	{
		// Activating first allows the coroutine to start; if a parent is inactive, the panel is
		// placed directly at the opened position instead.
		gameObject.SetActive(true);
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(SlideInRoutine());
		}
		else if (isLocal)
		{
			transform.localPosition = openedPosition;
		}
		else
		{
			transform.position = openedPosition;
		}
	}

	private IEnumerator SlideInRoutine()
	{
		yield return new WaitForSeconds(delayIn);
		// The total wait before moving is delayIn plus startDelay, which iTween applies as its own
		// delay.
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", openedPosition,
			"time", animationDurationIn,
			"isLocal", isLocal,
			"EaseType", easeTypeIn,
			"delay", startDelay
		));
	}

	public void SlideOut()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(SlideOutRoutine());
		}
		else if (isLocal)
		{
			transform.localPosition = closedPosition;
		}
		else
		{
			transform.position = closedPosition;
		}
	}

	private IEnumerator SlideOutRoutine()
	{
		yield return new WaitForSeconds(delayOut);
		// Has no start delay; the completion callback deactivates the panel.
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", closedPosition,
			"time", animationDurationOut,
			"isLocal", isLocal,
			"EaseType", easeTypeOut,
			"oncomplete", "SlideOutCompleted"
		));
	}

	private void SlideOutCompleted()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Only slide-in reads this value, each time SlideInRoutine runs.
	/// </summary>
	public void SetStartDelay(float pDelay)
	{
		startDelay = pDelay;
	}
}
