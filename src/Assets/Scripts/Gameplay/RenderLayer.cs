/*
 * Copies the inspector's sorting layer and order onto this object's Renderer in Awake, so they
 * apply before any Start runs. A Renderer must be on the same object, or the assignment throws.
 */
using UnityEngine;

public class RenderLayer : MonoBehaviour
{

    #region Public Vars
    public string sortingLayerName = "Default";
    public int sortingOrder;
    #endregion

    #region Private Vars
    private Renderer render;
    #endregion

    #region Init
    void Awake()
    {
        render = GetComponent<Renderer>();
        render.sortingLayerName = sortingLayerName;
        render.sortingOrder = sortingOrder;
    }
    #endregion

}
