/*
 * Looks up display texts by id for the current language in a fixed table of two languages, falling
 * back to the English entry and then to the id itself. One shared instance is found in the scene,
 * or created on first access and kept across scene loads. A language change can push the new texts
 * to every TranslatedText in the scene.
 */
using UnityEngine;
using System.Collections.Generic;

// The texts of the game in the current language; an unknown id is shown as it is.
public class TranslationManager : MonoBehaviour
{
    private static readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>
    {
        { "en", new Dictionary<string, string> { { "deleteKid", "Delete [KID]?" } } },
        { "fr", new Dictionary<string, string> { { "deleteKid", "Supprimer [KID] ?" } } }
    };

    private static TranslationManager instance;
    private string languageCode;

    public static TranslationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TranslationManager>();
                if (instance == null)
                {
                    instance = new GameObject("TranslationManager").AddComponent<TranslationManager>();
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public string GetLanguageCode()
    {
        // A null or empty code makes the next lookup read the account's language again, so
        // SetLanguage with an empty code falls back to the account's choice.
        if (string.IsNullOrEmpty(this.languageCode))
            this.languageCode = AccountManager.Instance.Language();
        return this.languageCode;
    }

    public void SetLanguage(string pLanguageCode, bool pRefresh)
    {
        this.languageCode = pLanguageCode;
        if (pRefresh)
            foreach (TranslatedText text in FindObjectsOfType<TranslatedText>())
                text.Translate();
    }

    public string Translate(string pId)
    {
        Dictionary<string, string> table;
        string text;
        string code = this.GetLanguageCode();
        // The code is lowered before the lookup, so "FR" finds the fr table.
        if (code != null && texts.TryGetValue(code.ToLower(), out table) && table.TryGetValue(pId, out text))
            return text;
        if (texts["en"].TryGetValue(pId, out text))
            return text;
        return pId;
    }
}
