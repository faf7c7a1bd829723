/*
 * Drives one palette button that hands out arrows of one kind. On start it shows how many arrows
 * of that kind the current level still allows, chosen by the GameObject's name, and greys the
 * button out when none are left. A touch, while no race or tutorial is running, passes the button
 * to TrackGameManager.CreateAndDragArrow. ArrowContainer later calls EnableArrow and rewrites
 * counterText when a placed arrow comes back.
 */
using UnityEngine;

public class ArrowButton : MultiTouchButton {

	private TrackGameManager gameManager;

	public TextMesh counterText;

	// Use this for initialization
	void Start () {
		gameManager = TrackGameManager.Instance;

		// GetComponentInChildren also matches a MeshRenderer on this object itself. The found
		// renderer is put on the UI sorting layer at order 10.
		if (GetComponentInChildren<MeshRenderer>() != null) {
			GetComponentInChildren<MeshRenderer>().sortingLayerName = "UI";

			GetComponentInChildren<MeshRenderer>().sortingOrder = 10;
		}

		// In competition mode no counts are shown and the button is never disabled here.
		if (gameManager._competitionMode)
		{
			counterText.text = string.Empty;
		}
		else
		{
			// The name decides which level counter is read, and a name not listed leaves
			// counterText unchanged. For example, a LeftArrow with _availableLeftArrows of 0 shows
			// "0" and is greyed at once.
			switch (this.name)
			{
				case "LeftArrow":
					counterText.text = gameManager._currentLevel._availableLeftArrows.ToString();

					if (gameManager._currentLevel._availableLeftArrows <= 0)
					{
						DisableArrow();
					}
				break;
				
				case "RightArrow":
					counterText.text = gameManager._currentLevel._availableRightArrows.ToString();

					if (gameManager._currentLevel._availableRightArrows <= 0)
					{
						DisableArrow();
					}
				break;

				case "DownArrow":
					counterText.text = gameManager._currentLevel._availableDownArrows.ToString();

					if (gameManager._currentLevel._availableDownArrows <= 0)
					{
						DisableArrow();
					}
				break;

				case "UpArrow":
					counterText.text = gameManager._currentLevel._availableUpArrows.ToString();

					if (gameManager._currentLevel._availableUpArrows <= 0)
					{
						DisableArrow();
					}
				break;

                case "LoopArrow":
                    counterText.text = gameManager._currentLevel._availableLoopArrows.ToString();

                    if(gameManager._currentLevel._availableLoopArrows <= 0)
                    {
                        DisableArrow();
                    }
                break;

                // The key always shows 1 and is never disabled here.
                case "Key":
                    counterText.text = "1";
                break;

				default:
				break;
			}

		}

		
	}

	/// <summary>
	/// Dims the sprite and the counter to 60% grey. The first child must carry the TextMesh, or
	/// GetChild/GetComponent fails.
	/// </summary>
	public void DisableArrow()
	{
		this.enabled = false;
		
		this.gameObject.GetComponent<SpriteRenderer>().color = new Color(0.6f, 0.6f, 0.6f);
		this.transform.GetChild(0).GetComponent<TextMesh>().color = new Color(0.6f, 0.6f, 0.6f);
	}

	public void EnableArrow()
	{
		this.enabled = true;

		this.gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
		this.transform.GetChild(0).GetComponent<TextMesh>().color = new Color(1f, 1f, 1f);
		
	}

	/// <summary>
	/// Ignored once the race has started or while the tutorial plays, so arrows can only be placed
	/// before racing.
	/// </summary>
	public override void OnTouchDown()
	{
		if (!gameManager._raceStarted && !gameManager.tutorialPlaying)
		{
			iTween.PunchScale(gameObject, new Vector3(0.08f,0.08f,0f), 1f);
			gameManager.CreateAndDragArrow(gameObject);
		}
	}
}
