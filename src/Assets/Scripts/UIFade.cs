/*
 * Fades a CanvasGroup in or out with an iTween value tween between 0 and 1, scaling the object at
 * the same time and, if enabled, activating or deactivating it around the fade. Each fade sets the
 * scale origin and applies its starting value at once through UpdateAnim, instead of waiting for
 * the tween's first update.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIFade : MonoBehaviour
{
	public float fadeInSpeed = 0.25f;
	public float fadeOutSpeed = 0.25f;

	/// <summary>
	/// Scale at alpha 0; UpdateAnim grows it to 1 as alpha reaches 1.
	/// </summary>
	public float fadeInScale = 1;
	public float fadeOutScale = 1;

	public bool closedAtStart;

	public bool manageIsActive = true;

	private CanvasGroup canvasGroup;
	private float currentScaleAnim = 0;

	private void Start()
	{
		if (closedAtStart)
		{
			gameObject.SetActive(false);
		}
	}

	public CanvasGroup CanvaGroup
	{
		get
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
			}
			return canvasGroup;
		}
	}

	public void FadeIn()
	{
		FadeIn(fadeInSpeed, fadeInScale);
	}

	public void FadeIn(float pDuration, float pScaleFrom = 1)
	{
		// Stopping first keeps a running fade-out from completing and deactivating the object
		// during this fade-in. It also stops any other iTween on the same object.
		iTween.Stop(gameObject);

		if (manageIsActive)
		{
			gameObject.SetActive(true);
		}
		// iTween calls UpdateAnim by name with each value, so the method must keep that name and
		// its single float parameter.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0,
			"to", 1,
			"onupdate", "UpdateAnim",
			"time", pDuration,
			"EaseType", iTween.EaseType.linear
		));
		currentScaleAnim = pScaleFrom;
		UpdateAnim(0);
	}

	public void FadeOut()
	{
		FadeOut(fadeOutSpeed, fadeOutScale);
	}

	public void FadeOut(float pDuration)
	{
		FadeOut(pDuration, 1);
	}

	public void FadeOut(float pDuration, float pScaleTo)
	{
		iTween.Stop(gameObject);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1,
			"to", 0,
			"onupdate", "UpdateAnim",
			"time", pDuration,
			"EaseType", iTween.EaseType.linear,
			"oncomplete", "FadeOutCompleted"
		));
		currentScaleAnim = pScaleTo;
		UpdateAnim(1);
	}

	/// <summary>
	/// Named as the fade-out tween's oncomplete target.
	/// </summary>
	private void FadeOutCompleted()
	{
		if (manageIsActive)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Alpha follows the value, and scale moves linearly from currentScaleAnim to 1; for example, a
	/// start scale of 0.8 at value 0.5 gives 0.8 + 0.2 × 0.5 = 0.9.
	/// </summary>
	public void UpdateAnim(float pValue)
	{
		CanvaGroup.alpha = pValue;
		float scale = currentScaleAnim + (1 - currentScaleAnim) * pValue;
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public float GetAlpha()
	{
		return CanvaGroup.alpha;
	}

	/// <summary>
	/// Shows or hides at once without a tween; showing restores alpha to 1 but leaves the scale
	/// unchanged.
	/// </summary>
	public void Activate(bool pActivate)
	{
		gameObject.SetActive(pActivate);
		if (pActivate)
		{
			CanvaGroup.alpha = 1;
		}
	}
}
