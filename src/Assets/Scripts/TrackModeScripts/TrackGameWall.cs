/*
 * Defines wall placement data and a wall component. The wall's trigger makes any object carrying a
 * BaseCarController crash on contact, and it checks nothing else before calling Crash.
 */
using UnityEngine;

public enum WallOrientation
{
    Vertical = 0,
    Horizontal = 90,
    BottomLeft = 180,
    BottomRight = 270,
    TopRight = 360,
    TopLeft = 450
};

public enum WallType
{
	Normal = 0,
	Corner = 1
}

[System.Serializable]
public struct KeyTrackWall
{
    public Vector2 position;
    public WallOrientation orientation;
	public WallType type;
}

public class TrackGameWall : MonoBehaviour {
    public bool isCorner;
    public string orientationName;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}



    void OnTriggerEnter2D(Collider2D col)
    {
        BaseCarController colBase = col.GetComponent<BaseCarController>();

        if (colBase != null)
        {
            colBase.Crash();
        }
    }
}
