/*
 * Web content menu that picks the legal page on each enable: French when the language code
 * lowercases to fr, English for any other code.
 */
using UnityEngine;

/// <summary>
/// Content menu privacy policy.
/// </summary>
public class ContentMenuPrivacyPolicy : AbstractSpecificWebContentMenu
{
    
    void Start()
    {
    	base.Start();
    }
    
    void OnEnable()
    {
    	if (TranslationManager.Instance.GetLanguageCode().ToLower() == "fr")
    		url = "https://assets.learnapps.example/prod/legal/legal-fr.html";
    	else
	        url = "https://assets.learnapps.example/prod/legal/legal-en.html";
    }
}
