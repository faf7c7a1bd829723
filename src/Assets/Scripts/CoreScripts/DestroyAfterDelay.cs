/*
 * Destroys its own GameObject delay seconds after Start runs.
 */
#region

using UnityEngine;

#endregion

public class DestroyAfterDelay : MonoBehaviour
{
    public float delay;

    private void Start()
    {
        Destroy(gameObject, delay);
    }
}
