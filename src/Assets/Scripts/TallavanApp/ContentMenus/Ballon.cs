using UnityEngine;

// A balloon of the dashboard: fades in and out with the main menu when it has a UIFade.
public class Ballon : MonoBehaviour
{
    public void Show()
    {
        this.gameObject.SetActive(true);
        UIFade fade = this.GetComponent<UIFade>();
        if (fade != null)
            fade.FadeIn();
    }

    public void Hide()
    {
        UIFade fade = this.GetComponent<UIFade>();
        if (fade != null && this.gameObject.activeInHierarchy)
            fade.FadeOut();
        else
            this.gameObject.SetActive(false);
    }
}
