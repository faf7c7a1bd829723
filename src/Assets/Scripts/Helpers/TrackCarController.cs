/*
 * Moves the player car along a tile track, turning it each time ChangeDirection is called with the
 * tile it hit. In normal and competition levels, the turn comes from the game manager's shared
 * arrow list, read at currentInputIndex. StartMoving consumes the first slot and advances that
 * index, so ChangeDirection reads from the next slot onward. Bonus races use a private arrow list
 * built by InitInputs, which has to run before a bonus-race ChangeDirection. In bonus races, speed
 * comes from TouchSpeedCarUp and TouchSpeedCarDown, which also pace the AI car, and Update eases a
 * speed gauge toward the current speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TrackCarController : BaseCarController
{
	public float CarAcceleration;
	public float CarDecceleration;
	public AudioClip[] driftSounds;
	public Vector3 toGoPosition;
	public AudioSource motorLoopSource;
	public GameObject _inputContainers;

	/// <summary>
	/// Bonus-race arrows in the order they are consumed; inputIndex counts how many have been used
	/// so far.
	/// </summary>
	private List<ArrowContainer> _inputs;
	private int inputIndex;
	/// <summary>
	/// Counts passes through a loop arrow; the tenth pass crashes the car and resets this count to
	/// zero.
	/// </summary>
	private int loopIteration;
	private Color colorOrange = new Color (1f, 0.68f, 0f);
	/// <summary>
	/// Stays false until CarSlowDownTimer has run 0.5 s after the most recent speed-up tap.
	/// </summary>
	private bool canCarSlowDown = false;
	/// <summary>
	/// Multiplied by Time.deltaTime, so at 60 fps the gauge closes about a sixth of its remaining
	/// gap each frame.
	/// </summary>
	private float lerpSpeed = 10f;

	public override void Start ()
	{
		base.Start ();
		// Bonus race IDs 4, 5 and 6 override the inspector acceleration, with higher IDs giving a
		// smaller step per tap; other IDs keep the inspector value.
		if (this.gameManager._bonusRaceMode) {
			if (this.gameManager.bonusRaceID == 4) {
				CarAcceleration = .16f;
			} else if (this.gameManager.bonusRaceID == 5) {
				CarAcceleration = .12f;
			} else if (this.gameManager.bonusRaceID == 6) {
				CarAcceleration = .08f;
			}
			Debug.Log (CarAcceleration);
		}
	}
	public override void Spawn ()
	{
		base.Spawn ();
		// Competition levels shift the car half a tile. The horizontal direction depends on
		// whether it faces z = 270.
		if (this.gameManager._competitionMode && !this.gameManager._currentLevel.isBonusRace) {
			if (transform.localEulerAngles.z == 270) {
				transform.position = new Vector2 (transform.position.x + .5f, transform.position.y + .5f);
			} else {
				transform.position = new Vector2 (transform.position.x - .5f, transform.position.y + .5f);
			}


		} else if (this.gameManager._currentLevel.isBonusRace) {
			
			// In bonus races, toGoPosition keeps the half-tile spot while the car itself is placed
			// 10 units up or 17.5 units left of its spawn.
			if (transform.localEulerAngles.z == 270) {
				toGoPosition = new Vector2 (transform.position.x + .5f, transform.position.y + .5f);
				transform.position = new Vector2 (transform.position.x + .5f, transform.position.y + 10f);
			} else {
				toGoPosition = new Vector2 (transform.position.x - .5f, transform.position.y + .5f);
				transform.position = new Vector2 (transform.position.x - 17.5f, transform.position.y + .5f);
			}

		}

	}

	public override void StartMoving ()
	{
		// Reads the slot at the shared index, then advances the index past it.
		var firstInput = this.gameManager._arrowContainers [this.gameManager.currentInputIndex];

		this.gameManager.currentInputIndex++;

		iTween.PunchScale (firstInput, new Vector3 (.8f, 0.8f, 0), 3f);

		if (!this.gameManager._currentLevel.isBonusRace) {
			// A normal start needs the first slot to hold a non-empty container whose direction is
			// zero; anything else calls FailStart.
			if (firstInput.GetComponent<ArrowContainer> ().arrowDirection.x == 0f && firstInput.GetComponent<ArrowContainer> ().arrowDirection.y == 0f && !firstInput.GetComponent<ArrowContainer> ()._isEmpty) {
				base.StartMoving ();
				// Grey marks an arrow as consumed; the loop reset in ChangeDirection turns every
				// arrow white again.
				firstInput.transform.GetChild (0).GetComponent<Image> ().color = new Color (0.6f, 0.6f, 0.6f);
				motorLoopSource.Play ();
			} else {

				FailStart ();

			}
		} else
			base.StartMoving ();
	}

	public override void ChangeDirection (TrackGameTile collidedTile)
	{

		if (this.gameManager._currentLevel.isBonusRace) {
			// Once every bonus arrow is used, the car halts and plays the brake sound.
			if (inputIndex < _inputs.Count) {
				
				var input = _inputs [inputIndex];
				inputIndex++;

				// When ShouldWaitToTurn holds, the arrow is parked in queuedInput and the method
				// returns without changing velocity; above speed 8.5 the turn is also flagged as
				// too fast.
				if (ShouldWaitToTurn (input.GetComponent<ArrowContainer> ().arrowDirection)) {
					if (VELOCITY_FACTOR > 8.5f) {
						isGoingTooFast = true;
					}
					isWaitingToTurn = true;
					queuedInput = input;
					return;
				}

				_physicBody.velocity = input.arrowDirection * VELOCITY_FACTOR * currentBoostFactor;
				// Target tile is one step along the arrow from the hit tile, with the arrow's y
				// negated for the grid row. For example, Up (0,1) from tile (3,4) gives (3,3).
				var whereToRotate = new Vector2 (input.arrowDirection.x + collidedTile.gridInfos.position.x, input.arrowDirection.y * -1 + collidedTile.gridInfos.position.y);
				var whereToRotateTile = this.gameManager._currentLevel._allTiles [(int)whereToRotate.x, (int)whereToRotate.y];

				// A wall or obstacle ahead yields only a 45 degree eased rotation over one second
				// instead of a full 90 degree turn.
				if (whereToRotateTile.GetComponent<TrackGameWall> () != null || (whereToRotateTile.GetComponent<TrackGameTile> () != null && whereToRotateTile.GetComponent<TrackGameTile> ().gridInfos.type == TileType.Obstacle)) {
					
					iTween.RotateTo (gameObject, iTween.Hash ("z", input.arrowRotation + 45, "time", 1f, "easetype", iTween.EaseType.easeInOutSine));
				} else {
					// The boost shortens the turn: factor 2 gives 0.75 s, and factors below 1
					// clamp to 1.5 s.
					float duration = 1.5f / Mathf.Max (1f, currentBoostFactor);
					iTween.RotateTo (gameObject, iTween.Hash ("z", input.arrowRotation + 90, "time", duration));

					// Taking an open turn above speed 8.5 crashes the car 0.075 s later through
					// CrashTurn.
					if (VELOCITY_FACTOR > 8.5f) {
						StartCoroutine ("CrashTurn");
					}
				}
			} else {
				_physicBody.velocity = new Vector3 (0f, 0f, 0f);
				SoundManager.Instance.PlaySound (breakSound);
			}

		} else {
			
			// Running past the last arrow stops the car after 0.3 s and costs a life.
			if (this.gameManager.currentInputIndex >= this.gameManager._arrowContainers.Count) {

				StartCoroutine ("StopMoving", 0.3f);
				this.gameManager.LoseLife ();

			} else {
			
				if (this.gameManager._arrowContainers.Count > 0) {
					var nextArrowContainer = this.gameManager._arrowContainers [this.gameManager.currentInputIndex];
				
					// A loop arrow sends the index back to 1, skipping the start slot, whitens all
					// arrows and scrolls the list up. Because the count rises before the check,
					// nine loops continue and the tenth crashes.
					if (nextArrowContainer.GetComponent<ArrowContainer> ().isLoopArrow) {
						loopIteration++;
						if (loopIteration == 10) {
							Crash ();
							loopIteration = 0;
							return;
						} else {
							this.gameManager.currentInputIndex = 1;
							nextArrowContainer = this.gameManager._arrowContainers [this.gameManager.currentInputIndex];

							this.gameManager.Invoke ("ScrollArrowContainersUp", 0.1f);
							for (var i = 0; i < this.gameManager._arrowContainers.Count; i++) {
								this.gameManager._arrowContainers [i].transform.GetChild (0).GetComponent<Image> ().color = new Color (1f, 1f, 1f);
							}
						}
					}

					// Advances past the consumed slot, whether it came from the normal read or the
					// loop reset.
					this.gameManager.currentInputIndex++;

					// The list scrolls down only when the consumed container sits at x >= 0.
					if (nextArrowContainer.transform.position.x >= 0)
						this.gameManager.Invoke ("ScrollArrowContainersDown", 0.1f);
					

					iTween.PunchScale (nextArrowContainer, new Vector3 (.8f, 0.8f, 0), 1.5f);

					// An empty slot stops the car after 0.1 s, costs a life and logs an analytics
					// event.
					if (nextArrowContainer.GetComponent<ArrowContainer> ()._isEmpty) {

						StartCoroutine ("StopMoving", 0.1f);
						this.gameManager.LoseLife ();

						GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Empty Input", string.Empty);

					} else {
						nextArrowContainer.transform.GetChild (0).GetComponent<Image> ().color = new Color (0.6f, 0.6f, 0.6f);

						// Outside bonus races, waiting to turn applies only in competition mode.
						if (this.gameManager._competitionMode && ShouldWaitToTurn (nextArrowContainer.GetComponent<ArrowContainer> ().arrowDirection)) {
				
							isWaitingToTurn = true;
							queuedInput = nextArrowContainer.GetComponent<ArrowContainer> ();
							return;
						}

						_physicBody.velocity = nextArrowContainer.GetComponent<ArrowContainer> ().arrowDirection * VELOCITY_FACTOR * currentBoostFactor;
						var whereToRotate = new Vector2 (nextArrowContainer.GetComponent<ArrowContainer> ().arrowDirection.x + collidedTile.gridInfos.position.x, nextArrowContainer.GetComponent<ArrowContainer> ().arrowDirection.y * -1 + collidedTile.gridInfos.position.y);
						var whereToRotateTile = this.gameManager._currentLevel._allTiles [(int)whereToRotate.x, (int)whereToRotate.y];

						if (whereToRotateTile.GetComponent<TrackGameWall> () != null || (whereToRotateTile.GetComponent<TrackGameTile> () != null && whereToRotateTile.GetComponent<TrackGameTile> ().gridInfos.type == TileType.Obstacle)) {
							// Integer Random.Range excludes its upper bound, so the index stays
							// inside driftSounds.
							int randomSound = Random.Range (0, driftSounds.Length);
							AudioClip driftClip = driftSounds [randomSound];
							SoundManager.Instance.PlaySound (driftClip);
							iTween.RotateTo (gameObject, iTween.Hash ("z", nextArrowContainer.GetComponent<ArrowContainer> ().arrowRotation + 45, "time", 1f, "easetype", iTween.EaseType.easeInOutSine));
						} else {
							float duration = 1.5f / Mathf.Max (1f, currentBoostFactor);
							iTween.RotateTo (gameObject, iTween.Hash ("z", nextArrowContainer.GetComponent<ArrowContainer> ().arrowRotation + 90, "time", duration));

							// The crowd reacts only to a full 90 degree turn onto an open tile.
							this.gameManager.PositiveCrowdReaction ();
						}
					}
				}
			}
		}
			
	}

	private IEnumerator CrashTurn ()
	{
		yield return Yielders.Get (0.075f);
		Crash ();
	}

	protected override void Update ()
	{
		base.Update ();
		if (gameManager._currentLevel.isBonusRace) {
			SpeedGaugeLerp ();
		}
	}

	/// <summary>
	/// The target fill is speed / 10, so speed 5 aims for a half-full gauge and speed 10 for a full
	/// one.
	/// </summary>
	private void SpeedGaugeLerp() {
		gameManager.speedGauge.fillAmount = Mathf.Lerp (gameManager.speedGauge.fillAmount, (VELOCITY_FACTOR) / 10f, Time.deltaTime * lerpSpeed);
	}

	private IEnumerator CarSlowDownTimer() {
		canCarSlowDown = false;
		yield return Yielders.Get (0.5f);
		canCarSlowDown = true;
	}

	/// <summary>
	/// Each tap restarts the timer, so slowing down is blocked until 0.5 s pass without a tap.
	/// </summary>
	public void TouchSpeedCarUp ()
	{
		StopCoroutine ("CarSlowDownTimer");
		StartCoroutine ("CarSlowDownTimer");	

		Vector3 oldScale = gameManager.speedGauge.transform.localScale;
		// Adds only while speed is below 10, so one step can overshoot: 9.95 + 0.08 gives 10.03.
		if (VELOCITY_FACTOR < 10f) {
			VELOCITY_FACTOR += CarAcceleration;

			// Rescales the current velocity to the new speed while keeping its direction.
			var playerVector = _physicBody.velocity.normalized;
			_physicBody.velocity = new Vector2 (playerVector.x * VELOCITY_FACTOR, playerVector.y * VELOCITY_FACTOR);

			// Above speed 5, the AI car's speed is pinned 1.25 below the player's and its velocity
			// is rescaled the same way.
			if (VELOCITY_FACTOR > 5f) {
				gameManager._aiCar.VELOCITY_FACTOR = VELOCITY_FACTOR - 1.25f;

				var aiVector = gameManager._aiCar.GetComponent<Rigidbody2D> ().velocity.normalized;
				gameManager._aiCar.GetComponent<Rigidbody2D> ().velocity = new Vector2 (aiVector.x * gameManager._aiCar.VELOCITY_FACTOR, aiVector.y * gameManager._aiCar.VELOCITY_FACTOR);
			}

		}
	}

	public void TouchSpeedCarDown ()
	{
		if (this.canCarSlowDown) {
			// Each call subtracts 10 * CarDecceleration * deltaTime, and it is refused if the
			// result would fall below 0.5.
			if (VELOCITY_FACTOR - 10 * CarDecceleration * Time.deltaTime >= .5f) {
				VELOCITY_FACTOR -= 10 * CarDecceleration * Time.deltaTime;

				var playerVector = _physicBody.velocity.normalized;
				_physicBody.velocity = new Vector2 (playerVector.x * VELOCITY_FACTOR, playerVector.y * VELOCITY_FACTOR);

				// While the player stays at speed 4 or more, the AI car slows at half the player's
				// rate.
				if (VELOCITY_FACTOR >= 4f) {
					gameManager._aiCar.VELOCITY_FACTOR = gameManager._aiCar.VELOCITY_FACTOR - (5f * CarDecceleration * Time.deltaTime);

					var aiVector = gameManager._aiCar.GetComponent<Rigidbody2D> ().velocity.normalized;
					gameManager._aiCar.GetComponent<Rigidbody2D> ().velocity = new Vector2 (aiVector.x * gameManager._aiCar.VELOCITY_FACTOR, aiVector.y * gameManager._aiCar.VELOCITY_FACTOR);
				}
				
			}
		}
	}

	/// <summary>
	/// Besides the base crash behavior, a crash costs a life, stops the engine loop and logs an
	/// analytics event.
	/// </summary>
	public override void Crash ()
	{
		base.Crash ();
		gameManager.LoseLife ();
		motorLoopSource.Stop ();

		GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Crash", string.Empty);
	}


	public override IEnumerator StopMoving (float time)
	{
		// Brake trails turn on at once, while velocity is zeroed only after the delay; they are
		// not turned off again here.
		foreach (TrailRenderer brakeTrail in brakeTrails) {
			brakeTrail.enabled = true;
		}

		yield return Yielders.Get (time);
		motorLoopSource.Stop ();
		_physicBody.velocity = new Vector2 (0f, 0f);

		SoundManager.Instance.PlaySound (breakSound);

	}


	public void FailStart ()
	{
		// Plays the no-key start animation and costs a life.
		carAnimator.Play ("CarStartPersonalizeNoKey");
		this.gameManager.LoseLife ();
		motorLoopSource.Stop ();
	}

	public void InitInputs (List<ArrowDirection> arrowsList)
	{
		// Each direction becomes a container instantiated under _inputContainers, with rotations
		// Up 0, Left 90, Down 180 and Right 270. Values outside these four keep the prefab's
		// defaults.
		_inputs = new List<ArrowContainer> ();
		foreach (var item in arrowsList) {
			GameObject instanceContainer = (GameObject)Instantiate (gameManager.ArrowContainerPrefab, new Vector3 (0, 0, 0), Quaternion.identity, _inputContainers.transform);
			var arrowContainerScript = instanceContainer.GetComponent<ArrowContainer> ();

			switch (item) {
			case ArrowDirection.Up:
				arrowContainerScript.arrowDirection = Vector2.up;
				arrowContainerScript.arrowRotation = 0;
				break;
			case ArrowDirection.Left:
				arrowContainerScript.arrowDirection = Vector2.left;
				arrowContainerScript.arrowRotation = 90;
				break;
			case ArrowDirection.Down:
				arrowContainerScript.arrowDirection = Vector2.down;
				arrowContainerScript.arrowRotation = 180;
				break;
			case ArrowDirection.Right:
				arrowContainerScript.arrowDirection = Vector2.right;
				arrowContainerScript.arrowRotation = 270;
				break;
			}

			_inputs.Add (arrowContainerScript);
		}

	}

}
