/*
 * Plays classic track levels through simulated pointer input and checks the manager and the kid's
 * saved progress. TurnDownLevel and Play give a level where the key then one down arrow reach the
 * finish; Race drags a program into the containers and taps the car, and the tests vary the
 * program, the lives and the stars already saved. Other tests cover the arrow counters, how the
 * grid places roads and walls, the level select screen, the bonus race price and the first level's
 * tutorial. Kid fields and level registrations are written after Game.Launch and before the load
 * that reads them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;
using Xunit;
using static TrackScene;

namespace Track
{
    public class TrackGameTests
    {
        /// <summary>
        /// Looked up on each access, so it follows the current kid.
        /// </summary>
        static KidState Kid => AccountManager.Instance.CurrentKid.state;

        /// <summary>
        /// Press and release get a frame each, so together they make one full tap.
        /// </summary>
        static void Tap(Vector3 world) { Pointer(world, true); Host.Step(); Pointer(world, false); Host.Step(); }
        /// <summary>
        /// Calls the button's EventTrigger directly, whatever the pointer position; the object must
        /// carry an EventTrigger.
        /// </summary>
        static void Press(GameObject button) => button.GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(EventSystem.current));

        static Vector3 Button(TrackGameManager m, string name) => m.ArrowsHUD.transform.Find(name).position;
        static Vector3 Container(TrackGameManager m, int i) => m._arrowContainers[i].transform.position;
        static ArrowContainer Slot(TrackGameManager m, int i) => m._arrowContainers[i].GetComponent<ArrowContainer>();
        static string Counter(TrackGameManager m, string n) => m.ArrowsHUD.transform.Find(n).GetComponent<ArrowButton>().counterText.text;

        // Start (3,3) facing right, an intersection at (6,3), the finish below it at (6,6): key, then down wins.
        static TrackGameLevel TurnDownLevel(int id, int up = 0)
        {
            var l = Level(id, Tile(3, 3, TileType.StartTile), Tile(6, 3, TileType.IntersectionTile), Tile(6, 6, TileType.EndTile, TileOrientation.Down));
            // One down arrow in stock, plus up arrows for the tests that place one as a wrong
            // turn.
            l._availableDownArrows = 1;
            l._availableUpArrows = up;
            return l;
        }

        // The scene with that level loaded past its tutorials (the kid has unlocked level `unlocked`).
        static TrackGameManager Play(int unlocked = 2, int up = 0, int lives = 3)
        {
            Game.Launch();
            // Written before Build and the level load read it.
            Kid.lastUnlockedTrackLevel = unlocked;
            var m = Build();
            // Lives are set after Build and before the level loads.
            m.totalLives = lives;
            Register(TurnDownLevel(1, up));
            m.LoadClassicLevel(1);
            Host.Step();
            return m;
        }

        static void Race(TrackGameManager m, params string[] arrows)
        {
            // A null entry leaves its container empty but still uses the index, so (null,
            // "DownArrow") fills only container 1.
            for (int i = 0; i < arrows.Length; i++)
                if (arrows[i] != null) Drag(Button(m, arrows[i]), Container(m, i));
            Tap(m._gamecar.transform.position);
        }

        [Fact]
        public void PlacingKeyAndArrowThenPressingTheCarWinsAndOpensTheNextLevel()
        {
            Game.Launch();
            var m = Build();
            Register(TurnDownLevel(1));
            Register(TurnDownLevel(2));
            m.LoadClassicLevel(1);
            // Eight seconds let the tutorial finish before the drags.
            Host.Run(8f); // the first level's hand tutorial plays first

            Drag(Button(m, "Key"), Container(m, 0));
            Drag(Button(m, "DownArrow"), Container(m, 1));
            Assert.Equal(Vector2.down, Slot(m, 1).arrowDirection);
            // The only down arrow is placed, so the counter shows 0.
            Assert.Equal("0", Counter(m, "DownArrow"));
            Tap(m._gamecar.transform.position);
            Assert.True(Host.RunUntil(() => m._playerWon, 10f));
            Host.Run(2.5f);

            Assert.True(m.VictoryObject.activeSelf);
            // A first win with all three lives pays 3 coins, sets all four star flags and unlocks
            // level 2.
            Assert.Equal(3, Kid.currency);
            Assert.Equal(new[] { true, true, true, true }, Kid.levelsCompletionStars[0]);
            Assert.Equal(2, Kid.lastUnlockedTrackLevel);
            // The end button leads to level 2.
            Tap(m.EndGameButton.transform.position);
            Host.Step();
            Assert.Equal(2, TrackGameManager.Instance._currentLevel._levelID);
            Assert.Empty(Host.Exceptions);
        }

        // Coins and stars by lives left and by the stars the level already had.
        [Theory]
        [InlineData(3, 1, 2)]
        [InlineData(3, 2, 1)]
        [InlineData(2, 0, 1)]
        public void VictoryGivesStarsByLivesLeft(int lives, int starsBefore, int coins)
        {
            // Cases: 3 lives with 1 star already → 2 coins; 3 lives with 2 → 1 coin; 2 lives with
            // none → 1 coin. With 3 lives every flag ends true; with 2, only flag 1 is set.
            var m = Play(lives: lives);
            for (int i = 1; i <= starsBefore; i++) Kid.levelsCompletionStars[0][i] = true;
            Race(m, "Key", "DownArrow");
            Assert.True(Host.RunUntil(() => m.VictoryObject.activeSelf, 10f));
            Host.Step();
            Assert.Equal(coins, Kid.currency);
            Assert.Equal(lives == 3 ? new[] { true, true, true, true } : new[] { false, true, false, false }, Kid.levelsCompletionStars[0]);
            // A classic win leaves the competition stars alone.
            Assert.False(Kid.competitionCompletionStars[0][0]);
        }

        // No key first, a turn into a wall, an empty container: a life is lost, then the car respawns at the start.
        [Theory]
        [InlineData(null, "DownArrow")]
        [InlineData("Key", "UpArrow")]
        [InlineData("Key", null)]
        public void WrongProgramLosesALifeAndRespawns(string first, string second)
        {
            // One up arrow is in stock so that the UpArrow case can place it.
            var m = Play(up: 1);
            var spawn = m._gamecar.transform.position;
            Race(m, first, second);
            Assert.True(Host.RunUntil(() => m._playerLost, 8f));
            Assert.Equal(2, m.totalLives);
            Assert.Equal("X2", m.livesLabel.text);
            // After 5.5 seconds the car is back exactly at its spawn and solid again, with neither
            // flag set.
            Host.Run(5.5f);
            Assert.False(m._playerLost);
            Assert.False(m._playerWon);
            Assert.Equal(spawn, m._gamecar.transform.position);
            Assert.True(m._gamecar.GetComponent<BoxCollider2D>().enabled);
        }

        [Fact]
        public void LosingTheLastLifeGoesBackToLevelSelect()
        {
            // With one life, the loss reloads the scene: a new manager with no level and the level
            // select open.
            var m = Play(lives: 1);
            Race(m, null, "DownArrow");
            Host.Run(5.5f);
            var after = TrackGameManager.Instance;
            Assert.NotSame(m, after);
            Assert.Null(after._currentLevel);
            Assert.True(after.levelSelectScreen.activeSelf);
        }

        [Fact]
        public void HoldingAndroidBackLeavesTheLevelOnce()
        {
            var m = Play();
            // MainMenu is registered so that a second exit would load it and change the active
            // scene's name; holding Escape for 0.2 seconds must only leave the level for its level
            // select.
            Host.SetPlatform(RuntimePlatform.Android);
            Host.RegisterScene("MainMenu", () => Host.CreateMainCamera());
            Host.SetKey(KeyCode.Escape, true);
            Host.Run(0.2f);
            Host.SetKey(KeyCode.Escape, false);
            Host.Step();
            Assert.Equal("TrackGame", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(TrackGameManager.Instance.levelSelectScreen.activeSelf);
        }

        [Fact]
        public void ArrowCountersGoDownAndComeBack()
        {
            var m = Play();
            // A drop away from every container sends the arrow back, so the count stays at 1.
            Drag(Button(m, "DownArrow"), Button(m, "DownArrow") + Vector3.left * 3);
            Assert.Equal("1", Counter(m, "DownArrow"));
            Drag(Button(m, "DownArrow"), Container(m, 1));
            Assert.Equal("0", Counter(m, "DownArrow"));
            // Selects container 1's arrow with the mouse pointer id before dragging it out, which
            // empties the slot and puts the arrow back in stock.
            Slot(m, 1).OnPointerDown(new PointerEventData(EventSystem.current) { pointerId = MultiTouchObject.MOUSE_ID });
            Drag(Container(m, 1), Container(m, 1) + Vector3.left * 3);
            Assert.True(Slot(m, 1)._isEmpty);
            Assert.Equal("1", Counter(m, "DownArrow"));
            Drag(Button(m, "DownArrow"), Container(m, 1));
            // ResetContainers also empties the slot and restores the count.
            m.ResetContainers();
            Assert.True(Slot(m, 1)._isEmpty);
            Assert.Equal("1", Counter(m, "DownArrow"));
            Assert.Empty(Host.Exceptions);
        }

        // Roads join facing tiles unless a wall stands between them; walls line the road.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GridBuildsRoadsBetweenFacingTilesAndWallsAroundThem(bool wallBetween)
        {
            Game.Launch();
            var m = Build();
            // Start at (3,3) facing the end at (8,3). With no wall, a road fills (5,3) with walls
            // at (5,2) and (5,4); the wall at (6,3) leaves the start's right neighbour only
            // Possible and puts no road at (5,3). Walls at (3,2) and (8,4) are there either way.
            var l = Level(1, Tile(3, 3, TileType.StartTile), Tile(8, 3, TileType.EndTile));
            if (wallBetween) l.walls.Add(new KeyTrackWall { position = new Vector2(6, 3) });
            Register(l);
            m.LoadClassicLevel(1);
            var grid = m._currentLevel._allTiles;
            var start = grid[3, 3].GetComponent<TrackGameTile>();
            Assert.Equal(wallBetween ? NeighborState.Possible : NeighborState.Exists, start.neighborRight);
            bool Has<T>(int x, int y) => grid[x, y] != null && grid[x, y].GetComponent<T>() != null;
            Assert.Equal(!wallBetween, Has<TrackGameTile>(5, 3));
            Assert.Equal(!wallBetween, Has<TrackGameWall>(5, 2) && Has<TrackGameWall>(5, 4));
            Assert.True(Has<TrackGameWall>(3, 2) && Has<TrackGameWall>(8, 4));
        }

        [Fact]
        public void LevelSelectShowsProgressAndDrivesToThePressedLevel()
        {
            Game.Launch();
            // Level 3 unlocked, level 2 last played, and three of level 1's star flags set, all
            // before Build draws the buttons.
            Kid.lastUnlockedTrackLevel = 3; Kid.lastPlayedTrackLevel = 2;
            for (int i = 1; i < 4; i++) Kid.levelsCompletionStars[0][i] = true;
            Register(TurnDownLevel(3));
            var m = Build();
            var levels = m.levelSelectScreen.GetComponentInChildren<LevelSelection>();
            // The grid's child n - 1 is level n's button.
            GameObject B(int n) => levels.transform.GetChild(n - 1).gameObject;
            Host.Run(1.5f);

            Assert.Equal("3", B(3).GetComponentInChildren<Text>().text);
            // Button 4 lies past the last unlocked level: a gray sprite and no EventTrigger to
            // press.
            Assert.Equal(levels.grayUnlockedLevelSprite, B(4).GetComponentInChildren<Image>().sprite);
            Assert.Null(B(4).GetComponent<EventTrigger>());
            // Child 1 holds the stars: level 1's third star is on, and level 2's first is off.
            Assert.Equal(levels.starSprites[1], B(1).transform.GetChild(1).GetChild(2).GetComponent<Image>().sprite);
            Assert.NotEqual(levels.starSprites[1], B(2).transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite);
            // Without the full version, level 11 shows a padlock, and pressing it opens the
            // purchase popup.
            Assert.True(B(11).transform.FindGrandChild("Padlock").gameObject.activeSelf);
            Assert.Equal(levels.grayLockedLevelSprite, B(11).GetComponentInChildren<Image>().sprite);
            Assert.Equal(2, levels.car.parkedLevel);
            Press(B(11));
            Assert.True(m.IAPPopup.activeSelf);

            // Pressing level 3 loads it within 3 seconds and records it as the last played level.
            Press(B(3));
            Assert.True(Host.RunUntil(() => m._currentLevel != null, 3f));
            Assert.Equal(3, m._currentLevel._levelID);
            Assert.Equal(3, Kid.lastPlayedTrackLevel);
        }

        // A bonus race costs 5 coins; with fewer the press is refused.
        [Theory]
        [InlineData(4, 4)]
        [InlineData(5, 0)]
        public void BonusRacePressCostsFiveCoins(int coins, int left)
        {
            Game.Launch();
            // The coins and the bonus screen flag are set before Build shows the bonus select
            // screen.
            Kid.currency = coins;
            Kid.unlockedBonusRaces[0] = true;
            AccountManager.Instance.isBonusLevelUI = true;
            var m = Build();
            Host.Run(0.5f);
            // With 4 coins the press is refused and the 4 stay; with 5, all 5 are spent.
            Press(m.bonusLevelSelectScreen.GetComponentInChildren<LevelSelection>().bonusLevelButtons[0]);
            Assert.Equal(left, Kid.currency);
        }

        [Fact]
        public void FirstLevelTutorialShowsTheKeyThenTheStartButton()
        {
            Game.Launch();
            var m = Build();
            Register(TurnDownLevel(1));
            m.LoadClassicLevel(1);
            // After 2 seconds the hand is showing and the tutorial is running.
            Host.Run(2f);
            Assert.True(m.tutorialHand.activeSelf);
            Assert.True(m.tutorialPlaying);

            Pointer(Button(m, "Key"), true); Host.Step(); // the child takes the hand's key
            // Holding the key makes the first container flash until the key is dropped there, and
            // that drop ends the tutorial.
            Assert.True(m.isFirstContainerFlashing);
            Pointer(Container(m, 0), true); Host.Run(0.5f);
            Pointer(Container(m, 0), false); Host.Run(0.2f);
            Assert.False(m.isFirstContainerFlashing);
            Assert.False(m.tutorialPlaying);

            Drag(Button(m, "DownArrow"), Container(m, 1));
            // 2.6 seconds later the hand points half a unit left of the car, and the tap hides it
            // within 1.2 seconds.
            Host.Run(2.6f);
            Assert.Equal(m._gamecar.transform.position.x - 0.5f, m.tutorialHand.transform.position.x, 2);
            Tap(m._gamecar.transform.position);
            Host.Run(1.2f);
            Assert.False(m.tutorialHand.activeSelf);
        }
    }
}
