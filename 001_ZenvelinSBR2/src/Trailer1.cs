using Zenvelin.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class Trailer1 : MonoBehaviour
    {
        public AudioSource Music;
        public BiomeManagerInLevel BiomeManager;

        public GameObject StartEffects;

        public List<TimeToGo> TimedObjects;
        public List<TimeToGo> TimedObjects2;

        [System.Serializable]
        public class TimeToGo
        {
            public TerrainType TerrainType;
            public float EnableTime;
            /// <summary>
            /// -1 by default.
            /// </summary>
            public float DisableTime = -1;
            public GameObject GameObject;
        }

        protected Game game;
        public Game Game
        {
            get
            {
                if (game == null)
                {
                    game = Utils.FindObjectInAllLoadedScenes<Game>(true);
                }
                return game;
            }
        }

        public void Awake()
        {
            game = Utils.FindObjectInAllLoadedScenes<Game>(true);

            Inventory inventory = game.Inventory;

            // Makes sure the player has one item each of Jump, Boost and Glider so all three
            // action slots can be filled below.
            if(!inventory.HasMechanic(Mechanic.Jump))
            {
                inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Jump, ItemQuality.Common, 1, 0, 1, true));
            }

            if (!inventory.HasMechanic(Mechanic.Boost))
            {
                inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Boost, ItemQuality.Common, 1, 0, 1, true));
            }

            if (!inventory.HasMechanic(Mechanic.Glider))
            {
                inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Glider, ItemQuality.Common, 1, 0, 1, true));
            }

            Game.Inventory.SetItemInSlot(SlotCategory.Action0, Game.Inventory.GetFirstItemWithMechanic(Mechanic.Boost));
            Game.Inventory.SetItemInSlot(SlotCategory.Action1, Game.Inventory.GetFirstItemWithMechanic(Mechanic.Jump));
            Game.Inventory.SetItemInSlot(SlotCategory.Action2, Game.Inventory.GetFirstItemWithMechanic(Mechanic.Glider));
        }

        protected Game.GameState prevState;
        protected float time;

        public void Update()
        {
            Game.GameState state = Game.StateMachine.State;

            // Any change of state restarts the timer and resets both lists to their first object,
            // so the schedule begins again from the start of each race.
            if (prevState != state)
            {
                prevState = state;

                if (state == Game.GameState.Racing)
                {
                    Music.Play();

                    // Particle systems are stopped and then played again so the start effects run
                    // from the beginning on every race start.
                    StartEffects.gameObject.SetActive(true);

                    var systems = StartEffects.GetComponentsInChildren<ParticleSystem>();
                    foreach (var system in systems)
                    {
                        system.Stop();
                        system.Play();
                    }
                }

                time = 0;
                InitGoSwap(TimedObjects, true);
                InitGoSwap(TimedObjects2);
            }
            else
            {
                if (state == Game.GameState.Racing)
                {
                    float prevTime = time;
                    // Unscaled time keeps the schedule tied to real time even if the time scale
                    // changes.
                    time += Time.unscaledDeltaTime;
                    UpdateGoSwap(prevTime, TimedObjects, true);
                    UpdateGoSwap(prevTime, TimedObjects2);
                }
            }
        }

        private void UpdateGoSwap(float prevTime, List<TimeToGo> timedObjects, bool changeBiome = false)
        {
            GameObject nextGo = null;
            foreach (var timeToGo in timedObjects)
            {
                // Fires once when EnableTime falls in (prevTime, time]; an EnableTime of 0 or less
                // never fires here, since that entry is shown by InitGoSwap.
                if (!timeToGo.GameObject.activeSelf && timeToGo.EnableTime > 0 && timeToGo.EnableTime > prevTime && timeToGo.EnableTime <= time)
                {
                    timeToGo.GameObject.SetActive(true);

                    nextGo = timeToGo.GameObject;

                    // Only the first list changes the biome, as in InitGoSwap.
                    if (changeBiome)
                    {
                        BiomeManager.ChangeBiomeTo((BiomeType)timeToGo.TerrainType, false);
                    }
                }
            }

            // If several entries trigger in the same frame, the last one stays active and all
            // others are turned off.
            if (nextGo != null)
            {
                foreach (var timeToGo in timedObjects)
                {
                    if (timeToGo.GameObject != nextGo)
                    {
                        timeToGo.GameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one entry; the first entry is the one visible at time zero.
        /// </summary>
        private void InitGoSwap(List<TimeToGo> timedObjects, bool changeBiome = false)
        {
            timedObjects[0].GameObject.SetActive(true);

            if (changeBiome)
            {
                BiomeManager.ChangeBiomeTo((BiomeType)timedObjects[0].TerrainType, false);
            }

            foreach (var timeToGo in timedObjects)
            {
                if (timeToGo.GameObject != timedObjects[0].GameObject)
                {
                    timeToGo.GameObject.SetActive(false);
                }
            }
        }
    }
}
