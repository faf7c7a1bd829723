/*
 * Defines one grid tile of the track and how it reacts to cars. Init stores the tile's
 * KeyTrackTile, marks which sides may connect to a neighbor, and places the finish-line or
 * obstacle child. The AdjustSprite methods pick a random sprite variant and flip or rotate it
 * according to which neighbors are marked Exists, a state Init never sets, so neighbor states must
 * be updated between the two steps. During a race, the trigger callbacks route each
 * BaseCarController by tile type to turning, finishing, crashing or start-line checks, using the
 * TrackGameManager singleton cached in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public enum TileType
{
    StartTile = 1,
    IntersectionTile,
    EndTile,
    DeadEnd,
    Obstacle
}

public enum TileOrientation
{
    Right = 0,
    Up = 90,
    Left = 180,
    Down = 270
}


public enum NeighborState
{
	Impossible = 0,
	Possible = 1,
	Exists = 2
}

[System.Serializable ()]
public struct KeyTrackTile
{
	public Vector2 position;
	public TileType type;
	public TileOrientation orientation;
}


public class TrackGameTile : MonoBehaviour {
	private TrackGameManager gameManager;
	public List<Sprite> cornerSprites = new List<Sprite>();
	public List<Sprite> intersectionSpritesT = new List<Sprite>();
	public List<Sprite> standardSprites = new List<Sprite>();
	public Sprite alternativeSprite;
	public KeyTrackTile gridInfos;
	public NeighborState neighborLeft;
	public NeighborState neighborRight;
	public NeighborState neighborUp;
	public NeighborState neighborDown;
	public int neighborCount;
	// Use this for initialization
	void Start () {
		gameManager = TrackGameManager.Instance;
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Only ever raises sides to Possible and never resets them, so a second call on the same tile
	/// merges both sets of sides. Start tiles open the side they face, end tiles and dead ends open
	/// the opposite side, obstacles open both sides of their axis, and intersections open all four.
	/// </summary>
	public void Init (KeyTrackTile keyInfos)
	{

		gridInfos = keyInfos;

		switch (gridInfos.type)
		{

			case TileType.StartTile:

				switch (gridInfos.orientation)
				{

					case TileOrientation.Right:
						neighborRight = NeighborState.Possible;
						break;

					case TileOrientation.Left:
						neighborLeft = NeighborState.Possible;
						break;

					case TileOrientation.Up:
						neighborUp = NeighborState.Possible;
						break;

					case TileOrientation.Down:
						neighborDown = NeighborState.Possible;
						break;

				}

				break;

			case TileType.EndTile:

				// The child named FinishLine must exist, or Find returns null and the chained call
				// throws.
				switch (gridInfos.orientation)
				{

					case TileOrientation.Right:
						neighborLeft = NeighborState.Possible;
						transform.Find("FinishLine").GetComponent<SpriteRenderer>().flipX = true;
						transform.Find("FinishLine").localPosition = new Vector3(transform.Find("FinishLine").localPosition.x, 0.4f, 0f);
						break;

					case TileOrientation.Left:
					neighborRight = NeighborState.Possible;
					transform.Find("FinishLine").GetComponent<SpriteRenderer>().flipX = false;
					// Setting world eulerAngles to zero cancels any rotation of the tile itself,
					// so the finish line stays unrotated on screen.
					transform.Find("FinishLine").eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
					transform.Find("FinishLine").localPosition = new Vector3(transform.Find("FinishLine").localPosition.x, -0.4f, 0f);
						break;

					case TileOrientation.Up:
					neighborDown = NeighborState.Possible;
					transform.Find("FinishLine").GetComponent<SpriteRenderer> ().sprite = alternativeSprite;
					transform.Find("FinishLine").eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
						break;

					case TileOrientation.Down:
					neighborUp = NeighborState.Possible;
					transform.Find("FinishLine").GetComponent<SpriteRenderer> ().sprite = alternativeSprite;
					transform.Find ("FinishLine").eulerAngles = new Vector3 (0.0f, 0.0f, 0.0f);
					transform.Find("FinishLine").localPosition = new Vector3(0.0f, 0.0f, 0.0f);
							break;
				}

			break;

			case TileType.Obstacle:

			// Horizontal obstacles swap child 0 to alternativeSprite, and vertical ones shift it
			// to local x 0.3. Both zero its world rotation, so the graphic ignores the tile's own
			// rotation.
			switch (gridInfos.orientation)
			{

				case TileOrientation.Right:
					neighborLeft = NeighborState.Possible;
					neighborRight = NeighborState.Possible;
					transform.GetChild (0).GetComponent<SpriteRenderer> ().sprite = alternativeSprite;
					transform.GetChild (0).eulerAngles = new Vector3 (0.0f, 0.0f, 0.0f);
					break;

				case TileOrientation.Left:
				neighborRight = NeighborState.Possible;
				neighborLeft = NeighborState.Possible;
				transform.GetChild (0).GetComponent<SpriteRenderer> ().sprite = alternativeSprite;
				transform.GetChild (0).eulerAngles = new Vector3 (0.0f, 0.0f, 0.0f);
					break;

				case TileOrientation.Up:
				neighborDown = NeighborState.Possible;
				neighborUp = NeighborState.Possible;
				transform.GetChild (0).localPosition = new Vector3(0.3f, 0.0f, 0.0f);
				transform.GetChild (0).eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
					break;

				case TileOrientation.Down:
				neighborUp = NeighborState.Possible;
				neighborDown = NeighborState.Possible;
				transform.GetChild (0).localPosition = new Vector3(0.3f, 0.0f, 0.0f);
				transform.GetChild (0).eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
						break;
			}

			break;

			case TileType.IntersectionTile:

				neighborLeft = NeighborState.Possible;
				neighborRight = NeighborState.Possible;
				neighborUp = NeighborState.Possible;
				neighborDown = NeighborState.Possible;

				break;

			case TileType.DeadEnd:

				switch (gridInfos.orientation)
				{

					case TileOrientation.Right:
						neighborLeft = NeighborState.Possible;
						break;

					case TileOrientation.Left:
						neighborRight = NeighborState.Possible;
						break;

					case TileOrientation.Up:
						neighborDown = NeighborState.Possible;
						break;

					case TileOrientation.Down:
						neighborUp = NeighborState.Possible;
						break;

				}

				break;

			default:
				break;

		}

	}

	/// <summary>
	/// The integer Random.Range excludes 100, so chance runs from 0 to 99. Values 0-49 pick index 0
	/// (50%), 50-74 pick index 1 (25%), and 75-99 pick index 2 (25%); for example, 62 selects
	/// standardSprites[1]. The list needs at least three sprites.
	/// </summary>
	public void AdjustSpriteRegular()
	{

		int chance = Random.Range(0, 100);

		if (chance < 50)
		{

			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[0];

		} else if (chance < 75)
		{

			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[1];

		} else {

			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[2];

		}

	}

	public void AdjustSpriteCorner()
	{

		int chance = Random.Range(0, 100);

		if (chance < 50)
		{

			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[0];

		} else if (chance < 75)
		{

			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[1];

		} else {

			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[2];

		}

		// The checks run in order and only ever set flips to true. Down+left flips Y, down+right
		// flips both axes, up+right flips X, and any other pair, such as up+left, keeps the sprite
		// as drawn.
		if (neighborDown == NeighborState.Exists && neighborLeft == NeighborState.Exists)
		{
			GetComponent<SpriteRenderer> ().flipY = true;
		} else if (neighborDown == NeighborState.Exists && neighborRight == NeighborState.Exists)
		{
			GetComponent<SpriteRenderer> ().flipX = true;
			GetComponent<SpriteRenderer> ().flipY = true;
		} else if (neighborUp == NeighborState.Exists && neighborRight == NeighborState.Exists)
		{
			GetComponent<SpriteRenderer> ().flipX = true;
		}

	}

	public void AdjustSpriteT()
	{
		int chance = Random.Range(0, 100);
		if (chance < 75)
		{
			gameObject.GetComponent<SpriteRenderer>().sprite = intersectionSpritesT[0];
		} else {
			gameObject.GetComponent<SpriteRenderer>().sprite = intersectionSpritesT[1];
		}
		// Only the first missing side counts. A missing down side flips Y; otherwise a missing
		// left side rotates the tile to 90 on z, and otherwise a missing right side rotates it to
		// 270. A missing up side, or no missing side, keeps the default orientation.
		if (neighborDown != NeighborState.Exists)
		{
			GetComponent<SpriteRenderer> ().flipY = true;
		} else if (neighborLeft != NeighborState.Exists)
		{
			transform.eulerAngles = new Vector3 (0, 0, 90);
		} else if (neighborRight != NeighborState.Exists)
		{
			transform.eulerAngles = new Vector3 (0, 0, 270);
		}
	}
		

	void OnTriggerEnter2D(Collider2D col)
	{
		BaseCarController colBase = col.GetComponent<BaseCarController> ();
		if (colBase != null) {
			// A car's repeated enter on the tile it handled last is ignored, so a turn, finish or
			// crash does not fire twice before the car reaches another tile.
			if (colBase.lastTriggeredTile == this)
				return;
			colBase.lastTriggeredTile = this;

			if (gridInfos.type == TileType.IntersectionTile && colBase._isWarping == false) {
				Debug.Log ("Changedirection");
				colBase.ChangeDirection (this);
			} else if (gridInfos.type == TileType.EndTile) {
				Debug.Log ("FINISH");
				// A computer car at the finish starts StopMoving by name. If neither a win nor a
				// loss is recorded yet, both cars are stopped the same way and the player loses a
				// life.
				if (colBase.isComputer) {
					colBase.StartCoroutine ("StopMoving", 0.2f);
					if (!gameManager._playerWon && !gameManager._playerLost) {
						gameManager._gamecar.StartCoroutine ("StopMoving", 0.2f);
						gameManager._aiCar.StartCoroutine ("StopMoving", 0.2f);	
						gameManager.LoseLife ();
					}
				} else if (!colBase.isComputer && !gameManager._playerLost) {

					colBase.GetComponent<TrackCarController> ().scalableCarObject.GetComponent<BoxCollider2D> ().enabled = false;
					gameManager.EndGameVictory ();
				}

			} else if (gridInfos.type == TileType.Obstacle) {
				Debug.Log ("Dead");
				colBase.Crash ();
			}
			else if (gridInfos.type == TileType.StartTile) {
				// The first crossing (count 1) is allowed. From the second crossing on, the car is
				// stopped and a life is lost.
				colBase.timesCrossingStart += 1;
				if (colBase.timesCrossingStart > 1) {
					colBase.StartCoroutine ("StopMoving", 0.2f);
					gameManager.LoseLife ();
				}
			}
		}
	}

	/// <summary>
	/// A turn deferred with isWaitingToTurn is performed only when the car leaves an intersection.
	/// This path has no lastTriggeredTile check.
	/// </summary>
	void OnTriggerExit2D(Collider2D col)
    {
        BaseCarController colBase = col.GetComponent<BaseCarController>();

        if (colBase != null)
        {
            if (gridInfos.type == TileType.IntersectionTile && colBase.isWaitingToTurn)
            {
                colBase.PerformLateTurn(this);
            }
        }
    }

}
