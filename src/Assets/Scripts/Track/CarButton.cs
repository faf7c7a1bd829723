/*
 * Starts the race on touch, but only before it has started.
 */
using UnityEngine;

public class CarButton : MultiTouchButton {
	
	public override void OnTouchDown(){
		if(!TrackGameManager.Instance._raceStarted){
			TrackGameManager.Instance.StartButtonPressed();
		}
		
		
	}
	
}
