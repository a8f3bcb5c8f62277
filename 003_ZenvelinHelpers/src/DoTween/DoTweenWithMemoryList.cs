/*
 * Collects IDoTweenWithMemory wrappers without duplicates and restores them in insertion order.
 * Each wrapper's own kill listener is removed as it is restored.
 */
using System.Collections.Generic;

namespace Zenvelin.Helpers.DoTween
{
    public class DoTweenWithMemoryList
    {
        public List<IDoTweenWithMemory> Tweens = new List<IDoTweenWithMemory>(3);

        public void Add(IDoTweenWithMemory tweenWithMemory)
        {
            if(!Tweens.Contains(tweenWithMemory))
            {
                Tweens.Add(tweenWithMemory);
            }
        }

        public void Remove(IDoTweenWithMemory tweenWithMemory)
        {
            Tweens.Remove(tweenWithMemory);
        }

        public void Clear()
        {
            if (Tweens == null || Tweens.Count == 0)
                return;

            Tweens.Clear();
        }
        
        public void Restore()
        {
            if (Tweens == null || Tweens.Count == 0)
                return;
            
            foreach (var entry in Tweens)
            {
                entry.Restore();
            }
        }

        public void RestoreAndClear()
        {
            // Restore runs first because Clear drops the references, after which no values can be
            // written back.
            Restore();
            Clear();
        }
    }
}
