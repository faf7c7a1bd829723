using UnityEngine;
using UnityEngine.UI;

// Shows the translation of its text id in the Text of its object.
public class TranslatedText : MonoBehaviour
{
    public string textId;

    void Start()
    {
        this.Translate();
    }

    void OnEnable()
    {
        this.Translate();
    }

    public void Translate()
    {
        Text text = this.GetComponent<Text>();
        if (text != null && !string.IsNullOrEmpty(this.textId))
            text.text = TranslationManager.Instance.Translate(this.textId);
    }
}
