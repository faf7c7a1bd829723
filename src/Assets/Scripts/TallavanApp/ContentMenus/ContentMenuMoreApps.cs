/*
 * Web content menu whose Start, after the base Start, sets the url to the app catalog page for the
 * current translation language code.
 */
using UnityEngine;

/// <summary>
/// Content menu more apps.
/// </summary>
public class ContentMenuMoreApps : AbstractSpecificWebContentMenu
{

    void Start()
    {
    	base.Start();
        
    	string url = "https://www.learnapps.example/embed/catalog/" + TranslationManager.Instance.GetLanguageCode() + "/LearnApps";
        this.url = url;
    }
    
    void OnEnable()
    {
    }
}
