/*
 * A button that loads sceneToLoad only when the account has the in-app purchase or the school
 * edition is active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoaderManager : MultiTouchButton
{
    public string sceneToLoad;
    public AudioClip clickSound;

    protected override void OnClicked()
    {
        // Otherwise the click is ignored entirely: there is no base click handling and no sound.
        if (AccountManager.Instance.InApp() || FullVersionIAP.Instance.isSchoolEdition)
        {
            base.OnClicked();
            SoundManager.Instance.PlaySound(clickSound);
            LoadScene();
        }
    }

    /// <summary>
    /// Loads synchronously and skips the purchase check, so direct callers bypass it.
    /// </summary>
    public void LoadScene()
    {
        SceneManager.LoadScene(sceneToLoad);
    }
}
