/*
 * Passes every touch-down straight to the manager's end-game handler.
 */
using UnityEngine;

public class EndGameButton : MultiTouchButton {
	
	public override void OnTouchDown(){
		TrackGameManager.Instance.EndGameButtonPressed ();
	}
	
}
