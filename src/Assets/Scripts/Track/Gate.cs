/*
 * Controls a gate on a track tile. Init sets its open and closed animation names from the gate's
 * side of the tile. Open turns off the first child BoxCollider2D and plays the open animation;
 * Close turns it back on. A car entering its trigger crashes. Init must come before Open or Close,
 * or the animation names are unset.
 */
using UnityEngine;

public class Gate : MonoBehaviour {
	
	private string openAnimName;
	private string closedAnimName;
	
	void Start () {
	}
	
	void Update () {
	}
	
	public void Open(){
		GetComponentInChildren<BoxCollider2D>().enabled = false;
		GetComponentInChildren<Animator>().Play(openAnimName);
	}
	
	public void Close(){
		GetComponentInChildren<BoxCollider2D>().enabled = true;
		GetComponentInChildren<Animator>().Play(closedAnimName);
	}
	
	public void OnTriggerEnter2D(Collider2D collider){
		var carController = collider.GetComponent<BaseCarController>();
		if(carController != null){
			carController.Crash();
		}
	}
	
	/// <summary>
	/// Top, Left and Bottom keep x and y but reset z to 0 through the Vector2 assignment. Only
	/// Right is shifted, by distanceFromTileCenter along x.
	/// </summary>
	public void Init(KeySwitchGate objectProperties, float distanceFromTileCenter ){
		switch(objectProperties.gateLocationOnTile){
			case GateOrientation.Top :
				transform.position = new Vector2(transform.position.x, transform.position.y);
				openAnimName = "GateHorizonOpen";
				closedAnimName = "GateHorizonIdle";
				break;
			case GateOrientation.Left :
				transform.position = new Vector2(transform.position.x, transform.position.y);
				openAnimName = "GateVerticalOpen";
				closedAnimName = "GateVerticalIdle";
				break;
			case GateOrientation.Bottom :
				transform.position = new Vector2(transform.position.x, transform.position.y);
				openAnimName = "GateHorizonOpen";
				closedAnimName = "GateHorizonIdle";
				break;
			case GateOrientation.Right :
				transform.position = new Vector2(transform.position.x + distanceFromTileCenter, transform.position.y);
				openAnimName = "GateVerticalOpen";
				closedAnimName = "GateVerticalIdle";
				break;
			default:
				break;
		}
	}
}
