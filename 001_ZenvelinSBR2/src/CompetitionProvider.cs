using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Hands out the single runtime Competition, for the player of the stored anchor.
    /// </summary>
    [CreateAssetMenu(fileName = "CompetitionProvider", menuName = "ScriptableObjects/CompetitionProvider", order = 1)]
    public class CompetitionProvider : ScriptableObject
    {
        [SerializeField]
        protected UserAnchorProvider UserAnchorProvider;

        [NonSerialized]
        protected Competition competition;

        public Competition Competition
        {
            get { return competition ?? (competition = new Competition(UserAnchorProvider)); }
        }
    }
}
