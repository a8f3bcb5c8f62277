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
            BootToRace();
            Racing();
            var zone = Place<ForceInLevel>("ForceZone", f => { f.Force = 10f; f.ForceAngle = 90f; f.Impulse = 5f; f.RotationForce = 1f; f.RotationImpulse = 2f; f.ForceTrigger = Trig(f, "ForceTrigger"); });
            var body = Bike.BikeBody;
            Vector2 force = body.totalForce;
            float torque = body.totalTorque;
            Enter(zone.ForceTrigger, BikeBody);
            Assert.Equal(new Vector2(5f, 0f), body.totalForce - force);
            Assert.Equal(2f, body.totalTorque - torque);
            // The bike's colliders each stay in the same physics step; the force is applied once a step.
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", BikeBody);
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", BikeBody);
            Assert.Equal(10f, body.totalForce.y - force.y, 3);
            Assert.Equal(3f, body.totalTorque - torque);

            // A ball gets the entry impulse and then the steady force, and the bike inside keeps its own;
            // a ball that left gets none; a restart forgets it.
            var ball = new GameObject("BallInLevel").AddComponent<Rigidbody2D>();
            var ballCollider = ball.gameObject.AddComponent<CircleCollider2D>();
            Enter(zone.ForceTrigger, ballCollider);
            EngineLoop.Frame(Time.fixedDeltaTime);
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", ballCollider);
            Assert.Equal(5f, ball.totalForce.x, 3);
            Assert.Equal(10f, ball.totalForce.y, 3);
            Assert.Equal(20f, body.totalForce.y - force.y, 3);
            Exit(zone.ForceTrigger, ballCollider);
            EngineLoop.Frame(Time.fixedDeltaTime);
            zone.ForceTrigger.SendMessage("OnTriggerStay2D", BikeBody);
            Assert.Equal(10f, ball.totalForce.y, 3);
            Enter(zone.ForceTrigger, ballCollider);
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

        [Fact]
        public void MoversFollowTheRaceClockAndRestartFromTheCheckpointOrTheStart()
        {
            BootToRace();
            var platform = new GameObject("Platform").transform;
            var path = Place<MovementOnPathInLevel>("Path", m =>
            {
                m.transform.localPosition = new Vector3(10f, 5f, 0f);
                Child<Transform>(m, "P1", 2f, 0f);
                Child<Transform>(m, "P2", 2f, 4f);
                m.target = platform;
                m.totalTimeForPath = 2f;
            });
            var rotor = Place<RotateInLevel>("Rotor");
            var pendulum = Place<PendulumInLevel>("Pendulum");
            var release = Trig(pendulum, "Release");
            var seesaw = Place<SeesawInLevel>("Seesaw", s => s.gameObject.AddComponent<MeshRenderer>());

            // Still while waiting; along the path and turning (90 degrees in 2 s, then 2 s still) while racing.
            Host.Wait(0.5f);
            Assert.Equal(0f, rotor.transform.localEulerAngles.z);
            Assert.Equal(Vector3.zero, platform.position);
            Racing();
            Host.Wait(0.5f);
            Assert.InRange(platform.position.x, 10.8f, 11.2f);
            Assert.InRange(rotor.transform.localEulerAngles.z, 20f, 25f);
            Host.Wait(1f);
            Assert.Equal(12f, platform.position.x, 3);
            Assert.InRange(platform.position.y, 6.8f, 7.2f);
            Host.Wait(1f);
            Assert.Equal(new Vector3(12f, 9f, 0f), platform.position);
            Assert.Equal(90f, rotor.transform.localEulerAngles.z, 3);

            // The pendulum drops off its joint when something passes; the seesaw's mesh is hidden by the level.
            Enter(release, BikeBody);
            Assert.False(pendulum.distanceJoint.enabled);
            Assert.False(pendulum.distanceJointObject.activeSelf);
            seesaw.GetComponent<MeshRenderer>().enabled = false;

            // The checkpoint keeps the path's time; a restart from there puts the platform back where it was.
            Restart("Btn StartFromBeginning");
            Assert.Equal(new Vector3(10f, 5f, 0f), platform.position);
            Assert.Equal(0f, rotor.transform.localEulerAngles.z);
            Assert.True(pendulum.distanceJoint.enabled);
            Assert.True(pendulum.distanceJointObject.activeSelf);
            Assert.True(seesaw.GetComponent<MeshRenderer>().enabled);
            Racing();
            Host.Wait(0.5f);
            Named("Trigger").SendMessage("OnTriggerEnter2D", BikeBody);
            var atCheckpoint = platform.position;
            Host.Wait(1f);
            Assert.NotEqual(atCheckpoint, platform.position);
            Restart("Btn StartFromCheckpoint");
            Assert.Equal(atCheckpoint, platform.position);
        }

        [Fact]
        public void ExplosionsLeafPilesAndPropsGoOffOnceAndComeBackOnRestart()
        {
            BootToRace();
            var explosion = Place<ExplosionInLevel>("Mine", e => { e.Explosion = Child<SingleExplosion>(e, "Explosion"); e.ExplosionForBike = Child<SingleExplosion>(e, "ExplosionForBike"); });
            var fuse = Trig(explosion, "Fuse");
            var leaves = Place<LeafPileInLevel>("LeafPile", l => { l.ExplodeTrigger = Trig(l, "ExplodeTrigger"); l.ProximityTrigger = Trig(l, "ProximityTrigger"); });
            var group = Place<PhysicsGroupInLevel>("Crates", g => Child<Rigidbody2D>(g, "Crate"));
            var crate = group.GetComponentInChildren<Rigidbody2D>();
            var log = Place<RigidbodyInLevel>("Log", r => { r.gameObject.AddComponent<Rigidbody2D>(); r.transform.localPosition = new Vector3(20f, 3f, 0f); });
            var spawn = Place<TreasureSpawnPointInLevel>("TreasureSpawn");
            spawn.TreasureItem = Place<TreasureItemInLevel>("Treasure");
            spawn.TreasureItem.SetData(null);
            // A pickup of a mechanic the rider already carries stays away.
            var carried = SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame.Inventory.GetItemsInSlots().First(i => i != null).Mechanic;
            Assert.False(Place<DisableIfMechanicInInventoryInLevel>("CarriedPickup", d => d.Mechanic = carried).gameObject.activeSelf);
            Assert.True(Place<DisableIfMechanicInInventoryInLevel>("NewPickup", d => d.Mechanic = Mechanic.Jetpack).gameObject.activeSelf);
            Racing();

            // The mine blows once (its sprites go, its particles play); a rewind to before brings it back.
            var before = explosion.RewindGetState();
            Enter(fuse, BikeBody);
            Assert.False(explosion.Sprites.activeSelf);
            Assert.True(explosion.ExplosionParticles.isPlaying);
            explosion.ExplosionParticles.Stop();
            Enter(fuse, BikeBody);
            Assert.False(explosion.ExplosionParticles.isPlaying);
            explosion.RewindSetState(before);
            Assert.True(explosion.Sprites.activeSelf);
            Enter(fuse, BikeBody);
            Assert.True(explosion.ExplosionParticles.isPlaying);

            // Leaves burst in the bike's direction of travel and pile up again once it has left.
            Bike.BikeBody.velocity = new Vector2(-4f, 0f);
            Enter(leaves.ProximityTrigger, BikeBody);
            Enter(leaves.ExplodeTrigger, BikeBody);
            Assert.False(leaves.LeafPileMesh.activeSelf);
            Assert.True(leaves.LeavesExplodingParticles.isPlaying);
            Assert.Equal(-1f, leaves.LeavesExplodingParticles.transform.localScale.x);
            Exit(leaves.ProximityTrigger, BikeBody);
            Assert.True(leaves.LeafPileMesh.activeSelf);
            Assert.Equal(1f, leaves.LeavesExplodingParticles.transform.localScale.x);

            // A group of bodies wakes while something is inside and sleeps when it leaves.
            var area = Trig(group, "Area");
            crate.Sleep();
            Enter(area, BikeBody);
            Assert.True(crate.IsAwake());
            Exit(area, BikeBody);
            Assert.True(crate.IsSleeping());

            // A restart puts the log back where the level placed it, the mine back up, the treasure away.
            var logBody = log.GetComponent<Rigidbody2D>();
            logBody.position = new Vector2(25f, 0f);
            logBody.velocity = new Vector2(3f, 1f);
            Assert.True(spawn.IsActive);
            Assert.True(spawn.TreasureItem.Chest.activeSelf);
            Assert.False(spawn.TreasureItem.Item.activeSelf);
            Restart("Btn StartFromBeginning");
            Assert.Equal(new Vector3(20f, 3f, 0f), log.transform.position);
            Assert.Equal(Vector2.zero, logBody.velocity);
            Assert.True(explosion.Sprites.activeSelf);
            Assert.False(spawn.IsActive);
        }

        [Fact]
        public void CloudsSnowWhileTheBikeIsNearAndLightningFlashesOverTheNearestCloud()
        {
            BootToRace();
            Racing();
            // Entering the cloud area makes its clouds (one per 50 square units) snowing; leaving takes them away.
            var area = Place<CloudAreaInLevel>("CloudArea", c => { c.Width = 20f; c.Height = 10f; });
            var near = Trig(area, "BikeProximity");
            Enter(near, BikeBody);
            var clouds = area.GetComponentsInChildren<CloudInLevel>();
            Assert.Equal(4, clouds.Length);
            Assert.All(clouds, c => Assert.True(c.SnowParticles.isPlaying));
            Assert.True(area.FreezeTrigger.activeSelf);
            Exit(near, BikeBody);
            Host.Wait(0.1f);
            Assert.Empty(area.GetComponentsInChildren<CloudInLevel>());
            Assert.False(area.FreezeTrigger.activeSelf);

            // Lightning within its interval over the cloud nearest the rider; the sky's light is put back when it goes.
            var ambient = RenderSettings.ambientLight;
            var lightnings = Place<LightningsInLevel>("Lightnings", l =>
            {
                l.DeltaTimeMin = l.DeltaTimeMax = 1f;
                l.CloudsParent = Child<Transform>(l, "Clouds");
                Child<MeshRenderer>(l.CloudsParent, "Near", Bike.transform.position.x + 5f, 10f);
                Child<MeshRenderer>(l.CloudsParent, "Far", Bike.transform.position.x + 300f, 10f);
                Child<ParticleSystem>(l, "Rays");
                l.CloudsMaterial = new MaterialWithMemory { Material = new Material(Shader.Find("Clouds")) };
            });
            var rays = lightnings.GetComponentInChildren<ParticleSystem>();
            Host.Wait(1.1f);
            Assert.True(rays.isPlaying);
            Assert.Equal(Named("Near").transform.position, rays.transform.position);
            Assert.True(lightnings.CloudsMaterial.Material.GetFloat("_EdgeBrightness") > 0f);
            lightnings.gameObject.SetActive(false);
            Assert.Equal(ambient, RenderSettings.ambientLight);
            Assert.Equal(0f, lightnings.CloudsMaterial.Material.GetFloat("_EdgeBrightness"));

            // A fire light flickers within its ranges around where it stands.
            var fire = Place<FireLightInLevel>("Fire", f => { Child<Light>(f, "Light", 3f, 1f).intensity = 2f; f.colors = new[] { Color.red, Color.yellow }; });
            var light = fire.GetComponentInChildren<Light>();
            for (int i = 0; i < 5; i++)
            {
                Host.Wait(0.4f);
                Assert.InRange(light.range, fire.SizeMin, fire.SizeMax);
                Assert.InRange(light.intensity, 1.5f, 2.5f);
                Assert.InRange(light.transform.position.x, 2.5f, 3.5f);
            }
        }

        [Fact]
        public void QualityLevelsSwapTerrainAndPropMaterialsAndThinTheFoliage()
        {
            BootToRace();
            var quality = new QualityMaterial { Low = new Material(Shader.Find("Low")), High = new Material(Shader.Find("High")) };
            var terrain = Place<TerrainGenerator>("Terrain", t =>
            {
                t.QualityMaterial = quality;
                t.CombinedTerrain = Child<MeshRenderer>(t, "Combined").gameObject;
                t.gameObject.AddComponent<FoliageGenerator>();
            });
            var trees = terrain.GetComponent<FoliageGenerator>().Trees;
            var tree = Enumerable.Range(0, 6).Select(i => Child<MeshRenderer>(trees, "Tree " + i)).ToArray();
            var sign = Place<QualityMaterialUpdater>("Sign", u => { u.gameObject.AddComponent<QualityChanger>(); u.QualityMaterial = quality; u.MeshRenderers.Add(u.gameObject.AddComponent<MeshRenderer>()); });
            var signRenderer = sign.GetComponent<MeshRenderer>();
            var ground = terrain.CombinedTerrain.GetComponent<MeshRenderer>();

            // Each level takes the best material at or below it, else the next one up; the lowest
            // levels show a third, then half of the trees.
            Game().ChangeQuality(0);
            Assert.Same(quality.Low, signRenderer.sharedMaterial);
            Assert.Same(quality.Low, ground.sharedMaterial);
            Assert.Equal(new[] { true, false, false, true, false, false }, tree.Select(r => r.enabled));
            Game().ChangeQuality(1);
            Assert.Equal(new[] { true, false, true, false, true, false }, tree.Select(r => r.enabled));
            Game().ChangeQuality(2);
            Assert.Same(quality.Low, signRenderer.sharedMaterial);
            Assert.All(tree, r => Assert.True(r.enabled));
            Game().ChangeQuality(4);
            Assert.Same(quality.High, signRenderer.sharedMaterial);
            Assert.Same(quality.High, ground.sharedMaterial);
            quality.Low = null;
            Game().ChangeQuality(0);
            Assert.Same(quality.High, signRenderer.sharedMaterial);
        }
    }
}
