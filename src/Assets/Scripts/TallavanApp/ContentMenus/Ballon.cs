using UnityEngine;

// A balloon of the dashboard: shown and hidden with the main menu.
public class Ballon : MonoBehaviour
{
    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivating the object also stops every script on it.
    /// </summary>
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
