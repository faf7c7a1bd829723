/*
 * Teleport pads that pair up by color. Init copies the grid position and color, then
 * PairTeleporter looks for exactly one other pad of that color in the list and turns this pad to
 * face it. When a car enters, the pad plays its Bounce animation and starts the car's Bounce
 * coroutine with the paired pad as the argument.
 */
using UnityEngine;
using System.Collections.Generic;

public class Teleporter : MonoBehaviour
{
    public TeleporterColor color;
    private GameObject pairedTeleporter;
    public AudioClip warpSound;

    public Vector2 gridPosition
    {
        get;
        private set;
    }

    public void Init(KeyTrackTeleporter keyInfos)
    {
        gridPosition = keyInfos.position;
        color = keyInfos.color;
    }

    /// <summary>
    /// Seth teleporter paired to fit to one of the color
    /// </summary>
    /// <param name="teleporterObjects">a collection of all the teleporter</param>
    public bool PairTeleporter(List<GameObject> teleporterObjects)
    {
        bool pairFound = false;
        // Pairing succeeds only when exactly one other object in the list has the same color. A
        // second match returns false at once, with pairedTeleporter still holding the first match.
        foreach(GameObject otherTeleporter in teleporterObjects)
        {
            if(otherTeleporter.GetComponent<Teleporter>().color == this.color && otherTeleporter != this.gameObject)
            {
                if (!pairFound)
                {
                    pairedTeleporter = otherTeleporter;
                    pairFound = true;
                }
                else
                {
                    return false;
                }
            }
        }
        if (pairFound)
        {
            FacePairedTeleporter();
            return true;
        }
        return false;

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        BaseCarController carCtrl = collider.gameObject.GetComponent<BaseCarController>();
        if (carCtrl != null)
        {
            GetComponentInChildren<Animator>().Play("Bounce");
            // The coroutine runs on the car's controller, so it belongs to the car rather than to
            // this pad.
            carCtrl.StartCoroutine("Bounce",pairedTeleporter);
        }
    }

    void FacePairedTeleporter()
    {
        // Pointing the local x axis at the partner rotates the pad toward it.
        transform.right = pairedTeleporter.transform.position - transform.position;
    }
}
