using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zenvelin.Helpers;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>Zones, explosions, movers, props, clouds and lights of a level, placed as its scene holds them and driven by the race and the triggers the physics would fire.</summary>
    public class ZoneAndMoverTests : GameTest
    {
        static Bike Bike => UnityEngine.Object.FindObjectsOfType<Bike>().FirstOrDefault();
        static Collider2D BikeBody => Bike.GetComponent<Collider2D>();
        static GameObject Named(string name) => UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        static Game.GameState State => Game().StateMachine.State;

        void Waiting()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded && State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
        }

        void Racing()
        {
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => Game().IsRacing);
        }

        /// <summary>Restarts through the pause menu, from the beginning or the checkpoint.</summary>
        void Restart(string button)
        {
            Do("key Escape");
            Until(() => Dialog<UiGamePause>() != null);
            Do("click " + button);
            Until(() => State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
        }

        /// <summary>A level object as the scene holds it: the fields the inspector sets, the rest deserialized, awake in the
        /// level, where the game finds it as if the scene had held it at load.</summary>
        T Place<T>(string name, Action<T> set = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(Named("Level").transform, false);
            var c = go.AddComponent<T>();
            set?.Invoke(c);
            SerializedDefaults.Fill(c, go);
            go.SetActive(true);
            ((IDictionary)typeof(Game).GetField("levelObjectCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game())).Clear();
            return c;
        }

        static T Child<T>(Component parent, string name, float x = 0f, float y = 0f) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go.AddComponent<T>();
        }

        /// <summary>A trigger child: its collider and the forwarder to the receivers above it.</summary>
        static Trigger2D Trig(Component parent, string name)
        {
            var t = Child<Trigger2D>(parent, name);
            t.gameObject.AddComponent<BoxCollider2D>();
            return t;
        }

        static void Enter(Trigger2D t, Collider2D other) => t.SendMessage("OnTriggerEnter2D", other);
        static void Exit(Trigger2D t, Collider2D other) => t.SendMessage("OnTriggerExit2D", other);

        [Fact]
        public void ForceZonesPushTheBikeAndBallsAndGravityZonesRunFromAlertToRelease()
        {
            Waiting();
            Racing();
            var zone = Place<ForceInLevel>("ForceZone", f => { f.Force = 10f; f.ForceAngle = 90f; f.Impulse = 5f; f.RotationForce = 1f; f.RotationImpulse = 2f; f.ForceTrigger = Trig(f, "ForceTrigger"); });
            var body = Bike.BikeBody;
            Vector2 force = body.totalForce;
            float torque = body.totalTorque;
            Enter(zone.ForceTrigger, BikeBody);
            Assert.Equal(new Vector2(5f, 0f), body.totalForce - force);
            Assert.Equal(2f, body.totalTorque - torque);
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", BikeBody);
            Assert.Equal(10f, body.totalForce.y - force.y, 3);
            Assert.Equal(3f, body.totalTorque - torque);

            // A ball gets the entry impulse and then the steady force; a restart forgets it.
            var ball = new GameObject("BallInLevel").AddComponent<Rigidbody2D>();
            var ballCollider = ball.gameObject.AddComponent<CircleCollider2D>();
            Enter(zone.ForceTrigger, ballCollider);
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", ballCollider);
            Assert.Equal(5f, ball.totalForce.x, 3);
            Assert.Equal(10f, ball.totalForce.y, 3);
            Restart("Btn StartFromBeginning");
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", ballCollider);
            Assert.Equal(10f, ball.totalForce.y, 3);

            // Gravity: the alert needs the gravity item; the bike's toggle starts the effect, which
            // ends after its duration and a release; the auto trigger starts it, a restart ends it.
            Racing();
            var gravity = Place<GravityInLevel>("GravityZone", g =>
            {
                g.ProximityTrigger = Trig(g, "Proximity");
                g.AlertTrigger = Trig(g, "Alert");
                g.AutoEnableTrigger = Trig(g, "AutoEnable");
                g.EffectArea = Child<BoxCollider2D>(g, "EffectArea").gameObject;
            });
            Enter(gravity.ProximityTrigger, BikeBody);
            Assert.True(gravity.ProximityEffects.activeSelf);
            Exit(gravity.ProximityTrigger, BikeBody);
            Assert.False(gravity.ProximityEffects.activeSelf);
            gravity.AlertEffects.SetActive(false);
            Enter(gravity.AlertTrigger, BikeBody);
            Assert.False(gravity.AlertEffects.activeSelf);
            Bike.ItemGravityEnabled = true;
            Enter(gravity.AlertTrigger, BikeBody);
            Assert.True(gravity.AlertEffects.activeSelf);
            Bike.ToggleGravity();
            Assert.True(gravity.IsAlertAndOn);
            Assert.True(gravity.ActiveEffects.activeSelf);
            Assert.False(gravity.ProximityRing.activeSelf);
            Host.Wait(4.2f);
            Assert.False(gravity.IsAlertAndOn);
            Assert.False(gravity.ActiveEffects.activeSelf);
            Assert.False(gravity.ProximityRing.activeSelf);
            Host.Wait(1.2f);
            Assert.True(gravity.ProximityRing.activeSelf);
            Assert.False(gravity.AlertEffects.activeSelf);
            Enter(gravity.AutoEnableTrigger, BikeBody);
            Assert.True(gravity.ActiveEffects.activeSelf);
            Restart("Btn StartFromBeginning");
            Assert.False(gravity.ActiveEffects.activeSelf);
            Assert.True(gravity.ProximityRing.activeSelf);
        }
    }
}
