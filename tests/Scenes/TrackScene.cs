// The TrackGame scene (and CompetitionGame) as Unity loads it: the manager with every object it is wired to, the car, tile and arrow prefabs, and level prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;

/// <summary>
/// Builds the track scenes in code. Build registers a factory that Scene fills on each load, while
/// Level, Tile and Register make level prefabs reachable by resource path. The positions, names and
/// child orders set here are what the tests use to look objects up by name, index or world
/// position.
/// </summary>
public static class TrackScene
{
    /// <summary>
    /// Named sprites and half-second clips; the names only tell the assets apart.
    /// </summary>
    static Sprite S(string n) => Host.CreateSprite(n);
    static AudioClip A(string n) => Host.CreateClip(n, 0.5f);

    /// <summary>
    /// Converts through Camera.main, so it needs the camera that Scene creates; held sets whether
    /// the mouse button is down.
    /// </summary>
    public static void Pointer(Vector3 world, bool held) => Host.SetMouse(Camera.main.WorldToScreenPoint(world), held);

    // A finger goes down on `from`, moves to `to` and lets go there.
    public static void Drag(Vector3 from, Vector3 to)
    {
        // One frame pressed on from, half a second held on to, then 0.2 seconds after the release,
        // so each Drag takes about 0.7 seconds of game time plus one frame.
        Pointer(from, true); Host.Step();
        Pointer(to, true); Host.Run(0.5f);
        Pointer(to, false); Host.Run(0.2f);
    }

    // A world object at a position, with components.
    public static GameObject O(string name, Transform parent, Vector3 pos, params Type[] comps)
    {
        var go = Scenes.Obj(name, parent);
        go.transform.position = pos;
        foreach (var t in comps) go.AddComponent(t);
        return go;
    }

    static GameObject Box(GameObject go, float size, bool trigger = true)
    {
        // A square collider: a trigger by default, and solid where callers pass false (the HUD
        // buttons, the end button and the player).
        var c = go.AddComponent<BoxCollider2D>(); c.size = new Vector2(size, size); c.isTrigger = trigger;
        return go;
    }

    // Registers the car and the scene ("TrackGame"/"CompetitionGame"), loads it, runs a frame; `more` adds to each build.
    public static TrackGameManager Build(bool competition = false, Action<TrackGameManager> more = null)
    {
        // Each call registers the car and the scene anew with its own competition flag and more,
        // loads the scene and steps a frame, so the manager exists and has run before Instance is
        // read.
        Host.RegisterResource("Cars/CarV1", Car("CarV1"));
        string name = competition ? "CompetitionGame" : "TrackGame";
        Host.RegisterScene(name, () => Scene(competition, more));
        Host.LoadScene(name);
        Host.Step();
        return TrackGameManager.Instance;
    }

    public static void Scene(bool competition, Action<TrackGameManager> more)
    {
        Host.CreateMainCamera();
        // Adds an IAP object only when none exists yet, so a reload keeps a single FullVersionIAP.
        if (FullVersionIAP.Instance == null) Scenes.Add<FullVersionIAP>("FullVersionIAP");
        Scenes.Add<EventSystem>("EventSystem");
        var m = Scenes.Add<TrackGameManager>("TrackGameManager");
        m.gameObject.AddComponent<AudioSource>();
        // Set before the first frame, so the manager starts in the right mode.
        m._competitionMode = competition;
        var c = Scenes.Add<Canvas>("Canvas").transform;
        // A world-space canvas gives the HUD elements world positions, which Pointer turns into
        // screen points.
        c.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;

        m.levelSelectScreen = Scenes.Obj("LevelSelect", c);
        m.LevelSelectBackground = Scenes.Obj("LevelSelectBackground", c);
        m.levelSelectCarContainer = O("LevelSelectCar", c, new Vector3(-8, 0, 0), typeof(LevelSelectTrackCar));
        m.levelSelectCarContainer.SetActive(false);
        // 65 classic buttons here and 8 bonus buttons below, each screen with its own level-select
        // car.
        LevelButtons(m, m.levelSelectScreen.transform, m.levelSelectCarContainer, 65, false);
        m.bonusLevelSelectScreen = Scenes.Obj("BonusLevelSelect", c, false);
        m.levelSelectCarContainerBonus = O("LevelSelectCarBonus", m.bonusLevelSelectScreen.transform, new Vector3(-8, 0, 0), typeof(LevelSelectTrackCar));
        LevelButtons(m, m.bonusLevelSelectScreen.transform, m.levelSelectCarContainerBonus, 8, true);
        m.currency = Scenes.Add<Text>("Currency", m.bonusLevelSelectScreen.transform);

        m.IAPButton = Scenes.Obj("IAPButton", c, false);
        m.IAPPopup = Scenes.Obj("IAPPopup", c, false);
        m.IAPPrice = Scenes.Add<Text>("IAPPrice", m.IAPPopup.transform);
        m.BannerPrice = Scenes.Add<Text>("BannerPrice", c);
        m.internetErrorPopup = Scenes.Obj("InternetErrorPopup", c, false);
        m.equationMenu = Scenes.Equation(c);

        m.ScrollViewCanvas = Scenes.Obj("ScrollViewCanvas", c, false);
        m.ArrowContainerScrollRect = Scenes.Add<ScrollRect>("ArrowScroll", m.ScrollViewCanvas.transform);
        m.ArrowContainersBox = O("ArrowContainersBox", m.ArrowContainerScrollRect.transform, new Vector3(6, 3, 0));
        m.ArrowContainersBox.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        var scroll = Scenes.Obj("ScrollButtons", m.ScrollViewCanvas.transform);
        m.ScrollUpButton = O("ScrollUp", scroll.transform, new Vector3(5, -5.5f, 0), typeof(TrackScrollButton));
        m.ScrollDownButton = O("ScrollDown", scroll.transform, new Vector3(7.5f, -5.5f, 0), typeof(TrackScrollButton));
        m.KeyArrowContainer = S("KeyContainer");
        // The template container is tagged "ArrowContainer", 150 by 150, with its arrow image
        // disabled; Host.Prefab turns it into the prefab the manager copies.
        var cont = Scenes.Obj("ArrowContainer", null);
        cont.tag = "ArrowContainer";
        cont.AddComponent<Image>();
        ((RectTransform)cont.transform).sizeDelta = new Vector2(150, 150);
        var ac = cont.AddComponent<ArrowContainer>();
        ac.arrowImage = Scenes.Add<Image>("Arrow", cont.transform);
        ac.arrowImage.enabled = false;
        m.ArrowContainerPrefab = Host.Prefab(cont);

        // Direction and sprite rotation go together: left 90, right 270, up 0 and down 180
        // degrees. The loop arrow points up with isLoop set, and the key has Vector2.zero.
        m.LeftArrowPrefab = Arrow("LeftArrow", Vector2.left, 90);
        m.RightArrowPrefab = Arrow("RightArrow", Vector2.right, 270);
        m.UpArrowPrefab = Arrow("UpArrow", Vector2.up, 0);
        m.DownArrowPrefab = Arrow("DownArrow", Vector2.down, 180);
        m.LoopArrowPrefab = Arrow("LoopArrow", Vector2.up, 0, true);
        m.KeyPrefab = Arrow("Key", Vector2.zero, 0);

        m.ArrowsHUD = Scenes.Obj("ArrowsHUD", c, false);
        // The order sets each button's height at x = 3, y = 4 - 1.5 × index: Key 4, UpArrow 2.5,
        // DownArrow 1, LeftArrow -0.5, RightArrow -2, LoopArrow -3.5. Tests find the buttons by
        // these names.
        string[] buttons = { "Key", "UpArrow", "DownArrow", "LeftArrow", "RightArrow", "LoopArrow" };
        for (int i = 0; i < buttons.Length; i++)
        {
            var b = Box(O(buttons[i], m.ArrowsHUD.transform, new Vector3(3, 4 - 1.5f * i, 0), typeof(SpriteRenderer)), 1f, false);
            // The counter is a TextMesh child whose text the tests read as the number of arrows
            // left.
            b.AddComponent<ArrowButton>().counterText = O("Counter", b.transform, b.transform.position, typeof(TextMesh)).GetComponent<TextMesh>();
        }
        // The two tutorials point at the Key and UpArrow buttons.
        m.tutorialArrowButton = m.ArrowsHUD.transform.Find("Key").gameObject;
        m.tutorial2ArrowButton = m.ArrowsHUD.transform.Find("UpArrow").gameObject;
        m.tutorialHand = O("TutorialHand", c, new Vector3(0, -8, 0), typeof(Animator));
        m.tutorialHand.SetActive(false);

        m.Lives = Scenes.Obj("Lives", c, false);
        m.LivesCarCustomTransform = Scenes.Obj("LivesCar", Scenes.Obj("LivesPanel", m.Lives.transform).transform);
        m.livesLabel = Scenes.Add<Text>("LivesLabel", m.Lives.transform);
        m.levelLabel = Scenes.Add<Text>("LevelLabel", Scenes.Obj("LevelLabelPanel", c).transform);
        m.MenuButton = Scenes.Add<Button>("MenuButton", c);
        m.ResetButton = Scenes.Add<Button>("ResetButton", c);
        // A solid 1-unit collider at (0,-3), inactive at the start; the victory test taps that
        // spot once the screen is shown.
        m.EndGameButton = O("EndGameButton", c, new Vector3(0, -3, 0), typeof(EndGameButton));
        Box(m.EndGameButton, 1f, false).SetActive(false);
        m.speedGauge = Scenes.Add<Image>("SpeedGauge", Scenes.Obj("SpeedGaugePanel", c, false).transform);

        var v = Scenes.Add<VictoryScreen>("VictoryObject", c, false);
        m.VictoryObject = v.gameObject;
        v.coinCounterText = Scenes.Add<Text>("CoinCounter", v.transform);
        v.coinCounter = v.coinCounterText.transform;
        v.coinContainerGO = Scenes.Obj("Coins", v.transform);
        v.incomeGO = Scenes.Obj("Income", v.transform);
        v.coinPrefab = Host.Prefab(Scenes.Add<Image>("Coin").gameObject);
        v.flyingCoinPrefab = Host.Prefab(Scenes.Add<Image>("FlyingCoin").gameObject);
        v.canvasTransform = c;
        // All four particle fields share one ParticleSystem.
        v.coinCounterParticles = v.fireWorsPartSysL = v.fireWorsPartSysR = v.confettisPartSys = Scenes.Add<ParticleSystem>("Particles", v.transform);

        // The out argument fills playerCarContainer directly.
        m.Player = Player("Player", out m.playerCarContainer);
        m.redTeleporterPrefab = Teleporter(TeleporterColor.Red);
        m.blueTeleporterPrefab = Teleporter(TeleporterColor.Blue);
        m.greenTeleporterPrefab = Teleporter(TeleporterColor.Green);
        m.yellowTeleporterPrefab = Teleporter(TeleporterColor.Yellow);
        // One switch prefab fills both switch fields, and one gate prefab fills all four gate
        // fields.
        m.switchPrefab = m.switchGreenPrefab = Host.Prefab(Box(O("Switch", null, Vector3.zero, typeof(SpriteRenderer), typeof(Switch)), 0.3f));
        m.gateHorizPrefab = m.gatevertPrefab = m.gateGreenHorizPrefab = m.gateGreenvertPrefab = Host.Prefab(Box(O("Gate", null, Vector3.zero, typeof(Animator), typeof(Gate)), 1f));

        m.clickSound = A("Click"); m.audioStartRaceAndroid = A("StartRace"); m.carRespawn = A("Respawn");
        m.victorySound = A("Victory"); m.defeatSound = A("Defeat");
        m.yaySounds = new[] { A("Yay") }; m.ohNoSounds = new[] { A("OhNo") };
        // more runs after every default, so it can override any of them.
        more?.Invoke(m);
    }

    // The player object: the controller, its body and the container the car model goes in (child 1).
    public static GameObject Player(string name, out GameObject carContainer)
    {
        // Gravity is off so the top-down car does not fall, and its 0.4 box is solid, unlike the
        // trigger colliders on tiles and arrows.
        var p = O(name, null, Vector3.zero, typeof(Rigidbody2D), typeof(TrackCarController));
        p.GetComponent<Rigidbody2D>().gravityScale = 0;
        Box(p, 0.4f, false);
        // Shadow is child 0, which makes CarContainer child 1.
        Scenes.Obj("Shadow", p.transform);
        carContainer = Scenes.Obj("CarContainer", p.transform);
        var car = p.GetComponent<BaseCarController>();
        car.brakeTrails = new TrailRenderer[2];
        car.crashSounds = new[] { A("Crash") };
        car.breakSound = A("Break"); car.landingSound = A("Land");
        if (car is TrackCarController t) t.driftSounds = new[] { A("Drift") };
        p.SetActive(false);
        return p;
    }

    // A car model as in Resources/Cars: body (with the press button), parts, fumes (6), brake trails (7), explosion smoke.
    public static GameObject Car(string name)
    {
        // Child order: Body 0, Part1 to Part5 at 1 to 5, GroundFumes 6 (inactive), BrakeTrails 7
        // with TrailL and TrailR, and CarExplosion 8 holding Smoke.
        var car = O(name, null, Vector3.zero, typeof(Animator), typeof(AudioSource), typeof(CustomizableCarParts), typeof(CarScriptToDeativate));
        // The body's 0.5 trigger box carries CarButton; the tests' taps on the car land on it.
        var body = Box(O("Body", car.transform, Vector3.zero, typeof(SpriteRenderer)), 0.5f);
        body.AddComponent<CarButton>();
        car.GetComponent<CustomizableCarParts>().carBody.Add(body);
        for (int i = 1; i < 6; i++) Scenes.Obj("Part" + i, car.transform);
        Scenes.Obj("GroundFumes", car.transform, false);
        var trails = Scenes.Obj("BrakeTrails", car.transform);
        Scenes.Add<TrailRenderer>("TrailL", trails.transform); Scenes.Add<TrailRenderer>("TrailR", trails.transform);
        Scenes.Obj("Smoke", Scenes.Obj("CarExplosion", car.transform).transform);
        return car;
    }

    static GameObject Arrow(string name, Vector2 dir, float rot, bool loop = false)
    {
        // A 0.8 trigger box and a sprite named after the arrow.
        var a = Box(O(name, null, Vector3.zero, typeof(SpriteRenderer)), 0.8f);
        a.GetComponent<SpriteRenderer>().sprite = S(name);
        var ctrl = a.AddComponent<ArrowController>();
        ctrl.direction = dir; ctrl.rotation = rot; ctrl.isLoop = loop; ctrl.snapSound = A("Snap");
        return Host.Prefab(a);
    }

    static GameObject Teleporter(TeleporterColor color)
    {
        var t = O(color + "Teleporter", null, Vector3.zero, typeof(Animator), typeof(Teleporter));
        // A trigger circle of radius 0.3.
        t.AddComponent<CircleCollider2D>().radius = 0.3f;
        t.GetComponent<CircleCollider2D>().isTrigger = true;
        t.GetComponent<Teleporter>().warpSound = A("Warp");
        return Host.Prefab(t);
    }

    // Level select buttons: [0] BtnSelectLevelOff (image, number, Coupe, Padlock), [1] stars; the bonus ones carry a coin with particles.
    static void LevelButtons(TrackGameManager m, Transform screen, GameObject car, int count, bool bonus)
    {
        // Buttons go under Content/Levels with a grid layout; the ScrollRect sits on the screen
        // object itself.
        var content = Scenes.Obj("Content", screen);
        var ls = Scenes.Add<LevelSelection>("Levels", content.transform);
        ls.gameObject.AddComponent<GridLayoutGroup>();
        ls.scrollview = screen.gameObject.AddComponent<ScrollRect>();
        ls.car = car.GetComponent<LevelSelectTrackCar>();
        ls.grayUnlockedLevelSprite = S("GrayUnlocked"); ls.grayLockedLevelSprite = S("GrayLocked");
        ls.starSprites = new[] { S("StarOff"), S("StarOn") };
        ls.clickSound = ls.breakSound = ls.wrong = ls.buyRaceSound = A("Click");
        // The prefab for an unlocked button: an image with a Text and an inactive Coupe.
        var on = Scenes.Add<Image>("BtnSelectLevelOn", null);
        Scenes.Add<Text>("Text", on.transform); Scenes.Obj("Coupe", on.transform, false);
        ls.ButtonOnPrefab = Host.Prefab(on.gameObject);
        ls.bonusLevelButtons = new List<GameObject>();
        for (int i = 0; i < count; i++)
        {
            // Five per row at x = -6 + 3 × (i % 5), y = 3 - 5 × (i / 5), so button 11 (i = 10)
            // sits at (-6, -7). Child n - 1 is level n's button, as the level select test reads
            // it.
            var b = O("Level" + (i + 1), ls.transform, new Vector3(-6 + 3 * (i % 5), 3 - 5 * (i / 5), 0));
            var off = Scenes.Add<Image>("BtnSelectLevelOff", b.transform);
            Scenes.Add<Text>("Text", off.transform);
            Scenes.Obj("Coupe", off.transform, false); Scenes.Obj("Padlock", off.transform, false);
            // Child 1 holds three Star images, or a Coin with particles; bonus buttons are also
            // kept in bonusLevelButtons so tests can press them directly.
            var second = Scenes.Obj(bonus ? "Coin" : "Stars", b.transform);
            if (bonus) { Scenes.Add<ParticleSystem>("Particles", second.transform); ls.bonusLevelButtons.Add(b); }
            else for (int s = 0; s < 3; s++) Scenes.Add<Image>("Star", second.transform);
        }
    }

    /// <summary>
    /// Orientation defaults to Right.
    /// </summary>
    public static KeyTrackTile Tile(int x, int y, TileType type, TileOrientation o = TileOrientation.Right) =>
        new KeyTrackTile { position = new Vector2(x, y), type = type, orientation = o };

    // A level prefab with its tile and wall prefabs; register it with Register(level) as "Levels/<name>".
    public static T Level<T>(int id, params KeyTrackTile[] tiles) where T : TrackGameLevel
    {
        // Each level prefab gets its own new tile and wall prefabs.
        var l = O("Level" + id, null, Vector3.zero, typeof(AudioSource)).AddComponent<T>();
        l._levelID = id;
        l.levelMusic = l.GetComponent<AudioSource>();
        // The tiles are copied into a new list, so the caller's array is not shared.
        l.tiles = tiles.ToList();
        l.walls = new List<KeyTrackWall>();
        l._levelTeleporters = new List<KeyTrackTeleporter>();
        l._switchGates = new List<KeySwitchGate>();
        l.bgSprites = new List<Sprite>();
        // All arrow stocks start at 0, and callers set what a level needs.
        l._availableUpArrows = l._availableDownArrows = l._availableLeftArrows = l._availableRightArrows = 0;
        l.startTilePrefab = TilePrefab("StartTile", "StartLine");
        // Only the start tile prefab is tagged "StartTile".
        l.startTilePrefab.tag = "StartTile";
        l.finishTilePrefab = TilePrefab("EndTile", "FinishLine");
        l.intersectionTilePrefab = TilePrefab("Intersection");
        l.roadTilePrefab = TilePrefab("Road");
        l.deadEndPrefab = TilePrefab("DeadEnd");
        // The start, end and obstacle tiles carry a child sprite (StartLine, FinishLine, Cone).
        l.obstacleTilePrefab = TilePrefab("Obstacle", "Cone");
        l.wallTilePrefab = WallPrefab("Wall"); l.wallEdgePrefab = WallPrefab("WallEdge"); l.wallCornerPrefab = WallPrefab("WallCorner");
        return l;
    }

    public static TrackGameLevel Level(int id, params KeyTrackTile[] tiles) => Level<TrackGameLevel>(id, tiles);

    /// <summary>
    /// The path is prefix plus id, so level 3 becomes "Levels/TrackLevel3".
    /// </summary>
    public static void Register(TrackGameLevel level, string prefix = "Levels/TrackLevel") =>
        Host.RegisterResource(prefix + level._levelID, level.gameObject);

    static GameObject TilePrefab(string name, string child = null)
    {
        var t = Box(O(name, null, Vector3.zero, typeof(SpriteRenderer)), 0.3f);
        var tile = t.AddComponent<TrackGameTile>();
        var s = S(name);
        // All three sprite lists are one list holding the same sprite three times.
        tile.standardSprites = tile.cornerSprites = tile.intersectionSpritesT = new List<Sprite> { s, s, s };
        if (child != null) O(child, t.transform, Vector3.zero, typeof(SpriteRenderer));
        return Host.Prefab(t);
    }

    /// <summary>
    /// Walls use a 1-unit trigger box.
    /// </summary>
    static GameObject WallPrefab(string name) =>
        Host.Prefab(Box(O(name, null, Vector3.zero, typeof(SpriteRenderer), typeof(TrackGameWall)), 1f));
}
