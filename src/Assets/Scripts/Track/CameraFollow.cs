using UnityEngine;

public class CameraFollow : MonoBehaviour {

	public GameObject playerToFollow;
	public GameObject victory;
	private bool isZoomed = false;
	// Use this for initialization
	void Start () {
		// Overrides the camera size set in the inspector.
		GetComponent<Camera>().orthographicSize = 7;
	}
	
	// Update is called once per frame
	void Update () {
		// The full position is copied, z included. The victory object then follows the camera.
		transform.position = playerToFollow.transform.position;
		victory.transform.position = transform.position;
	}
}
