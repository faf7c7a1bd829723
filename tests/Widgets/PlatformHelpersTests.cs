// The platform helpers as a scene holds them, on the platform, screen, language and edition given.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Widgets
{
    public class PlatformHelpersTests
    {
        /// <summary>
        /// 2436 by 1125 is a width-to-height ratio of about 2.165, above the 2.15 at which the top
        /// bar moves, so this screen gets the offset.
        /// </summary>
        [Fact]
        public void SchoolEditionOnAnIPhoneXInJapaneseAdaptsTheTrackScene()
        {
            Game.Launch();
            Host.SetPlatform(RuntimePlatform.IPhonePlayer);
            Host.SetScreen(2436, 1125);
            AccountManager.Instance.SetLanguage("ja");
            var jpBack = Host.CreateSprite("JpBack"); var jpFront = Host.CreateSprite("JpFront");
            // These locals are assigned inside the Build callback and read after it returns.
            GameObject restore = null, hiddenBalloon = null, car = null, victory = null;
            MoveOnIPhoneX topBar = null; SpriteRenderer road = null; BonusBannerSpriteSwap banner = null;
            BallonManager balloon = null; CameraFollow follow = null; CheatButton cheat = null;
            Host.Build(() =>
            {
                follow = Host.CreateMainCamera().gameObject.AddComponent<CameraFollow>();
                Scenes.Add<FullVersionIAP>("FullVersionIAP").isSchoolEdition = true;
                var canvas = Scenes.Add<Canvas>("Canvas").transform;
                restore = Scenes.Obj("RestorePurchase", canvas);
                // On the iPhone platform this flag leaves the restore button inactive after the
                // first step.
                restore.AddComponent<DisableForPlatform>().disableIfiOS = true;
                (topBar = Scenes.Add<MoveOnIPhoneX>("TopBar", canvas)).moveBy = new Vector2(0, -40);
                road = Scenes.Add<SpriteRenderer>("Road");
                var layer = road.gameObject.AddComponent<RenderLayer>();
                layer.sortingLayerName = "Foreground"; layer.sortingOrder = 3;
                banner = Scenes.Add<BonusBannerSpriteSwap>("BonusBanner", canvas);
                banner.jpBonusBackgroundSprite = jpBack; banner.jpBonusForegroundSprite = jpFront;
                banner.bonusBackgroundImage = Scenes.Add<Image>("Back", banner.transform);
                banner.bonusForegroundImage = Scenes.Add<Image>("Front", banner.transform);
                var slot = Scenes.Obj("BalloonSlot", canvas).transform;
                // The balloon starts at (4,2) and its slot is at (-3,8); after a step the balloon
                // is at (-3,2), taking the slot's x and keeping its own y.
                slot.position = new Vector3(-3, 8, 0);
                balloon = Scenes.Add<BallonManager>("Balloon", canvas);
                balloon.positionToTake = slot;
                balloon.transform.position = new Vector3(4, 2, 0);
                var shop = Scenes.Add<BallonManager>("ShopBalloon", canvas);
                // In the school edition a deactivating balloon is hidden; outside it, the last
                // test shows such a balloon staying active and in place.
                shop.isDeactivating = true; shop.positionToTake = slot;
                hiddenBalloon = shop.gameObject;
                // Chained assignment: the same new object becomes both the car and the camera's
                // target.
                follow.playerToFollow = car = Scenes.Obj("Car");
                follow.victory = victory = Scenes.Obj("Victory");
                cheat = Scenes.Add<CheatButton>("CheatButton", canvas);
            });
            // The car is moved after Build and before the step, so the camera and the victory
            // object must follow it to (6,-2,0).
            car.transform.position = new Vector3(6, -2, 0);
            Host.Step();

            Assert.False(restore.activeSelf);
            Assert.Equal(new Vector3(0, -40, 0), topBar.transform.localPosition);
            Assert.Equal(("Foreground", 3), (road.sortingLayerName, road.sortingOrder));
            Assert.Equal((jpBack, jpFront), (banner.bonusBackgroundImage.sprite, banner.bonusForegroundImage.sprite));
            Assert.False(hiddenBalloon.activeSelf);
            Assert.Equal(new Vector3(-3, 2, 0), balloon.transform.position);
            Assert.Equal(7, Camera.main.orthographicSize);
            Assert.Equal((car.transform.position, car.transform.position), (Camera.main.transform.position, victory.transform.position));

            var press = new PointerEventData(EventSystem.current);
            // Holding the cheat button for 5.5 s pushes holdTime past 5; leaving the button resets
            // it to 0 within one step.
            cheat.OnPointerEnter(press); Host.Run(5.5f);
            Assert.True(cheat.holdTime > 5f);
            cheat.OnPointerExit(press); Host.Step();
            Assert.Equal(0f, cheat.holdTime);
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>
        /// The last case flags only iOS while running on Android, so even with destroy set the
        /// object stays and stays active.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.Android, true, false, false)]
        [InlineData(RuntimePlatform.IPhonePlayer, false, true, true)]
        [InlineData(RuntimePlatform.Android, false, true, true)] // not its platform: stays
        public void PlatformObjectsAreDisabledOrDestroyedOnTheirPlatform(RuntimePlatform platform, bool ifAndroid, bool ifiOS, bool destroy)
        {
            Game.Launch();
            Host.SetPlatform(platform);
            DisableForPlatform button = null;
            Host.Build(() =>
            {
                button = Scenes.Add<DisableForPlatform>("StoreButton");
                button.disableIfAndroid = ifAndroid; button.disableIfiOS = ifiOS;
                button.destroyInsteadOfDisable = destroy;
            });
            Host.Step();
            var go = button.gameObject;
            // here tells whether the object is flagged for the platform the host runs as.
            bool here = platform == RuntimePlatform.Android ? ifAndroid : ifiOS;
            // A destroyed object compares equal to null through Unity's overloaded ==, so this
            // checks that destruction happened within one step.
            Assert.Equal(destroy && here, go == null);
            // When the object is not destroyed, it is active exactly when it is not flagged for
            // this platform.
            if (!destroy || !here) Assert.Equal(!here, go.activeSelf);
        }

        /// <summary>
        /// 2150/1000 is exactly 2.15 and moves; 2140/1000 is 2.14 and does not, so the bound is
        /// inclusive.
        /// </summary>
        [Theory]
        [InlineData(2150, 1000, true)]
        [InlineData(2140, 1000, false)]
        public void ContentMovesOnlyOnScreensAtLeastTwoPointFifteenWide(int width, int height, bool moves)
        {
            Game.Launch();
            Host.SetScreen(width, height);
            MoveOnIPhoneX bar = null;
            Host.Build(() =>
            {
                Host.CreateMainCamera();
                (bar = Scenes.Add<MoveOnIPhoneX>("TopBar")).moveBy = new Vector2(25, -40);
            });
            Host.Step();
            // On the wide screen moveBy becomes the local position, counted from zero.
            Assert.Equal(moves ? new Vector3(25, -40, 0) : Vector3.zero, bar.transform.localPosition);
        }

        /// <summary>
        /// Without isSchoolEdition a deactivating balloon stays active and keeps x = 4 instead of
        /// taking its slot's x.
        /// </summary>
        [Fact]
        public void OutsideTheSchoolEditionBalloonsStayAsPlaced()
        {
            Game.Launch();
            BallonManager balloon = null;
            Host.Build(() =>
            {
                Scenes.Add<FullVersionIAP>("FullVersionIAP");
                balloon = Scenes.Add<BallonManager>("ShopBalloon");
                balloon.isDeactivating = true;
                balloon.positionToTake = Scenes.Obj("Slot").transform;
                balloon.transform.position = new Vector3(4, 2, 0);
            });
            Host.Step();
            Assert.True(balloon.gameObject.activeSelf);
            Assert.Equal(4, balloon.transform.position.x);
        }
    }
}
