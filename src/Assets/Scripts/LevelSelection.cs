/*
 * Builds the level-select grid for the standard track, competition or bonus-race mode, as chosen
 * by TrackGameManager flags, using progress from the current kid's saved state. Start sizes the
 * grid and scroll content, adds PointerDown triggers to each button by lock state, scrolls to the
 * last played level, parks the car there and paints the earned stars. The first accepted press
 * sets levelSelected. A bonus race charges 5 currency unless the unlock thresholds are met, and
 * then control passes to the car, whose movement ends in the level load. Child index i of this
 * transform is treated as the button for level i + 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
public class LevelSelection : MonoBehaviour
{
    /// <summary>
    /// MakeScreenAdjustments recomputes this from the row count, so the inspector value is
    /// overwritten at Start.
    /// </summary>
    public float CONTENT_HEIGHT = 2150;

    public List<GameObject> bonusLevelButtons;
    public AudioClip breakSound;
    public GameObject Roads;
    private GameObject targetRoad;
    public ScrollRect scrollview;
    public LevelSelectTrackCar car;
    public GameObject ButtonOnPrefab;
    public AudioClip clickSound;
    public AudioClip buyRaceSound;
    public AudioClip wrong;

    public Sprite lvlBtnOffSprite;
    public Sprite grayUnlockedLevelSprite;
    public Sprite grayLockedLevelSprite;
    public List<Sprite> completionStars = new List<Sprite>();
    public Sprite[] starSprites = new Sprite[2];

    public bool AllLevelsUnlockedCheat;
    public CheatButton cheatBtn;



    /// <summary>
    /// Set by the first accepted press and cleared only when a bonus race is refused for lack of
    /// currency. While it is true, further presses are ignored.
    /// </summary>
    private bool levelSelected;
    private bool notEnoughCash;
    private int buttonsPerRow;
    private bool allLevelsUnlocked;
    /// <summary>
    /// LevelButtonPressed ignores presses until this is set: right away in Start for bonus mode, or
    /// once SpawnCar has started the car's move.
    /// </summary>
    private bool initComplete;

    /// <summary>
    /// Static, so it survives the scene reload below. Once it is set, bonus races are neither
    /// refused nor charged.
    /// </summary>
    private static bool isCheater = false;
    // Use this for initialization
    void Start()
    {
        // Order matters here: MakeScreenAdjustments sets buttonsPerRow and the grid's
        // constraintCount, and the row arithmetic in SetScrollView reads both.
        MakeScreenAdjustments();
        InitLevelSelect();
        SetScrollView();

        // start car route animation unless is bonus level
        if (!TrackGameManager.Instance._bonusRaceUI)
            StartCoroutine("SpawnCar");
        else
            initComplete = true;
        SetAllLevelsStars();
    }

    // Update is called once per frame
    void Update()
    {
        // Holding the cheat button for more than 5 seconds marks every bonus race unlocked and
        // reloads the TrackGame scene. The static isCheater flag stops this from repeating after
        // the reload.
        if (cheatBtn != null && cheatBtn.holdTime > 5.0f && !isCheater)
        {
            Debug.Log("Cheater");
            isCheater = true;
            for (int i = 0; i < bonusLevelButtons.Count; i++)
            {
                AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[i] = true;
            }
            SceneManager.LoadScene("TrackGame");
        }
    }

    /// <summary>
    /// sets scrollrect to visualize next level access
    /// </summary>
    private void SetScrollView()
    {
        GameObject targetButton;
        // Bonus mode uses the first child. Otherwise the saved 1-based last played level maps to
        // child index level - 1, so the saved value must be at least 1.
        if(TrackGameManager.Instance._bonusRaceUI)
            targetButton = this.transform.GetChild(0).gameObject;
        else
        {
            if (TrackGameManager.Instance._competitionMode)
                targetButton = this.transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel - 1).gameObject;
            else
                targetButton = this.transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel - 1).gameObject;
        }

        ScrollToTargetButton(targetButton);

    }

    /// <summary>
    /// spawns car in next level access
    /// </summary>
    /// <returns></returns>
    IEnumerator SpawnCar()
    {
        yield return Yielders.Get(0.1f);
        GameObject lastPlayedLevel;
        if (TrackGameManager.Instance._bonusRaceUI)
            lastPlayedLevel = this.transform.GetChild(0).gameObject;
        else
        {
            if (TrackGameManager.Instance._competitionMode)
                lastPlayedLevel = this.transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel - 1).gameObject;
            else
                lastPlayedLevel = this.transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel - 1).gameObject;
        }         
        // The parking spot is 1.5 right of the button and 4.35 below it, matching the x the car's
        // own moves aim for.
        var positionToGo = new Vector3(lastPlayedLevel.transform.position.x + 1.5f, lastPlayedLevel.transform.position.y - 4.35f, lastPlayedLevel.transform.position.z);

        // Scrolling stays disabled until 0.4 + 0.75 = 1.15 s after the car starts moving.
        scrollview.enabled = false;
        // The car keeps its current x and only jumps to the row's y, so the tween moves it
        // sideways into place.
        car.transform.position = new Vector3(car.transform.position.x, lastPlayedLevel.transform.position.y - 4.35f, lastPlayedLevel.transform.position.z);
        car.gameObject.SetActive(true);
        iTween.MoveTo(car.gameObject, positionToGo, 1.2f);
        // parkedLevel is the 1-based level the car rests at. LevelButtonPressed compares it with
        // the pressed level to choose between driving directly and exiting the screen.
        if (TrackGameManager.Instance._bonusRaceUI)
            car.parkedLevel = 1;
        else if (TrackGameManager.Instance._competitionMode)
            car.parkedLevel = AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel;
        else
            car.parkedLevel = AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel;
        // Presses are accepted as soon as the car starts moving.
        initComplete = true;
        yield return Yielders.Get(0.4f);
        SoundManager.Instance.PlaySound(breakSound);
        yield return Yielders.Get(0.75f);
        scrollview.enabled = true;
    }
    /// <summary>
    /// Checks saveData and asigns levelbuttons corresponding sprites 
    /// then adds the trigger function to level start
    /// </summary>
    private void InitLevelSelect()
    {
        // Both stay -1 in bonus mode, where the standard loop below is skipped.
        int currentLevel = -1;
        int levelCount = -1;

        bool tutoLock = false;


        // In the bonus branch each button gets its number and a PointerDown trigger. The totem,
        // the parent of the button's particle system, is hidden on every bonus button once track
        // and competition progress are exactly 65 and 20.
        if (TrackGameManager.Instance._bonusRaceUI)
        {
            // States bonus races          
            for (int i = 0; i < bonusLevelButtons.Count; i++)
            {
                // show totem to unlock if correspponding level is played
                if (AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 65 && AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel == 20 )
                   bonusLevelButtons[i].GetComponentInChildren<ParticleSystem>().transform.parent.gameObject.SetActive(false);                

                bonusLevelButtons[i].GetComponentInChildren<Text>().text = (i + 1).ToString();
                if (!AccountManager.Instance.CurrentKid.state.unlockedBonusRaces[i])
                {
                    // If is locked, apply gray sprite and trigger for not unlocked bonus
                    bonusLevelButtons[i].transform.GetComponentInChildren<Image>().sprite = grayLockedLevelSprite;
                    Debug.Log("Setting Bonus Level");
                    // Copying i into a per-iteration local lets each lambda capture its own index
                    // instead of the shared loop variable's final value.
                    int btnId = i;
                    bonusLevelButtons[btnId].AddComponent<EventTrigger>();
                    var clickEvent = new EventTrigger.Entry();
                    clickEvent.eventID = EventTriggerType.PointerDown;
                    clickEvent.callback.RemoveAllListeners();
                    // Pressing a locked bonus race only punch-scales it through NotUnlockedRace.
                    clickEvent.callback.AddListener((eventData) => {NotUnlockedRace(bonusLevelButtons[btnId]);});
                    bonusLevelButtons[i].GetComponent<EventTrigger>().triggers.Add(clickEvent);
                }
                else
                {
                    Debug.Log("Setting Bonus Level");

                    int btnId = i;
                    bonusLevelButtons[btnId].AddComponent<EventTrigger>();
                    var clickEvent = new EventTrigger.Entry();
                    clickEvent.eventID = EventTriggerType.PointerDown;
                    clickEvent.callback.RemoveAllListeners();
                    clickEvent.callback.AddListener((eventData) => { LevelButtonPressed(bonusLevelButtons[btnId]); });
                    bonusLevelButtons[i].GetComponent<EventTrigger>().triggers.Add(clickEvent);
                }
                        
            }
        }
        else
        {
            // States for standar tack
            if (TrackGameManager.Instance._competitionMode)
            {
                // currentLevel is the higher of the last unlocked and last played level, so a
                // level counts as reached if either value reaches it.
                currentLevel = Mathf.Max(AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel, AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel);
                levelCount = TrackGameManager.Instance.LAST_COMPETITION_INDEX;
            }
            else
            {
                currentLevel = Mathf.Max(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel, AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel);
                levelCount = TrackGameManager.Instance.LAST_LEVEL_INDEX;               
            }

        }
        if (!TrackGameManager.Instance._bonusRaceUI)
        {
            // Only the first levelCount children are configured. Any further buttons keep their
            // scene defaults.
            for (int i = 0; i < levelCount; i++)
            {

                // Once a level beyond LAST_TUTORIAL_LEVEL is reached without the in-app purchase,
                // tutoLock stays true for every remaining level, because nothing in the loop
                // resets it.
                if ((i + 1) > TrackGameManager.Instance.LAST_TUTORIAL_LEVEL && !AccountManager.Instance.InApp())
                {
                    tutoLock = true;
                }

                var button = this.transform.GetChild(i).gameObject;
                // Child 1 is the same child SetAllLevelsStars treats as the stars container. It
                // gets its own trigger, so presses on it count as presses on the button.
                var lockedButton = button.transform.GetChild(1).gameObject;


                if (tutoLock)
                {
                    // Standar convertion
                    button.GetComponentInChildren<Text>().gameObject.SetActive(false);
                    button.transform.FindGrandChild("Padlock").gameObject.SetActive(true);
                    // Under tutoLock every button shows the padlock, but only levels above
                    // currentLevel get the gray locked sprite and the IAP popup trigger. Reached
                    // levels show a padlock and get no trigger.
                    if ((i + 1) > currentLevel && !AllLevelsUnlockedCheat)
                    {

#region APPLY TRIGGER

                        button.AddComponent<EventTrigger>();
                        var clickEvent = new EventTrigger.Entry();
                        clickEvent.eventID = EventTriggerType.PointerDown;
                        clickEvent.callback.RemoveAllListeners();
                        clickEvent.callback.AddListener((eventData) => { TrackGameManager.Instance.ToggleIAPPopup(true);});
                        button.GetComponent<EventTrigger>().triggers.Add(clickEvent);

                        lockedButton.AddComponent<EventTrigger>();
                        var clickEvent2 = new EventTrigger.Entry();
                        clickEvent2.eventID = EventTriggerType.PointerDown;
                        clickEvent2.callback.RemoveAllListeners();
                        clickEvent2.callback.AddListener((eventData) => { TrackGameManager.Instance.ToggleIAPPopup(true); });
                        lockedButton.GetComponent<EventTrigger>().triggers.Add(clickEvent2);
#endregion  

                        button.transform.GetComponentInChildren<Image>().sprite = grayLockedLevelSprite;
                        button.transform.FindGrandChild("Padlock").localPosition = new Vector2(0, 10);
                    }

                }
                else
                {

                    #region OLD STANDAR
                   // LevelButtonPressed and ScrollToTargetButton parse this text back into the
                   // level number, so it must stay the plain 1-based number.
                   button.GetComponentInChildren<Text>().text = (i + 1).ToString();

                    // Levels above currentLevel are grayed and get no trigger, so pressing them
                    // does nothing. AllLevelsUnlockedCheat sends every level down the playable
                    // branch.
                    if ((i + 1) > currentLevel && !AllLevelsUnlockedCheat)
                    {
                        button.transform.GetComponentInChildren<Image>().sprite = grayUnlockedLevelSprite;
                    }
                    else
                    {
                        Debug.Log("Setting Bonus Level");
                        button.AddComponent<EventTrigger>();
                        var clickEvent = new EventTrigger.Entry();
                        clickEvent.eventID = EventTriggerType.PointerDown;
                        clickEvent.callback.RemoveAllListeners();
                        clickEvent.callback.AddListener((eventData) => { LevelButtonPressed(button); });
                        button.GetComponent<EventTrigger>().triggers.Add(clickEvent);
                        if (!TrackGameManager.Instance._bonusRaceUI)
                        {
                            lockedButton.AddComponent<EventTrigger>();
                            var clickEvent2 = new EventTrigger.Entry();
                            clickEvent2.eventID = EventTriggerType.PointerDown;
                            clickEvent2.callback.RemoveAllListeners();
                            clickEvent2.callback.AddListener((eventData) => { LevelButtonPressed(button); });
                            lockedButton.GetComponent<EventTrigger>().triggers.Add(clickEvent2);
                        }
                    }
                }

                #endregion

                if (!TrackGameManager.Instance._bonusRaceUI)
                {
                    // The Coupe marker shows only for levels strictly below currentLevel. For
                    // example, with currentLevel 7, levels 1 to 6 show it.
                    if (i + 1 < currentLevel)
                    {
                        button.transform.FindGrandChild("Coupe").gameObject.SetActive(true);
                    }
                    else
                    {
                        button.transform.FindGrandChild("Coupe").gameObject.SetActive(false);
                    }
                }
            }
        }          
    }

    public void NotUnlockedRace(GameObject levelButton)
    {
        // This is feedback only: the button is punch-scaled and no state changes.
        iTween.PunchScale(levelButton, new Vector3(0.75f, 0.75f, 0.75f), 1.0f);
    }

    /// <summary>
    /// Calculates needed content height depending on percentual screen height -> to fit all 5 levels per row
    /// </summary>
    private void MakeScreenAdjustments()
    {
        if (TrackGameManager.Instance._bonusRaceUI)
            buttonsPerRow = 4;
        else
            buttonsPerRow = 5;

        // This assigns the row count, rounded up. For example, 64 children at 5 per row give (63 /
        // 5) + 1 = 13, and 0 children give 0 + 1 = 1 because integer division truncates toward
        // zero.
        this.GetComponent<GridLayoutGroup>().constraintCount = (this.transform.GetChildren().Length - 1) / buttonsPerRow + 1;
        // With 13 rows the content height becomes 500 * 13 + 150 = 6650. The parent's height is
        // set below and its width is kept.
        CONTENT_HEIGHT = 500 * this.GetComponent<GridLayoutGroup>().constraintCount + 150;

        // scrolls content size
        this.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x, CONTENT_HEIGHT);

    }

    /// <summary>
    /// Handles level selection and send car
    /// </summary>
    /// <param name="levelButton"></param>
    public void LevelButtonPressed(GameObject levelButton)
    {
        // A press while no level is selected removes the car's iTween component, which halts the
        // SpawnCar arrival tween wherever the car is.
        if (!levelSelected)
        {
            Destroy(car.GetComponent<iTween>());
        }


        if (levelSelected || !initComplete)
            return;

        levelSelected = true;

        // A bonus press is refused when currency is below 5, the 65 and 20 thresholds are not both
        // reached, and no cheat is active. The coin is punched, notEnoughCash is set, and
        // levelSelected is cleared so another press can go through.
        var lastUnlockedLevel = AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel;
        var lastUnlockedCompetitionLevel = AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel;

        // if is bonus race && has coins it's fine to make the car to go for it
        if (TrackGameManager.Instance._bonusRaceUI && AccountManager.Instance.CurrentKid.state.currency < 5 && (lastUnlockedLevel < 65 || lastUnlockedCompetitionLevel < 20) && !isCheater)
        {
            // go back to not letting playing
            GameObject coin = levelButton.GetComponentInChildren<ParticleSystem>().gameObject.transform.parent.gameObject;
            iTween.PunchScale(coin, new Vector3(1.0f, 1.0f, 1.0f), 0.5f);
            SoundManager.Instance.PlaySound(wrong);
            notEnoughCash = true;
            levelSelected = false;

            return;
        }

        SoundManager.Instance.PlaySound(clickSound);

        // This is the 1-based level number read from the label set in InitLevelSelect. int.Parse
        // throws if the label is not numeric.
        int targetLevelIndex = int.Parse(levelButton.GetComponentInChildren<Text>().text);
        ScrollToTargetButton(levelButton);
        //Instantiate an On button sprite on the oject level
        var onLevelButton = Instantiate(ButtonOnPrefab, levelButton.transform.Find("BtnSelectLevelOff").position, Quaternion.identity, levelButton.transform);
        // The On copy created above at the Off child's position moves to sibling index 1 and takes
        // the Off child's label. The Off child is deactivated below.
        onLevelButton.transform.SetSiblingIndex(1);
        onLevelButton.GetComponentInChildren<Text>().text = levelButton.transform.Find("BtnSelectLevelOff").GetComponentInChildren<Text>().text;

        // These are the same conditions as the refusal check, but with enough currency. 5 is
        // deducted, saved immediately and shown in the HUD.
        if ((lastUnlockedLevel < 65 || lastUnlockedCompetitionLevel < 20) && AccountManager.Instance.CurrentKid.state.currency >= 5 && TrackGameManager.Instance._bonusRaceUI && !isCheater)
        {
            // ensure cash is not set to negative for cheaters
            if(!isCheater)
                AccountManager.Instance.CurrentKid.state.currency -= 5;
            AccountManager.Instance.SaveUserData();
            TrackGameManager.Instance.currency.text = AccountManager.Instance.CurrentKid.state.currency.ToString();
            levelButton.GetComponentInChildren<ParticleSystem>().Play();
            SoundManager.Instance.PlaySound(buyRaceSound);
        }
        levelButton.transform.Find("BtnSelectLevelOff").gameObject.SetActive(false);
        
        this.transform.parent.gameObject.AddComponent<EventTrigger>();
        if (!TrackGameManager.Instance._bonusRaceUI)
        {
         
            // Coupe visibility is copied from the Off child just deactivated. Its child still
            // reports its own activeSelf flag.
            onLevelButton.transform.Find("Coupe").gameObject.SetActive(levelButton.transform.Find("BtnSelectLevelOff").transform.Find("Coupe").gameObject.activeSelf);
            car.targetButton = levelButton;
            Debug.Log(car.parkedLevel + " Car Parked Level");
            // No start sound plays when the pressed level is where the car is already parked.
            if (targetLevelIndex != car.parkedLevel)
            {
                SoundManager.Instance.PlaySound(car.startSound);
            }          
            // The car drives directly only when the target is on its row and not behind it. With 5
            // per row and the car parked at 7, pressing 9 gives rows 1 and 1 with 9 >= 7, so it
            // drives over. Pressing 6 (row 1, but 6 < 7) or 11 (row 2) makes it exit right and
            // re-enter on the target row.
            if (((car.parkedLevel - 1) / buttonsPerRow) == ((targetLevelIndex - 1) / buttonsPerRow) && targetLevelIndex >= car.parkedLevel)
            {
                car.GoDirectlyToButton();
            }
            else
            {
                car.ExitScreen();
            }
        }
        else
        {
            car.targetButton = levelButton;
            // Bonus races skip the car drive: LoadBonus waits 1.5 s, then asks the car to start
            // the race.
            StartCoroutine("LoadBonus");
        }
    }

    IEnumerator LoadBonus()
    {
        yield return Yielders.Get(1.5f);
        car.StartBonusRace();
    }

    /// <summary>
    /// Scrolls scrollview until the next unlocked level in sight
    /// </summary>
    /// <param name="levelButton"></param>
    private void ScrollToTargetButton(GameObject levelButton)
    {
        var levelNumber = int.Parse(levelButton.GetComponentInChildren<Text>().text);
        var row = (levelNumber - 1) / buttonsPerRow;

        // Row 0 maps to the top (1.0) and the last row to the bottom (0.0). For example, with 13
        // rows, row 6 gives 1 - 6 * (1 / 12) = 0.5.
        scrollview.verticalNormalizedPosition = 1.0f - ((row) * (1.0f / (GetComponent<GridLayoutGroup>().constraintCount - 1)));
    }
    private void SetAllLevelsStars()
    {
        // For each level check if has a star
        int maximumLevelIndex = 0;
        // Bonus grids have no stars.
        if (TrackGameManager.Instance._bonusRaceUI)
            return;

        // Star painting covers the first 20 competition children or the first 64 track children.
        if (TrackGameManager.Instance._competitionMode)
            maximumLevelIndex = 20;
        else
            maximumLevelIndex = 64;

        for (int i = 0; i < maximumLevelIndex; i++)
        {
            var levelContainer = transform.GetChild(i);

            var starsContainerTransform = levelContainer.GetChild(1);
            var levelStarCount = GetNumberOfStars(i);
            // Activate all stars game objects that user has won
            for (int j = 0; j < levelStarCount; j++)
            {
                // Only earned stars switch to starSprites[1]. Unearned ones keep the sprite they
                // already have.
                starsContainerTransform.GetChild(j).GetComponent<Image>().sprite = starSprites[1];

            }
        }
    }
    private int GetNumberOfStars(int levelID)
    {
        int numberOfStars = 0;
        // Entries 1 to 3 of the level's flag array are checked in order, and counting stops at the
        // first false, so flags true, false, true give 1 star. Entry 0 is never read.
        for (int i = 1; i < 4; i++)
        {
            if (TrackGameManager.Instance._competitionMode)
            {
                if (!AccountManager.Instance.CurrentKid.state.competitionCompletionStars[levelID][i])
                    break;
                else
                    numberOfStars = i;
            }
            else
            {
                if (!AccountManager.Instance.CurrentKid.state.levelsCompletionStars[levelID][i])
                    break;
                else
                    numberOfStars = i;
            }

        }
        return numberOfStars;
    }

    public void UnlockBonusRacesCheat()
    {
    }
}
