/*
 * Moves the level-select car with iTween, either straight to a chosen button or off the right edge
 * and back in from the left on that button's row. Each path ends in StartGame, which asks
 * TrackGameManager to load the button's level. iTween calls the onComplete methods by name, so
 * ExitScreen chains to MoveToButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectTrackCar : MonoBehaviour
{
    public GameObject targetButton;
    public AudioClip startSound;
    public AudioClip breakSound;
    public int parkedLevel;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void ExitScreen()
    {
        iTween.MoveTo(this.gameObject, iTween.Hash("x", 25.0f, "y", this.transform.position.y, "time", 1.0f, "easetype", "linear", "onComplete", "MoveToButton"));
    }
    public void StartBonusRace()
    {
        TrackGameManager.Instance.LoadBonusRace(targetButton);
    }
    public void MoveToButton()
    {
        SoundManager.Instance.PlaySoundWithDelay(breakSound, 0.3f);
        // The car jumps to x -25 at the button's y minus 4.35, the same vertical offset SpawnCar
        // parks at, so the drive in stays on the target row.
        transform.position = new Vector2(-25.0f, targetButton.transform.position.y - 4.35f);
        iTween.MoveTo(this.gameObject, iTween.Hash("x", targetButton.transform.position.x + 1.5f, "y", this.transform.position.y, "time", 1.5f, "onComplete", "StartGame"));
    }
    public void GoDirectlyToButton()
    {
        // The button label holds the 1-based level number. breakSound plays only when the car is
        // not already parked at that level.
        if (int.Parse(targetButton.GetComponentInChildren<Text>().text) != parkedLevel)
        {
            SoundManager.Instance.PlaySoundWithDelay(breakSound, 0.3f);
        }
        iTween.MoveTo(this.gameObject, iTween.Hash("x", targetButton.transform.position.x + 1.5f, "y", this.transform.position.y, "time", 1.5f, "onComplete", "StartGame"));
    }
    void StartGame()
    {
        TrackGameManager.Instance.LoadLevel(targetButton);
    }
}
