/*
 * Prepares the inventory for a tutorial level. Awake creates a common Jump and Boost item when the
 * player lacks them, then places the first Boost, Jump and Glider items into Action0, Action1 and
 * Action2. Glider is never created, so its slot is filled only when the player already owns one.
 * ToggleContainer flips the Container object's active state.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class TutorialLevelTrailer1 : MonoBehaviour
    {
        
        protected Game game;
        public GameObject Container;
        
        void Awake()
        {
            // Game must already be loaded, since Awake reads its inventory immediately.
            game = Utils.FindObjectInAllLoadedScenes<Game>(true);
            var inventory = game.Inventory;
            
            // Add missing Jump/Boost to inventory
            if(!inventory.HasMechanic(Mechanic.Jump))
            {
                var item = ItemFactory.Instance.CreateItem(Mechanic.Jump, ItemQuality.Common, 1, 0, 1, true, null);
                inventory.AddNewItem(item);
            }
            if(!inventory.HasMechanic(Mechanic.Boost))
            {
                var item = ItemFactory.Instance.CreateItem(Mechanic.Boost, ItemQuality.Common, 1, 0, 1, true, null);
                inventory.AddNewItem(item);
            }

            // move them to slots
            if(inventory.HasMechanic(Mechanic.Boost))
            {
                // This pass slots each owned mechanic without checking whether it is already
                // slotted, replacing whatever those slots held.
                game.Inventory.SetItemInSlot(SlotCategory.Action0, game.Inventory.GetFirstItemWithMechanic(Mechanic.Boost));
            }
            if(inventory.HasMechanic(Mechanic.Jump))
            {
                game.Inventory.SetItemInSlot(SlotCategory.Action1, game.Inventory.GetFirstItemWithMechanic(Mechanic.Jump));
            }
            if(inventory.HasMechanic(Mechanic.Glider))
            {
                game.Inventory.SetItemInSlot(SlotCategory.Action2, game.Inventory.GetFirstItemWithMechanic(Mechanic.Glider));
            }

            // Move them to slots if they arent already in there
            // (only needed IF the player has them ofc.)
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

        /// <summary>
        /// Each call flips Container's active state, so two calls leave it as it was.
        /// </summary>
        public void ToggleContainer()
        {
            Container.SetActive(!Container.activeSelf);
        }
    }
}
