/*
 * Runs the garage scene: at start it restores the kid's unlocked cars and saved car, then lets the
 * player pick, buy and paint cars before leaving for the track or main menu. Model name, RGB
 * color, currency and unlock flags live in AccountManager.Instance.CurrentKid.state, and most
 * changes end in SaveUserProgress. Timed coroutines spread out the buying, painting, unlocking and
 * car swaps.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#endregion

public class GarageManager : MonoBehaviour
{
    [Header("UI")] public ScrollRect selectCarScrollRect;
    public GameObject coinCounter;
    public Text currencyText;
    public AudioClip clickSound;
    public AudioClip cantBuyCarSound;
    public GameObject leftArrow;
    public GameObject rightArrow;

    [Header("Car")] public GameObject carContainer;
    public GameObject currentCar;
    public GameObject dafaultCar;
    public AudioClip buyCarSound;
    public AudioClip carLeaving;
    public AudioClip carLandingSound;
    private Color carColor;

    [Header("Garage Door")] public Animator garageDoorAnimator;
    public AudioClip garageDoorSound;

    [Header("Paint Canon")] public Animator paintCannonAnimator;
    public Image cannonPipe;
    public Sprite paintOff;
    public Sprite paintOn;
    public AudioClip spraySound;
    public List<GameObject> allCars = new List<GameObject>();
    /// <summary>
    /// Holds the car that DestroyCar removes after the exit move, so currentCar can be replaced
    /// before the old car is gone; it holds one car at a time.
    /// </summary>
    private GameObject carToDestroy;

    private Vector3 carStartPosition = new Vector3(5f, 0f, 0f);
    public List<ParticleSystem> paintFumes = new List<ParticleSystem>();
    public List<PaintController> paintControllers = new List<PaintController>();

    private void Start()
    {
        currencyText.text = AccountManager.Instance.CurrentKid.state.currency.ToString();

        LoadPreviouslyBoughtCars();
        LoadSavedCar();
    }

    public void SetPaintColor()
    {
        // Takes the PaintController from the object the EventSystem reports as selected, so this
        // only works when called from a click on such an object.
        PaintController controller = EventSystem.current.currentSelectedGameObject.GetComponent<PaintController>();

        // Every swatch is switched off before the chosen one is switched on, leaving exactly one
        // halo showing.
        for (int i = 0; i < paintControllers.Count; i++) paintControllers[i].Switch(false, paintOff);
        controller.Switch(true, paintOn);

        StartCoroutine(PaintCar(controller.color));
    }

    // Painting Garage UI
    public void PaintOnClick()
    {
        GoogleAnalyticsSingleton.Instance.LogEvent("Player Action", "Painting Car", string.Empty);
        StartCoroutine(PaintCar(cannonPipe.color));
    }

    /// <summary>
    /// The Paint trigger starts the cannon. About 0.3 s later the fumes and spray sound start, 0.5
    /// s after that the car takes the color, and after another 0.5 s the cannon stops, so the color
    /// is saved roughly 1.3 s after the call.
    /// </summary>
    private IEnumerator PaintCar(Color paintColor)
    {
        for (int i = 0; i < paintFumes.Count; i++)
        {
            // MainModule is a struct, but its property setters write straight to the particle
            // system, so nothing needs assigning back.
            ParticleSystem.MainModule fumesMain = paintFumes[i].main;
            fumesMain.startColor = paintColor;
        }

        
        cannonPipe.color = paintColor;
        paintCannonAnimator.speed = 1f;
        paintCannonAnimator.SetTrigger("Paint");

        yield return Yielders.Get(0.3f);

        for (int i = 0; i < paintFumes.Count; i++) paintFumes[i].Play();

        SoundManager.Instance.PlaySound(spraySound);

        yield return Yielders.Get(0.5f);

        currentCar.GetComponent<CustomizableCarParts>().PaintCar(paintColor);

        yield return Yielders.Get(0.5f);

        paintCannonAnimator.SetTrigger("StopPaint");

        carColor = paintColor;
        SaveCurrentCarColor(carColor);
    }

    // Painting With Drag
    public void PaintNoAnime()
    {
        StartCoroutine(PaintCarNoAnim(cannonPipe.color));
    }

    /// <summary>
    /// Same as PaintCar but without the Paint trigger or the first wait: the car changes after 0.5
    /// s and the color is saved after about 1 s.
    /// </summary>
    private IEnumerator PaintCarNoAnim(Color paintColor)
    {
        GoogleAnalyticsSingleton.Instance.LogEvent("Player Action", "Painting car dragging canon", string.Empty);

        for (int i = 0; i < paintFumes.Count; i++)
        {
            ParticleSystem.MainModule fumesMain = paintFumes[i].main;
            fumesMain.startColor = paintColor;
        }

        cannonPipe.color = paintColor;

        SoundManager.Instance.PlaySound(spraySound);

        for (int i = 0; i < paintFumes.Count; i++) paintFumes[i].Play();

        yield return Yielders.Get(0.5f);

        currentCar.GetComponent<CustomizableCarParts>().PaintCar(paintColor);

        yield return Yielders.Get(0.5f);

        paintCannonAnimator.SetTrigger("StopPaint");

        carColor = paintColor;
        SaveCurrentCarColor(carColor);
    }

    /// <summary>
    /// Replaces the shown car with a new instance of carPrefab and stores its model name and
    /// default body color. With a UI object selected, a locked car goes to UnlockCar instead, and
    /// an unlocked one makes the old car drive out first. With nothing selected, as at start, the
    /// old car is destroyed at once and the new one is shown immediately.
    /// </summary>
    public void SelectCar(GameObject carPrefab)
    {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            UnlockableCarState uncState = EventSystem.current.currentSelectedGameObject
                .GetComponentInParent<UnlockableCarState>();

            if (uncState.isUnlocked) // if the car is unlocked 
            {
                SoundManager.Instance.PlaySound(clickSound);

                for (int i = 0; i < allCars.Count; i++)
                {
                    // Only the list entry named like the clicked object gets its fourth child
                    // turned on; every other entry's is turned off.
                    if (allCars[i].name == EventSystem.current.currentSelectedGameObject.name)
                        allCars[i].transform.GetChild(3).gameObject.SetActive(true);
                    else
                        allCars[i].transform.GetChild(3).gameObject.SetActive(false);
                }

                // StartCoroutine runs CarExitAndDestroys up to its first yield right now, so
                // CarExit captures the old car in carToDestroy before currentCar is reassigned
                // below.
                if (currentCar != null)
                    StartCoroutine("CarExitAndDestroys");

                currentCar = Instantiate(carPrefab, carContainer.transform);
                // Stays inactive; CarExitAndDestroys activates it once the old car has left.
                currentCar.SetActive(false);

                currentCar.transform.localPosition = carStartPosition;
                currentCar.transform.eulerAngles = Vector3.zero;

                currentCar.transform.GetChild(0).transform.GetComponentInChildren<CarButton>().enabled = false;

                // Unity appends "(Clone)", seven characters, to instance names, so "Truck(Clone)"
                // is stored as "Truck", the name LoadSavedCar later loads from Resources under
                // "Cars/".
                AccountManager.Instance.CurrentKid.state.savedCarModel =
                    currentCar.name.Substring(0, currentCar.name.Length - 7);

                // A fresh instance carries the prefab's color, so selecting a car resets the saved
                // color to that car's default.
                Color carColor = currentCar.GetComponent<CustomizableCarParts>()
                    .carBody[0].GetComponent<SpriteRenderer>().color;

                SaveCurrentCarColor(carColor);

                uncState.transform.GetChild(3).gameObject.SetActive(true);
            }
            else // car locked
            {
                UnlockCar(uncState);
            }
        }
        else // if no spawncars yet
        {
            if (currentCar != null)
                Destroy(currentCar);

            currentCar = Instantiate(carPrefab, carContainer.transform);

            currentCar.transform.localPosition = carStartPosition;
            currentCar.transform.eulerAngles = Vector3.zero;

            currentCar.transform.GetChild(0).transform.GetComponentInChildren<CarButton>().enabled = false;

            AccountManager.Instance.CurrentKid.state.savedCarModel =
                currentCar.name.Substring(0, currentCar.name.Length - 7);

            Color carColor = currentCar.GetComponent<CustomizableCarParts>().carBody[0].GetComponent<SpriteRenderer>()
                .color;

            SaveCurrentCarColor(carColor);

            for (int i = 0; i < allCars.Count; i++)
                if (allCars[i].name == currentCar.name.Substring(0, currentCar.name.Length - 7))
                    allCars[i].transform.GetChild(3).gameObject.SetActive(true);
                else
                    allCars[i].transform.GetChild(3).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stores only red, green and blue; LoadSavedCar rebuilds the color with new Color(r, g, b), so
    /// alpha comes back as 1.
    /// </summary>
    private void SaveCurrentCarColor(Color currentCarColor)
    {
        AccountManager.Instance.CurrentKid.state.colorR = currentCarColor.r;
        AccountManager.Instance.CurrentKid.state.colorG = currentCarColor.g;
        AccountManager.Instance.CurrentKid.state.colorB = currentCarColor.b;
        SaveUserProgress();
    }

    private void UnlockCar(UnlockableCarState unlockableCar)
    {
        // A price equal to the balance is affordable; for example, 50 coins buys a car priced 50
        // and leaves 0.
        if (unlockableCar.carPrice <= (AccountManager.Instance.CurrentKid.state.currency))
        {
            EventSystem.current.currentSelectedGameObject.GetComponentInParent<Button>().enabled = true;
            GoogleAnalyticsSingleton.Instance.LogEvent("Player Action",
                "Buying Car : " + unlockableCar.gameObject.name, string.Empty);

            SoundManager.Instance.PlaySound(buyCarSound);

            unlockableCar.isUnlocked = true;

            iTween.ShakePosition(unlockableCar.priceCoin, new Vector3(1f, 0f, 0f), 1.0f);
            unlockableCar.coinFountain.Play();

            // Both run side by side: SpendCurrency counts the balance down while UnlockCoroutine
            // fades the price tag and records the unlock.
            StartCoroutine(SpendCurrency(unlockableCar.carPrice));
            StartCoroutine(UnlockCoroutine(unlockableCar));
        }
        else
        {
            //not enough currency
            iTween.PunchScale(unlockableCar.priceTab, new Vector3(0.5f, 0.5f, 0.5f), 0.5f);
            unlockableCar.animator.SetTrigger("NotEnoughMoney");
            iTween.PunchScale(coinCounter, new Vector3(0.5f, 0.5f, 0.5f), 0.5f);

            SoundManager.Instance.PlaySound(cantBuyCarSound);
        }
    }

    /// <summary>
    /// Applies saved unlock flags to the car buttons, and allCars must not be empty. Flags are read
    /// by list position here but written by carIndex in UnlockCoroutine, so the list order must
    /// match each car's carIndex.
    /// </summary>
    private void LoadPreviouslyBoughtCars()
    {
        allCars[0].GetComponent<UnlockableCarState>().uiLock.SetActive(false);

        for (int i = 0; i < allCars.Count; i++)
        {
            // Grows a short saved array, keeping old values and leaving new slots false. For
            // example, 10 saved flags and 13 cars give 13 slots, the last three false. The lengths
            // match after that, so this runs once at most.
            if (AccountManager.Instance.CurrentKid.state.unlockedCars.Length < allCars.Count)
            {
                bool[] oldInventory = AccountManager.Instance.CurrentKid.state.unlockedCars;

                AccountManager.Instance.CurrentKid.state.unlockedCars = new bool[allCars.Count];


                for (int j = 0; j < oldInventory.Length; j++)
                    AccountManager.Instance.CurrentKid.state.unlockedCars[j] = oldInventory[j];
            }

            if (AccountManager.Instance.CurrentKid.state.unlockedCars[i])
            {
                allCars[i].GetComponent<UnlockableCarState>().isUnlocked = true;

                allCars[i].transform.GetChild(0).gameObject.SetActive(false);

                allCars[i].GetComponent<Button>().enabled = true;
            }
            else
            {
                // Starts CarUIBlock at normalized time 1, showing its final pose at once.
                allCars[i].GetComponentInChildren<Animator>().Play("CarUIBlock", 0, 1f);
            }
        }
    }

    private void LoadSavedCar()
    {
        // The color is read into locals first because SelectCar below overwrites the stored color
        // with the prefab's default.
        string modelToLoad = AccountManager.Instance.CurrentKid.state.savedCarModel;

        float r = AccountManager.Instance.CurrentKid.state.colorR;
        float g = AccountManager.Instance.CurrentKid.state.colorG;
        float b = AccountManager.Instance.CurrentKid.state.colorB;

        Color carBaseColor = new Color(r, g, b);

        // An empty model name means nothing was saved, so the default car is shown without
        // repainting.
        if (AccountManager.Instance.CurrentKid.state.savedCarModel == string.Empty)
        {
            //start car
            SelectCar(dafaultCar);
        }
        else
        {
            // load good car
            SelectCar(Resources.Load("Cars/" + modelToLoad) as GameObject);

            currentCar.GetComponent<CustomizableCarParts>().PaintCar(carBaseColor);
        }
    }

    /// <summary>
    /// Removes one coin per step with a 0.01 s wait, so a price of 50 takes at least about half a
    /// second. The balance is saved only after the last coin, and a price of zero or less just
    /// saves.
    /// </summary>
    private IEnumerator SpendCurrency(int price)
    {
        for (int i = 0; i < price; i++)
        {
            AccountManager.Instance.CurrentKid.state.currency -= 1;
            currencyText.text = AccountManager.Instance.CurrentKid.state.currency.ToString();

            yield return Yielders.Get(0.01f);
        }

        AccountManager.Instance.SaveUserData();
    }

    /// <summary>
    /// After 0.75 s, fades tag, coin and text by 0.1 alpha per step, about ten steps from 1 to 0.
    /// Only then is the flag stored at carIndex and saved, and SelectCar runs, reading the
    /// EventSystem selection again.
    /// </summary>
    private IEnumerator UnlockCoroutine(UnlockableCarState unlockableCar)
    {
        yield return Yielders.Get(0.75f);

        unlockableCar.animator.SetTrigger("UnlockCar");

        float imageAlpha = 1f;


        while (unlockableCar.priceTab.GetComponent<Image>().color.a > 0.0f)
        {
            imageAlpha -= 0.1f;
            unlockableCar.priceTab.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, imageAlpha);
            unlockableCar.priceCoin.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, imageAlpha);
            unlockableCar.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, imageAlpha);

            yield return Yielders.Get(0.01f);
        }

        unlockableCar.priceTab.SetActive(false);

        AccountManager.Instance.CurrentKid.state.unlockedCars[unlockableCar.carIndex] = true;

        SaveUserProgress();

        unlockableCar.gameObject.GetComponent<Button>().enabled = true;

        SelectCar(unlockableCar.carPrefab);
    }

    #region Garage Scene

    /// <summary>
    /// Saves the shown body color before the car drives out and the scene changes.
    /// </summary>
    public void OpenGarageDoorAndSaveCar()
    {
        Color carColor =
            currentCar.GetComponent<CustomizableCarParts>().carBody[0].GetComponent<SpriteRenderer>().color;

        SaveCurrentCarColor(carColor);

        StartCoroutine("CarExitGarage");
    }

    /// <summary>
    /// Moves the car to local x 35 over 1.5 s and opens the door. When the move ends, iTween calls
    /// DestroyCar by name on this GameObject. The animation state depends on whether the name
    /// contains V5 or V12.
    /// </summary>
    private void CarExit()
    {
        carToDestroy = currentCar;

        iTween.MoveTo(currentCar,
            iTween.Hash("x", 35, "y", 0, "z", 0, "time", 1.5f, "isLocal", true, "easetype", "easeInSine",
                "oncomplete", "DestroyCar", "oncompletetarget", gameObject));


        currentCar.GetComponent<CustomizableCarParts>().SetGarageSizeSmoke();

        if (currentCar.name.Contains("V5"))
            currentCar.GetComponent<Animator>().Play("CarPersonalizeV5Start");
        else if (currentCar.name.Contains("V12"))
            currentCar.GetComponent<Animator>().Play("CarPersonalizeV12Start");
        else
            currentCar.GetComponent<Animator>().Play("CarPersonalizeStart");

        garageDoorAnimator.SetTrigger("OpenDoor");
        SoundManager.Instance.PlaySound(garageDoorSound);
    }

    /// <summary>
    /// Public because iTween reaches it through its oncomplete method name.
    /// </summary>
    public void DestroyCar()
    {
        Destroy(carToDestroy);
    }

    private IEnumerator CarExitAndDestroys()
    {
        // Car buttons stay non-interactable for about 2.5 s, so no second selection starts while
        // carToDestroy still holds the leaving car.
        for (int i = 0; i < allCars.Count; i++) allCars[i].GetComponent<Button>().interactable = false;

        CarExit();

        yield return Yielders.Get(2.0f);

        garageDoorAnimator.Play("DoorClosed");
        currentCar.SetActive(true);

        // The parent is carContainer; it starts at 140 and shrinks to 100 over 0.5 s, and the 0.52
        // s wait lets that finish before the buttons return.
        currentCar.transform.parent.transform.localScale = new Vector3(140, 140, 0);
        iTween.ScaleTo(currentCar.transform.parent.gameObject,
            iTween.Hash("scale", new Vector3(100, 100, 0), "time", 0.5f, "easetype", "easeInExpo"));

        yield return Yielders.Get(0.52f);

        for (int i = 0; i < allCars.Count; i++) allCars[i].GetComponent<Button>().interactable = true;

        SoundManager.Instance.PlaySound(carLandingSound);
    }

    private IEnumerator CarExitGarage()
    {
        CarExit();

        // Waits past the 1.5 s exit move before the scene load.
        yield return Yielders.Get(2.5f);

        AccountManager.Instance.isBonusLevelUI = false;
        AccountManager.Instance.SaveUserData();
        SceneManager.LoadScene("TrackGame");
    }

    #endregion Garage Scene

    #region Scroll Bar Button

    /// <summary>
    /// Shifts the list content's world x by value; nothing here clamps it to the scroll bounds.
    /// </summary>
    public void MoveScrollBarRight(float value)
    {
        Vector3 offSet = selectCarScrollRect.content.transform.position;

        offSet.x += value;

        selectCarScrollRect.content.transform.position = offSet;
    }

    public void MoveScrollBarLeft(float value)
    {
        Vector3 offSet = selectCarScrollRect.content.transform.position;

        offSet.x -= value;

        selectCarScrollRect.content.transform.position = offSet;
    }

    #endregion

    public void GoToMainMenu()
    {
        Color carColor = currentCar.GetComponent<CustomizableCarParts>().carBody[0].GetComponent<SpriteRenderer>()
            .color;

        SaveCurrentCarColor(carColor);
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Forces a user update and flags the kid's state as changed before saving locally, then starts
    /// a ChainAndFetch request chain with no callback.
    /// </summary>
    private void SaveUserProgress()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}
