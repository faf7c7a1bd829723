/*
 * A button handler that flips AccountManager's in-app flag and shows the current state on its
 * child Text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class InAppToggler : MonoBehaviour
{
	bool toggleValue;


	void Start()
	{
		// The initial label reflects AccountManager's flag at scene start.
		toggleValue = AccountManager.Instance.InApp();
		ToggleButtonText();
	}


	public void ToggleInAppPurchases()
	{
		toggleValue = !toggleValue;
		ToggleButtonText();
		AccountManager.Instance.SetInApp(toggleValue);
	}

	void ToggleButtonText()
	{
		if (toggleValue)
		{
			GetComponentInChildren<Text>().text = "InApp Purchase: On";
		}
		else
		{
			GetComponentInChildren<Text>().text = "InApp Purchase: Off";
		}
	}
}
