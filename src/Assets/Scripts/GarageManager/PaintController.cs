/*
 * Holds a paint swatch's color and swaps its sprite and halo when it is selected or deselected.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaintController : MonoBehaviour
{

    public Color color;

    public GameObject halo;
    public Image paintSprite;

    public void Switch(bool enable, Sprite sprite)
    {

        paintSprite.sprite = sprite;

        halo.SetActive(enable);

    }
}
