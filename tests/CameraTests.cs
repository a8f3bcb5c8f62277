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

        static bool Emitting(ParticleSystem p) => Zenvelin.Helpers.UtilsParticles.IsPlayingAndEmitting(p);

        static void AssertInView(Camera camera, Vector3 point, float margin)
        {
            var vp = camera.WorldToViewportPoint(point);
            Assert.InRange(vp.x, margin, 1f - margin);
            Assert.InRange(vp.y, margin, 1f - margin);
        }
    }
}
