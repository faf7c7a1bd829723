/*
 * An object that sits on one side of a race tile and reacts to cars. Init moves it from the tile
 * centre toward tileLocation, turns side boosts and stains upright, and flips its sprites for some
 * directions. A car entering its trigger plays a random activation sound; a boost then speeds the
 * car and cheers the crowd, and a stain starts the car's stain coroutine. Obstacles act only
 * through a physical collision, which crashes the car.
 */
using UnityEngine;

public class HalfTileObject : MonoBehaviour
{
    public RaceObjectType objectType;
    public AudioClip[] activationSounds;

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Expects the object to be at the tile centre already; distanceFromTileCenter is measured from
    /// there.
    /// </summary>
    public void Init(KeyHalfObject objectProperties, float distanceFromTileCenter)
    {
        switch (objectProperties.tileLocation)
        {
            case RaceObjectOrientation.Top:
                transform.position = new Vector2(transform.position.x, transform.position.y + distanceFromTileCenter);
                break;
            case RaceObjectOrientation.Left:
                transform.position = new Vector2(transform.position.x - distanceFromTileCenter, transform.position.y);
                // Boosts and stains on a side edge are turned 90 degrees to lie along it.
                // Obstacles get a vertical prefab instead.
                if (objectType != RaceObjectType.Obstacle)
                {
                    transform.eulerAngles = new Vector3(0f,0f,90f);
                }
                break;
            case RaceObjectOrientation.Bottom:
                transform.position = new Vector2(transform.position.x, transform.position.y - distanceFromTileCenter);
                break;
            case RaceObjectOrientation.Right:
                transform.position = new Vector2(transform.position.x + distanceFromTileCenter, transform.position.y);
                if (objectType != RaceObjectType.Obstacle)
                {
                    transform.eulerAngles = new Vector3(0f,0f,90f);
                }
                break;
        }

        // The || joins the clauses so that a Bottom direction flips any type, while Left flips
        // only boosts. The flip applies to every child SpriteRenderer.
        if ((objectType == RaceObjectType.Boost && objectProperties.direction == RaceObjectOrientation.Left) || //flip boost sprite when needed
            objectProperties.direction == RaceObjectOrientation.Bottom)
        {
            // Changé pour flipper toutes les sprites du half object
            foreach(SpriteRenderer sp in this.GetComponentsInChildren<SpriteRenderer>())
                sp.flipX = true;
        }
    }
    public void OnTriggerEnter2D(Collider2D col)
    {
        var collidedCar = col.GetComponent<BaseCarController>();
        if (collidedCar != null)
        {
            // Get a random audio clip that is contained in the half object
			int randomIndex = Random.Range(0, activationSounds.Length);
			// Any car, of any type, plays a sound on entering the trigger.
			AudioClip randomSound = activationSounds[randomIndex];

			// Play the actual "sound" for the half object itself
			SoundManager.Instance.PlaySound(randomSound);

            switch (objectType)
            {
                case RaceObjectType.Boost:
                    // The crowd reaction is invoked by name on the manager and fires 0.3 s later.
                    collidedCar.Boost();
                    // Apply reaction from the crowd
                    TrackGameManager.Instance.Invoke("PositiveCrowdReaction", 0.3f);    //strange fix
                    break;
                case RaceObjectType.Stain:
                    // Started by name on the car, so the effect runs as the car's coroutine rather
                    // than this object's.
                    collidedCar.StartCoroutine("ApplyStainEffect");
                    break;
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        var collidedCar = collision.collider.GetComponent<BaseCarController>();
        // Only obstacles crash a car, and only through a non-trigger collision.
        if (collidedCar != null && objectType == RaceObjectType.Obstacle)
        {
            collidedCar.Crash();
        }
    }
}
