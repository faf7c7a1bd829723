// The garage scene: car list, paint buttons, the paint cannon and the exits; car prefabs under "Cars/<model>".
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Menu
{
    public class GarageTests
    {
        /// <summary>
        /// Order matters: index i is the entry's carIndex, unlock slot and price 4 * i, so CarV5 is
        /// free and unlocked, CarV12 costs 4 and CarTruck 8.
        /// </summary>
        static readonly string[] Models = { "CarV5", "CarV12", "CarTruck" };
        /// <summary>
        /// The drag test presses here, and the press has to land on the cannon's BoxCollider2D
        /// placed at world (0, -3, 0) under the main camera.
        /// </summary>
        static readonly Vector3 CannonOnScreen = new Vector3(960, 216, 0);
        /// <summary>
        /// Read through the account manager on every use, so values set after Game.Launch land on
        /// whichever kid is current at that moment.
        /// </summary>
        static KidState State => AccountManager.Instance.CurrentKid.state;

        /// <summary>
        /// Places the new component at local (x, y) under its parent; Click later presses at its
        /// world position, so entries need distinct spots.
        /// </summary>
        static T Ui<T>(string name, Transform parent, float x, float y) where T : Component
        {
            var c = Scenes.Add<T>(name, parent);
            c.transform.localPosition = new Vector3(x, y, 0);
            return c;
        }

        /// <summary>
        /// Each car has one body SpriteRenderer as carBody[0], which Body reads for the paint, and
        /// is registered under "Cars/&lt;model&gt;", the name the garage loads it by.
        /// </summary>
        static GameObject CarPrefab(string model)
        {
            var car = new GameObject(model);
            var parts = car.AddComponent<CustomizableCarParts>();
            car.AddComponent<Animator>();
            new GameObject("CarButton").AddComponent<CarButton>().transform.SetParent(car.transform);
            var body = new GameObject("Body");
            body.AddComponent<SpriteRenderer>();
            body.transform.SetParent(car.transform);
            parts.carBody.Add(body);
            Host.RegisterResource("Cars/" + model, car);
            return car;
        }

        static GarageManager OpenGarage()
        {
            // Prefabs are built before the scene callback so every entry and the default car share
            // the same instances.
            var prefabs = System.Array.ConvertAll(Models, CarPrefab);
            Host.RegisterScene("Garage", () =>
            {
                Host.CreateMainCamera();
                Scenes.Add<EventSystem>("EventSystem");
                var canvas = Scenes.Add<Canvas>("Canvas").transform;
                var g = Scenes.Add<GarageManager>("GarageManager");
                g.coinCounter = (g.currencyText = Scenes.Add<Text>("Coins", canvas)).gameObject;
                g.carContainer = Scenes.Obj("CarContainer");
                g.dafaultCar = prefabs[0];
                g.garageDoorAnimator = Scenes.Add<Animator>("GarageDoor");
                (g.cannonPipe = Scenes.Add<Image>("CannonPipe")).color = Color.green;
                // The pipe above is green, and the drag test expects the car body to end in that
                // color.
                g.paintFumes.Add(Scenes.Add<ParticleSystem>("Fumes"));
                g.selectCarScrollRect = Ui<ScrollRect>("CarScroll", canvas, 0, -400);
                ((RectTransform)g.selectCarScrollRect.transform).sizeDelta = new Vector2(1000, 100);
                // In a 1000-wide viewport, content 1600 wide with its left-edge pivot at -500
                // starts flush left with 600 to scroll, matching the hidden left arrow the first
                // test checks.
                var content = g.selectCarScrollRect.content = (RectTransform)Scenes.Obj("Content", g.selectCarScrollRect.transform).transform;
                (content.sizeDelta, content.pivot, content.localPosition) = (new Vector2(1600, 100), new Vector2(0, 0.5f), new Vector3(-500, 0, 0));
                g.leftArrow = Ui<SelectCarScrollButton>("LeftArrow", canvas, -500, -400).gameObject;
                g.rightArrow = Ui<SelectCarScrollButton>("RightArrow", canvas, 500, -400).gameObject;
                for (int i = 0; i < Models.Length; i++)
                {
                    var entry = Ui<Button>(Models[i], canvas, 200 + 200 * i, 100);
                    var state = entry.gameObject.AddComponent<UnlockableCarState>();
                    entry.gameObject.AddComponent<Animator>();
                    // Children go Lock, PriceTab, PriceCoin, Selected, so Entry(i, 0) is the lock
                    // and Entry(i, 3) the hidden selection mark.
                    state.uiLock = Scenes.Obj("Lock", entry.transform);
                    state.priceTab = Scenes.Add<Image>("PriceTab", entry.transform).gameObject;
                    state.priceCoin = Scenes.Add<Image>("PriceCoin", entry.transform).gameObject;
                    state.coinFountain = state.priceCoin.AddComponent<ParticleSystem>();
                    state.text = Scenes.Add<Text>("Price", state.priceTab.transform).gameObject;
                    // Below, prices come out 0, 4 and 8 and only the first car starts unlocked;
                    // the purchase theory buys CarTruck with 8 coins and fails with 7.
                    Scenes.Obj("Selected", entry.transform, false);
                    (state.carIndex, state.carPrice, state.carPrefab, state.isUnlocked) = (i, 4 * i, prefabs[i], i == 0);
                    // The listener reads state.carPrefab at click time, through the per-iteration
                    // state it captures.
                    entry.onClick.AddListener(() => g.SelectCar(state.carPrefab));
                    g.allCars.Add(entry.gameObject);
                }
                var paint = Ui<Button>("PaintRed", canvas, 200, 300);
                var pc = paint.gameObject.AddComponent<PaintController>();
                (pc.color, pc.halo, pc.paintSprite) = (Color.red, Scenes.Obj("Halo", paint.transform, false), Scenes.Add<Image>("Sprite", paint.transform));
                paint.onClick.AddListener(g.SetPaintColor);
                g.paintControllers.Add(pc);
                Ui<Button>("Door", canvas, 1500, 900).onClick.AddListener(g.OpenGarageDoorAndSaveCar);
                Ui<Button>("Back", canvas, 100, 900).onClick.AddListener(g.GoToMainMenu);
                var cannon = new GameObject("Cannon").AddComponent<GarageCanonGrabber>();
                cannon.transform.position = new Vector3(0, -3, 0);
                cannon.gameObject.AddComponent<BoxCollider2D>();
                g.paintCannonAnimator = cannon.animator = cannon.gameObject.AddComponent<Animator>();
                cannon.garageManagerRef = g;
            });
            // Leaving the garage needs these scenes registered; each holds only a camera.
            foreach (string s in new[] { "TrackGame", "MainMenu" }) Host.RegisterScene(s, () => Host.CreateMainCamera());
            Host.LoadScene("Garage");
            Host.Step();
            return Object.FindObjectOfType<GarageManager>();
        }

        static Color Body(GarageManager g) => g.currentCar.GetComponent<CustomizableCarParts>().carBody[0].GetComponent<SpriteRenderer>().color;
        static GameObject Entry(int i, int child) => GameObject.Find(Models[i]).transform.GetChild(child).gameObject;

        [Fact]
        public void GarageLoadsThePaintedSavedCarSelectsPaintsAndLeavesForTheTrack()
        {
            Game.Launch();
            (State.currency, State.savedCarModel, State.colorR, State.colorG, State.colorB) = (7, "CarV12", 0, 0, 1);
            // The tuple above stores the paint as float components, expected back as Color.blue;
            // index 1 is CarV12, so its lock must hide while CarTruck's stays shown.
            State.unlockedCars[1] = true;
            var g = OpenGarage();

            Assert.Equal("7", g.currencyText.text);
            Assert.False(Entry(1, 0).activeSelf);
            Assert.True(Entry(2, 0).activeSelf);
            Assert.Equal("CarV12(Clone)", g.currentCar.name);
            Assert.Equal(Color.blue, Body(g));
            Assert.True(Entry(1, 3).activeSelf);
            Assert.False(g.leftArrow.activeSelf);

            // Selecting a car saves its model at once and moves the selection mark from CarV12 to
            // CarV5.
            MenuTests.Click("CarV5");
            Assert.Equal("CarV5", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal("CarV5", State.savedCarModel);
            Assert.True(Entry(0, 3).activeSelf);
            Assert.False(Entry(1, 3).activeSelf);

            MenuTests.Click("PaintRed");
            // Frames run 1.5 seconds before the red paint is checked on the body and in the stored
            // components.
            Host.Run(1.5f);
            Assert.Equal(Color.red, Body(g));
            Assert.Equal((1f, 0f, 0f), (State.colorR, State.colorG, State.colorB));

            MenuTests.Click("Door");
            Host.Run(2.6f);
            Assert.Equal("TrackGame", MenuTests.Active);
            // Saved user data is kept as XML text in PlayerPrefs under PREFS_KEY, so fields are
            // matched as tags.
            Assert.Contains("<savedCarModel>CarV5</savedCarModel>", PlayerPrefs.GetString(AccountManager.PREFS_KEY));
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(8, true)]
        [InlineData(7, false)]
        public void ALockedCarIsBoughtCoinByCoinOnlyWhenTheCoinsSuffice(int coins, bool bought)
        {
            Game.Launch();
            State.currency = coins;
            var g = OpenGarage();

            MenuTests.Click("CarTruck");
            // With 8 coins the first coin is already taken within the click's two frames (8 to 7);
            // with 7 nothing is taken.
            Assert.Equal(bought ? coins - 1 : coins, State.currency);
            Host.Run(3f);
            // After 3 seconds a purchase has drained all 8 coins to 0, unlocked slot 2 and saved
            // CarTruck; a failed one keeps coins and CarV5 and fires NotEnoughMoney.
            Assert.Equal(bought ? 0 : coins, State.currency);
            Assert.Equal(bought, State.unlockedCars[2]);
            Assert.Equal(bought ? "CarTruck" : "CarV5", State.savedCarModel);
            Assert.Equal(!bought, GameObject.Find("CarTruck").GetComponent<Animator>().Triggers.Contains("NotEnoughMoney"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void DraggingTheCannonPaintsTheCarAndBackSavesItForTheMainMenu()
        {
            Game.Launch();
            var g = OpenGarage();

            // Press on the cannon, hold for a frame, drag 200 pixels right for 1.2 seconds, then
            // release and step once.
            Host.SetMouse(CannonOnScreen, true);
            Host.Step();
            Host.SetMouse(CannonOnScreen + new Vector3(200, 0, 0), true);
            Host.Run(1.2f);
            Host.SetMouse(CannonOnScreen, false);
            Host.Step();
            Assert.Equal(Color.green, Body(g));

            MenuTests.Click("Back");
            Assert.Equal("MainMenu", MenuTests.Active);
            // Back saves at once: the green paint reads back as colorG 1 and colorR 0 in the
            // stored XML.
            Assert.Contains("<colorG>1</colorG>", PlayerPrefs.GetString(AccountManager.PREFS_KEY));
            Assert.Contains("<colorR>0</colorR>", PlayerPrefs.GetString(AccountManager.PREFS_KEY));
        }
    }
}
