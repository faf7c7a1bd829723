/*
 * A thin wrapper over a sliding panel and a translated title: SetVisibility slides the panel in or
 * out, Title stores a text id and re-translates the label, and DelayHide exposes the slide-out
 * duration so callers can wait until the panel has left.
 */
using UnityEngine;

public class SpecificContentMenuController : MonoBehaviour
{
	public UISlide uiSlide;
	public TranslatedText lblTitle;

	// Use this for initialization
	void Start()
	{

	}

	public void SetVisibility(bool pIsShown)
	{
		if (pIsShown)
		{
			uiSlide.SlideIn();
		}
		else
		{
			uiSlide.SlideOut();
		}
	}

	public string Title
	{
		get
		{
			return lblTitle.textId;
		}
		set
		{
			lblTitle.textId = value;
			lblTitle.Translate();
		}
	}

	public float DelayHide
	{
		get
		{
			return uiSlide.animationDurationOut;
		}
	}
}
