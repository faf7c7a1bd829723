/*
 * Gives one Image the same fade-and-scale behaviour as UIFade, using the image's colour alpha and
 * enabled flag in place of a CanvasGroup and active state. Awake caches the Image, so it must sit
 * on the same object. Both fades drive UpdateAnim by name through iTween value tweens, and the
 * fade-out disables the image when it completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageFade : MonoBehaviour
{
	public bool closedAtStart;

	public bool manageIsActive = true;

	private Image image;
	private float currentScaleAnim = 0;

	private void Awake()
	{
		image  = GetComponent<Image>();
		if (closedAtStart)
		{
			image.enabled = false;
		}
	}

	public void FadeIn(float pDuration, float pScaleFrom = 1)
	{
		iTween.Stop(gameObject);

		if (manageIsActive)
		{
			image.enabled = true;
		}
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

	public void FadeOut(float pDuration)
	{
		FadeOut(pDuration, 1);
	}

	public void FadeOut(float pDuration, float pScaleTo)
	{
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

	private void FadeOutCompleted()
	{
		if (manageIsActive)
		{
			image.enabled = false;
		}
	}

	public void UpdateAnim(float pValue)
	{
		// Keeps the current RGB and replaces only the alpha.
		image.color = new Color(image.color.r, image.color.g, image.color.b, pValue);
		float scale = currentScaleAnim + (1 - currentScaleAnim) * pValue;
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public float GetAlpha()
	{
		return image.color.a;
	}
}
