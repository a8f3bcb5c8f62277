using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Root of the player's bike and rider. Level objects find the bike through it
    /// (GetComponentInParent), and Bike's rewind and the rocket pool rely on it being Bike's parent.
    /// </summary>
    public class BikeAndCharacter : MonoBehaviour
    {
        // The rider comes first so the bike finds this one instead of making its own.
        public Character Character;
        public Bike Bike;

        protected void Awake()
        {
            if (Character == null)
                Character = GetComponentInChildren<Character>(true);
            if (Bike == null)
                Bike = GetComponentInChildren<Bike>(true);
        }
    }
}
