/*
 * Base for every car on the track, holding its physics, speed modifiers, turning, crashes and
 * teleport jump. Spawn must run first: it fetches the rigidbody and the manager, places the car
 * and works out the start direction that StartMoving uses. Speed is always VELOCITY_FACTOR times
 * currentBoostFactor, which is 1 normally, 2.2 while boosted and 0.2 while stained. Update counts
 * down the boost timer and ends the boost at zero. Subclasses supply ChangeDirection and fill
 * queuedInput and isWaitingToTurn, which PerformLateTurn consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseCarController : MonoBehaviour {
	
	protected TrackGameManager gameManager;
	public Animator carAnimator;
	
	public float VELOCITY_FACTOR = 4;
	/// <summary>
	/// Shared speed multiplier. Boost, StopBoost, the stain effect, Bounce and PerformLateTurn all
	/// read it or rewrite it.
	/// </summary>
	protected float currentBoostFactor = 1;
	private float BOOST_FACTOR = 2.2f;
	private float BOOST_DURATION = 3;
	private float STAIN_FACTOR = 0.2f;
	private float STAIN_DURATION = 3.5f;
	
	public AudioClip[] crashSounds;
	public AudioClip startSound;
	public AudioClip breakSound;
	public AudioClip landingSound;
	
	public bool isWaitingToTurn{ get; protected set; }
	protected Rigidbody2D _physicBody;
	protected Vector2 startDirection;
	
	/// <summary>
	/// The turn waiting to happen; PerformLateTurn needs it to be non-null and clears it.
	/// </summary>
	protected ArrowContainer queuedInput;
	
	public bool isGoingTooFast;
	
	public bool isComputer;
	public TrackGameTile lastTriggeredTile;
	public int timesCrossingStart=0;
	
	protected Vector2 originalScale;
	public GameObject scalableCarObject;
	public GameObject groundFumes;
	public TrailRenderer[] brakeTrails;
	public bool _isWarping = false;
	
	private float remainingBoostTime = 0;
	private bool isStart;
	
	
	public virtual void Start () {
		originalScale = scalableCarObject.transform.localScale;
		for (int i = 0; i < brakeTrails.Length; i++) {
			brakeTrails[i].sortingLayerName = "Default";
			brakeTrails[i].sortingOrder=4;
		}
	}
	
	/// <summary>
	/// Only a boost sets the factor above 1, so a stained car (0.2) is never touched here.
	/// </summary>
	protected virtual void Update(){
		if(currentBoostFactor > 1){
			if(remainingBoostTime > 0){
				remainingBoostTime -= Time.deltaTime;
			}else{
				StopBoost();
			}
		}
	}
	
	public abstract void ChangeDirection(TrackGameTile collidedTile);
	
	public virtual void Spawn(){
		iTween.Stop(gameObject);
		
		carAnimator.Play("CarPersonalizeIdle");
		
		isWaitingToTurn = false;
		_physicBody = GetComponent<Rigidbody2D>();
		_physicBody.gravityScale = 0;
		
		_physicBody.velocity = new Vector2(0,0);
		_physicBody.angularVelocity = 0;
		
		gameManager = TrackGameManager.Instance;
		
		GameObject startTile = GameObject.FindGameObjectWithTag("StartTile");
		gameObject.transform.position = startTile.transform.position;
		gameObject.transform.rotation = startTile.transform.rotation;
		// Translate works in local space, so the car sits 2 units behind the start tile along the
		// tile's own x axis, and startDirection comes out as that axis as a unit vector.
		gameObject.transform.Translate(new Vector3( -2f,0,0));
		
		startDirection = new Vector2(
			startTile.transform.position.x - gameObject.transform.position.x,
			startTile.transform.position.y - gameObject.transform.position.y);
		startDirection.Normalize();
		
		
		for (int i = 0; i < brakeTrails.Length; i++) {
			brakeTrails[i].enabled = false;
		}
	}
	
	public virtual void PerformLateTurn(TrackGameTile collidedTile){
		
		// A boosted car turns faster: 1.5 / 2.2 is about 0.68 s, against 1.5 s at normal speed.
		float turnDuration = 1.5f/currentBoostFactor;
		Debug.Log("Late Turn");
		
		
		_physicBody.velocity = queuedInput.arrowDirection * VELOCITY_FACTOR * currentBoostFactor ;
		
		//anticipation for wall
		Vector2 personalTarget = new Vector2(queuedInput.arrowDirection.x+collidedTile.gridInfos.position.x,queuedInput.arrowDirection.y*-1+collidedTile.gridInfos.position.y);
		var targetObject = gameManager._currentLevel._allTiles[(int)personalTarget.x, (int)personalTarget.y];
		// If a wall or obstacle is ahead, the car only turns 45 degrees over 1 s. Otherwise it
		// turns the full 90 degrees, and a car going too fast crashes 0.075 s later.
		if(targetObject.GetComponent<TrackGameWall>() != null 
		  || (targetObject.GetComponent<TrackGameTile>() != null && targetObject.GetComponent<TrackGameTile>().gridInfos.type == TileType.Obstacle)){
			iTween.RotateTo(gameObject, iTween.Hash ("z", queuedInput.arrowRotation+45f, "time", 1f, "easetype", iTween.EaseType.easeOutSine));
		}else{
			iTween.RotateTo(gameObject, iTween.Hash ("z", queuedInput.arrowRotation+90f, "time", turnDuration));
			
			if(isGoingTooFast){
				StartCoroutine("CrashLateTurn");
			}
		}
		
		isWaitingToTurn = false;
		queuedInput = null;
	}
	
	IEnumerator CrashLateTurn(){
		yield return Yielders.Get(0.075f);
		Crash();
	}
	
	
	public bool ShouldWaitToTurn(Vector2 arrowDirection){
		
		// Builds a 5-bit code: bit 0 computer car, bit 1 vertical velocity, bit 2 positive
		// velocity, bit 3 vertical arrow, bit 4 positive arrow. For example, a computer car moving
		// up with a left arrow gives 1+2+4 = 7, so it waits.
		var flagCondition = 0;
		flagCondition |= Convert.ToInt32(isComputer);
		//1 = C, //0 = H
		if(_physicBody.velocity.y != 0)
			flagCondition |= (1 << 1);
		
		if(_physicBody.velocity.x > 0 || _physicBody.velocity.y > 0)
			flagCondition |= (1 << 2);
		
		if(arrowDirection.y != 0)
			flagCondition |= (1 << 3);
		
		if(arrowDirection.x >0 || arrowDirection.y > 0)
			flagCondition |= (1 << 4);
		
		// Only the listed codes wait. For example, a human car moving right with an up arrow gives
		// 4+8+16 = 28 and turns at once.
		switch(flagCondition){
			case 7: 
			case 9:
			case 12:
			case 19:
			case 22:
			case 24:
			case 2:
			case 29:
				return true;
			default:
				return false;
		}
		
	}
	
	public virtual void StartMoving(){
		isStart = true;
		Debug.Log("StartMoving");
		_physicBody.velocity = new Vector2(startDirection.x * VELOCITY_FACTOR,startDirection.y * VELOCITY_FACTOR );
		
		carAnimator.Play("CarPersonalizeStart");
	}
	
	public virtual void Crash(){
		// The int overload of Range excludes the maximum, so the index falls between 0 and
		// Length-1.
		int random = UnityEngine.Random.Range(0, crashSounds.Length);
		AudioClip sound = crashSounds[random];
		Debug.Log("Boom "+ random);
		SoundManager.Instance.PlaySound(sound);
		
		carAnimator.Play("CarPersonalizeBroken");
		Transform child = transform.FindGrandChild("CarExplosion").Find("Smoke");
		child.eulerAngles = new Vector3(0,0,90);

		
		_physicBody.velocity = new Vector3(0,0,0);
		_physicBody.angularVelocity = 0;
		// With its collider off, the crashed car gets no further collisions.
		GetComponent<BoxCollider2D>().enabled = false;
		
	}
	
	/// <summary>
	/// Brake trails show for the given time before the car stops and the brake sound plays.
	/// </summary>
	public virtual IEnumerator StopMoving(float time){
		
		for (int i = 0; i < brakeTrails.Length; i++) {
			brakeTrails[i].enabled = true;
		}
		
		//wait time for bounce
		yield return Yielders.Get(time);
		
		_physicBody.velocity = new Vector2(0,0);
		
		
		SoundManager.Instance.PlaySound(breakSound);
	}
	
	
	public void OnCollisionEnter2D(Collision2D collision) {
		
		// Each car runs its own handler, so in a car-to-car hit both cars crash.
		if(collision.collider.GetComponent<BaseCarController>() != null){
			Crash();
		}
	}
	
	public IEnumerator Bounce(GameObject targetTeleporter){

		// _isWarping stops a second warp from starting while one is running, and both colliders
		// stay off so the car and the teleporter don't retrigger.
		if(!_isWarping){

			GetComponent<BoxCollider2D>().enabled = false;
			targetTeleporter.GetComponent<CircleCollider2D>().enabled = false;
			
			Vector2 originalVelocity = _physicBody.velocity;
			Vector2 originalPos = transform.position;
			
			_physicBody.velocity = new Vector2(0,0);
			_isWarping = true;
			
			SoundManager.Instance.PlaySound(targetTeleporter.GetComponent<Teleporter>().warpSound, 1.5f);
			
			// The car lands 0.5 units past the target teleporter along its direction of travel. A
			// car at rest has a zero direction and lands on the teleporter itself.
			Vector2 teleporterOffset = new Vector2(originalVelocity.normalized.x*0.5f, originalVelocity.normalized.y*0.5f);
			
			Vector2 warpedPosition =  new Vector2(targetTeleporter.transform.position.x+teleporterOffset.x
			                                      , targetTeleporter.transform.position.y+teleporterOffset.y);
			
			Vector2 halfBounceDistance = new Vector2((warpedPosition.x-transform.position.x)/2,(warpedPosition.y-transform.position.y)/2);
			
			// The jump has two 0.75 s legs: to the midpoint, growing to scale 2, then to the
			// landing point, shrinking back to the scale saved in Start.
			iTween.MoveTo(gameObject, iTween.Hash ( "x", originalPos.x+halfBounceDistance.x, "y", originalPos.y+halfBounceDistance.y, "time", 0.75f, "easetype", "linear"));
			iTween.ScaleTo(scalableCarObject, iTween.Hash ( "x", 2f, "y", 2f, "time", 0.75f, "easetype", "easeOutQuad"));
			yield return Yielders.Get(0.75f);
			
			iTween.MoveTo(gameObject, iTween.Hash ( "x", warpedPosition.x, "y", warpedPosition.y, "time", 0.75f, "easetype", "linear"));
			iTween.ScaleTo(scalableCarObject, iTween.Hash ( "x", originalScale.x, "y", originalScale.y, "time", 0.75f, "easetype", "easeInQuad"));
			yield return Yielders.Get(0.75f);
			
			GetComponent<BoxCollider2D>().enabled = true;
			
			// Speed is rebuilt from the direction using the current factor, so a boost or stain
			// still active after the jump carries on.
			_physicBody.velocity = originalVelocity.normalized * currentBoostFactor * VELOCITY_FACTOR;
			StartCoroutine("HitGround");
			
			yield return Yielders.Get(0.3f);
			// The teleporter's collider is turned back on 0.3 s after landing.
			targetTeleporter.GetComponent<CircleCollider2D>().enabled = true;

			_isWarping = false;
			
		}
		
	}
	
	public void Boost(){
		// The velocity is reset only when no boost is running. For example, 4 becomes 4 × 2.2 =
		// 8.8. A boost during a boost only refreshes the 3 s timer.
		if(remainingBoostTime <= 0){
			currentBoostFactor = BOOST_FACTOR;
			Vector2 normalizedVelocity = _physicBody.velocity.normalized;
			_physicBody.velocity = new Vector2(normalizedVelocity.x*VELOCITY_FACTOR*BOOST_FACTOR,normalizedVelocity.y*VELOCITY_FACTOR*BOOST_FACTOR);
			Debug.Log("ApplyBoost");
		}
		remainingBoostTime = BOOST_DURATION;
	}
	
	public void StopBoost(){
		Vector2 normalizedVelocity = _physicBody.velocity.normalized;
		_physicBody.velocity = new Vector2(normalizedVelocity.x*VELOCITY_FACTOR,normalizedVelocity.y*VELOCITY_FACTOR);
		currentBoostFactor = 1;
		Debug.Log("CancelBoost");
	}
	
	public IEnumerator ApplyStainEffect(){
		
		// A stain only applies when the car is not already stained. It cancels any boost, and
		// speed drops to 0.2 times normal, for example from 4 to 0.8.
		if(currentBoostFactor >= 1){
				remainingBoostTime = 0;
				currentBoostFactor = STAIN_FACTOR;
				Vector2 normalizedVelocity = _physicBody.velocity.normalized;
				_physicBody.velocity = new Vector2(normalizedVelocity.x*VELOCITY_FACTOR*currentBoostFactor,normalizedVelocity.y*VELOCITY_FACTOR*currentBoostFactor);
				Debug.Log("ApplyStain");
				yield return Yielders.Get(STAIN_DURATION);

				// Normal speed is restored only if the car is still slowed after 3.5 s; a boost
				// taken in between keeps its own factor.
				if(currentBoostFactor < 1){
					normalizedVelocity = _physicBody.velocity.normalized;
					_physicBody.velocity = new Vector2(normalizedVelocity.x*VELOCITY_FACTOR,normalizedVelocity.y*VELOCITY_FACTOR);
					currentBoostFactor = 1;
					Debug.Log("CancelStain");
				}
			
		}
		
	}
	
	/// <summary>
	/// Shows the landing fumes for 1.1 s after Bounce lands.
	/// </summary>
	public IEnumerator HitGround(){
		groundFumes.SetActive(true);
		SoundManager.Instance.PlaySound(landingSound);
		yield return Yielders.Get(1.1f);
		groundFumes.SetActive(false);
	}
	
}
