using UnityEngine;
using System.Collections.Generic;

public class CustomizableCarParts : MonoBehaviour
{
    //all gameobjects that belongs to the car body
    public List<GameObject> carBody = new List<GameObject>();
    public List<GameObject> smokeGameObjects = new List<GameObject>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Every carBody entry needs a SpriteRenderer; the colour tints the sprite, so white leaves it
    /// unchanged.
    /// </summary>
    public void PaintCar(Color paintColor)
    {
        for (int i = 0; i < carBody.Count; i++)
        {
            carBody[i].GetComponent<SpriteRenderer>().color = paintColor;
        }
    }

    /// <summary>
    /// Sets a fixed scale of 50 on every axis, replacing any earlier scale.
    /// </summary>
    public void SetGarageSizeSmoke()
    {
        for (int i = 0; i < smokeGameObjects.Count; i++)
        {
            smokeGameObjects[i].transform.localScale = new Vector3(50f, 50f, 50f);
        }
    }
}
