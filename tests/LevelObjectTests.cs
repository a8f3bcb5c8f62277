using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.Helpers;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>Level objects in the tutorial race, built as a level scene holds them, entered the way the physics reports it.</summary>
    public class LevelObjectTests : GameTest
    {
        static Bike Bike => Object.FindObjectsOfType<Bike>().FirstOrDefault();
        static Collider2D BikeBody => Bike.GetComponent<Collider2D>();
        static GameObject Named(string name) => Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

        void Race()
        {
            BootToRace();
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => Game().IsRacing);
        }

        /// <summary>A trigger with its collider child, as placed in a level.</summary>
        [Fact]
        public void TriggersReachTheBikeTheGameAndTheirReceiversAndPickupsRewind()
        {
            Race();

            // A pickup collected a while after entering, once; its rewind state brings it back.
            var pickup = new GameObject("Pickup").AddComponent<PickupInLevel>();
            var collect = Trigger<TriggerInLevel>("Collect", pickup.gameObject);
            collect.TriggerType = TriggerInLevel.TriggeredBy.TimeAfterOnEnter;
            var before = RewinderUtils.GetRewindStatesInChildren(pickup.transform, true);
            collect.Trigger2D.SendMessage("OnTriggerEnter2D", BikeBody);
            Host.Wait(0.2f);
            Assert.True(pickup.gameObject.activeSelf);
            Host.Wait(0.5f);
            Assert.False(pickup.gameObject.activeSelf);
            Assert.False(collect.Trigger2D.gameObject.activeSelf);
            RewinderUtils.SetRewindStatesInChildrenInOrder(pickup.transform, before, true);
            Assert.True(pickup.gameObject.activeSelf);

            // The magnet pulls a pickup to its centre within a second.
            pickup.Magnetize(Bike.transform);
            Host.Wait(1.1f);
            Assert.Equal(Bike.transform.position, pickup.transform.position);

            // A timed trigger that may fire only while racing: its time runs out in the pause, it fires once the race goes on.
            collect.TriggerEvenIfGameOver = false;
            collect.Trigger2D.SendMessage("OnTriggerEnter2D", BikeBody);
            Do("key Escape");
            Until(() => Dialog<UiGamePause>() != null);
            Host.Wait(0.7f);
            Assert.True(pickup.gameObject.activeSelf);
            Do("key Escape");
            Until(() => Game().IsRacing);
            Host.Wait(0.1f);
            Assert.False(pickup.gameObject.activeSelf);

            // A level key the bike forwards to the game: the jump unlocks.
            Assert.False(Bike.ItemJumpEnabled);
            var unlock = Trigger<TriggerInLevel>("JumpUnlock");
            unlock.Key = TriggerInLevel.TriggerKey.JumpUnlock;
            unlock.Trigger2D.SendMessage("OnTriggerEnter2D", BikeBody);
            Host.Wait(0.1f);
            Assert.True(Bike.ItemJumpEnabled);

            // Rocket and teleport pickups count while the bike carries neither item.
            foreach (var key in new[] { TriggerInLevel.TriggerKey.Rocket, TriggerInLevel.TriggerKey.Teleport })
            {
                var pickups = Trigger<TriggerInLevel>(key.ToString());
                pickups.Key = key;
                pickups.FloatValue = 1f;
                pickups.Trigger2D.SendMessage("OnTriggerEnter2D", BikeBody);
            }
            Host.Wait(0.1f);
            Assert.Equal(1, Bike.Rockets);
            Assert.Equal(1, Bike.Teleports);
            Assert.False(Host.Main.LoadingScreen.IsShowingError);

            // A slow-motion area slows the race while the bike is inside.
            var area = Trigger<TriggerAreaInLevel>("SlowMotion");
            area.Key = TriggerAreaInLevel.TriggerKey.SlowMotion;
            area.FloatValue = 0.5f;
            area.Trigger2D.SendMessage("OnTriggerEnter2D", BikeBody);
            Host.Wait(0.1f);
            Assert.Equal(0.5f, Time.timeScale);
            // One of the bike's wheels leaving, which holds no receiver, does not end it.
            area.Trigger2D.SendMessage("OnTriggerExit2D", Bike.FrontWheel.AddComponent<CircleCollider2D>());
            Host.Wait(0.1f);
            Assert.Equal(0.5f, Time.timeScale);
            area.Trigger2D.SendMessage("OnTriggerExit2D", BikeBody);
            Host.Wait(0.1f);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void QualityLevelsSwitchTheLevelsDetailAndGodRays()
        {
            Race();
            Game().ChangeQuality(0);
            Assert.False(Named("HighQualityProps").activeSelf);
            Assert.False(Named("GodRay").GetComponent<MeshRenderer>().enabled);
            Game().ChangeQuality(2);
            Assert.False(Named("HighQualityProps").activeSelf);
            Assert.True(Named("GodRay").GetComponent<MeshRenderer>().enabled);
            Game().ChangeQuality(3);
            Assert.True(Named("HighQualityProps").activeSelf);
        }
    }
}
