/*
 * On load, makes sure each owned Boost, Jump and Glider mechanic sits in an action slot, putting
 * the first matching item in Action0, Action1 or Action2 when that mechanic is not yet slotted
 * anywhere.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class TutorialLevel101 : MonoBehaviour
    {
        
        protected Game game;
        
        void Awake()
        {
            // Game must already be loaded when this Awake runs, since its inventory is read at
            // once.
            game = Utils.FindObjectInAllLoadedScenes<Game>(true);
            var inventory = game.Inventory;
            if(inventory.HasMechanic(Mechanic.Boost) && !inventory.IsMechanicInSlots(Mechanic.Boost))
            {
                game.Inventory.SetItemInSlot(SlotCategory.Action0, game.Inventory.GetFirstItemWithMechanic(Mechanic.Boost));
            }
            if(inventory.HasMechanic(Mechanic.Jump) && !inventory.IsMechanicInSlots(Mechanic.Jump))
            {
                game.Inventory.SetItemInSlot(SlotCategory.Action1, game.Inventory.GetFirstItemWithMechanic(Mechanic.Jump));
            }
            if(inventory.HasMechanic(Mechanic.Glider) && !inventory.IsMechanicInSlots(Mechanic.Glider))
            {
                game.Inventory.SetItemInSlot(SlotCategory.Action2, game.Inventory.GetFirstItemWithMechanic(Mechanic.Glider));
            }
        }
    }
}
