using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>The race camera (job 40): the cameraman on the spawned rider, the particles riding with the camera.</summary>
    public class CameraTests : GameTest
    {
        [Fact]
        public void TheRaceCameraCentresOnTheRiderKeepsHimInTheSafeZoneAndCarriesTheParticles()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded && Object.FindObjectOfType<Character>() != null);
            var game = Game();
            var rider = Object.FindObjectOfType<Character>();
            var holder = game.CameraHolder.transform;
            var particles = game.CameraParticles;

            // Spawned: centred on the rider's tracked point, zoomed out until every point of interest shows.
            var points = new List<Vector3>();
            rider.FillPositionsToTrackForCamera(points);
            Assert.Equal(points[0].x, holder.position.x, 3);
            Assert.Equal(points[0].y, holder.position.y, 3);
            rider.FillPointsOfInterestForCamera(points);
            Assert.All(points, p => AssertInView(game.Camera, p, 0f));
            Assert.InRange(-holder.position.z, game.Cameraman.Config.MinDistance, game.Cameraman.Config.MaxDistance);

            // The race starts; the rider jumps 40 ahead: after one step he sits on the safe zone's edge.
            Do("wait 0.1");
            Do("key " + Zenvelin.SBR2.Game.KeySpeedRight);
            Assert.True(game.IsRacing);
            rider.transform.parent.position += new Vector3(40f, 0f, 0f);
            EngineLoop.Frame(Time.fixedDeltaTime);
            var margins = game.Cameraman.Config.SafeZoneMargins;
            Assert.Equal(1f - margins.x, game.Camera.WorldToViewportPoint(rider.GetWorldPosition()).x, 3);

            // Later the camera has caught up, and the particles sit on the camera and emit.
            Do("wait 1");
            rider.FillPositionsToTrackForCamera(points);
            Assert.Equal(points[0].x, holder.position.x, 1);
            Assert.Equal(game.Camera.transform.position, particles.transform.position);
            Assert.True(Emitting(particles.ParticlesConstant) && Emitting(particles.ParticlesStanding));

            // A dark bike stops every emitter.
            rider.Bike.Color = Color.black;
            Do("wait 0.1");
            Assert.False(Emitting(particles.ParticlesConstant) || Emitting(particles.ParticlesStanding) || Emitting(particles.ParticlesMoving));
        }

        /// <summary>A tracked object as the rider gives it: one point to follow, its points of interest.</summary>
        class Tracked : ICameraman2DObject
        {
            public Vector3 Position;
            public Vector3[] Interest = new Vector3[0];
            public bool IsActive() => true;
            public Vector3 GetWorldPosition() => Position;
            public void FillPositionsToTrackForCamera(List<Vector3> positions) { positions.Clear(); positions.Add(Position); }
            public void FillPointsOfInterestForCamera(List<Vector3> positions) { positions.Clear(); positions.Add(Position); positions.AddRange(Interest); }
            public Vector2 GetVelocityVectorInWorld() => Vector2.zero;
            public Vector2 GetForwardVectorInWorld() => Vector2.right;
        }

        [Fact]
        public void TheCameramanZoomsWithinItsLimitsAveragesExtraFocusAndHoldsWhileSlowedDown()
        {
            var holder = new GameObject("CameraHolder").transform;
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.SetParent(holder, false);
            var cameraman = new GameObject("Cameraman").AddComponent<Cameraman2D>();
            cameraman.Config = ScriptableObject.CreateInstance<CameramanConfig>();
            var tracked = new Tracked { Interest = new[] { new Vector3(0, 10, 0), new Vector3(0, -10, 0) } };
            cameraman.SetGameCamera(holder, camera);
            cameraman.SetObjectToTrack(tracked);

            // 10 above and below at a 60 degree field of view, plus the extra distance of 3.
            cameraman.CenterCameraOnTrackedObjects(true);
            Assert.Equal(-(10f / Mathf.Tan(30f * Mathf.Deg2Rad) + 3f), holder.position.z, 3);
            // Close points stop at the minimum distance; far ones at the maximum plus its offset, then moved by the offset.
            tracked.Interest = new Vector3[0];
            cameraman.CenterCameraOnTrackedObjects(true);
            Assert.Equal(-7f, holder.position.z, 3);
            tracked.Interest = new[] { new Vector3(0, 100, 0) };
            cameraman.MaxDistanceOffset = 5f;
            cameraman.DistanceOffset = 2f;
            cameraman.CenterCameraOnTrackedObjects(true);
            Assert.Equal(-28f, holder.position.z, 3);

            // Extra focus locations join the centre, once each, until removed.
            tracked.Interest = new Vector3[0];
            cameraman.AddExtraFocusLocations(new[] { new Vector3(6, 0, 0), new Vector3(6, 0, 0) });
            cameraman.CenterCameraOnTrackedObjects(true);
            Assert.Equal(3f, holder.position.x, 3);
            cameraman.RemoveExtraFocusLocations(new[] { new Vector3(6, 0, 0) });
            cameraman.CenterCameraOnTrackedObjects(true);
            Assert.Equal(0f, holder.position.x, 3);

            // Slowed to nothing for half a second the camera stays while the object moves in the safe zone, then follows.
            cameraman.ChangeFollowSpeedByFactorForTime(Vector2.zero, 0.5f);
            tracked.Position = new Vector3(2, 0, 0);
            EngineLoop.RunFor(0.4f);
            Assert.Equal(0f, holder.position.x, 3);
            EngineLoop.RunFor(2f);
            Assert.Equal(2f, holder.position.x, 2);
        }

        [Fact]
        public void TheJournalRidesWithItsCameraHolderAndScalesToTheScreen()
        {
            var journal = new GameObject("JournalHolder");
            var holder = journal.AddComponent<MenuJournalHolder>();
            holder.Animations = journal.AddComponent<Animation>();
            holder.Animations.AddClip(new AnimationClip { length = 0.75f }, MenuJournalHolder.ShowAnimClipName);
            holder.CameraHolder = new GameObject("MenuCameraHolder").transform;
            holder.CameraHolder.position = new Vector3(3, 4, -10);
            EngineLoop.Frame();
            Assert.Equal(new Vector3(3, 4, -10), journal.transform.position);
            holder.PlayShowAnimation();
            Assert.True(holder.Animations.IsPlaying(MenuJournalHolder.ShowAnimClipName));
            Assert.Equal(0.75f, holder.GetShowAnimLengthInSec());

            int width = Screen.width;
            try
            {
                var scalerObject = new GameObject("Journal");
                scalerObject.SetActive(false);
                var scaler = scalerObject.AddComponent<MenuJournalScaler>();
                scaler.Journal = journal;
                scalerObject.SetActive(true);
                Assert.Equal(new Vector3(1920f / 1080f / 1.71f, 1.09f, 1f), journal.transform.localScale);
                Screen.width = 2520; // a wider window: rescaled on the next frame
                EngineLoop.Frame();
                Assert.Equal(2520f / 1080f / 1.71f, journal.transform.localScale.x, 4);
                scaler.enabled = false;
                Assert.Equal(Vector3.one, journal.transform.localScale);
            }
            finally { Screen.width = width; }
        }

        static bool Emitting(ParticleSystem p) => Zenvelin.Helpers.UtilsParticles.IsPlayingAndEmitting(p);

        static void AssertInView(Camera camera, Vector3 point, float margin)
        {
            var vp = camera.WorldToViewportPoint(point);
            Assert.InRange(vp.x, margin, 1f - margin);
            Assert.InRange(vp.y, margin, 1f - margin);
        }
    }
}
