/*
 * In Awake, turns this GameObject off, or destroys it, when the running platform is Android or
 * iPhone and the matching inspector flag is set.
 */
#region

using UnityEngine;

#endregion

public class DisableForPlatform : MonoBehaviour
{
    public bool disableIfAndroid;
    public bool disableIfiOS;
    public bool disableIfOldiOS;
    public bool destroyInsteadOfDisable;

    // Use this for initialization
    private void Awake()
    {
        // Branches are exclusive: on iPhone, disableIfiOS is tested first, so the last branch is
        // reached only when that flag is clear.
        if (Application.platform == RuntimePlatform.Android && disableIfAndroid)
        {
            Disable();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer && disableIfiOS)
        {
            Disable();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer
            && disableIfOldiOS)
        {
            var isIphone5 = false;
            if (!isIphone5)
                Disable();
        }
    }

    private void Disable()
    {
        if (destroyInsteadOfDisable)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }
}
