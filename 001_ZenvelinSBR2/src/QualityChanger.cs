/*
 * Passes a new quality level to every IQualityChanger that Utils.GetScriptsWithInterface returns
 * for this GameObject.
 */
using Zenvelin.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class QualityChanger : MonoBehaviour
    {
        public void ChangeQualityLevel(int newQualityLevel)
        {
            Utils.GetScriptsWithInterface<IQualityChanger>(out List<IQualityChanger> scripts, this.gameObject);
            foreach (var script in scripts)
            {
                script.ChangeQualityLevel(newQualityLevel);
            }
        }
    }
}
