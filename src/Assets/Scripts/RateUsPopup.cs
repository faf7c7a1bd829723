/*
 * Shows or hides the rate-us panel and its click-out backdrop through a write-only IsVisible
 * property; F12 opens it and Escape closes it.
 */
using UnityEngine;

public class RateUsPopup : MonoBehaviour
{

	public UIFade panClickOut;
	public UISlide panRateUs;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F12))
		{
			IsVisible = true;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			IsVisible = false;
		}
	}

	public bool IsVisible {
		set {
			if (value)
			{
				panRateUs.SlideIn();
				panClickOut.FadeIn();
				// Showing the panel records the view in AccountManager; hiding it leaves that
				// record unchanged.
				AccountManager.Instance.HasSeenRateUsPopup = true;
			}
			else
			{
				panRateUs.SlideOut();
				panClickOut.FadeOut();
			}
		}
	}
}
