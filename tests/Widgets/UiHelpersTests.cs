// The UI helpers as a menu scene holds them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Widgets
{
    public class UiHelpersTests
    {
        /// <summary>
        /// A screen point used as the start of touches and mouse drags; under the main camera it
        /// maps to the world origin, as the particle check shows.
        /// </summary>
        static readonly Vector3 Center = new Vector3(960, 540, 0);

        /// <summary>
        /// One touch with id 0 goes down at from, moves to to, then lifts; each stage gets its own
        /// step, so the release is seen on the third step.
        /// </summary>
        static void Touch(Vector3 from, Vector3 to)
        {
            Host.SetTouches(new Touch(0, from)); Host.Step();
            Host.SetTouches(new Touch(0, to)); Host.Step();
            Host.SetTouches(); Host.Step();
        }

        /// <summary>
        /// A press at from and a release at to, one step each, with nothing run between them.
        /// </summary>
        static void Mouse(Vector3 from, Vector3 to)
        {
            Host.SetMouse(from, true); Host.Step();
            Host.SetMouse(to, false); Host.Step();
        }

        static Sprite[] Pictures() => new[] { Host.CreateSprite("A"), Host.CreateSprite("B"), Host.CreateSprite("C") };

        static Sprite Shown(IllustrationsSlider s) => s.illustrationOne.GetComponent<Image>().sprite;

        /// <summary>
        /// Builds a slider with three dots and anchors on the x axis: the first image's home at 0,
        /// the second's at 10, slide-out at -10 and slide-in at 10. The first image starts out
        /// showing sprites[0] and the second waits at its start point.
        /// </summary>
        static IllustrationsSlider Slider(Transform canvas, Sprite[] sprites)
        {
            var s = Scenes.Add<IllustrationsSlider>("Illustrations", canvas);
            s.illustrations.AddRange(sprites);
            for (int i = 0; i < 3; i++) s.illustrationsDots.Add(Scenes.Add<Image>("Dot" + i, canvas));
            Transform Pos(string n, float x) { var t = Scenes.Obj(n, canvas).transform; t.position = new Vector3(x, 0, 0); return t; }
            s.illustrationOneStartPos = Pos("OneStart", 0); s.illustrationTwoStartPos = Pos("TwoStart", 10);
            s.illustrationSlideOutPos = Pos("SlideOut", -10); s.illustrationSlideInPos = Pos("SlideIn", 10);
            s.illustrationOne = Scenes.Add<Image>("One", canvas).gameObject;
            s.illustrationOne.GetComponent<Image>().sprite = sprites[0];
            s.illustrationTwo = Scenes.Add<Image>("Two", canvas).gameObject;
            s.illustrationTwo.transform.position = s.illustrationTwoStartPos.position;
            return s;
        }

        [Fact]
        public void MenuWidgetsFadeSwipeTapExpireAndLoadTheirSceneWhenPaid()
        {
            Game.Launch();
            // Stores the hash FullVersionIAP computes under the IAP key, the paid state under
            // which the garage button loads its scene.
            PlayerPrefs.SetString("IAP", FullVersionIAP.ComputeIAPHash());
            Host.RegisterScene("Garage", () => { });
            var sprites = Pictures();
            UIFade popup = null; IllustrationsSlider slider = null; TapParticles tap = null; GameObject hint = null;
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                Scenes.Add<FullVersionIAP>("FullVersionIAP");
                var canvas = Scenes.Add<Canvas>("Canvas").transform;
                popup = Scenes.Add<UIFade>("Popup", canvas);
                popup.closedAtStart = true;
                slider = Slider(canvas, sprites);
                var particles = Host.Prefab(Scenes.Obj("TapParticles"));
                particles.AddComponent<ParticleSystem>();
                tap = Scenes.Add<TapParticles>("Tap");
                tap.prefabTapParticles = particles.transform;
                hint = Scenes.Obj("Hint");
                hint.AddComponent<DestroyAfterDelay>().delay = 3;
                var garage = Scenes.Add<SceneLoaderManager>("GarageButton");
                garage.sceneToLoad = "Garage";
                garage.gameObject.AddComponent<BoxCollider2D>();
                garage.transform.position = new Vector3(5, 0, 0);
            });
            Host.Step();
            Assert.False(popup.gameObject.activeSelf);

            // Half a second is enough for either fade to finish: full alpha after fading in,
            // inactive after fading out.
            popup.FadeIn(); Host.Run(0.5f);
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(1f, popup.GetAlpha());
            popup.FadeOut(); Host.Run(0.5f);
            Assert.False(popup.gameObject.activeSelf);

            // A 300 px drag to the right goes back one picture, from A round to the last one, C.
            Mouse(Center, Center + new Vector3(300, 0, 0));
            Host.Run(1.5f);
            Assert.Same(sprites[2], Shown(slider));

            // A tap at Center spawns exactly one particle system at the world origin, and 2.1 s
            // later it is gone.
            Touch(Center, Center);
            var spawned = Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
            Assert.Equal(Vector2.zero, (Vector2)spawned.transform.position);
            Host.Run(2.1f);
            Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
            // By now 0.5 + 0.5 + 1.5 + 2.1 = 4.6 s have run, past the hint's delay of 3, so the
            // hint has been destroyed and Unity's == makes it equal null.
            Assert.True(hint == null);

            var tutoParent = Scenes.Obj("Hand").transform;
            // TapTuto adds one child under the parent it is given.
            tap.TapTuto(Vector3.zero, tutoParent);
            Assert.Equal(1, tutoParent.childCount);

            // The button sits at world (5,0,0); touching its screen point loads the registered
            // Garage scene.
            var button = Camera.main.WorldToScreenPoint(new Vector3(5, 0, 0));
            Touch(button, button);
            Assert.Equal("Garage", SceneManager.GetActiveScene().name);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(0.04f, true)]
        [InlineData(0.06f, false)]
        public void TouchClicksOnlyWhenItEndsWithinFivePercentOfTheScreenWidth(float moved, bool clicks)
        {
            Game.Launch();
            var clip = Host.CreateClip("Honk");
            MultiTouchButtonPlayAudio horn = null;
            GameObject observed = null;
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                horn = Scenes.Add<MultiTouchButtonPlayAudio>("Horn");
                horn.tabClips = new[] { clip };
                horn.gameObject.AddComponent<BoxCollider2D>();
            });
            horn.AddObserverOnClicked(go => observed = go);
            // The touch moves 4 % or 6 % of the screen width before release; only under the 5 %
            // bound does it count as a click, which both plays the clip and notifies the observer.
            Touch(Center, Center + new Vector3(Screen.width * moved, 0, 0));

            Assert.Equal(clicks, SoundManager.Instance.audioSource.OneShots.Contains(clip));
            Assert.Equal(clicks ? horn.gameObject : null, observed);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void SceneLoaderLoadsOnlyForTheSchoolEditionWhenUnpaid(bool school, bool loads)
        {
            Game.Launch();
            // Both scenes are registered empty; Menu is made active, so staying there is visible
            // when nothing loads.
            Host.RegisterScene("Menu", () => { });
            Host.RegisterScene("CompetitionGame", () => { });
            Host.LoadScene("Menu");
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                // This test stores no paid value, so the school edition flag decides whether the
                // button loads.
                Scenes.Add<FullVersionIAP>("FullVersionIAP").isSchoolEdition = school;
                var button = Scenes.Add<SceneLoaderManager>("Competition");
                button.sceneToLoad = "CompetitionGame";
                button.gameObject.AddComponent<BoxCollider2D>();
            });
            Touch(Center, Center);
            Host.Step();
            Assert.Equal(loads ? "CompetitionGame" : "Menu", SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void SlideClosesByTheScaledRectAndOpensAfterItsDelay(bool isLocal, bool closedAtStart)
        {
            Game.Launch();
            UISlide slide = null;
            Host.Build(() =>
            {
                var canvas = Scenes.Add<Canvas>("Canvas");
                // With scale factor 2 and a panel 50 wide, the close slide covers 50 × 2 = 100
                // along (1,0).
                canvas.scaleFactor = 2;
                canvas.transform.position = new Vector3(100, 0, 0);
                slide = Scenes.Add<UISlide>("Panel", canvas.transform);
                ((RectTransform)slide.transform).sizeDelta = new Vector2(50, 30);
                slide.transform.localPosition = new Vector3(10, 0, 0);
                slide.slideCloseDirection = new Vector2(1, 0);
                slide.isLocal = isLocal; slide.closedAtStart = closedAtStart; slide.delayIn = 0.5f;
            });
            Host.Step();
            // Opened is the canvas at x = 100 plus the panel's local x of 10; closed adds the 100
            // of the scaled width. Both cases of isLocal expect the same points.
            Vector3 opened = new Vector3(110, 0, 0), closed = new Vector3(210, 0, 0);
            Assert.Equal(closedAtStart ? closed : opened, slide.transform.position);
            Assert.Equal(!closedAtStart, slide.gameObject.activeSelf);

            slide.SlideOut(); Host.Run(1.1f);
            Assert.Equal(closed, slide.transform.position);
            Assert.False(slide.gameObject.activeSelf);

            // At 0.4 s the delay of 0.5 has not passed: the panel is already active but still at
            // the closed point; by 1.6 s it has slid open.
            slide.SlideIn(); Host.Run(0.4f);
            Assert.True(slide.gameObject.activeSelf);
            Assert.Equal(closed, slide.transform.position);
            Host.Run(1.2f);
            Assert.Equal(opened, slide.transform.position);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FadesEndFullyShownOrHiddenAndHideOnlyWhenTheyManageIt(bool manageIsActive)
        {
            Game.Launch();
            UIFade panel = null; UIImageFade image = null;
            Host.Build(() =>
            {
                panel = Scenes.Add<UIFade>("Panel");
                panel.manageIsActive = manageIsActive;
                panel.fadeOutScale = 0.5f;
                image = Scenes.Add<Image>("Star").gameObject.AddComponent<UIImageFade>();
                image.manageIsActive = manageIsActive;
            });
            // The panel fades with its defaults and the image with explicit arguments; both end
            // within 0.5 s at alpha 0 and half scale, the panel's half scale coming from
            // fadeOutScale.
            panel.FadeOut(); image.FadeOut(0.25f, 0.5f); Host.Run(0.5f);
            Assert.Equal((0f, 0f), (panel.GetAlpha(), image.GetAlpha()));
            Assert.Equal(0.5f, panel.transform.localScale.x);
            Assert.Equal(0.5f, image.transform.localScale.x);
            // Only with manageIsActive does fading out deactivate the panel and disable the image.
            Assert.Equal(!manageIsActive, panel.gameObject.activeSelf);
            Assert.Equal(!manageIsActive, image.GetComponent<Image>().enabled);

            panel.FadeIn(0.25f, 0.5f); image.FadeIn(0.25f, 0.5f); Host.Run(0.5f);
            Assert.True(panel.gameObject.activeSelf && image.GetComponent<Image>().enabled);
            // Fading in restores alpha 1 and the image's scale of 1, and turns back on whatever
            // fading out turned off.
            Assert.Equal((1f, 1f, 1f), (panel.GetAlpha(), image.GetAlpha(), image.transform.localScale.x));
        }

        [Fact]
        public void SliderIgnoresShortDragsAndTurnsByItselfAfterTwentyThenTenSeconds()
        {
            Game.Launch();
            var sprites = Pictures();
            IllustrationsSlider slider = null;
            Host.Build(() => slider = Slider(Scenes.Add<Canvas>("Canvas").transform, sprites));

            // A 90 px drag to the left is too short to turn the slider.
            Mouse(Center, Center - new Vector3(90, 0, 0));
            // Counting only the Run calls: still A at 19.5 s, B by 21.5 s with dot 1 no longer
            // white, still B at 31 s and C by 33.5 s.
            Host.Run(19.5f);
            Assert.Same(sprites[0], Shown(slider));
            Host.Run(2f);
            Assert.Same(sprites[1], Shown(slider));
            Assert.NotEqual(Color.white, slider.illustrationsDots[1].color);
            Host.Run(9.5f);
            Assert.Same(sprites[1], Shown(slider));
            Host.Run(2.5f);
            Assert.Same(sprites[2], Shown(slider));
            // After the turn the first image is back at its start anchor.
            Assert.Equal(slider.illustrationOneStartPos.position, slider.illustrationOne.transform.position);
        }

        [Fact]
        public void ScrollButtonsScrollWhileHeldAndGarageArrowsHideAtTheEnds()
        {
            Game.Launch();
            ScrollRect arrows = null, cars = null; GarageManager garage = null;
            TrackScrollButton up = null; SelectCarScrollButton left = null, right = null;
            // Local builder: a 100 by 100 view over content of the given size, so only one axis
            // can scroll.
            ScrollRect Scroll(string n, Vector2 content)
            {
                var s = Scenes.Add<ScrollRect>(n);
                ((RectTransform)s.transform).sizeDelta = new Vector2(100, 100);
                s.content = (RectTransform)Scenes.Obj("Content", s.transform).transform;
                s.content.sizeDelta = content;
                return s;
            }
            Host.Build(() =>
            {
                var track = Scenes.Add<TrackGameManager>("TrackGameManager");
                track.enabled = false; // only its scroll rect is read here
                track.ArrowContainerScrollRect = arrows = Scroll("Arrows", new Vector2(100, 1000));
                up = Scenes.Add<TrackScrollButton>("ScrollUp");
                garage = Scenes.Add<GarageManager>("GarageManager");
                garage.enabled = false;
                garage.selectCarScrollRect = cars = Scroll("Cars", new Vector2(1000, 100));
                garage.leftArrow = Scenes.Obj("LeftArrow"); garage.rightArrow = Scenes.Obj("RightArrow");
                // Both scroll buttons are the same component type; in this setup they differ only
                // by object name.
                left = Scenes.Add<SelectCarScrollButton>("ScrollLeft");
                right = Scenes.Add<SelectCarScrollButton>("ScrollRight");
            });
            Host.Step();
            // Both views start at 0: the bottom for the arrows and the left end for the cars.
            arrows.verticalNormalizedPosition = 0;
            cars.horizontalNormalizedPosition = 0;
            var press = new PointerEventData(EventSystem.current);

            up.OnPointerDown(press); Host.Run(1f);
            // One second of holding moves the arrows view off 0 but not all the way to the other
            // end.
            Assert.InRange(arrows.verticalNormalizedPosition, 0.1f, 0.9f);
            up.OnPointerUp(press);

            Host.Step();
            Assert.False(garage.leftArrow.activeSelf);
            right.OnPointerDown(press);
            // Holding right scrolls until the right arrow hides, within 5 s; by then the view is
            // past 0.99 and the left arrow is shown.
            Assert.True(Host.RunUntil(() => !garage.rightArrow.activeSelf, 5f));
            Assert.True(garage.leftArrow.activeSelf);
            Assert.True(cars.horizontalNormalizedPosition > 0.99f);
            right.OnPointerUp(press);
            left.OnPointerDown(press); Host.Run(0.5f);
            // Half a second of holding left moves away from the right end, so the right arrow
            // shows again.
            Assert.True(garage.rightArrow.activeSelf);
        }
    }
}
