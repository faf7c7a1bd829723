using UnityEngine;
using System.Collections;

// A menu showing a web page: once shown, it opens its url.
public abstract class AbstractSpecificWebContentMenu : AbstractSpecificContentMenu
{
    public string url;
    private bool isStarted;

    protected override void Start()
    {
        base.Start();
        this.isStarted = true;
    }

    public override void SetVisibility(bool pIsShown)
    {
        this.StopCoroutine("OpenUrlWhenReady");
        base.SetVisibility(pIsShown);
        if (pIsShown)
            this.StartCoroutine("OpenUrlWhenReady");
    }

    protected IEnumerator OpenUrlWhenReady()
    {
        // The url is set by the menu's Start or OnEnable.
        while (!this.isStarted)
            yield return null;
        if (!string.IsNullOrEmpty(this.url))
            Application.OpenURL(this.url);
    }
}
