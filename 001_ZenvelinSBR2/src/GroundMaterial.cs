using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// What a terrain is made of, for the bike's dirt particles and cloud effects.
    /// </summary>
    public class GroundMaterial : MonoBehaviour
    {
        [Serializable]
        public class GroundProperties
        {
            public TerrainType TerrainType = TerrainType.Forest;
            public Color DirtParticleColor1 = new Color(0.45f, 0.33f, 0.2f);
            public Color DirtParticleColor2 = new Color(0.3f, 0.22f, 0.14f);
            public float SpeedUpParticleRateConstMin = 10f;
            public float SpeedUpParticleRateConstMax = 30f;
            public float SpeedUpParticlesRateOverDistance = 2f;
        }

        public GroundProperties Properties = new GroundProperties();
    }
}
