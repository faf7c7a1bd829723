// Unity's part for races: the AI car and the bonus race objects of the TrackGame/CompetitionGame scenes, race level prefabs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using static TrackScene;

namespace Race
{
    public static class RaceScene
    {
        static AudioClip A(string n, float s = 0.5f) => Host.CreateClip(n, s);
        static Sprite S(string n) => Host.CreateSprite(n);

        /// <summary>
        /// Builds the shared track scene with Extras as its callback, which adds the race-only
        /// objects to the manager.
        /// </summary>
        public static TrackGameManager Build(bool competition) => TrackScene.Build(competition, Extras);

        static void Extras(TrackGameManager m)
        {
            var t = m.Player.GetComponent<TrackCarController>();
            t.CarAcceleration = 0.25f;
            t.CarDecceleration = 0.1f;
            t._inputContainers = Scenes.Obj("PlayerInputs", m.Player.transform);
            m.Player.AddComponent<AudioSource>();
            m.PlayerAI = AI();
            m._aiCar = m.PlayerAI.GetComponent<AICarController>();

            // Bonus start and end screens, the tap particles and the minimap begin inactive.
            m.bonusStart = Scenes.Obj("BonusStart", null, false);
            m.bonusEnd = Scenes.Obj("BonusEnd", null, false);
            m.bonusCupImg = Scenes.Add<Image>("Cup", m.bonusEnd.transform);
            m.bonusCupImg.sprite = S("GoldCup");
            m.silverCupSprite = S("SilverCup");
            // The victory screen lives under the bonus end object, which the camera follower also
            // gets as its victory object.
            var v = Scenes.Add<VictoryScreen>("Fireworks", m.bonusEnd.transform);
            v.coinCounterText = Scenes.Add<Text>("Coins", v.transform);
            v.fireWorsPartSysL = Scenes.Add<ParticleSystem>("FireworksL", v.transform);
            v.confettisPartSys = Scenes.Add<ParticleSystem>("Confettis", v.transform);
            m.tapParticles = Scenes.Obj("TapParticles", null, false);
            // The tutorial hand is created at (20, -20) and hidden; its marker position is a
            // separate object.
            m.bonusTutoHand = O("BonusHand", null, new Vector3(20, -20, 0), typeof(Animator));
            m.bonusTutoHand.SetActive(false);
            m.bonusTutoHandPos = Scenes.Obj("BonusHandPos").transform;
            // The lights and their away marker both sit at y 30, the shown marker at y 3.
            m.trafficLights = O("TrafficLights", null, new Vector3(0, 30, 0));
            m.trafficLightsStartPos = O("LightsAway", null, new Vector3(0, 30, 0)).transform;
            m.trafficLightPosition = O("LightsShown", null, new Vector3(0, 3, 0)).transform;
            // Renderers and on-sprites pair by index: Red with RedOn, Green with GreenOn.
            m.trafficLightsSprites = new[] { "Red", "Green" }.Select(n => Scenes.Add<SpriteRenderer>(n, m.trafficLights.transform)).ToArray();
            m.trafficLightsOn = new[] { S("RedOn"), S("GreenOn") };
            m.bonusRaceMiniMap = Scenes.Add<Image>("MiniMap", null, false);
            // Eight minimap sprites, named Map1 to Map8.
            m.bonusRaceMiniMapSprites = Enumerable.Range(1, 8).Select(i => S("Map" + i)).ToList();
            m.bonusStartSound = A("BonusStart", 1f); m.carInc = A("CarInc", 1f); m.audioCountdownNote = A("Countdown");
            m.bonusRaceCrowdBefore = A("CrowdBefore"); m.bonusRaceCrowdWhile = A("CrowdWhile"); m.fireWorks = A("Fireworks");
            var follow = Camera.main.gameObject.AddComponent<CameraFollow>();
            // The camera follower is added disabled, aimed at the player.
            follow.enabled = false;
            follow.playerToFollow = m.Player;
            follow.victory = m.bonusEnd;
        }

        // The AI car: its controller and body, a car model inside, the container of its inputs.
        static GameObject AI()
        {
            // Gravity is zeroed on the AI body, and a 0.4-square box collider gives it a hit area.
            var p = O("PlayerAI", null, Vector3.zero, typeof(Rigidbody2D), typeof(AICarController));
            p.GetComponent<Rigidbody2D>().gravityScale = 0;
            var box = p.AddComponent<BoxCollider2D>(); box.size = new Vector2(0.4f, 0.4f);
            var car = Car("CarAI");
            car.transform.SetParent(p.transform, false);
            var ai = p.GetComponent<AICarController>();
            ai.isComputer = true;
            ai.carAnimator = car.GetComponent<Animator>();
            // Car("CarAI") must supply Body and GroundFumes children; Find returns null otherwise
            // and the .gameObject access throws.
            ai.scalableCarObject = car.transform.Find("Body").gameObject;
            ai.groundFumes = car.transform.Find("GroundFumes").gameObject;
            // The true argument includes inactive trail renderers.
            ai.brakeTrails = car.GetComponentsInChildren<TrailRenderer>(true);
            ai.crashSounds = new[] { A("Crash") };
            ai.breakSound = A("Break");
            ai._inputContainers = Scenes.Obj("AIInputs", p.transform);
            p.SetActive(false);
            return p;
        }

        /// <summary>
        /// Race objects default to the top half of their tile and always face right.
        /// </summary>
        public static KeyHalfObject Half(int x, int y, RaceObjectType type, RaceObjectOrientation at = RaceObjectOrientation.Top) =>
            new KeyHalfObject { gridPosition = new Vector2(x, y), type = type, tileLocation = at, direction = RaceObjectOrientation.Right };

        // A race level registered as "Levels/CompetitionLevelN" or, for a bonus race, "BonusLevels/BonusTrackLevelN":
        // start at (1,10) facing right, an intersection at (x,10), the finish below it at (x,15); the AI turns down there.
        public static CompetitionGameLevel Register(int id, bool bonus, int x = 12, params KeyHalfObject[] objects)
        {
            // With the default x = 12 the tiles are start (1,10), intersection (12,10) and finish
            // (12,15) facing down.
            var l = Level<CompetitionGameLevel>(id, Tile(1, 10, TileType.StartTile), Tile(x, 10, TileType.IntersectionTile),
                Tile(x, 15, TileType.EndTile, TileOrientation.Down));
            l.isBonusRace = bonus;
            // Start, road and intersection tiles get 1.2-square colliders and the finish a
            // 2-square one.
            foreach (var tile in new[] { l.startTilePrefab, l.roadTilePrefab, l.intersectionTilePrefab })
                tile.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
            l.finishTilePrefab.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            // A single AI direction, Down, matching the finish below the intersection.
            l.aiDirections = new List<ArrowDirection> { ArrowDirection.Down };
            l.raceObjects = objects.ToList();
            l.boostPrefab = HalfPrefab("Boost", RaceObjectType.Boost, true);
            l.stainPrefab = HalfPrefab("Stain", RaceObjectType.Stain, true);
            // Boost and stain are triggers while the half obstacle is solid, one prefab serving
            // both orientations.
            l.halfObstacleHorizPrefab = l.halfObstacleVertPrefab = HalfPrefab("HalfObstacle", RaceObjectType.Obstacle, false);
            // For id 3 this registers "Levels/CompetitionLevel3", or
            // "BonusLevels/BonusTrackLevel3" for a bonus race.
            Host.RegisterResource((bonus ? "BonusLevels/BonusTrackLevel" : "Levels/CompetitionLevel") + id, l.gameObject);
            return l;
        }

        static GameObject HalfPrefab(string name, RaceObjectType type, bool trigger)
        {
            var h = O(name, null, Vector3.zero, typeof(SpriteRenderer));
            // A 0.5-square collider, a trigger or not as the caller passes.
            var box = h.AddComponent<BoxCollider2D>(); box.size = new Vector2(0.5f, 0.5f); box.isTrigger = trigger;
            var half = h.AddComponent<HalfTileObject>();
            half.objectType = type;
            // One activation sound named after the object; the object goes through Host.Prefab and
            // that result is returned.
            half.activationSounds = new[] { A(name) };
            return Host.Prefab(h);
        }
    }
}
