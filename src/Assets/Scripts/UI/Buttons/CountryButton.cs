/*
 * Passes this button's country code to the menu settings and shows selection through its
 * normal-colour opacity: 1 when selected, 0.4 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountryButton : MonoBehaviour {
	public ContentMenuSettings menuSettings;
	public string countryCode;
	private Button btnCountry;
	
	void Awake(){
		btnCountry = GetComponent<Button>();
	}
	
	public void SelectCountry(){
		menuSettings.SetCurrentLanguage(countryCode);
	}
	
	public void SetSelected(bool pIsSelected){
		float alphaVal = 0.4f;
		if(pIsSelected){
			alphaVal = 1f;
		}
		// ColorBlock is a struct, so the edited copy must be assigned back.
		ColorBlock cBlock = btnCountry.colors;
		cBlock.normalColor = new Color(1f, 1f, 1f, alphaVal);
		btnCountry.colors = cBlock;
	}
}
