/*
 * A trigger pad that opens its linked Gate the first time an object with a BaseCarController
 * enters it, then shows onSprite and plays a sound. Reset restores offSprite and lets it fire
 * again, and Init must run first to set the gate.
 */
using UnityEngine;


public class Switch : MonoBehaviour
{
    GameObject linkedGate;
    public bool activated = false;
    public Sprite onSprite;
    public Sprite offSprite;
    public AudioClip activationSound;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(GameObject gate)
    {
        linkedGate = gate;
        // Rebuilding the position from a Vector2 keeps x and y but sets z to 0.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        BaseCarController carCtrl = col.GetComponent<BaseCarController>();
        if (carCtrl != null)
        {
            if (!activated)
            {
                linkedGate.GetComponent<Gate>().Open();
                GetComponent<SpriteRenderer>().sprite = onSprite;
                SoundManager.Instance.PlaySound(activationSound);
                activated = true;
            }

        }
    }

    public void Reset()
    {
        GetComponent<SpriteRenderer>().sprite = offSprite;
        activated = false;
    }

}
