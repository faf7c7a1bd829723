/*
 * Runs the track game scene. On each scene load, Start reads the current kid's saved car and
 * progress. It then either shows a level-select screen or, when the previous scene left a level
 * number in the static fields, loads that classic, competition or bonus level straight away. A
 * loaded level builds the player's car, the arrow-container column and the HUD. The player drags
 * arrows into containers, StartButtonPressed launches the cars, and the game reacts through
 * EndGameVictory or LoseLife. Level-select and next-level moves reload the active scene, so only
 * the static fields carry the flow between levels, while progress goes into AccountManager's kid
 * state and is saved by SaveCurrentKidProgress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene controller reached through the lazy Instance property. Its coroutines are started and
/// stopped by name with StartCoroutine(string), so renaming one breaks those calls without any
/// compile error.
/// </summary>
public class TrackGameManager : MonoBehaviour {

    /* Most important elements */
    public TrackGameLevel _currentLevel {get;private set;}
    /// <summary>
    /// Set by StartButtonPressed and cleared by ShowVictoryScreen or EnableInputs. Update only
    /// handles bonus-race taps while it is set, and StartButtonTutorial stops repeating once it is.
    /// </summary>
    public bool _raceStarted {get;private set;}
	/// <summary>
	/// Set by EndGameVictory and cleared again by ResetLevel.
	/// </summary>
	public bool _playerWon {get;private set;}
	/// <summary>
	/// Set by LoseLife. StartButtonPressed checks it to cut short the pending 5-second reset, and
	/// ResetLevel clears it.
	/// </summary>
	public bool _playerLost {get;private set;}

	/// <summary>
	/// Captured in Start before a bonus race changes the camera to size 7. ZoomCamera always
	/// divides this scene-start value, not the current size.
	/// </summary>
	private float defaultCameraSize;

    /// <summary>
    /// Shows the remaining lives as "X" plus the count, for example "X2" after the first lost life.
    /// </summary>
    public Text livesLabel;

	/* IAP UI */
	[Header("IAP")]
	public GameObject IAPButton;
	/// <summary>
	/// Shown only through ToggleIAPPopup, which opens the internet error popup instead whenever the
	/// store is not connected.
	/// </summary>
	public GameObject IAPPopup;
	public Text IAPPrice;
	public Text BannerPrice;
	/// <summary>
	/// Math gate shown before a purchase. On success it calls BuyEquationPassed, which launches the
	/// store purchase.
	/// </summary>
	public MenuEquation equationMenu;
	public GameObject internetErrorPopup;

	/* Traffic Lights */
	[Header("Traffic Lights")]
	public GameObject trafficLights;
	/// <summary>
	/// Rest position the lights slide back to at the end of SetTrafficLights. trafficLightPosition
	/// below is where they slide in for the countdown.
	/// </summary>
	public Transform trafficLightsStartPos;
	public Transform trafficLightPosition;
	/// <summary>
	/// Index 0 is lit for the countdown note and index 1 for the start. trafficLightsOn must hold
	/// the lit sprites at the same indices.
	/// </summary>
	public SpriteRenderer[] trafficLightsSprites;
	public Sprite[] trafficLightsOn;

	/* Bonus Race */
	[Header("Bonus Race")]
	public GameObject bonusStart;
	/// <summary>
	/// Bonus-race end panel. It is shown with fireworks after a win, and after a loss with the
	/// silver cup and its particle systems destroyed.
	/// </summary>
	public GameObject bonusEnd;
	/// <summary>
	/// Tap effect shown from the end of the bonus intro until the bonus victory sequence hides it.
	/// </summary>
	public GameObject tapParticles;
	/// <summary>
	/// Shown only in a kid's first bonus race, gated by the saved alreadyPlayedBonusRace flag.
	/// </summary>
	public GameObject bonusTutoHand;
	public Transform bonusTutoHandPos;
	public Image bonusCupImg;
	public Sprite silverCupSprite;

	public AudioClip bonusStartSound;
	public AudioClip fireWorks;

	public Text currency;

	/// <summary>
	/// 1-based bonus race number chosen by Start, either derived from the level reached or drawn at
	/// random among the unlocked races.
	/// </summary>
	public int bonusRaceID;

	public Image bonusRaceMiniMap;

	/// <summary>
	/// Indexed by bonus number minus one, so bonus race 1 uses the first sprite. It needs an entry
	/// for every bonus race that can be loaded.
	/// </summary>
	public List<Sprite> bonusRaceMiniMapSprites;

	[HideInInspector]
	public bool allBonusRacesUnlocked = false;

	/* Arrow container stuff */
	[Header("Arrow Stuff")]
    public GameObject LeftArrowPrefab;
	public GameObject RightArrowPrefab;
	public GameObject UpArrowPrefab;
	public GameObject DownArrowPrefab;

	public GameObject LoopArrowPrefab;
	/// <summary>
	/// The key piece is dragged like an arrow but is single-use: CreateAndDragArrow disables its
	/// button as soon as it is taken.
	/// </summary>
	public GameObject KeyPrefab;
    
    /// <summary>
    /// Instantiated once per container by InitArrowContainers, parented under ArrowContainersBox.
    /// </summary>
    public GameObject ArrowContainerPrefab;
    public GameObject ArrowContainerSquare;
    /// <summary>
    /// Snapped to the top (normalized 1) whenever containers are built, a race starts or a victory
    /// ends. Its vertical scrolling is switched off during a race.
    /// </summary>
    public ScrollRect ArrowContainerScrollRect;

    /// <summary>
    /// Vertical step between consecutive containers in box units. The box height is this step times
    /// the container count, so 5 containers make a 1000-unit box.
    /// </summary>
    private float ARROWS_CONTAINERS_OFFSET = 200f;
    public GameObject ArrowContainersBox;
	/// <summary>
	/// World X of the box, recorded in Start. ScrollArrowContainersUp tweens back to it.
	/// </summary>
	public float ArrowContainersBoxStartPosX;
    
    /// <summary>
    /// Sprite given only to the first container, marking it as the key slot.
    /// </summary>
    public Sprite KeyArrowContainer;

	Vector3 arrowAnchoredPos;

	private Vector3 containerOriginalScale;

	public float UI_ELEMENTS_VELOCITY = 40f;

	public GameObject ScrollUpButton;
	public GameObject ScrollDownButton;
	public GameObject EndGameButton;

	/// <summary>
	/// Containers in top-to-bottom order, with index 0 as the key slot. The tutorials and flashing
	/// coroutines address entries 0 and 1 directly, so those levels need at least two containers.
	/// </summary>
	public List<GameObject> _arrowContainers;

    /// <summary>
    /// Set back to 0 by ResetLevel at each respawn.
    /// </summary>
    public int currentInputIndex;

    /// <summary>
    /// Fixed container count for competition levels, which do not derive it from an arrow budget.
    /// </summary>
    private int COMPETITION_CONTAINERS_QUANTITY = 15;

	/* Cars related stuff */
	public TrackCarController _gamecar;
	/// <summary>
	/// Opponent car. It is spawned in competition levels and bonus races, and started by StartRace
	/// only in those modes.
	/// </summary>
	public AICarController _aiCar;
	/// <summary>
	/// Level-select display car holder. Every Load method destroys it before building the race car.
	/// </summary>
	public GameObject levelSelectCarContainer;

	/// <summary>
	/// Holder used instead of levelSelectCarContainer when Start runs with _bonusRaceUI set.
	/// </summary>
	public GameObject levelSelectCarContainerBonus;
	/// <summary>
	/// Parent of the player's race car instance. SetTrackCarComponents then reaches into Player's
	/// children by index.
	/// </summary>
	public GameObject playerCarContainer;

	/// <summary>
	/// Found on the bonus-race car by LoadBonusRace. SetTrafficLights disables it once the intro
	/// ends.
	/// </summary>
	public CarButton playerCarButton;

	/* Game UI related */
	public GameObject levelSelectScreen;

	public GameObject bonusLevelSelectScreen;
	public GameObject LevelSelectBackground;
	public GameObject ArrowsHUD;
    public GameObject Player;
	public GameObject PlayerAI;

	/// <summary>
	/// Arrow column canvas. It is hidden in Start and shown by each Load method.
	/// </summary>
	public GameObject ScrollViewCanvas;

	public GameObject Lives;
	/// <summary>
	/// Anchor for the small car next to the lives counter. It is filled only outside the bonus-race
	/// UI.
	/// </summary>
	public GameObject LivesCarCustomTransform;
	public Text levelLabel;

	public Button MenuButton;
	public Button ResetButton;

	/// <summary>
	/// Lives for this level. The scene reloads for each level, so it starts from its inspector
	/// value each time. LoseLife takes one away, or drops it straight to 0 in a bonus race, and the
	/// star methods read it at victory.
	/// </summary>
	public int totalLives = 3;

    /// <summary>
    /// Level for the next Start to load directly, where 0 means show a select screen. It is static,
    /// so it survives SceneManager.LoadScene; that is how PlayNextLevel hands a level number to the
    /// reloaded scene.
    /// </summary>
    private static int nextLevelID = 0;
    
    /// <summary>
    /// Level to resume after a bonus race inserted by Start. PlayNextLevel copies it back into
    /// nextLevelID in competition mode.
    /// </summary>
    private static int nextNormalLevelID = 0;

    /// <summary>
    /// Last classic level number. Start returns to level select rather than load anything above it.
    /// </summary>
    public int LAST_LEVEL_INDEX = 65;
    public int LAST_COMPETITION_INDEX = 20;
	/// <summary>
	/// Used as a 1-based bonus number: LAST_BONUS_LEVEL_INDEX - 1 is the last bonus entry checked
	/// in unlockedBonusRaces.
	/// </summary>
	public int LAST_BONUS_LEVEL_INDEX = 8;
	/// <summary>
	/// At this level number, without the full version, EndGameButtonPressed does nothing.
	/// </summary>
	public int LAST_TUTORIAL_LEVEL = 10;
    /// <summary>
    /// Static count of classic or competition levels cleared since the last bonus race. It is
    /// counted while GetUnlockedBonusRacesNumber is between 1 and 7, and reaching 10 queues a
    /// random bonus race.
    /// </summary>
    private static int levelCounter=0;
	/// <summary>
	/// When set, the next Start loads a random unlocked bonus race instead of nextLevelID. It is
	/// cleared after that race or on return to level select.
	/// </summary>
	private static bool isRandomBonusRace =false;

	/* Audio Clips */
	public AudioClip audioCountdownNote;
	public AudioClip audioStartRace;
	public AudioClip audioStartRaceAndroid;
	public AudioClip carsWinding;
	public AudioClip carRespawn;

	/* Victory Object, contains VictoryScreen and its sounds */

	public GameObject VictoryObject;
	/// <summary>
	/// Found under VictoryObject in Start. The star methods hand it the newly earned and previously
	/// held star counts.
	/// </summary>
	VictoryScreen victoryScreen;
	/// <summary>
	/// PositiveCrowdReaction picks from these at random, at most once per TIME_BETWEEN_YAYS
	/// seconds.
	/// </summary>
	public AudioClip[] yaySounds;
	public AudioClip[] ohNoSounds;
	public AudioClip victorySound;
	public AudioClip defeatSound;
	public AudioClip bonusRaceCrowdBefore;
	public AudioClip bonusRaceCrowdWhile;
	public AudioClip carInc;

	/* Tutorial */
	public GameObject tutorialHand;
	public GameObject tutorialArrowButton;
	public GameObject tutorial2ArrowButton;

	/// <summary>
	/// While set, StartButtonPressed ignores presses, so a race cannot start during a tutorial
	/// demo.
	/// </summary>
	public bool tutorialPlaying = false;

	/// <summary>
	/// Loop conditions for FlashArrowContainer and FlashArrowContainerTwo. Clearing one lets its
	/// loop end after the current pulse.
	/// </summary>
	public bool isFirstContainerFlashing;
	public bool isSecondContainerFlashing;

	/// <summary>
	/// Set at the start of SecondHandTutorialTwo and cleared by StopFlashSecondContainer.
	/// </summary>
	public bool secondTutorialPlaying;

	/// <summary>
	/// Minimum number of seconds between two crowd cheers.
	/// </summary>
	const float TIME_BETWEEN_YAYS = 2f;


	/* Sound in UI */
	public AudioClip clickSound;

    // SCIENCE LEVELS MECANICS
    public GameObject redTeleporterPrefab;
    public GameObject blueTeleporterPrefab;
    public GameObject greenTeleporterPrefab;
    public GameObject yellowTeleporterPrefab;

    public GameObject switchPrefab;
    public GameObject gateHorizPrefab;
    public GameObject gatevertPrefab;

	public GameObject switchGreenPrefab;
	public GameObject gateGreenHorizPrefab;
	public GameObject gateGreenvertPrefab;

	// USEFUL SETTINGS
	public bool _competitionMode;
	/// <summary>
	/// Set once a bonus race is loaded in this scene. It selects the bonus branches of the victory
	/// and defeat sequences.
	/// </summary>
	public bool _bonusRaceMode;

	/// <summary>
	/// True when the scene shows the bonus-race select screen. ToggleBonusRaceMode flips it, and it
	/// decides where Start puts the display car, how LoadLevel dispatches and where a victory
	/// leads.
	/// </summary>
	public bool _bonusRaceUI;

	/// <summary>
	/// Speed gauge whose parent panel is shown only by LoadBonusRace.
	/// </summary>
	public Image speedGauge;

	/// <summary>
	/// Starts at the limit so the first cheer of a race can play at once.
	/// </summary>
	float timeSinceLastYay = TIME_BETWEEN_YAYS;

	/// <summary>
	/// Seconds since the last store reconnect attempt. Update advances it only while the full
	/// version is not owned and the store is disconnected.
	/// </summary>
	float timeSinceLastConnect;
	const float TIME_BETWEEN_CONNECT_ATTEMPTS = 30;

	/* FPS Cam variables */
	public bool isFirstPersonViewCheat;
	/// <summary>
	/// Enabled by StartRace only when the kid's first name matches a fixed value.
	/// </summary>
	public GameObject fpsCam;

	/// <summary>
	/// Cache for Instance, filled on first access by searching the loaded scene.
	/// </summary>
	private static TrackGameManager instance;

	/// <summary>
	/// Gets the instance of TrackGameManager.
	/// </summary>
	/// <value>The instance.</value>
	public static TrackGameManager Instance
	{
		get
		{
			// Unity's overloaded == treats a destroyed object as null, so after a scene reload the
			// cache is searched again and finds the new scene's manager.
			if (instance == null)
			{
				instance = FindObjectOfType<TrackGameManager>();
			}
			return instance;
		}
	}

    void Start () {

        Debug.Log(AccountManager.Instance.Language());

	    // Runs before the display car is built, because the flipped _bonusRaceUI decides below
	    // which holder the car goes into.
	    if (AccountManager.Instance.isBonusLevelUI)
        {
            ToggleBonusRaceMode();
        }

		// Logs the first ten bonus flags, so the saved array must hold at least ten entries.
		for( int i=0; i<10; i++) {
			Debug.Log(AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[i]);
		}

        victoryScreen = VictoryObject.GetComponentInChildren<VictoryScreen>();

        // Set ArrowContainerBox start pos
        ArrowContainersBoxStartPosX = ArrowContainersBox.transform.position.x;
        
		// The saved model name picks a prefab under Resources/Cars. An empty name falls back to
		// CarV1, which stays unpainted on the select screen and is shown red beside the lives
		// counter.
		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject carLevelSelect;
		if (carModel == string.Empty)
		{
            if (_bonusRaceUI)
            {
                carLevelSelect = Instantiate(Resources.Load("Cars/CarV1"), levelSelectCarContainerBonus.transform) as GameObject; 
            }
            else
            {
                carLevelSelect = Instantiate(Resources.Load("Cars/CarV1"), levelSelectCarContainer.transform) as GameObject; 

                // The lives-counter copy is built only for the normal select UI. It is turned into
                // a static picture by SetCustomCarLivesImage.
                GameObject carLivesSelect = Instantiate(Resources.Load("Cars/CarV1"), LivesCarCustomTransform.transform.position, LivesCarCustomTransform.transform.rotation, LivesCarCustomTransform.transform) as GameObject;
                SetCustomCarLivesImage(carLivesSelect, Color.red);
            }
		}
		else
		{
            if (_bonusRaceUI)
            {
                carLevelSelect = Instantiate(Resources.Load("Cars/" + carModel), levelSelectCarContainerBonus.transform) as GameObject; 
                carLevelSelect.GetComponent<CustomizableCarParts>().PaintCar(carColor);
            }
            else 
            {
                carLevelSelect = Instantiate(Resources.Load("Cars/" + carModel), levelSelectCarContainer.transform) as GameObject;
                carLevelSelect.GetComponent<CustomizableCarParts>().PaintCar(carColor);

                GameObject carLivesSelect = Instantiate(Resources.Load("Cars/" + carModel), LivesCarCustomTransform.transform.position, LivesCarCustomTransform.transform.rotation,  LivesCarCustomTransform.transform) as GameObject;
                SetCustomCarLivesImage(carLivesSelect, carColor);
            }            
		}

		// The display car must not act as a button. It is shrunk to 0.2, turned 90 degrees and
		// centred in its holder.
		carLevelSelect.GetComponentInChildren<CarButton>().enabled = false;

		carLevelSelect.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		carLevelSelect.transform.localEulerAngles = new Vector3(0, 0, 90);
		carLevelSelect.transform.localPosition = Vector3.zero;

		// Read before any level changes the camera, so ZoomCamera always works from the scene
		// default.
		defaultCameraSize = Camera.main.orthographicSize;

		// The arrow column stays hidden until a level is loaded.
		ScrollViewCanvas.SetActive(false);

		_raceStarted = false;
		_playerWon = false;
		_playerLost = false;

        _bonusRaceMode = false;

        // A positive nextLevelID means the previous scene requested a level. Otherwise the select
        // screen stays up and the store UI is prepared.
        if(nextLevelID > 0)
        {
            levelSelectScreen.SetActive(false);
            // Random.Range with int arguments excludes the maximum, so with 3 unlocked races it
            // returns 1, 2 or 3. This branch leaves nextLevelID set, so after that race
            // PlayNextLevel reloads and this block loads the postponed level.
            if (isRandomBonusRace && GetUnlockedBonusRacesNumber() > 0)
            {
                int randomNumber = UnityEngine.Random.Range(1, GetUnlockedBonusRacesNumber() + 1);
                bonusRaceID = randomNumber;
                LoadBonusRace(bonusRaceID);
            }
            else
            {
                if (!_bonusRaceUI)
                {

                    // Levels whose number minus one is a multiple of 10 are preceded by bonus race
                    // (n − 1) / 10 until that race is unlocked. Competition mode uses the entries
                    // shifted by 6. Example: nextLevelID 21 checks unlockedBonusRaces[1] and loads
                    // bonus race 2 in classic mode; in competition mode it checks index 7 and
                    // loads bonus race 8.
                    if ((nextLevelID - 1) % 10 == 0 && !AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[(nextLevelID - 1) / 10 - 1] && !_competitionMode ||
						(_competitionMode && (nextLevelID - 1) % 10 == 0 && !AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[(nextLevelID - 1) / 10 - 1+6]))
                    {
                        bonusRaceID = (nextLevelID - 1) / 10;

						if (_competitionMode) {
							bonusRaceID += 6;
						}

                        // Kept so PlayNextLevel can come back to this level. LoadBonusRace marks
                        // the race unlocked, so on the next pass this test fails and the level
                        // itself loads.
                        nextNormalLevelID = nextLevelID;

                        LoadBonusRace(bonusRaceID);
                    }
                    else
                        if (_competitionMode)
                        {
                                // There is no level past the last one, so the player goes back to
                                // level select.
                                if (nextLevelID > LAST_COMPETITION_INDEX)
                                {
                                    GoToLevelSelect();
                                }
                                else
                                {
                                    LoadCompetitionLevel(nextLevelID);
                                }
                        }
                        else if (!_competitionMode)
                        {
                                if (nextLevelID > LAST_LEVEL_INDEX)
                                {
                                    GoToLevelSelect();
                                }
                                else
                                {
                                    LoadClassicLevel(nextLevelID);
                                }
                        }
                }

                // Consumed so a later reload without a new request shows level select. The
                // random-bonus branch above skips this, which is what lets the postponed level
                // load afterwards.
                nextLevelID = 0;
             
                }
        }
        else
        {
			InitIAPUI();
       	}

        // Platform offset for the HUD, applied once per scene load.
        SetTopUIPositionWithDevice();
    }

    void Update()
	{
		// Race handling runs only while a race is on and the level view, not the select screen, is
		// showing.
		if (_raceStarted && !levelSelectScreen.activeInHierarchy)
		{
			timeSinceLastYay += Time.deltaTime;
			Debug.Log("Update race started and level select off");
            // Bonus races are tap races. A frame with a fresh press speeds the car up and every
            // other frame slows it down, so speed follows how often the player taps.
            if (_currentLevel.isBonusRace && _raceStarted)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Debug.Log("Clickety CLick");
                    _gamecar.TouchSpeedCarUp();
                }
                else
                {
                    _gamecar.TouchSpeedCarDown();
                }
            }
		}

		// Call init every 30s if we do not have an IAP connection
		if ( !AccountManager.Instance.InApp () )
		{
			// Retries the store connection every TIME_BETWEEN_CONNECT_ATTEMPTS seconds while the
			// full version is not owned, resetting the timer at each attempt.
			if ( !FullVersionIAP.Instance.IsConnected() )
			{
				timeSinceLastConnect += Time.deltaTime;
				if ( timeSinceLastConnect > TIME_BETWEEN_CONNECT_ATTEMPTS )
				{
					timeSinceLastConnect = 0;
					FullVersionIAP.Instance.Init ();
				}
			}
		}

		// Android back button
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
		{
			// Android back key: inside a level it returns to level select. On level select it
			// closes an open IAP popup, otherwise it leaves for the main menu.
			if (!levelSelectScreen.activeInHierarchy)
			{
				GoToLevelSelect();
			}
			else if (IAPPopup.activeInHierarchy)
			{
				ToggleIAPPopup(false);
			}
			else if (levelSelectScreen.activeInHierarchy && !IAPPopup.activeInHierarchy)
			{
				GoToMainMenu();
			}
		}
    }

	private void InitIAPUI()
	{
		// Only for kids without the full version and outside competition mode. With the store
		// connected and more than 10 levels unlocked, the buy popup opens by itself, and both
		// price labels take the store's localised price.
		if ( !AccountManager.Instance.InApp () && !_competitionMode)
		{
			IAPButton.SetActive(true);
			if (FullVersionIAP.Instance.IsConnected ())
			{
				if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel > 10)
				{
					ToggleIAPPopup(true);
				}
				IAPPrice.text = FullVersionIAP.Instance.GetLocalisedPrice ();
				BannerPrice.text = FullVersionIAP.Instance.GetLocalisedPrice ();
			}

			// Without the full version the last-played classic level is capped at 10; a saved 14
			// becomes 10.
			if (AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel > 10)
			{
				AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = 10;
			}
		}
	}

    IEnumerator ResetScrollBar ()
	{
        // Sets the scroll view to the top, then again after the frame ends, so the top position
        // still holds once the box resized by InitArrowContainers has been laid out.
        ArrowContainerScrollRect.verticalNormalizedPosition = 1;
		yield return Yielders.EndOfFrame;
        ArrowContainerScrollRect.verticalNormalizedPosition = 1;
	}

    // Used for levelSelect and Lives cars
    private void SetCustomCarLivesImage(GameObject carLives, Color carColor)
    {
        // Offsets the lives-counter car by 65 units, scales it ×10 and paints it. It then calls
        // DeactivateComponents and turns off its first BoxCollider2D and CarButton so the copy
        // does not react.
        carLives.transform.localPosition = new Vector3 (65f, 0f, 0f);
        carLives.transform.localScale = new Vector3(10f,10f,1f);
        carLives.GetComponent<CustomizableCarParts>().PaintCar(carColor);
        carLives.GetComponent<CarScriptToDeativate>().DeactivateComponents();
        carLives.GetComponentInChildren<BoxCollider2D>().enabled = false;

        carLives.GetComponentInChildren<CarButton>().enabled = false;
    }

    // Init containers for arrows and add them to a list
    private void InitArrowContainers()
    {
        // Builds one container per available arrow plus one for the key slot, or 15 in competition
        // mode. It sizes the box to fit and stacks containers from y = −100 in 200-unit steps: 2
        // up arrows and 1 left arrow give 4 containers, an 800-unit box, and containers at −100,
        // −300, −500 and −700. It must follow _currentLevel.Init, since the counts come from the
        // loaded level.
        RectTransform containersBoxRect = ArrowContainersBox.GetComponent<RectTransform>();

        _arrowContainers = new List<GameObject>();
        int amountOfContainers;
        if (_competitionMode)
            amountOfContainers = COMPETITION_CONTAINERS_QUANTITY;
        else
            amountOfContainers = _currentLevel._availableDownArrows + _currentLevel._availableUpArrows + _currentLevel._availableLeftArrows + _currentLevel._availableRightArrows + _currentLevel._availableLoopArrows + 1;
        
        // adapt the size of ArrowConainersBox based on the number of containers
        containersBoxRect.sizeDelta = new Vector2(85,ARROWS_CONTAINERS_OFFSET * amountOfContainers);
        ArrowContainerScrollRect.verticalNormalizedPosition = 1;

        Vector2 ContainerStartPos = new Vector2(0,0);
        ContainerStartPos.y = -100;

        StartCoroutine("ResetScrollBar");

        for (int i = 0; i < amountOfContainers; i++)
        {
            GameObject newArrowContainer = Instantiate(ArrowContainerPrefab, new Vector3(0, 0, 0), Quaternion.identity, containersBoxRect) as GameObject;
            newArrowContainer.transform.localPosition = new Vector3(0, ContainerStartPos.y - (i * ARROWS_CONTAINERS_OFFSET), 0); // Offset between each one
            // Only the first container shows the key-slot sprite.
            if(i==0)
                newArrowContainer.GetComponent<Image>().sprite = KeyArrowContainer; 
            _arrowContainers.Add(newArrowContainer);
        }
    }

    // Creates an arrow object in the hand of the player and starts dragging it
    public void CreateAndDragArrow(GameObject arrowButton)
    {
        // The prefab is chosen from the button's GameObject name. One arrow of that kind is spent,
        // the button's counter is updated, and the button is disabled when the count reaches 0.
        // The key shows 0 and is disabled at once. Any other name returns without creating
        // anything.
        GameObject newArrowObject;
        switch (arrowButton.name)
        {
            case "LeftArrow":
                newArrowObject = Instantiate(LeftArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                _currentLevel._availableLeftArrows--;
                arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableLeftArrows.ToString();
                if (_currentLevel._availableLeftArrows <= 0)
                    arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            case "RightArrow":
                newArrowObject = Instantiate(RightArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                _currentLevel._availableRightArrows--;
                arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableRightArrows.ToString();
                if (_currentLevel._availableRightArrows <= 0)
                    arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            case "DownArrow":
                newArrowObject = Instantiate(DownArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                _currentLevel._availableDownArrows--;
                arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableDownArrows.ToString();
                if (_currentLevel._availableDownArrows <= 0)
                    arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            case "UpArrow":
                newArrowObject = Instantiate(UpArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                _currentLevel._availableUpArrows--;
                arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableUpArrows.ToString();
                if (_currentLevel._availableUpArrows <= 0)
                    arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            case "LoopArrow":
                newArrowObject = Instantiate(LoopArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                _currentLevel._availableLoopArrows--;
                arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableLoopArrows.ToString();
                if (_currentLevel._availableLoopArrows <= 0)
                    arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            case "Key":
                newArrowObject = Instantiate(KeyPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
                arrowButton.GetComponent<ArrowButton>().counterText.text = "0";
                arrowButton.GetComponent<ArrowButton>().DisableArrow();
                break;
            default:
                return;

        }
        // The world scale is copied from the button so the new arrow matches the size it had on
        // screen.
        newArrowObject.transform.localScale = arrowButton.transform.lossyScale;
        ArrowController arrowController = newArrowObject.GetComponent<ArrowController>();
        arrowController.Init(arrowButton.GetComponent<ArrowButton>());
        // Touch handover: the button drops its touch and the new arrow takes the same finger id,
        // so the drag begun on the button goes on with the arrow without lifting the finger.
        arrowButton.GetComponent<ArrowButton>().CancelTouch();
        arrowController.NewTouch(arrowButton.GetComponent<ArrowButton>().FingerId);
    }

    // Launches the TrackCar movement with the set inputs
    public void StartButtonPressed()
    {
        if (tutorialPlaying)
            return;

        // After a lost life, LoseLife has queued a 5-second ResetLevel. StopAllCoroutines cancels
        // it, along with any other coroutine on this object, and the near-immediate reset puts the
        // car back before the new run.
        if (_playerLost)
        {
            StopAllCoroutines();
			StartCoroutine("ResetLevel", 0.01f);
        }

		if (tutorialHand.activeSelf)
		{
			StartCoroutine("HideStartButtonTutorial");
		}

		SoundManager.Instance.PlaySound (clickSound);

        // Locks editing during the run: reset is disabled, the scroll view snaps to the top, and
        // the scroll buttons and vertical scrolling stay off until EnableInputs restores them.
        _raceStarted = true;
		StartCoroutine("StartRace");
        ResetButton.interactable = false;
		ArrowContainerScrollRect.verticalNormalizedPosition = 1;
		ScrollUpButton.GetComponent<TrackScrollButton>().enabled = false;
		ScrollDownButton.GetComponent<TrackScrollButton>().enabled = false;
		ArrowContainerScrollRect.vertical = false;

    }

	IEnumerator StartRace()
	{
		if (AccountManager.Instance.CurrentKid.FirstName == "UnlockFpsCam")
		{
			fpsCam.SetActive(true);
		}
		// The start sound plays first and the cars are started after the 0.3-second yield. The AI
		// car moves only in competition levels and bonus races.
		SoundManager.Instance.PlaySound (audioStartRaceAndroid);
		yield return Yielders.Get (0.3f);
		_gamecar.StartMoving();

		if (_competitionMode || _currentLevel.isBonusRace)
			_aiCar.StartMoving();
	}

	// Animations to move ContainerBox left and right to display arrows
    public void ScrollArrowContainersUp()
	{
		iTween.MoveTo(ArrowContainersBox, iTween.Hash("x", ArrowContainersBoxStartPosX, "time", 0.7f));
	}

	public void ScrollArrowContainersDown()
	{
		// Each call targets 3 world units left of the box's current X, so repeated presses keep
		// sliding further. ScrollArrowContainersUp tweens back to the X recorded in Start; both
		// take 0.7 seconds.
		iTween.MoveTo(ArrowContainersBox, iTween.Hash("x", ArrowContainersBox.transform.position.x - 3f, "time", 0.7f));
	}

    // Launched after a succesful level, is connected to the TrackCar
	public void EndGameVictory()
    {
		// Called on a win: logs it, queues the victory sound, stops the cars and awards stars. It
		// then hands over to ShowVictoryScreen for the timed exit.
		_playerWon = true;

        GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Victory", string.Empty);

		SoundManager.Instance.PlaySoundWithDelay (victorySound, 0.8f);

        // for bonus race: gives ai time to arrive to position and punches it for a greater fireworks effect
        if (_currentLevel.isBonusRace)
        {
            _gamecar.StartCoroutine("StopMoving", 0.1f);
            _aiCar.StartCoroutine("StopMoving", 0.1f);
        }
        else
            _gamecar.StartCoroutine("StopMoving", 0.75f);

        // The finished car's collider is turned off while it comes to a stop. ResetLevel turns it
        // back on.
        _gamecar.gameObject.GetComponent<BoxCollider2D>().enabled = false;
        // Stars are awarded only for classic and competition levels; bonus races give none.
        if (!_competitionMode && !_currentLevel.isBonusRace)
            SetLevelProgressionStars();
        else if (!_currentLevel.isBonusRace)
            SetCompetitionProgressionStars();

		if (tutorialHand.activeInHierarchy)
			tutorialHand.SetActive(false);

		StartCoroutine("ShowVictoryScreen");
    }

	/// <summary>
	/// Timeline: the manager's audio stops and the race flag clears, then after the first yield the
	/// victory panel appears. In bonus mode it waits one more yield and shows the end panel with
	/// fireworks instead. After the next yield progress is saved and the end button shown, and
	/// after the last one the level music stops and the scene moves on by itself unless
	/// EndGameButtonPressed moved on earlier.
	/// </summary>
	IEnumerator ShowVictoryScreen()
	{
        GetComponent<AudioSource>().Stop();

		_raceStarted = false;
		yield return Yielders.Get (1f);
        if (_bonusRaceMode)
        {
            yield return Yielders.Get (1f);
            bonusEnd.SetActive(true);
            tapParticles.SetActive(false);
            SoundManager.Instance.PlaySound(fireWorks);
        }
        else
            VictoryObject.SetActive(true);
		yield return Yielders.Get (1f);
		SaveProgress();
		EndGameButton.SetActive(true);	

		yield return Yielders.Get (4.5f);
		_currentLevel.levelMusic.Stop();

		ArrowContainerScrollRect.verticalNormalizedPosition = 1;

        // Routing: the bonus select scene returns to level select. Competition stops at its last
        // level once the last bonus race is unlocked. Classic stops at the last level, or at
        // levels 1 and 10 for kids without the full version once the first bonus race is unlocked.
        // Everything else plays the next level.
        if (_bonusRaceUI)
			GoToLevelSelect ();
		else if (_competitionMode)
        {
            if (_currentLevel._levelID == LAST_COMPETITION_INDEX && AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[LAST_BONUS_LEVEL_INDEX-1])
                GoToLevelSelect();
            else
                PlayNextLevel();
        }
        // Regular victory
        else if (_currentLevel._levelID == LAST_LEVEL_INDEX || ((_currentLevel._levelID + 10 == 11 || _currentLevel._levelID + 10 == 20) && !AccountManager.Instance.InApp() && AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[0]))
            GoToLevelSelect();
        else
            PlayNextLevel();
        
	}

    // Launched after running out of lives, is connected to the TrackCar
	public IEnumerator ShowDefeatScreen (float time) {
        // Started by LoseLife with a 5-second delay. In a bonus race it first shows the end panel
        // with the silver cup and destroys its fireworks and confetti systems so the win effects
        // are gone. After the given delay it stops the music and returns to level select, except
        // that a full-version kid who loses a bonus race goes on through PlayNextLevel.
        if (_bonusRaceMode)
        {
            
            yield return Yielders.Get(4f);
            bonusCupImg.sprite = silverCupSprite;
            bonusEnd.SetActive(true);
            Destroy(bonusEnd.GetComponentInChildren<VictoryScreen>().fireWorsPartSysL.gameObject);
            Destroy(bonusEnd.GetComponentInChildren<VictoryScreen>().confettisPartSys.gameObject);
        }

		yield return Yielders.Get (time);
		_currentLevel.levelMusic.Stop();
		GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Lost all lives", string.Empty);
        if (_bonusRaceMode && AccountManager.Instance.InApp())
            PlayNextLevel();
        else
		    GoToLevelSelect ();
	}

	// Removes a life and launches the respawn sequence and wrong input sounds
    public void LoseLife()
    {
		// A bonus race ends on the first mistake because lives drop straight to 0; otherwise one
		// life is taken, so 3 becomes 2. With lives left, inputs return after 1.5 seconds and the
		// level resets after 5. At 0, the defeat sound plays after 1.5 seconds and the defeat
		// sequence starts.
		_playerLost = true;

        
        if (_currentLevel.isBonusRace)
            totalLives = 0;
        else
            totalLives--;

        livesLabel.text = "X" + totalLives.ToString ();
		// Play Ooohing crowd sound
		Invoke ("NegativeCrowdReaction", 0.5f);

        if (totalLives == 0)
		{
			SoundManager.Instance.PlaySoundWithDelay (defeatSound, 1.5f);
			StartCoroutine ("ShowDefeatScreen", 5f);
		}
		else
		{
			Invoke ("EnableInputs", 1.5f);
        	StartCoroutine("ResetLevel", 5f);
		}
    }

	public void NegativeCrowdReaction()
	{
		// Random.Range with ints excludes the upper bound, so every entry of ohNoSounds can be
		// picked. The array must not be empty.
		int randomIndex = UnityEngine.Random.Range (0, ohNoSounds.Length);
		AudioClip clipToPlay = ohNoSounds[randomIndex];
		SoundManager.Instance.PlaySound (clipToPlay);
	}

	public void PositiveCrowdReaction()
	{
		// Throttled by timeSinceLastYay, which Update advances only during a race: two calls one
		// second apart play a single cheer.
		if (timeSinceLastYay > TIME_BETWEEN_YAYS)
		{
			int randomIndex = UnityEngine.Random.Range (0, yaySounds.Length);
			AudioClip clipToPlay = yaySounds[randomIndex];
			SoundManager.Instance.PlaySound (clipToPlay);
			timeSinceLastYay = 0;
		}
	}

    // Black arrows containers to white when enabling player inputs
    void EnableInputs()
    {
        // Runs 1.5 seconds after a lost life. Clearing _raceStarted stops Update's race handling,
        // reset and scrolling come back, and each container's first child image turns white again.
        _raceStarted = false;
        ResetButton.interactable = true;
        ArrowContainerScrollRect.vertical = true;
        ScrollUpButton.GetComponent<TrackScrollButton>().enabled = true;
        ScrollDownButton.GetComponent<TrackScrollButton>().enabled = true;
        foreach (var container in _arrowContainers)
        {
            container.transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f);
        }
    }

    // Reinitializes the Track Level
	IEnumerator ResetLevel(float delay)
	{
		// Respawns the player car in its idle animation with its collider on and lap tracking
		// cleared. It also rewinds the input index and restores the level's gates and teleporters.
		// In competition mode the AI car is respawned the same way.
		yield return Yielders.Get (delay);
		_playerWon = false;
		_playerLost = false;
        _gamecar.carAnimator.Play("CarPersonalizeIdle");
        _gamecar.GetComponent<BoxCollider2D>().enabled = true;
        _gamecar.Spawn();
        _gamecar.timesCrossingStart = 0;
        _gamecar.lastTriggeredTile = null;
		SoundManager.Instance.PlaySound (carRespawn);
        currentInputIndex = 0;

        _gamecar.gameObject.SetActive(true);

		_currentLevel.ResetGates();
		_currentLevel.ResetTeleporters();

		if (_competitionMode)
		{
			_aiCar.carAnimator.Play("CarIdle");
			_aiCar.GetComponent<BoxCollider2D>().enabled = true;
			_aiCar.Spawn();

			_aiCar.gameObject.SetActive(true);

            _aiCar.timesCrossingStart = 0;
            _aiCar.lastTriggeredTile = null;


		}
	}


	// Open level picked in MainMenu
	public void LoadLevel(GameObject levelButton)
	{
		// Level buttons land here. The bonus select UI goes to LoadBonusRace, otherwise the mode
		// picks the competition or classic loader.
		if (_bonusRaceUI)
        {
            LoadBonusRace(levelButton);
        }
        else
        {
            if (_competitionMode)
                LoadCompetitionLevel(levelButton);
            else
                LoadClassicLevel(levelButton);
        }
	}

    private void SetScrollRectToZero()
    {
        // Checked for null so scenes without the square are left as they are.
        if (ArrowContainerSquare != null)
            ArrowContainerSquare.transform.localPosition = Vector3.zero;
    }

    // Add level stars based on the number of lives left
    private void SetLevelProgressionStars()
    {
        // Each level's entry in levelsCompletionStars holds four flags. Index 0 is set once a
        // three-life win is recorded and blocks later awards; indices 1 to 3 are the earned stars.
        // Levels are 1-based, hence _levelID − 1.
        int newReceivedStars = 0;
        int currentReceivedStars = GetNumberOfStars(_currentLevel._levelID - 1);
        bool[][] starsStates = AccountManager.Instance.CurrentKid.state.levelsCompletionStars;

		// A win with all 3 lives sets every flag and awards the missing stars: 3, 2 or 1 new ones
		// for 0, 1 or 2 held before. Example: a level earlier won with 2 lives reads as 1 star, so
		// a 3-life win now adds 2.
		if (totalLives == 3)
		{
			if (currentReceivedStars == 0 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 3;
				AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
			else if (currentReceivedStars == 1 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 2;
				AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
			else if (currentReceivedStars == 2 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 1;
				AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
		}
		else if (totalLives == 2)
		{
			if (currentReceivedStars == 0 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 1;
                AccountManager.Instance.CurrentKid.state.levelsCompletionStars[_currentLevel._levelID - 1][1] = true;
			}
		}

        // The victory screen gets both counts so it can show the old and new stars apart.
        victoryScreen.amountOfStars = newReceivedStars;
        victoryScreen.amountOfReceivedStars = currentReceivedStars;
    }

    // Add level stars based on the number of lives left
    private void SetCompetitionProgressionStars()
	{
		// Same star rules as SetLevelProgressionStars, applied to competitionCompletionStars.
		// GetNumberOfStars reads the competition table here because _competitionMode is set.
		int newReceivedStars = 0;
		int currentReceivedStars = GetNumberOfStars(_currentLevel._levelID - 1);
		bool[][] starsStates = AccountManager.Instance.CurrentKid.state.competitionCompletionStars;

		if (totalLives == 3)
		{
			if (currentReceivedStars == 0 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 3;
				AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
			else if (currentReceivedStars == 1 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 2;
				AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
			else if (currentReceivedStars == 2 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 1;
				AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][0] = true;
				for (int i = 1; i <= 3; i++)
				{
					AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][i] = true;
				}
			}
		}
		else if (totalLives == 2)
		{
			if (currentReceivedStars == 0 && !starsStates[_currentLevel._levelID - 1][0])
			{
				newReceivedStars = 1;
				AccountManager.Instance.CurrentKid.state.competitionCompletionStars[_currentLevel._levelID - 1][1] = true;
			}
		}

		victoryScreen.amountOfStars = newReceivedStars;
		victoryScreen.amountOfReceivedStars = currentReceivedStars;
	}

    // Used in levelselect to know how many stars animated
	private int GetNumberOfStars(int levelID)
	{
		// Counts the consecutive set flags from index 1 up and stops at the first clear one: [any,
		// T, T, F] gives 2, and [any, F, T, T] gives 0. _competitionMode picks which table is
		// read.
		int numberOfStars = 0;

		for (int i = 1; i < 4; i++)
		{
			if (!_competitionMode)
			{
				if (!AccountManager.Instance.CurrentKid.state.levelsCompletionStars[levelID][i])
					break;

				numberOfStars = i;	
			}
			else
			{
				if (!AccountManager.Instance.CurrentKid.state.competitionCompletionStars[levelID][i])
					break;
				
				numberOfStars = i;
			}
		}

		return numberOfStars;
	}

	// Launches a track level
	public void LoadCompetitionLevel(GameObject levelButton)
	{
		// The level number comes from the button's Text child, so the label must match the number
		// in the CompetitionLevelN resource name. Order: the level prefab is created and
		// initialised, the player car is built and wired, both cars spawn, the containers are
		// built, then the AI car gets the level's aiDirections.
		Destroy(levelSelectCarContainer);

		string levelToLoad = "CompetitionLevel" + levelButton.transform.GetComponentInChildren<Text>().text;

		var clone = Instantiate(Resources.Load ("Levels/" + levelToLoad) as GameObject);
		_currentLevel = clone.GetComponent<CompetitionGameLevel>();
		_currentLevel.Init ();

		levelSelectScreen.SetActive(false);

		AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel = _currentLevel._levelID;

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

        // Called after the car instance exists under playerCarContainer, since it wires the
        // controller to parts found by child index under Player.
        SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
        _gamecar.Spawn();

		_aiCar.Spawn();

        ScrollViewCanvas.SetActive(true);
        // Reads _currentLevel, so it has to come after Init.
        InitArrowContainers();

        _aiCar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);

        ArrowsHUD.SetActive(true);
		Player.SetActive (true);
		PlayerAI.SetActive (true);
		Lives.SetActive(true);

		levelLabel.text = levelButton.transform.GetComponentInChildren<Text>().text;

        GoogleAnalyticsSingleton.Instance.LogScreen("CompetitionLevel "+ _currentLevel._levelID);
	}

	/// <summary>
	/// Same steps as the button version, for levels requested through nextLevelID in Start.
	/// </summary>
	public void LoadCompetitionLevel(int levelID)
	{
		Destroy(levelSelectCarContainer);

		string levelToLoad = "CompetitionLevel" + levelID.ToString();
		
		Debug.Log("Loading " + levelToLoad);
		var clone = Instantiate(Resources.Load ("Levels/" + levelToLoad) as GameObject);
		_currentLevel = clone.GetComponent<CompetitionGameLevel>();
		_currentLevel.Init ();

		levelSelectScreen.SetActive(false);

		AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel = _currentLevel._levelID;

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

		SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
		_gamecar.Spawn();

		_aiCar.Spawn();

		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();

		_aiCar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);

		ArrowsHUD.SetActive(true);
		Player.SetActive (true);
		PlayerAI.SetActive (true);
		Lives.SetActive(true);

		levelLabel.text = levelID.ToString();

		GoogleAnalyticsSingleton.Instance.LogScreen("CompetitionLevel "+ _currentLevel._levelID);
	}

    // Launches a track level
    public void LoadClassicLevel(GameObject levelButton)
    {
        // Loads TrackLevelN from the button label. Unlike the competition path it records
        // lastPlayedTrackLevel, spawns no AI car and may start a hand tutorial.
        Destroy(levelSelectCarContainer);

		string levelToLoad = "TrackLevel" + levelButton.transform.GetComponentInChildren<Text>().text;

        var clone = Instantiate(Resources.Load ("Levels/" + levelToLoad) as GameObject);
        _currentLevel = clone.GetComponent<TrackGameLevel>();
        _currentLevel.Init ();

        levelSelectScreen.SetActive(false);

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

        SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
        _gamecar.Spawn();

        AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = _currentLevel._levelID;
        
        ScrollViewCanvas.SetActive(true);
        InitArrowContainers();

        ArrowsHUD.SetActive(true);
		Player.SetActive (true);
		Lives.SetActive(true);

		levelLabel.text = levelButton.transform.GetComponentInChildren<Text>().text;

        // FIRST AND SECOND LEVEL TUTORIAL
		if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 1 && _currentLevel._levelID == 1)
		{
			StartCoroutine("FirstHandTutorial");
		}
		else if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2)
		{
			StartCoroutine("SecondHandTutorial");
		}

        GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel "+ _currentLevel._levelID);
    }

	/// <summary>
	/// Same steps as the button version, for levels requested through nextLevelID in Start.
	/// </summary>
	public void LoadClassicLevel(int levelID)
	{
		Destroy(levelSelectCarContainer);

		string levelToLoad = "TrackLevel" + levelID;

		var clone = Instantiate(Resources.Load ("Levels/" + levelToLoad) as GameObject);
		_currentLevel = clone.GetComponent<TrackGameLevel>();
		_currentLevel.Init ();

		levelSelectScreen.SetActive(false);

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

		SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
		_gamecar.Spawn();

		AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = _currentLevel._levelID;

		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();

		ArrowsHUD.SetActive(true);
		Player.SetActive (true);
		Lives.SetActive(true);

		levelLabel.text = levelID.ToString();

		// FIRST AND SECOND LEVEL TUTORIAL
		if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 1 && _currentLevel._levelID == 1)
		{
			StartCoroutine("FirstHandTutorial");
		}
		else if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2)
		{
			StartCoroutine("SecondHandTutorial");
		}

		GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel "+ levelID);
	}

    public void LoadBonusRace(int bonusLevelID)
    {
		// Marked unlocked and saved before the race loads. That is what makes Start load the level
		// itself, not this race again, on the next pass.
		AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[bonusLevelID-1] = true;

		GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Bonus Race "+bonusLevelID, string.Empty);
		
		SaveCurrentKidProgress ();
		
		// Restarts the count toward the next random bonus race.
		levelCounter = 0;
        _bonusRaceMode = true;
        Destroy(levelSelectCarContainer);

		string levelToLoad = "BonusTrackLevel" + bonusLevelID;

		var clone = Instantiate(Resources.Load ("BonusLevels/" + levelToLoad) as GameObject);
        _currentLevel = clone.GetComponent<CompetitionGameLevel>();
        _currentLevel.Init ();

        levelSelectScreen.SetActive(false);

        ScrollViewCanvas.SetActive(true);

        // Swaps the HUD: speed gauge on, and reset button, level label, lives, arrow buttons and
        // scroll controls off.
        speedGauge.transform.parent.gameObject.SetActive(true);
        ResetButton.gameObject.SetActive(false);
        levelLabel.transform.parent.gameObject.SetActive(false);
        Lives.SetActive(false);
        ArrowsHUD.SetActive(false);
        ScrollUpButton.transform.parent.gameObject.SetActive(false);

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

        SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
        _gamecar.Spawn();

        _aiCar.Spawn();

        // Both cars are scaled down to 0.16 for the bonus track.
        Player.transform.localScale = new Vector3(0.16f, 0.16f, 0.16f);
        PlayerAI.transform.localScale = new Vector3(0.16f, 0.16f, 0.16f);

        InitArrowContainers();

        _aiCar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);
        // The player's car gets the same route as the AI car. In this race the player controls
        // only speed, through the taps handled in Update.
        _gamecar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);

        Player.SetActive (true);
		PlayerAI.SetActive (true);
        _gamecar.VELOCITY_FACTOR = 1f;
        bonusRaceMiniMap.gameObject.SetActive(true);
        // Bonus race 1 uses the first minimap sprite.
        bonusRaceMiniMap.sprite = bonusRaceMiniMapSprites[bonusLevelID-1];

        // The camera zooms to size 7 and sits at the player's target start point. CameraFollow is
        // switched on later in SetTrafficLights.
        Camera.main.gameObject.GetComponent<Camera>().orthographicSize = 7f;
        Camera.main.transform.position = Player.GetComponent<TrackCarController>().toGoPosition;    
            
        levelLabel.text = bonusLevelID.ToString();

        GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel " + bonusLevelID);

        // Reaches the car's CarButton through Player's second child, the same path
        // SetTrackCarComponents relies on.
        playerCarButton = Player.transform.GetChild(1).transform.GetChild(0).GetComponentInChildren<CarButton>();

        StartCoroutine("SetTrafficLights");
    }

	public void LoadBonusRace(GameObject levelButton)
	{
		// The bonus number is parsed from the button label, which must hold only digits or
		// int.Parse throws. The rest matches the int overload except that it hides the bonus
		// select screen.
		int bonusLevelID = int.Parse(levelButton.transform.GetComponentInChildren<Text>().text);
		
		GoogleAnalyticsSingleton.Instance.LogEvent ("Player Action", "Bonus Race Button " + bonusLevelID, string.Empty);
		
		AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[bonusLevelID-1] = true;
		
		SaveCurrentKidProgress ();
		
		levelCounter = 0;
		_bonusRaceMode = true;
		Destroy(levelSelectCarContainer);

		string levelToLoad = "BonusTrackLevel" + bonusLevelID;

		var clone = Instantiate(Resources.Load ("BonusLevels/" + levelToLoad) as GameObject);
		_currentLevel = clone.GetComponent<CompetitionGameLevel>();
		_currentLevel.Init ();

		bonusLevelSelectScreen.SetActive(false);

		ScrollViewCanvas.SetActive(true);

		speedGauge.transform.parent.gameObject.SetActive(true);
		ResetButton.gameObject.SetActive(false);
		levelLabel.transform.parent.gameObject.SetActive(false);
		Lives.SetActive(false);
		ArrowsHUD.SetActive(false);
		ScrollUpButton.transform.parent.gameObject.SetActive(false);

		string carModel = AccountManager.Instance.CurrentKid.state.savedCarModel;
		float colorR =  AccountManager.Instance.CurrentKid.state.colorR;
		float colorG =  AccountManager.Instance.CurrentKid.state.colorG;
		float colorB =  AccountManager.Instance.CurrentKid.state.colorB;
		Color carColor = new Color(colorR, colorG, colorB);

		GameObject playerCar;

		if (carModel == string.Empty)
		{
			playerCar = Instantiate(Resources.Load("Cars/CarV1"), playerCarContainer.transform) as GameObject;
		}
		else
		{
			playerCar = Instantiate(Resources.Load("Cars/" + carModel), playerCarContainer.transform) as GameObject;
			playerCar.GetComponent<CustomizableCarParts>().PaintCar(carColor);
		}

		SetTrackCarComponents();

		_gamecar = Player.GetComponent<TrackCarController>();
		_gamecar.Spawn();

		_aiCar.Spawn();

		Player.transform.localScale = new Vector3(0.16f, 0.16f, 0.16f);
		PlayerAI.transform.localScale = new Vector3(0.16f, 0.16f, 0.16f);

		InitArrowContainers();

		_aiCar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);
		_gamecar.InitInputs(clone.GetComponent<CompetitionGameLevel>().aiDirections);

		Player.SetActive (true);
		PlayerAI.SetActive (true);
		_gamecar.VELOCITY_FACTOR = 1f;
		bonusRaceMiniMap.gameObject.SetActive(true);
		bonusRaceMiniMap.sprite = bonusRaceMiniMapSprites[bonusLevelID-1];

		Camera.main.gameObject.GetComponent<Camera>().orthographicSize = 7f;
		Camera.main.transform.position = Player.GetComponent<TrackCarController>().toGoPosition;    

		levelLabel.text = bonusLevelID.ToString();

		GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel " + bonusLevelID);

		playerCarButton = Player.transform.GetChild(1).transform.GetChild(0).GetComponentInChildren<CarButton>();

		StartCoroutine("SetTrafficLights");
	}

    IEnumerator SetTrafficLights()
    {
        // Bonus intro. Pauses tied to a clip yield on the value SoundManager.PlaySound returns for
        // it. Order: start banner, player car tweened in over 4.5 seconds and the AI car over 3.5,
        // camera follow on, the optional tutorial hand, lights slide in, red, then green and the
        // race start.
        bonusStart.SetActive(true);
		yield return Yielders.Get (SoundManager.Instance.PlaySound (bonusStartSound));
        bonusStart.SetActive(false);
        playerCarButton.enabled = false;
		SoundManager.Instance.PlaySound (bonusRaceCrowdBefore, 0.2f);

        iTween.MoveTo(Player, Player.GetComponent<TrackCarController>().toGoPosition, 4.5f);

		yield return Yielders.Get (SoundManager.Instance.PlaySound (carInc));
		iTween.MoveTo(PlayerAI, PlayerAI.GetComponent<AICarController>().toGoPosition, 3.5f);
		yield return Yielders.Get (SoundManager.Instance.PlaySound (carInc));

        Camera.main.gameObject.GetComponent<CameraFollow>().enabled = true;

		// First bonus race only: the hand taps seven times at 0.35-second steps, and the flag is
		// saved so the demo does not return. A voice prompt plays only for the four listed
		// language codes.
		if (!AccountManager.Instance.CurrentKid.state.alreadyPlayedBonusRace && bonusTutoHand != null)
        {
            bonusTutoHand.SetActive(true);
            Vector3 handStartPos = bonusTutoHand.transform.position;
            iTween.MoveTo(bonusTutoHand, bonusTutoHandPos.position, 1.5f);
            if (AccountManager.Instance.Language() == "fr" || AccountManager.Instance.Language() == "en" || AccountManager.Instance.Language() == "zh" || AccountManager.Instance.Language() == "zht")
            {
                SoundManager.Instance.PlaySound("Audio/"+AccountManager.Instance.Language()+"/TouchScreen", 1f);
            }
            for (int i = 0; i<7; i++)
            {
                bonusTutoHand.GetComponent<Animator>().speed = 2;
                bonusTutoHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(0.35f);
            }
            iTween.MoveTo(bonusTutoHand, handStartPos, 4.5f);
            AccountManager.Instance.CurrentKid.state.alreadyPlayedBonusRace = true;
            SaveCurrentKidProgress();
        }

        iTween.MoveTo(trafficLights, trafficLightPosition.position, 1.5f);

        yield return Yielders.Get (2.6f);
        // The unlit red sprite is kept so it can be restored after the countdown note.
        Sprite redOff = trafficLightsSprites[0].sprite;
        trafficLightsSprites[0].sprite = trafficLightsOn[0];
		yield return Yielders.Get (SoundManager.Instance.PlaySound (audioCountdownNote));
        trafficLightsSprites[0].sprite = redOff;
		yield return Yielders.Get (0.1f);
        trafficLightsSprites[1].sprite = trafficLightsOn[1];
        // Guarded so a race already running is not started twice. StartButtonPressed also locks
        // the arrow UI and starts both cars.
        if (!Instance._raceStarted)
        {
            Instance.StartButtonPressed();
            Player.GetComponent<AudioSource>().Play();
        }
        yield return Yielders.Get (0.5f);
        iTween.MoveTo(trafficLights, trafficLightsStartPos.position, 5f);

        // The crowd loop replaces the manager's audio clip for the rest of the race.
        tapParticles.SetActive(true);
        GetComponent<AudioSource>().clip = bonusRaceCrowdWhile;
        GetComponent<AudioSource>().Play();
    }

    void SetTopUIPositionWithDevice()
    {
        // On every platform except Android, moves the top HUD elements up by 79 local units. Start
        // calls it once per scene load.
        Vector3 moveUpIOS = new Vector3(0f,79f,0f);
        // Move up UI for IOS
        if(Application.platform != RuntimePlatform.Android)
        {
            Lives.transform.GetChild(0).transform.localPosition += moveUpIOS;
			MenuButton.transform.localPosition += moveUpIOS;
			ResetButton.transform.localPosition += moveUpIOS;
			levelLabel.transform.parent.transform.localPosition += moveUpIOS;
            ArrowsHUD.transform.localPosition += moveUpIOS;
            ScrollUpButton.transform.parent.transform.localPosition += moveUpIOS;
            speedGauge.transform.parent.transform.localPosition += moveUpIOS;
        }
    }

    private void SetTrackCarComponents()
    {
        // Wires TrackCarController to the car by child index under Player: child 1 then child 0 is
        // the car root, and its children 0, 6 and 7 are the scaled body, the ground fumes and the
        // holder of the two brake trails. Reordering those children breaks this wiring, and
        // brakeTrails needs at least two slots.
        TrackCarController gameCarController = Player.GetComponent<TrackCarController>();
        gameCarController.scalableCarObject = Player.transform.GetChild(1).transform.GetChild(0).transform.GetChild(0).gameObject;
        gameCarController.carAnimator= Player.GetComponentInChildren<Animator>();
        gameCarController.groundFumes = Player.transform.GetChild(1).transform.GetChild(0).transform.GetChild(6).gameObject;
        gameCarController.brakeTrails[0] = Player.transform.GetChild(1).transform.GetChild(0).transform.GetChild(7).transform.GetChild(0).GetComponent<TrailRenderer>();
        gameCarController.brakeTrails[1] = Player.transform.GetChild(1).transform.GetChild(0).transform.GetChild(7).transform.GetChild(1).GetComponent<TrailRenderer>();
        gameCarController.motorLoopSource = Player.GetComponentInChildren<AudioSource>();
    }

	public void GoToLevelSelect()
	{
        // Clears the static hand-off state before reloading this scene, so Start takes the
        // level-select path.
        nextLevelID = 0;
        isRandomBonusRace = false;
        var sceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(sceneIndex, LoadSceneMode.Single);
	}

    public void GoToMainMenu()
    {
        SceneManager.LoadScene ("MainMenu");
    }

    public void PlayNextLevel()
    {
        // Sets the static state for the next Start and reloads the scene. After a classic or
        // competition level the next level is the current one plus 1, and levelCounter grows while
        // GetUnlockedBonusRacesNumber is from 1 to 7. After an inserted bonus race, classic mode
        // maps bonus n to level 10n + 1 (bonus 2 gives level 21) and competition mode uses
        // nextNormalLevelID. After a random bonus race nextLevelID is left alone, so the postponed
        // level loads.
        if (!_currentLevel.isBonusRace)
        {
            nextLevelID = _currentLevel._levelID + 1;
            // if all bonus races not unlocked
            if (GetUnlockedBonusRacesNumber() > 0 && GetUnlockedBonusRacesNumber() < 8)
                levelCounter++;
            Debug.Log("level counter " + levelCounter);
        }
        else if( isRandomBonusRace == true)
            isRandomBonusRace = false;
        else if (_currentLevel.isBonusRace)
        {
            if (!_competitionMode)
            {
                _currentLevel._levelID = 10 * _currentLevel._levelID + 1;
                Debug.Log(_currentLevel._levelID + " level id");
                nextLevelID = _currentLevel._levelID;
            }
            else 
            {
                nextLevelID = nextNormalLevelID;
                _currentLevel._levelID = nextLevelID;
            }
            levelCounter = 0;
        }

        // After 10 counted levels a random bonus race is queued, unless the next level already has
        // its own bonus slot (next − 1 a multiple of 10): counter 10 with next level 37 queues
        // one, with next level 41 it does not. The counter is reset by LoadBonusRace, not here.
        if(levelCounter == 10 && (nextLevelID-1)%10 != 0 && AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[0])
        {
            isRandomBonusRace = true;
        }
        
        var sceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(sceneIndex, LoadSceneMode.Single);
	}

	void SaveProgress()
	{
		// Mathf.Max keeps replays from lowering progress: finishing level 3 with 8 unlocked leaves
		// 8, while finishing level 8 makes it 9.
		if (_competitionMode)
		{
			AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel = Mathf.Max (_currentLevel._levelID + 1, AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel);
		}
		else
		{
			AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel = Mathf.Max (_currentLevel._levelID + 1, AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel);
		}

		SaveCurrentKidProgress ();
	}

	void SaveCurrentKidProgress()
	{
		// Flags the kid for a state update and saves through AccountManager.SaveUserData, then
		// asks RequestManager for a chain-and-fetch with no callback.
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
		AccountManager.Instance.SaveUserData ();

		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}

    public void StopFirstHandTutorial()
    {
        // Stops the running hand demo for level 1 or 2 and parks the hand 7 units left of the
        // arrow button. It then pulses the first container until StopFlashContainer.
        if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 1 && _currentLevel._levelID == 1)
		{
			StopCoroutine("FirstHandTutorial");
			// Destroying the iTween component cancels its running tween, so the following MoveTo
			// starts from where the hand is.
			Destroy( tutorialHand.GetComponent<iTween>());
            iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x-7f, "y" , tutorialArrowButton.transform.position.y, "time", 1));
			isFirstContainerFlashing = true;
			StartCoroutine("FlashArrowContainer");
		}
		else if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2)
		{
			StopCoroutine("SecondHandTutorial");
			Destroy( tutorialHand.GetComponent<iTween>());
            iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x-7f, "y" , tutorialArrowButton.transform.position.y, "time", 1));
			isFirstContainerFlashing = true;
			StartCoroutine("FlashArrowContainer");
		}
    }

    public void StopSecondHandTutorial()
    {
		// On level 2 only: stops the up-arrow demo, parks the hand, sets the second arrow button's
		// counter text to 1 and pulses the second container.
		if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2)
		{
			StopCoroutine("SecondHandTutorialTwo");
			Destroy( tutorialHand.GetComponent<iTween>());
            iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x-7f, "y" , tutorialArrowButton.transform.position.y, "time", 1));
            tutorial2ArrowButton.GetComponent<ArrowButton>().counterText.text = "1";
            isSecondContainerFlashing = true;
			StartCoroutine("FlashArrowContainerTwo");
		}
    }

	IEnumerator FlashArrowContainerTwo()
	{
		// Punches the second container's scale every 0.75 seconds until the flag clears. Each
		// 0.5-second punch ends before the next begins.
		while (isSecondContainerFlashing)
		{
			iTween.PunchScale (_arrowContainers[1], new Vector3 (0.5f, 0.5f, 0f), 0.5f);
			yield return Yielders.Get (0.75f);
		}
	}

	IEnumerator FlashArrowContainer()
	{
		// Same pulse loop for the first container, the key slot.
		while (isFirstContainerFlashing)
		{
			iTween.PunchScale (_arrowContainers[0], new Vector3 (0.5f, 0.5f, 0f), 0.5f);
			yield return Yielders.Get (0.75f);
		}
	}

	public void StopFlashContainer()
	{
		// Clears the flag and stops the loop, then removes any running punch and sets scale 1 so
		// the container is not left mid-pulse. It also releases the start button.
		isFirstContainerFlashing = false;
		tutorialPlaying = false;
		StopCoroutine("FlashArrowContainer");
		Destroy(_arrowContainers[0].GetComponent<iTween>());
		_arrowContainers[0].transform.localScale = new Vector3(1f, 1f, 1f);
	}

	public void StopFlashSecondContainer()
	{
		// Besides stopping the second pulse, it zeroes the level's available up arrows and ends
		// the second tutorial.
		isSecondContainerFlashing = false;
		tutorialPlaying = false;
		StopCoroutine("FlashArrowContainerTwo");
		Destroy(_arrowContainers[1].GetComponent<iTween>());
		_arrowContainers[1].transform.localScale = new Vector3(1f, 1f, 1f);
		_currentLevel._availableUpArrows =0;
		secondTutorialPlaying = false;
	}


	IEnumerator FirstHandTutorial() // UNLOCKED TRACK LEVEL = 1
	{
		// Level 1 demo: after the first yield the hand appears and a demo key is made at the arrow
		// button, with the button disabled meanwhile. The hand taps it and carries it to the first
		// container, then the key flies back and is destroyed and the button is re-enabled.
		// tutorialPlaying blocks the start button throughout.
		tutorialPlaying = true;
		GameObject tutorialArrowContainer = _arrowContainers[0];

		yield return Yielders.Get (1f);
		tutorialHand.SetActive(true);
		tutorialHand.GetComponent<Animator>().Play("Idle");
        
        GameObject arrowObject = Instantiate(KeyPrefab, tutorialArrowButton.transform.position, tutorialArrowButton.transform.localRotation) as GameObject;
        tutorialArrowButton.GetComponent<ArrowButton>().DisableArrow();
        ArrowController arrow = arrowObject.GetComponent<ArrowController>();
        arrow.Init(tutorialArrowButton.GetComponent<ArrowButton>());
        arrowObject.transform.localScale = tutorialArrowButton.transform.lossyScale;

        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y-4, "time", 1.5f));
		
		yield return Yielders.Get (1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get (0.5f);
        
		yield return Yielders.Get (1f);

        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y-4, "time", 1.0f));
        iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1.0f));

		yield return Yielders.Get (1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get (0.5f);

        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x-7f, "y", tutorialArrowButton.transform.position.y, "time", 1.0f));
        iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y, "time", 1.5f));

        yield return Yielders.Get(0.5f);
        arrow.StartCoroutine("DestroyArrow", 0.5f);
        yield return Yielders.Get(0.5f);
        tutorialArrowButton.GetComponent<ArrowButton>().EnableArrow();
        tutorialPlaying = false;

	}

	IEnumerator SecondHandTutorial() // UNLOCKED TRACK LEVEL == 2
	{
		// Level 2 demo: the same key walk-through with one tap, then it chains
		// SecondHandTutorialTwo to show the up arrow going into the second container.
		tutorialPlaying = true;
		GameObject tutorialArrowContainer = _arrowContainers[0];

        yield return Yielders.Get(1f);
        tutorialHand.SetActive(true);
        tutorialHand.GetComponent<Animator>().Play("Idle");

        GameObject keyObject = Instantiate(KeyPrefab, tutorialArrowButton.transform.position, tutorialArrowButton.transform.localRotation) as GameObject;
        tutorialArrowButton.GetComponent<ArrowButton>().DisableArrow();
        ArrowController key = keyObject.GetComponent<ArrowController>();
        key.Init(tutorialArrowButton.GetComponent<ArrowButton>());
        keyObject.transform.localScale = tutorialArrowButton.transform.lossyScale;

        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y - 4, "time", 1.5f));
        yield return Yielders.Get(1.5f);
        tutorialHand.GetComponent<Animator>().Play("Tap");
        yield return Yielders.Get(0.5f);

        yield return Yielders.Get(1f);

        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y - 4, "time", 1f));
        iTween.MoveTo(keyObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1f));

        yield return Yielders.Get(1.5f);
        iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x - 7f, "y", tutorialArrowButton.transform.position.y, "time", 1f));
        iTween.MoveTo(keyObject, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y, "time", 1.5f));

        key.StartCoroutine("DestroyArrow", 0.5f);
        yield return Yielders.Get(0.5f);
        tutorialArrowButton.GetComponent<ArrowButton>().EnableArrow();
        tutorialPlaying = false;
        StartCoroutine("SecondHandTutorialTwo");
    }

	IEnumerator SecondHandTutorialTwo() // UNLOCKED TRACK LEVEL == 2
	{
		// Moves a demo up arrow from tutorial2ArrowButton to the second container and back. Its
		// collider is disabled before it is destroyed. secondTutorialPlaying stays set until
		// StopFlashSecondContainer.
		secondTutorialPlaying = true;

		yield return Yielders.Get(1f);
		tutorialHand.SetActive(true);
		tutorialHand.GetComponent<Animator>().Play("Idle");

		GameObject arrowObject = Instantiate(UpArrowPrefab, tutorial2ArrowButton.transform.position, tutorial2ArrowButton.transform.localRotation) as GameObject;
		tutorial2ArrowButton.GetComponent<ArrowButton>().DisableArrow();
		ArrowController arrow = arrowObject.GetComponent<ArrowController>();
		arrow.Init(tutorial2ArrowButton.GetComponent<ArrowButton>());
		arrowObject.transform.localScale = tutorial2ArrowButton.transform.lossyScale;

        GameObject tutorialArrowContainer = _arrowContainers[1];

		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorial2ArrowButton.transform.position.x, "y", tutorial2ArrowButton.transform.position.y-4, "time", 1.5f));

		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(0.5f);

		yield return Yielders.Get (1f);

		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y-4, "time", 1f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1f));

		yield return Yielders.Get(1.5f);

		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x-7f, "y", tutorialArrowButton.transform.position.y, "time", 1f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorial2ArrowButton.transform.position.x, "y", tutorial2ArrowButton.transform.position.y, "time", 1.5f));

		yield return Yielders.Get(0.5f);
		arrowObject.GetComponent<BoxCollider2D>().enabled = false;
		arrow.StartCoroutine("DestroyArrow", 0.5f);
		yield return Yielders.Get(0.5f);
		tutorial2ArrowButton.GetComponent<ArrowButton>().EnableArrow();
		
	}

	IEnumerator StartButtonTutorial()
	{
		// Loops by restarting itself by name while no race has started. Each pass moves the hand
		// just under the player car and taps.
		tutorialHand.GetComponent<Animator>().Play("Idle");
		yield return Yielders.Get(1f);
		
		iTween.MoveTo(tutorialHand, iTween.Hash("x", _gamecar.transform.position.x - 0.5f, "y", _gamecar.transform.position.y-4, "time", 1f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(1f);
		if (!_raceStarted)
			StartCoroutine("StartButtonTutorial");
	}

	IEnumerator HideStartButtonTutorial()
	{
		// Stops the start-button loop, cancels the hand's tween, slides it 15 units left over 1.5
		// seconds and hides it after the next yield.
		StopCoroutine("StartButtonTutorial");
		Destroy(tutorialHand.GetComponent<iTween>());

		iTween.MoveBy(tutorialHand,  iTween.Hash("x", -15f, "time", 1.5f));

		yield return Yielders.Get(1f);
		tutorialHand.SetActive(false);
	}

	public void ZoomCamera(float zoomFactor)
	{
		// The zoom is relative to the scene default: a default size of 5 and a factor of 2 give
		// 2.5.
		Camera.main.orthographicSize = defaultCameraSize/zoomFactor;
	}

    // Reset containers when clicking reset button
	public void ResetContainers()
	{
		// Empties each filled container: its image is cleared, the arrow goes back to its button,
		// and direction, rotation and button link are cleared before it is marked empty. Empty
		// containers are skipped, so no arrow is returned twice.
		SoundManager.Instance.PlaySound (clickSound);
        foreach (GameObject container in _arrowContainers)
        {
            if (!container.GetComponent<ArrowContainer>()._isEmpty)
            {
                // Delete sprite and arrow inside
                container.GetComponent<ArrowContainer>().arrowImage.sprite = null;
                container.GetComponent<ArrowContainer>().arrowImage.enabled = false;
                container.GetComponent<ArrowContainer>().ReturnArrowToButton();

                container.GetComponent<ArrowContainer>().arrowDirection = Vector2.zero;
                container.GetComponent<ArrowContainer>().arrowRotation = 0f;
                container.GetComponent<ArrowContainer>().associatedButton = null;

                container.GetComponent<ArrowContainer>()._isEmpty = true;
            }
            
        }
        ArrowContainerScrollRect.verticalNormalizedPosition = 0.999f;
	}

	public void BuyButtonPressed()
	{
		//Show equation first
		if( FullVersionIAP.Instance.IsConnected() )
		{
			// Purchase flow: the equation gate first, then BuyEquationPassed starts the store
			// purchase with OpenInternetPopup as its failure callback.
			equationMenu.Show (new MenuEquation.StatusUpdateSuccess(BuyEquationPassed));
		}
		else
		{
			internetErrorPopup.SetActive(true);
		}
	}

	void BuyEquationPassed()
	{
		//launch purchase
		FullVersionIAP.Instance.BuyFullVersion (new FullVersionIAP.FailureCallBack(OpenInternetPopup));
	}

	void OpenInternetPopup()
	{
		internetErrorPopup.SetActive(true);
	}

	public void ToggleIAPPopup(bool enabled)
	{
		// While disconnected, neither opening nor closing changes the popup; the error popup opens
		// instead. A back-key close while offline therefore shows the error popup.
		if( FullVersionIAP.Instance.IsConnected()  )
		{
			IAPPopup.SetActive (enabled);
			
			if( enabled )
			{
				GoogleAnalyticsSingleton.Instance.LogScreen ("Popup BuyGame");
			}
		}
		else
		{
			internetErrorPopup.SetActive(true);
		}
	}

	public void EndGameButtonPressed()
	{
		// Lets the player leave the victory sequence early; ShowVictoryScreen still moves on by
		// itself if this does nothing. It does nothing at level LAST_LEVEL_INDEX in either mode,
		// or at LAST_TUTORIAL_LEVEL without the full version. It goes to level select at the last
		// competition level with bonus entry 7 set, or at level 1 without the full version once
		// the first bonus race is unlocked, and otherwise plays the next level.
		bool isPirateChallengeUnlocked = AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[5];
  
       bool isFinalChallengeUnlocked = AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[7];
     
		if (_currentLevel._levelID == LAST_LEVEL_INDEX || (_currentLevel._levelID == LAST_TUTORIAL_LEVEL && !AccountManager.Instance.InApp()))
		{
			return;
		}
		else if ((_competitionMode && _currentLevel._levelID == LAST_COMPETITION_INDEX && isFinalChallengeUnlocked)
			|| (!_competitionMode && _currentLevel._levelID == LAST_LEVEL_INDEX && isPirateChallengeUnlocked)
			|| (_currentLevel._levelID + 10 == 11 && !AccountManager.Instance.InApp() && AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[0]))
		{
            Debug.Log("goto level select");
            Debug.Log(_currentLevel._levelID + 10);
            Debug.Log(AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[0]);
          	GoToLevelSelect();
		}
		else
		{
            Debug.Log("goto next level");
            PlayNextLevel();
		}

	}

    public int GetUnlockedBonusRacesNumber()
    {
        // Counts unlocked races from the front up to the first locked one: [T, T, F, T] gives 2,
        // all set gives the array length, and a locked first race gives 0.
        bool[] bonusRaceBools = AccountManager.Instance.CurrentKid.state.unlockedBonusRaces;
        for (int i=0;i<bonusRaceBools.Length;i++)
        {
            if (bonusRaceBools[i] == false)
            {
                if (i == 0)
                    return 0;
                else
                {

                    return i;
                }
            }
        }
        return bonusRaceBools.Length;
    }

    public void ToggleBonusRaceMode()
    {
        // Flips _bonusRaceUI rather than forcing it on, switches to the bonus select screen and
        // shows the kid's currency. Scenes without a bonus select screen are left unchanged.
        if(bonusLevelSelectScreen != null)
        {
            _bonusRaceUI = !_bonusRaceUI;
            bonusLevelSelectScreen.SetActive(true);
            levelSelectScreen.SetActive(false);
            currency.text = AccountManager.Instance.CurrentKid.state.currency.ToString();
        }
    }
}
