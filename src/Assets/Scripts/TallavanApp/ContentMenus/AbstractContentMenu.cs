using UnityEngine;
using System.Collections;

// A dashboard menu: shown at once, hidden once its hide animations had time to end.
public abstract class AbstractContentMenu : MonoBehaviour
{
    public float delayHide = 0.5f;

    public virtual float DelayHide
    {
        get { return this.delayHide; }
    }

    public virtual void SetVisibility(bool pIsShown)
    {
        this.StopCoroutine("HideAfterDelay");
        if (pIsShown)
            this.gameObject.SetActive(true);
        else if (this.gameObject.activeInHierarchy)
            this.StartCoroutine("HideAfterDelay", this.DelayHide);
        else
            this.gameObject.SetActive(false);
    }

    protected IEnumerator HideAfterDelay(float pDelay)
    {
        yield return Yielders.Get(pDelay);
        this.gameObject.SetActive(false);
    }
}
