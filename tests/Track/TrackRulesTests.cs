/*
 * Plays classic track levels end to end: each test builds a level from tiles, loads it, drags
 * arrow buttons into the program containers in order, taps the car to start, then runs the host
 * until a loss or a time limit. Load must come first, since every other helper reads the manager
 * it returns. The assertions cover lives left, where the car stopped, what resets on respawn, the
 * tutorial's steps and drops onto full containers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityHost;
using Xunit;
using static TileOrientation;
using static TileType;
using static TrackScene;

namespace Track
{
    public class TrackRulesTests
    {
        /// <summary>
        /// Completes a drag whose press happened earlier: the pointer goes down at the target, is
        /// held for 0.5 s of host time and is released, then 0.2 s more runs so the drop is handled
        /// before the next assertion.
        /// </summary>
        static void Move(Vector3 to) { Pointer(to, true); Host.Run(0.5f); Pointer(to, false); Host.Run(0.2f); }
        /// <summary>
        /// Finds an arrow button by its child name under the arrows HUD, such as "Key" or
        /// "LoopArrow"; with a wrong name Find returns null and the GetComponent call throws.
        /// </summary>
        static ArrowButton Btn(TrackGameManager m, string n) => m.ArrowsHUD.transform.Find(n).GetComponent<ArrowButton>();
        static Vector3 At(TrackGameManager m, string n) => Btn(m, n).transform.position;
        static Vector3 Container(TrackGameManager m, int i) => m._arrowContainers[i].transform.position;
        static ArrowContainer Slot(TrackGameManager m, int i) => m._arrowContainers[i].GetComponent<ArrowContainer>();

        /// <summary>
        /// The unlocked level is written before LoadClassicLevel, and one host step follows the
        /// load before the manager is returned; the tutorial test passes 2 for its level-2 level,
        /// all others keep 1.
        /// </summary>
        static TrackGameManager Load(TrackGameLevel l, int unlocked = 1)
        {
            Register(l);
            AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel = unlocked;
            TrackGameManager.Instance.LoadClassicLevel(l._levelID);
            Host.Step();
            return TrackGameManager.Instance;
        }

        /// <summary>
        /// The order of names is the program order: each arrow is dragged from its button into the
        /// container with the same index, and "Key" comes first in every call here. A press and
        /// release on the car then starts the run; with no names only the car is tapped, which the
        /// teleporter test uses to start again after a lost life.
        /// </summary>
        static void Race(TrackGameManager m, params string[] arrows)
        {
            for (int i = 0; i < arrows.Length; i++) Drag(At(m, arrows[i]), Container(m, i));
            var car = m._gamecar.transform.position;
            Pointer(car, true); Host.Step(); Pointer(car, false); Host.Step();
        }

        // A square of intersections (4,3) (7,3) (7,6) (4,6): right, down, left, up, then the loop arrow sends
        // the car round again from the right arrow; the tenth time round it crashes and loses one life.
        [Fact]
        public void TheLoopArrowRepeatsTheProgramAndTheTenthTurnCostsOneLife()
        {
            Game.Launch(); Build();
            var l = Level(3, Tile(1, 3, StartTile), Tile(4, 3, IntersectionTile), Tile(7, 3, IntersectionTile),
                Tile(10, 3, EndTile), Tile(7, 6, IntersectionTile), Tile(4, 6, IntersectionTile));
            // The chained assignment gives exactly one arrow of each direction and one loop arrow,
            // enough for one pass round the square.
            l._availableRightArrows = l._availableDownArrows = l._availableLeftArrows = l._availableUpArrows = l._availableLoopArrows = 1;
            var m = Load(l);
            Race(m, "Key", "RightArrow", "DownArrow", "LeftArrow", "UpArrow", "LoopArrow");
            // The loss is awaited for at most 200 s of host time, room for the ten rounds.
            Assert.True(Host.RunUntil(() => m._playerLost, 200f));
            // Two lives left means exactly one was lost, although the car went round ten times.
            Assert.Equal(2, m.totalLives);
            Assert.Empty(Host.Exceptions);
        }

        // Red teleporters at (5,3) and (5,7): the car jumps to the second, drives on and stops at (8,7)
        // with no arrow left; after the lost life it jumps again.
        [Fact]
        public void TeleporterSendsTheCarToItsPairAgainAfterALostLife()
        {
            Game.Launch(); Build();
            var l = Level(3, Tile(3, 3, StartTile), Tile(8, 3, DeadEnd), Tile(3, 7, DeadEnd, Left), Tile(8, 7, IntersectionTile), Tile(8, 9, EndTile, Down));
            l._levelTeleporters.Add(new KeyTrackTeleporter { position = new Vector2(5, 3) });
            l._levelTeleporters.Add(new KeyTrackTeleporter { position = new Vector2(5, 7) });
            var m = Load(l);
            // The world position of the tile under the second teleporter, where the car should
            // come out.
            var exit = m._currentLevel._allTiles[5, 7].transform.position;

            Race(m, "Key");
            // Two losses in a row: lives go from 2 to 1, and each time the car must have left
            // through (5,7).
            for (int lives = 2; lives > 0; lives--)
            {
                Assert.True(Host.RunUntil(() => m._playerLost, 8f));
                Assert.Equal(lives, m.totalLives);
                // The car is at the exit tile's height, to one decimal place, and well to its
                // right: it came out of the second teleporter and drove on toward (8,7).
                Assert.Equal(exit.y, m._gamecar.transform.position.y, 1);
                Assert.True(m._gamecar.transform.position.x > exit.x + 3);
                Host.Run(5.5f);
                Race(m);
            }
            Assert.Empty(Host.Exceptions);
        }

        // A gate at (6,3) with its switch on the road at (4,3) or off it, or a cone there; the car that
        // gets past stops at (8,3), lacking a second arrow.
        [Theory]
        [InlineData("switch on road")]
        [InlineData("switch off road")]
        [InlineData("cone")]
        public void ClosedGateOrConeCrashesOpenGateLetsPassAndClosesOnRespawn(string road)
        {
            Game.Launch(); Build();
            var l = Level(3, Tile(3, 3, StartTile), Tile(8, 3, IntersectionTile), Tile(8, 6, EndTile, Down));
            l._availableDownArrows = 1;
            // Only a switch at (4,3) lies on the road between the start at (3,3) and the gate at
            // (6,3), so only then can the car open the gate and pass.
            bool passes = road == "switch on road";
            if (road == "cone") l.tiles.Add(Tile(6, 3, Obstacle));
            else l._switchGates.Add(new KeySwitchGate { gatePosition = new Vector2(6, 3), switchPosition = new Vector2(4, passes ? 3 : 6) });
            var m = Load(l);

            Race(m, "Key");
            Assert.True(Host.RunUntil(() => m._playerLost, 8f));
            Assert.Equal(2, m.totalLives);
            // The car ends beyond the gate tile only in the passing case; otherwise it was stopped
            // at the gate or the cone.
            Assert.Equal(passes, m._gamecar.transform.position.x > m._currentLevel._allTiles[6, 3].transform.position.x);
            Assert.Equal(passes, m._gamecar.GetComponent<BoxCollider2D>().enabled); // a crash disables it
            Host.Run(5.5f);
            // After the respawn every gate is closed again and every switch is reset; in the cone
            // case no gate or switch is added, so these loops may have nothing to check.
            foreach (var g in m._currentLevel.GetComponentsInChildren<Gate>()) Assert.True(g.GetComponent<BoxCollider2D>().enabled);
            foreach (var s in m._currentLevel.GetComponentsInChildren<Switch>()) Assert.False(s.activated);
        }

        [Fact]
        public void SecondLevelTutorialShowsTheKeyThenTheUpArrowThenTheStartButton()
        {
            Game.Launch(); Build();
            var l = Level(2, Tile(3, 3, StartTile), Tile(8, 3, EndTile));
            l._availableUpArrows = 1;
            var m = Load(l, unlocked: 2);
            // Two seconds let the tutorial start; which button is disabled shows the step the hand
            // is on.
            Host.Run(2f);
            Assert.True(m.tutorialHand.activeSelf && m.tutorialPlaying);
            Assert.False(Btn(m, "Key").enabled); // the hand holds the key

            // Holding the key makes the first container flash; dropping the key there stops the
            // flash.
            Pointer(At(m, "Key"), true); Host.Step();
            Assert.True(m.isFirstContainerFlashing);
            Move(Container(m, 0));
            Assert.False(m.isFirstContainerFlashing);
            Host.Run(2f);
            Assert.False(Btn(m, "UpArrow").enabled); // now the up arrow

            Pointer(At(m, "UpArrow"), true); Host.Step();
            Assert.True(m.isSecondContainerFlashing);
            Move(Container(m, 1));
            // After the second drop no tutorial step or flash is left active, and container 1
            // holds the up arrow.
            Assert.False(m.isSecondContainerFlashing || m.secondTutorialPlaying || m.tutorialPlaying);
            Assert.Equal(Vector2.up, Slot(m, 1).arrowDirection);
            Host.Run(2.6f);
            // After 2.6 s the hand sits 0.5 to the left of the car, to two decimal places,
            // pointing at the car as the start button.
            Assert.Equal(m._gamecar.transform.position.x - 0.5f, m.tutorialHand.transform.position.x, 2);
            Assert.Empty(Host.Exceptions);
        }

        // Down in container 1, up in 2; then down is dragged from 1 onto 2 (they swap), or another up
        // from its button onto 1 (down goes back to its button).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ArrowDroppedOnAFullContainerMovesTheOneThereAway(bool fromContainer)
        {
            Game.Launch(); Build();
            var l = Level(3, Tile(3, 3, StartTile), Tile(8, 3, EndTile));
            l._availableDownArrows = 1; l._availableUpArrows = 2;
            var m = Load(l);
            // Container 0 stays empty; down goes into 1 and up into 2, leaving one up arrow on its
            // button.
            Drag(At(m, "DownArrow"), Container(m, 1));
            Drag(At(m, "UpArrow"), Container(m, 2));

            if (fromContainer)
            {
                Pointer(Container(m, 1), true); Host.Step();
                // The slot's own OnPointerDown is called with the mouse pointer id, so the drag
                // starts from the arrow already in container 1.
                Slot(m, 1).OnPointerDown(new PointerEventData(EventSystem.current) { pointerId = MultiTouchObject.MOUSE_ID });
                Move(Container(m, 2));
            }
            else Drag(At(m, "UpArrow"), Container(m, 1));
            Host.Run(1f);

            Assert.Equal(Vector2.up, Slot(m, 1).arrowDirection);
            Assert.Equal(fromContainer ? Vector2.down : Vector2.up, Slot(m, 2).arrowDirection);
            // The counters show arrows left on each button: after a swap, down stays used ("0")
            // and one of the two ups is used ("1"); otherwise down returns ("1") and both ups are
            // used ("0").
            Assert.Equal(fromContainer ? "0" : "1", Btn(m, "DownArrow").counterText.text);
            Assert.Equal(fromContainer ? "1" : "0", Btn(m, "UpArrow").counterText.text);
        }
    }
}
