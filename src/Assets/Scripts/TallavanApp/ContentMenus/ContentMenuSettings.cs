/*
 * Settings menu. On Start it marks the country button whose code equals the current language.
 * SetCurrentLanguage switches both the translation and the account language and re-marks the
 * buttons, and the music toggle handler saves the sound preference.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content menu settings.
/// </summary>
public class ContentMenuSettings : AbstractSpecificContentMenu
{
    public Toggle chkMusic;
    private CountryButton[] tabCountryButtons;
    
    void Start()
    {
        base.Start();
        // Without includeInactive, country buttons on inactive children are not collected and are
        // never re-marked.
        this.tabCountryButtons = this.GetComponentsInChildren<CountryButton>();
        foreach (CountryButton country in this.tabCountryButtons)
        {
            bool isSelected = (country.countryCode == TranslationManager.Instance.GetLanguageCode());
            country.SetSelected(isSelected);
        }
    }
    
    public override void SetVisibility(bool pIsShown)
    {
        base.SetVisibility(pIsShown);
    }
    
    public void SetCurrentLanguage(string pNewLanguageCode)
    {
        // Change language if not the same.
        if (TranslationManager.Instance.GetLanguageCode() != pNewLanguageCode)
        {
            // Runs only when the code differs. The translation, the stored account language and
            // the highlights are updated together, each button selected only if its code equals
            // the new one.
            TranslationManager.Instance.SetLanguage(pNewLanguageCode, true);
            AccountManager.Instance.SetLanguage(pNewLanguageCode);
            
            foreach (CountryButton country in this.tabCountryButtons)
                country.SetSelected(country.countryCode == pNewLanguageCode);
        }
    }

    public void OnMusicSettingPressed()
    {
        // sound is saved as the inverse of the toggle's isOn at call time and persisted right
        // away.
        AccountManager.Instance.user.sound = !chkMusic.isOn;
        AccountManager.Instance.SaveUserData();
    }
}
