/*
 * Drives the race modes of the track game through simulated input: competition levels, where the
 * player's car races an AI car over a grid carrying race objects, and bonus races started by
 * traffic lights and sped up by tapping. Each test builds a scene, feeds pointer drags and taps
 * frame by frame through Host, then reads the manager's fields and the kid's saved state.
 * Competition and Bonus load a level, Race and WinStraightLevel place a program and press the car,
 * and Next waits for the manager to be replaced after a scene change. Writes to the kid's state
 * before a load shape what that load shows.
 */
using UnityEngine;
using UnityHost;
using Xunit;
using static Race.RaceScene;
using static TrackScene;

namespace Race
{
    public class RaceTests
    {
        /// <summary>
        /// Looked up through the account on each access, so it follows whichever kid is current
        /// after Game.Launch or a scene change.
        /// </summary>
        static KidState Kid => AccountManager.Instance.CurrentKid.state;

        // A finger taps the screen's corner on every other frame (while `more` holds) until `done`.
        static bool Tapping(System.Func<bool> more, System.Func<bool> done, float seconds)
        {
            // down flips each frame while more() holds, so the pointer alternates between pressed
            // and released; once more() is false, down stays false and the pointer stays up.
            // done() is read in the same frame as the input, and callers assert the result of
            // RunUntil.
            bool down = false;
            return Host.RunUntil(() => { down = !down && more(); Host.SetMouse(new Vector3(5, 5, 0), down); return done(); }, seconds);
        }

        /// <summary>
        /// Waits up to 25 seconds of game time for a new manager instance to replace m, then steps
        /// one frame so the new one has run before callers read it; the test fails if m stays
        /// current.
        /// </summary>
        static TrackGameManager Next(TrackGameManager m)
        {
            Assert.True(Host.RunUntil(() => TrackGameManager.Instance != m, 25f));
            Host.Step();
            return TrackGameManager.Instance;
        }

        // Competition level 1 (race objects on its tiles) loaded; level 2 waits as the next one.
        static TrackGameManager Competition(int id, params KeyHalfObject[] objects)
        {
            Game.Launch();
            var m = Build(true);
            // Level id carries the given race objects; id + 1 is registered bare so that a win has
            // a next level to load.
            Register(id, false, 12, objects);
            Register(id + 1, false);
            m.LoadCompetitionLevel(id);
            // The extra frame lets the loaded level build its tiles before the tests read them.
            Host.Step();
            return m;
        }

        // The key and the down arrow into the first two containers, then a tap on the car.
        static void Race(TrackGameManager m)
        {
            // The key goes first, then the down arrow, each dropped on a container's position; the
            // press and the release on the car each get a frame, so together they make one tap.
            Drag(m.ArrowsHUD.transform.Find("Key").position, m._arrowContainers[0].transform.position);
            Drag(m.ArrowsHUD.transform.Find("DownArrow").position, m._arrowContainers[1].transform.position);
            Pointer(m._gamecar.transform.position, true); Host.Step();
            Pointer(m._gamecar.transform.position, false); Host.Step();
        }

        [Fact]
        public void WinningTheCompetitionRaceSavesProgressAndOpensTheNextLevel()
        {
            // Half(3, 10, ...) puts one boost on tile (3,10); the checks below place it at x = -11
            // + 3 × 2.685 = -2.945 and y = 6.5 - 26.85 + 0.537 = -19.813, a fifth of a tile above
            // its row.
            var m = Competition(1, Half(3, 10, RaceObjectType.Boost));
            var level = (CompetitionGameLevel)m._currentLevel;
            // The competition grid is 20 columns by 16 rows, and the level's 15 down arrows come
            // with one container for each.
            Assert.Equal((20, 16), (level._allTiles.GetLength(0), level._allTiles.GetLength(1)));
            Assert.Equal(15, m._arrowContainers.Count);
            Assert.Equal(15, level._availableDownArrows);
            // The AI car's factor is 5% above the player's base 4, which gives the 4.2 speed
            // checked after the race.
            Assert.Equal(4f * 1.05f, m._aiCar.VELOCITY_FACTOR, 3);
            var boost = level.GetComponentInChildren<HalfTileObject>().transform.position;
            Assert.Equal(-11f + 3 * 2.685f, boost.x, 2);
            Assert.Equal(6.5f - 10 * 2.685f + 2.685f / 5, boost.y, 2);

            Race(m);
            // Dropping one down arrow takes it from the level's stock of 15.
            Assert.Equal(14, level._availableDownArrows);
            Assert.True(Host.RunUntil(() => m._playerWon, 15f));
            var ai = m._aiCar.GetComponent<Rigidbody2D>().velocity; // the AI turned down on its input, at AI_SPEED
            Assert.Equal(0f, ai.x, 3);
            Assert.Equal(-4.2f, ai.y, 3);

            // The win unlocks level 2, sets competition star flag 3 and pays 3 coins before the
            // next level loads.
            var next = Next(m);
            Assert.Equal(2, Kid.lastUnlockedCompetitionLevel);
            Assert.True(Kid.competitionCompletionStars[0][3]);
            Assert.Equal(3, Kid.currency);
            Assert.Equal(2, next._currentLevel._levelID);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(RaceObjectType.Boost, 2.2f, 3f)]
        [InlineData(RaceObjectType.Stain, 0.2f, 3.5f)]
        public void ABoostOrAStainChangesTheCarsSpeedForAWhile(RaceObjectType type, float factor, float seconds)
        {
            // With factor 2.2 the car runs at 4 × 2.2 = 8.8 for 3 seconds; with 0.2 it runs at 0.8
            // for 3.5 seconds.
            var m = Competition(1, Half(3, 10, type));
            Race(m);
            var body = m._gamecar.GetComponent<Rigidbody2D>();
            // Waits for the first frame in which the car is moving at a speed other than its base
            // 4, meaning it has driven over the object.
            Assert.True(Host.RunUntil(() => body.velocity.magnitude > 0.1f && Mathf.Abs(body.velocity.magnitude - 4f) > 0.1f, 5f));
            Assert.Equal(4f * factor, body.velocity.magnitude, 2);
            // Checking at seconds - 0.2 and again 0.4 seconds later pins the end of the effect to
            // within 0.2 seconds either way; after that the car is back at 4, and the AI car keeps
            // its 4.2 throughout.
            Host.Run(seconds - 0.2f);
            Assert.Equal(4f * factor, body.velocity.magnitude, 2);
            Host.Run(0.4f);
            Assert.Equal(4f, body.velocity.magnitude, 2);
            Assert.Equal(4.2f, m._aiCar.GetComponent<Rigidbody2D>().velocity.magnitude, 2);
        }

        [Theory]
        [InlineData(false)] // nothing on the way: the faster AI car finishes first
        [InlineData(true)]  // a half obstacle on the player's lane
        public void TheAIFinishingFirstOrAHalfObstacleCostsALifeThenBothCarsRespawn(bool obstacle)
        {
            // With no obstacle, the AI's 4.2 beats the player's 4 to the finish; with one, the
            // player's car crashes on tile (3,10).
            var m = obstacle ? Competition(1, Half(3, 10, RaceObjectType.Obstacle)) : Competition(1);
            Race(m);
            Assert.True(Host.RunUntil(() => m._playerLost, 15f));
            Assert.Equal(2, m.totalLives);
            Assert.Equal("X2", m.livesLabel.text);
            Assert.False(m._playerWon);
            // Only the crash disables the player's collider, and the AI's last tile is the end
            // tile only when the AI finished.
            Assert.Equal(obstacle, !m._gamecar.GetComponent<BoxCollider2D>().enabled);
            Assert.Equal(!obstacle, m._aiCar.lastTriggeredTile.gridInfos.type == TileType.EndTile);

            // 5.5 seconds covers the respawn: both cars are back left of x = -10, near the start,
            // and level 2 stays locked.
            Host.Run(5.5f);
            Assert.False(m._playerLost);
            Assert.True(m._gamecar.GetComponent<BoxCollider2D>().enabled);
            Assert.True(m._gamecar.transform.position.x < -10 && m._aiCar.transform.position.x < -10);
            Assert.Equal(1, Kid.lastUnlockedCompetitionLevel);
        }

        [Theory]
        [InlineData(false, 1, 0, 0, -1, true)]  // moving right, turning down: past the crossing
        [InlineData(false, 1, 0, 0, 1, false)]
        [InlineData(true, 1, 0, 0, -1, false)]  // the AI drives the other lane
        [InlineData(true, 1, 0, 0, 1, true)]
        [InlineData(false, 0, -1, -1, 0, true)]
        [InlineData(false, 0, -1, 1, 0, false)]
        [InlineData(true, -1, 0, 0, -1, true)]
        public void CarsWaitToTurnWhenTheirLaneIsTheFarOne(bool computer, float vx, float vy, float ax, float ay, bool waits)
        {
            // The car stays where the level put it; only its velocity is set, scaled to speed 4,
            // so ShouldWaitToTurn decides from the direction of travel and the turn. In the rows,
            // the player waits on right→down and down→left, and the AI waits on right→up and
            // left→down.
            var m = Competition(1);
            BaseCarController car = computer ? (BaseCarController)m._aiCar : m._gamecar;
            car.GetComponent<Rigidbody2D>().velocity = new Vector2(vx, vy) * 4;
            Assert.Equal(waits, car.ShouldWaitToTurn(new Vector2(ax, ay)));
        }

        /// <summary>
        /// Loads bonus race 1 into the classic TrackGame scene rather than the competition one,
        /// then steps a frame.
        /// </summary>
        static TrackGameManager Bonus()
        {
            Game.Launch();
            var m = Build(false);
            Register(1, true, 6);
            m.LoadBonusRace(1);
            Host.Step();
            return m;
        }

        [Fact]
        public void BonusRaceStartsOnTheGreenLightTapsSpeedTheCarAndWinningGivesTheGoldCup()
        {
            var m = Bonus();
            var car = m._gamecar;
            var ai = m._aiCar;
            var body = car.GetComponent<Rigidbody2D>();
            // Loading the race marks it unlocked. Before the lights, the cars wait more than 10
            // units left of their go positions.
            Assert.True(Kid.unlockedBonusRaces[0]);
            Assert.True(m.bonusStart.activeSelf);
            Assert.True(car.transform.position.x < car.toGoPosition.x - 10);

            // By the green light, both cars have reached their go positions, the second light
            // shows its on sprite, and the tap hint and the played flag are set.
            Assert.True(Host.RunUntil(() => m._raceStarted, 15f));
            Assert.True(m.bonusTutoHand.activeSelf && Kid.alreadyPlayedBonusRace);
            Assert.Same(m.trafficLightsOn[1], m.trafficLightsSprites[1].sprite);
            Assert.Equal(car.toGoPosition.x, car.transform.position.x, 2);
            Assert.Equal(ai.toGoPosition.x, ai.transform.position.x, 2);
            // Without taps the car settles at speed 1.
            Host.Run(0.5f);
            Assert.Equal(1f, body.velocity.magnitude, 2);

            // 20 press-and-release pairs raise the player's factor to 6 and the AI's to 4.75; one
            // second later both have dropped, below 5.7 and 4.6.
            for (int i = 0; i < 20; i++) { Host.SetMouse(new Vector3(5, 5, 0), true); Host.Step(); Host.SetMouse(new Vector3(5, 5, 0), false); Host.Step(); }
            Assert.Equal(6f, car.VELOCITY_FACTOR, 2);
            Assert.Equal(6f, body.velocity.magnitude, 2);
            Assert.Equal(4.75f, ai.VELOCITY_FACTOR, 2);
            Host.Run(1f);
            Assert.True(car.VELOCITY_FACTOR < 5.7f && ai.VELOCITY_FACTOR < 4.6f);
            Assert.True(m.speedGauge.fillAmount > 0.5f);

            Kid.levelsCompletionStars[0][1] = true; // classic level 1 won with two lives: the race gives it nothing
            // Taps only while the factor is under 7, below the crash speed the next test reaches,
            // until the player wins.
            Assert.True(Tapping(() => car.VELOCITY_FACTOR < 7f, () => m._playerWon, 15f));
            Assert.True(Host.RunUntil(() => m.bonusEnd.activeSelf, 3f));
            Assert.Equal("GoldCup", m.bonusCupImg.sprite.name);
            // The flag set above is kept, and the race adds no star of its own.
            Assert.Equal(new[] { false, true, false, false }, Kid.levelsCompletionStars[0]);
            Assert.True(Next(m).levelSelectScreen.activeSelf); // unpaid: level 11 waits for the full version
            Assert.True(Kid.unlockedBonusRaces[0]);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TurningFasterThan8_5CrashesAndGivesTheSilverCup()
        {
            var m = Bonus();
            Assert.True(Host.RunUntil(() => m._raceStarted, 15f));
            // Tapping on every other frame with no limit pushes the car past its crash speed at a
            // turn; that loss takes all the lives at once, and the end screen shows the silver
            // cup.
            Assert.True(Tapping(() => true, () => m._playerLost, 10f));
            Assert.True(m._gamecar.isGoingTooFast);
            Assert.Equal(0, m.totalLives);
            Assert.True(Host.RunUntil(() => m.bonusEnd.activeSelf, 5f));
            Assert.Same(m.silverCupSprite, m.bonusCupImg.sprite);
            Assert.True(Next(m).levelSelectScreen.activeSelf); // unpaid: back to the level choice
        }

        // A classic level won by its key alone: start (3,3), finish (7,3).
        static TrackGameManager WinStraightLevel(TrackGameManager m)
        {
            // The release gets no frame of its own; Next's wait advances the frames in which the
            // car drives to the finish at (7,3) and the manager is replaced.
            Drag(m.ArrowsHUD.transform.Find("Key").position, m._arrowContainers[0].transform.position);
            Pointer(m._gamecar.transform.position, true); Host.Step();
            Pointer(m._gamecar.transform.position, false);
            return Next(m);
        }

        static void StraightLevels(int from, int to)
        {
            // Registers levels from to to, inclusive, under TrackScene's default prefix; each is a
            // straight road that needs only the key.
            for (int i = from; i <= to; i++)
                TrackScene.Register(TrackScene.Level(i, TrackScene.Tile(3, 3, TileType.StartTile), TrackScene.Tile(7, 3, TileType.EndTile)));
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 7)]
        public void WinningTheTenthLevelOpensItsBonusRaceTheFirstTime(bool competition, int bonus)
        {
            TrackGameManager m;
            // A competition win on level 10 opens bonus race 7, and a classic win on level 10
            // opens bonus race 1; the race is registered before the win so that it can be loaded.
            if (competition)
            {
                m = Competition(10, Half(3, 10, RaceObjectType.Boost));
                Register(bonus, true);
                Race(m);
                m = Next(m);
            }
            else
            {
                Game.Launch();
                m = Build(false);
                StraightLevels(10, 10);
                Register(bonus, true);
                m.LoadClassicLevel(10);
                Host.Step();
                m = WinStraightLevel(m);
            }
            // The level label shows the bonus race's number, 7 or 1 here.
            Assert.True(m._bonusRaceMode && m._currentLevel.isBonusRace);
            Assert.Equal(bonus.ToString(), m.levelLabel.text);
            Assert.True(Kid.unlockedBonusRaces[bonus - 1]);
        }

        [Fact]
        public void TenLevelsAfterTheFirstBonusRaceARandomUnlockedOneComes()
        {
            Game.Launch();
            // The stored hash marks the full version as bought, so levels from 11 on load instead
            // of sending the player back to level select.
            PlayerPrefs.SetString("IAP", FullVersionIAP.ComputeIAPHash()); // the full version bought
            for (int r = 1; r <= 7; r++) { Kid.unlockedBonusRaces[r - 1] = true; Register(r, true); } // seven of eight
            StraightLevels(2, 12);
            var m = Build(false);
            m.LoadClassicLevel(2);
            Host.Step();
            // Levels 2 to 11 are won in turn. Bonus race 1 is already unlocked, so winning level
            // 10 does not divert into it, and the next label reads 11.
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal((i + 2).ToString(), m.levelLabel.text);
                Assert.False(m._bonusRaceMode);
                m = WinStraightLevel(m);
            }
            // After ten wins in a row a bonus race comes, numbered 1 to 7 because only those are
            // unlocked.
            Assert.True(m._bonusRaceMode && m._currentLevel.isBonusRace);
            Assert.InRange(int.Parse(m.levelLabel.text), 1, 7);
            m.GoToLevelSelect(); // the menu button: the level choice, not another race
            Assert.True(Next(m).levelSelectScreen.activeSelf);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WinningTheSecondToLastLevelOpensTheLastOne(bool competition)
        {
            TrackGameManager m;
            if (competition)
            {
                // Competition level 19 leads to 20; classic level 64, with the full version, leads
                // to 65, the last of the 65 level buttons.
                m = Competition(19, Half(3, 10, RaceObjectType.Boost));
                Race(m);
                m = Next(m);
            }
            else
            {
                Game.Launch();
                PlayerPrefs.SetString("IAP", FullVersionIAP.ComputeIAPHash());
                m = Build(false);
                StraightLevels(64, 65);
                m.LoadClassicLevel(64);
                Host.Step();
                m = WinStraightLevel(m);
            }
            Assert.Equal(competition ? 20 : 65, m._currentLevel._levelID);
        }

        // Every container filled with arrows, then the key: the arrows move down and the key takes the first one.
        [Fact]
        public void TheKeyOntoFullContainersTakesTheFirst()
        {
            var m = Competition(1);
            // Loops over a copy of the container list, so changes to _arrowContainers during the
            // drags do not disturb the loop.
            foreach (var c in m._arrowContainers.ToArray()) Drag(m.ArrowsHUD.transform.Find("DownArrow").position, c.transform.position);
            Drag(m.ArrowsHUD.transform.Find("Key").position, m._arrowContainers[0].transform.position);
            var first = m._arrowContainers[0].GetComponent<ArrowContainer>();
            // The key prefab's direction is Vector2.zero, which marks the key as the content of
            // the first container.
            Assert.False(first._isEmpty);
            Assert.Equal(Vector2.zero, first.arrowDirection);
            Assert.Empty(Host.Exceptions);
        }
    }
}
