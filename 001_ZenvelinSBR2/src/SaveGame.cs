/*
 * Keeps a player's persistent state (settings, consents, resources, consumables, abilities,
 * levels, tutorials, purchases and control bindings) in one ScriptableObject that JsonUtility
 * writes to, and reads from, a file under Application.persistentDataPath. Load overwrites the
 * fields from the file and then runs Init, which on the first run does a full Reset and stamps the
 * creation time; Boot keeps the day counters. Runtime objects (Inventory, RefreshingShop,
 * RuntimeData) are attached through the Link methods and are not serialized, so PrepareForSave
 * copies their serializable snapshots back into fields before Save writes the JSON. The resource,
 * exchange, ability and level helpers read and change the serialized lists in place, and the CSV
 * region flattens the state into a header and one matching row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// As a ScriptableObject an instance can also be created as an editor asset through this menu
    /// entry; JsonUtility serializes the public and [SerializeField] fields below, while the
    /// [NonSerialized] ones exist only at runtime.
    /// </summary>
    [CreateAssetMenu(fileName = "DEBUG-SaveGame", menuName = "ScriptableObjects/DEBUG-SaveGame", order = 2)]
    public class SaveGame : ScriptableObject
    {
        /// <summary>
        /// Default keyboard bindings: they are the initial values of the rebindable Keyboard*
        /// fields, and ResetKeyboardKeysToDefault copies them back.
        /// </summary>
        public static readonly KeyCode KeyboardDefaultSpeedLeft = KeyCode.LeftArrow;
        public static readonly KeyCode KeyboardDefaultSpeedRight = KeyCode.RightArrow;
        public static readonly KeyCode KeyboardDefaultTiltLeft = KeyCode.DownArrow;
        public static readonly KeyCode KeyboardDefaultTiltRight = KeyCode.UpArrow;
        public static readonly KeyCode KeyboardDefaultAction0 = KeyCode.W;
        public static readonly KeyCode KeyboardDefaultAction1 = KeyCode.Space;
        public static readonly KeyCode KeyboardDefaultAction2 = KeyCode.LeftShift;
        public static readonly KeyCode KeyboardDefaultKeyRestartFromCheckpoint = KeyCode.Backspace;

        /// <summary>
        /// JsonUtility stores enum values by number, so entries in a saved CompletedTutorials list
        /// keep their meaning only while existing members keep these explicit numbers.
        /// </summary>
        public enum Tutorial
        {
            None = -1,
            Controls = 0,
            EquipFirstBikeItem = 1,
            EquipSecondBikeItem = 2,
            FirstMapLevel = 3,
            EquipBooster = 4,
            /// <summary>
            /// NeedsToShowTutorial has no case for UseBooster or None and returns false for both.
            /// </summary>
            UseBooster = 5,
        }

        // init
        public string GameVersion = "1.0.0";
        /// <summary>
        /// Init sets this after the first full Reset; a loaded file with this true skips that
        /// reset, so a false value makes the next Init wipe the save.
        /// </summary>
        public bool Initialized;
        public int Increment = 0; // used to count how many times a savegame is saved.
        /// <summary>
        /// Init writes this once, right after its first full Reset; DaysInstalled measures from it,
        /// and a full Reset sets it back to 0.
        /// </summary>
        public int CreatedAt;
        /// <summary>
        /// Overwritten with the current timestamp by every Boot call.
        /// </summary>
        public int BootedAt;
        /// <summary>
        /// Raised by Boot, by at most one per call, when more than a day has passed since
        /// lastDayPlayedAt.
        /// </summary>
        public int DaysPlayed;
        /// <summary>
        /// Divides the elapsed time by 86400, treating GetTimestampDiff as seconds, then rounds to
        /// the nearest whole day: 36 hours gives 1.5, which Mathf.RoundToInt turns into 2, and
        /// because halves round to the even number 2.5 days also gives 2.
        /// </summary>
        public int DaysInstalled { get { return Mathf.RoundToInt(Utils.GetTimestampDiff(CreatedAt) / (24f * 3600f)); } }
        /// <summary>
        /// Start of the currently counted play day for Boot; it is serialized but protected, so
        /// only this class moves it.
        /// </summary>
        [SerializeField] protected int lastDayPlayedAt;

        /// <summary>
        /// Reset never touches this, so a language choice survives even a full reset.
        /// </summary>
        public string Language;
        /// <summary>
        /// This flag and the consent, sync and name fields below it are cleared only by a full
        /// Reset (resetInitializationData true); a partial Reset keeps them.
        /// </summary>
        public bool IntroMessageRead = false;
        public bool TermsOfServiceAccepted = false;
        public bool AnalyticsEnabled = false;
        public bool PersonalizedAdsEnabled = false;
        public bool NameSynced = false;
        public string Name = "";
        public bool ShowOutOfKeysWarning = true;
        public int RaceCounter = 0;
        public int LastVideoOfferShownTimestamp = 0;
        /// <summary>
        /// Both Alpha flags are cleared by any Reset, partial or full.
        /// </summary>
        public bool AlphaFeedbackGiven = false;
        public bool AlphaDemoLevelCompleted = false;

        // game state
        public int SelectedDifficulty = 1;
        /// <summary>
        /// Reset restores difficulty 1 and region 0, which are the coordinates of the single level
        /// that Reset leaves unlocked.
        /// </summary>
        public int SelectedRegion = 0;

        /// <summary>
        /// PrepareForSave copies this and the next field from runtimeData.DailyReward, so the saved
        /// values trail the runtime ones until the next save.
        /// </summary>
        public int DailyRewardProgress;
        public int DailyRewardNextStartTimestamp;

        // resources
        public List<ResourceAmount> Resources = new List<ResourceAmount>()
        {
            new ResourceAmount(Resource.Gem, 0),
            new ResourceAmount(Resource.XP, 0),
            new ResourceAmount(Resource.Coin, 0),
            new ResourceAmount(Resource.Key, 0),
            new ResourceAmount(Resource.Shard, 0),
            new ResourceAmount(Resource.Token, 0),
            new ResourceAmount(Resource.Chip, 0),
        };
        public int LastKeyTimestamp;
        public int LastShopRefreshTimestamp;

        // shop
        public RefreshingShopData RefreshingShopData = new RefreshingShopData(null, null);
        public int LastShopFreebieTimestamp;
        /// <summary>
        /// Reset clears this back to false together with the shop timestamps.
        /// </summary>
        public bool ShopRefreshDoNotAskAgain;

        // quick actions
        public int BoosterFullAtStartAmount;
        /// <summary>
        /// This counter and the three next to it are read and changed through HasConsumeable,
        /// GetConsumeableCount, Consume and AddToConsumeable, each of which maps one FullAtStart
        /// mechanic to one of these fields.
        /// </summary>
        public int RocketsFullAtStartAmount;
        public int TeleportFullAtStartAmount;
        public int JetpackFullAtStartAmount;

        // abilities
        public List<AbilityData> Abilities = new List<AbilityData>();

        // inventory
        public InventoryData InventoryData = new InventoryData();

        // pools
        public PseudoRandomPool BonusIndexPool = new PseudoRandomPool();
        public PseudoRandomPool ItemQualityPool = new PseudoRandomPool();

        // iaps
        [SerializeField]
        protected List<InAppPurchaseWithDate> purchases = new List<InAppPurchaseWithDate>();

        // levels
        public List<LevelData> Levels = new List<LevelData>();

        // control settings
        public bool UseGravityInvertedControls;
        /// <summary>
        /// The field default is true, but Reset replaces it with a value chosen by the detected
        /// active control.
        /// </summary>
        public bool UseTiltInvertedControls = true;

        /// <summary>
        /// One scheme is stored per input type; GetControlScheme and SetControlScheme pick among
        /// the three by the currently detected input, so changing the scheme while using touch
        /// leaves the keyboard and controller choices alone.
        /// </summary>
        [SerializeField]
        protected GameControlScheme controlSchemeForTouch = GameControlScheme.TouchRightHand;
        [SerializeField]
        protected GameControlScheme controlSchemeForKeyboard = GameControlScheme.KeyboardDefault;
        [SerializeField]
        protected GameControlScheme controlSchemeForController = GameControlScheme.ControllerDefault;

        // gfx
        public bool ShowFps = true;
        public bool ShowBuildInfo = true;
        public int GfxPostProcessing = -1; // -1 = not set, 0 = off, 1 = on
        public int GfxShadows = -1; // -1 = not set, 0 = off, 1 = on
        public float GfxRenderScale = -1; // -1 = not set, else 0-1 ( < 0.5 is significantly more performant)
        /// <summary>
        /// Reset overwrites this with 3 on standalone builds and with 2 everywhere else.
        /// </summary>
        public int GfxGraphicsQualityLevel = 2; // -1 = not set, see ProjectSetting/Quality

        // audio
        public float MusicVolume = 0.5f;
        /// <summary>
        /// Reset restores these same volume and audio defaults, so the field initializers and Reset
        /// have to be kept in step.
        /// </summary>
        public float SoundEffectsVolume = 0.5f;
        public float MotorSoundVolume = 1f;
        public bool ButtonSounds = false;
        public bool EnableAudio = false;

        // keyboard control rebinds
        public KeyCode KeyboardSpeedLeft = KeyboardDefaultSpeedLeft;
        public KeyCode KeyboardSpeedRight = KeyboardDefaultSpeedRight;
        public KeyCode KeyboardTiltLeft = KeyboardDefaultTiltLeft;
        public KeyCode KeyboardTiltRight = KeyboardDefaultTiltRight;
        public KeyCode KeyboardAction0 = KeyboardDefaultAction0;
        public KeyCode KeyboardAction1 = KeyboardDefaultAction1;
        public KeyCode KeyboardAction2 = KeyboardDefaultAction2;
        /// <summary>
        /// GetListOfAssignedKeyboardKeys returns these eight fields in exactly this order.
        /// </summary>
        public KeyCode KeyboardRestartFromCheckpoint = KeyboardDefaultKeyRestartFromCheckpoint;

        // touch control rebinds
        public Vector4 TouchSpeedLeft = Vector4.zero;
        /// <summary>
        /// A zero vector is the value ResetTouchToDefault restores for all seven touch bindings.
        /// </summary>
        public Vector4 TouchSpeedRight = Vector4.zero;
        public Vector4 TouchTiltLeft = Vector4.zero;
        public Vector4 TouchTiltRight = Vector4.zero;
        public Vector4 TouchAction0 = Vector4.zero;
        public Vector4 TouchAction1 = Vector4.zero;
        public Vector4 TouchAction2 = Vector4.zero;

        // tutorials
        public List<Tutorial> CompletedTutorials = new List<Tutorial>();

        /// <summary>
        /// File name under persistentDataPath that Load remembers and that Save and DeleteFromDisk
        /// fall back to when no name is passed; it is not serialized, so each run has to set it
        /// again through one of those calls.
        /// </summary>
        [NonSerialized]
        protected string _fileName = null;

        /// <summary>
        /// Runtime inventory attached by LinkInventory; PrepareForSave throws without it, a full
        /// Reset clears it, and NeedsToShowTutorial queries it for most tutorials.
        /// </summary>
        [NonSerialized]
        public Inventory Inventory;

        /// <summary>
        /// Attached by LinkRuntimeData; PrepareForSave and ToCSVContent read from it without
        /// checking it for null.
        /// </summary>
        [NonSerialized]
        protected RuntimeData runtimeData;

        /// <summary>
        /// Attached by LinkRefreshingShop; PrepareForSave throws when it is missing.
        /// </summary>
        [NonSerialized]
        protected RefreshingShop refreshingShop;

        /// <summary>
        /// Restores all eight keyboard bindings from the static defaults but leaves
        /// controlSchemeForKeyboard as it is.
        /// </summary>
        public void ResetKeyboardKeysToDefault()
        {
            KeyboardSpeedLeft = KeyboardDefaultSpeedLeft;
            KeyboardSpeedRight = KeyboardDefaultSpeedRight;
            KeyboardTiltLeft = KeyboardDefaultTiltLeft;
            KeyboardTiltRight = KeyboardDefaultTiltRight;
            KeyboardAction0 = KeyboardDefaultAction0;
            KeyboardAction1 = KeyboardDefaultAction1;
            KeyboardAction2 = KeyboardDefaultAction2;
            KeyboardRestartFromCheckpoint = KeyboardDefaultKeyRestartFromCheckpoint;
        }

        /// <summary>
        /// Zeroes all seven touch bindings and also puts the touch scheme back to the right-hand
        /// layout.
        /// </summary>
        public void ResetTouchToDefault()
        {
            TouchSpeedLeft = Vector4.zero;
            TouchSpeedRight = Vector4.zero;
            TouchTiltLeft = Vector4.zero;
            TouchTiltRight = Vector4.zero;
            TouchAction0 = Vector4.zero;
            TouchAction1 = Vector4.zero;
            TouchAction2 = Vector4.zero;
            
            controlSchemeForTouch = GameControlScheme.TouchRightHand;
        }

        public void ResetControllerToDefault()
        {
            controlSchemeForController = GameControlScheme.ControllerDefault;
        }

        /// <summary>
        /// Builds a new list on each call, in the same fixed order as the fields; nothing is
        /// removed, so a key bound to two actions appears twice.
        /// </summary>
        public List<KeyCode> GetListOfAssignedKeyboardKeys()
        {
            var r = new List<KeyCode>();
            r.Add(KeyboardSpeedLeft);
            r.Add(KeyboardSpeedRight);
            r.Add(KeyboardTiltLeft);
            r.Add(KeyboardTiltRight);
            r.Add(KeyboardAction0);
            r.Add(KeyboardAction1);
            r.Add(KeyboardAction2);
            r.Add(KeyboardRestartFromCheckpoint);

            return r;
        }

        /// <summary>
        /// Highest difficulty among the unlocked levels, or 1 for an empty list. If Levels is not
        /// empty but holds no unlocked entry, LINQ Max has nothing to compare and throws
        /// InvalidOperationException, so callers depend on at least one unlocked level, which Reset
        /// provides.
        /// </summary>
        public int GetMaxDifficulty()
        {
            if (Levels.Count > 0)
                return Levels.Where(l => l.Unlocked).Max(l => l.Difficulty);
            else
                return 1;
        }

        /// <summary>
        /// Highest unlocked region within the highest unlocked difficulty; the filter calls
        /// GetMaxDifficulty again for every level it tests. Example: unlocked (1,0,5), (2,0,1) and
        /// (2,1,1) give difficulty 2 and region 1.
        /// </summary>
        public int GetMaxRegion()
        {
            if (Levels.Count > 0)
                return Levels.Where(l => l.Difficulty == GetMaxDifficulty() && l.Unlocked).Max(l => l.Region);
            else
                return 0;
        }

        /// <summary>
        /// Narrows further to unlocked levels in that difficulty and region with a level number of
        /// 0 or more. In the example above the result is 1, taken from (2,1,1). An empty list gives
        /// 1 here, while GetMaxRegion gives 0.
        /// </summary>
        public int GetMaxLevel()
        {
            if (Levels.Count > 0)
                return Levels.Where(l => l.Difficulty == GetMaxDifficulty() && l.Region == GetMaxRegion() && l.Level >= 0 && l.Unlocked).Max(l => l.Level);
            else
                return 1;
        }

        /// <summary>
        /// Runs a full Reset only when Initialized is false, so data that Load has just read
        /// survives. Load calls this after reading the file, and afterwards a save whose
        /// GameVersion compares below 1.0.0 is handed to Upgrade.
        /// </summary>
        public void Init()
        {
            if (Initialized)
            {
                Debug.Log("SaveGame is already initialized.");
            }
            else
            {
                Reset(resetInitializationData: true);
                Initialized = true;
                // Stamped after Reset, because the full Reset has just set CreatedAt to 0.
                CreatedAt = Utils.GetTimestamp();
                Debug.Log("SaveGame initialized.");
            }

            // A freshly initialized save never passes this check, because Reset has just set
            // GameVersion to the same string.
            if (Utils.CompareVersions(this.GameVersion, "1.0.0") < 0)
            {
                Upgrade(Utils.GetVersionInfo(this.GameVersion), Utils.GetVersionInfo("1.0.0"));
            }
        }

        /// <summary>
        /// Counts a new played day when more than 24 hours have passed since lastDayPlayedAt, then
        /// records the boot time. On a fresh save lastDayPlayedAt is 0, so the first Boot counts a
        /// day. Example: a day counted at hour 0, then boots at hours 20 and 30: only the second
        /// boot raises DaysPlayed, and it moves the marker to hour 30.
        /// </summary>
        public void Boot()
        {
            // Days played
            if (Utils.GetTimestampDiff(lastDayPlayedAt) / (24f * 3600f) > 1f)
            {
                lastDayPlayedAt = Utils.GetTimestamp();
                DaysPlayed++;
            }
            BootedAt = Utils.GetTimestamp();
        }

        public void Upgrade(Utils.VersionInfo from, Utils.VersionInfo to)
        {
            Debug.Log("TODO: Upgrade SaveGame from " + from + " to " + to);
        }

        /// <summary>
        /// Puts gameplay state back to its starting values. With resetInitializationData true it
        /// also clears the identity, consent and counter fields, the linked Inventory and all
        /// PlayerPrefs, which is what Init does on the first run. Either way it ends with Prepare,
        /// which refills Abilities from Config.
        /// </summary>
        public void Reset(bool resetInitializationData = false)
        {
            GameVersion = "1.0.0";

            if (resetInitializationData)
            {
                Initialized = false;
                Increment = 0;
                CreatedAt = 0;
                BootedAt = 0;
                DaysPlayed = 0;
                lastDayPlayedAt = 0;
                TermsOfServiceAccepted = false;
                IntroMessageRead = false;
                AnalyticsEnabled = false;
                PersonalizedAdsEnabled = false;
                NameSynced = false;
                Name = "";

                // Inventory MUST be created BEFORE reseting the serialized data.
                if (Inventory != null)
                {
                    Inventory.Clear();
                }

                // Reset player prefs (on a savegame reset)
                PlayerPrefs.DeleteAll();
            }
            
            if (Utils.IsStandalone())
                GfxGraphicsQualityLevel = 3;
            else
                GfxGraphicsQualityLevel = 2;

            MusicVolume = 0.5f;
            SoundEffectsVolume = 0.5f;
            MotorSoundVolume = 1f;
            ButtonSounds = false;
            EnableAudio = false;

            ShowOutOfKeysWarning = true;
            RaceCounter = 0;
            LastVideoOfferShownTimestamp = 0;

            SelectedDifficulty = 1;
            SelectedRegion = 0;

            DailyRewardProgress = 0;
            DailyRewardNextStartTimestamp = 0;

            // Keeps the order and the set of resource entries and only replaces each amount with
            // Config's StartAmount; entries are written back by index, so a resource that has no
            // entry in the list gets none here.
            for (int i = 0; i < Resources.Count; i++)
            {
                Resources[i] = new ResourceAmount(Resources[i].Resource, Config.GetResourceConfig(Resources[i].Resource).StartAmount);
            }
            LastKeyTimestamp = 0;
            LastShopRefreshTimestamp = 0;
            RefreshingShopData = new RefreshingShopData(null, null);
            LastShopFreebieTimestamp = 0;

            BoosterFullAtStartAmount = 0;
            RocketsFullAtStartAmount = 0;
            TeleportFullAtStartAmount = 0;
            JetpackFullAtStartAmount = 0;

            Abilities = new List<AbilityData>();

            InventoryData = new InventoryData();

            // A full Reset builds new pool objects, while a partial Reset keeps the existing pools
            // and only refills them.
            if (resetInitializationData)
            {
                BonusIndexPool = new PseudoRandomPool();
                ItemQualityPool = new PseudoRandomPool();
            }
            else
            {
                BonusIndexPool.RefillPool();
                ItemQualityPool.RefillPool();
            }

            purchases = new List<InAppPurchaseWithDate>();

            // Replaces all level progress with one unlocked, unfinished level 1 in difficulty 1,
            // region 0, so after a Reset the Max helpers above always find an unlocked entry.
            Levels = new List<LevelData>();
            Levels.Add(new LevelData(1, 0, 1, unlocked: true, finished: false, completedChallenges: null));

            UseGravityInvertedControls = true;
            // Utils.DetectActiveControl picks one of the three given values according to the
            // detected input, so the tilt inversion default depends on the device in use at reset
            // time.
            UseTiltInvertedControls = Utils.DetectActiveControl(
                touch: true, // Inverted right hand controls with touch currently don't work because the finger is covered by the hand. Hence it does not make any sense.
                keyboard: false,
                controller: false
            );

            CompletedTutorials = new List<Tutorial>();

            // These three calls restore the bindings, the touch scheme and the controller scheme;
            // none of them resets controlSchemeForKeyboard.
            ResetKeyboardKeysToDefault();
            ResetTouchToDefault();
            ResetControllerToDefault();
            ShopRefreshDoNotAskAgain = false;

            AlphaFeedbackGiven = false;
            AlphaDemoLevelCompleted = false;

            // Abilities was just replaced with an empty list, so Prepare adds one zeroed entry for
            // each configured ability.
            Prepare();
        }

        /// <summary>
        /// Makes Abilities hold an entry for each configured ability mechanic by adding zeroed
        /// AbilityData (0 points, level 0) for any that are missing, and returns false only if the
        /// list is still null afterwards.
        /// </summary>
        public bool Prepare()
        {
            if (Abilities == null)
            {
                Abilities = new List<AbilityData>();
                foreach (var aConfig in Config.Abilities)
                {
                    var aData = new AbilityData(aConfig.Mechanic, 0, 0);
                    Abilities.Add(aData);
                }
            }

            if (Abilities == null)
            {
                Debug.LogError("Abilities are null even after savegame preparation.");
                return false;
            }

            // Only a count mismatch triggers the fill-in, so a list with the same count but
            // different mechanics is left as it is. mechanics is a lazy query over Abilities, so
            // each Contains also sees entries added earlier in this loop, and a mechanic listed
            // twice in Config is added once.
            if (Abilities.Count != Config.Abilities.Length)
            {
                var mechanics = Abilities.Select(a => a.Mechanic);
                foreach (var aConfig in Config.Abilities)
                {
                    if (!mechanics.Contains(aConfig.Mechanic))
                    {
                        var aData = new AbilityData(aConfig.Mechanic, 0, 0);
                        Abilities.Add(aData);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the two parts with a forward slash; Application.persistentDataPath is the
        /// platform's writable folder for each app.
        /// </summary>
        public static string GetPersistentFilePath(string fileName)
        {
            return Application.persistentDataPath + "/" + fileName;
        }

        /// <summary>
        /// Remembers the name even when it is null or empty, but only a non-empty name leads to
        /// reading and Init. A missing file is not an error: Init then runs on the current field
        /// values, which on a fresh instance means a full Reset. FromJsonOverwrite writes the
        /// file's values over this object and leaves fields absent from the JSON unchanged.
        /// </summary>
        public void Load(string fileName)
        {
            _fileName = fileName;
            if (_fileName != null && _fileName.Length > 0)
            {
                var path = GetPersistentFilePath(_fileName);
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    JsonUtility.FromJsonOverwrite(json, this);
                }

                Init();
            }
        }

        public GameControlSchemeType GetControlSchemeType()
        {
            return Game.GetControlSchemeType(GetControlScheme());
        }

        /// <summary>
        /// With one argument the current type is compared directly; with several the result is true
        /// when it matches any of them; with no arguments Contains on the empty array gives false.
        /// </summary>
        public bool IsControlSchemeType(params GameControlSchemeType[] csType)
        {
            if (csType.Length == 1)
                return Game.GetControlSchemeType(GetControlScheme()) == csType[0];
            else
                return csType.Contains(Game.GetControlSchemeType(GetControlScheme()));
        }

        /// <summary>
        /// Asks Utils.DetectActiveControl for the current input type and returns the scheme stored
        /// for it; any other answer falls back to the touch scheme.
        /// </summary>
        public GameControlScheme GetControlScheme()
        {
            var activeControl = Utils.DetectActiveControl(GameControlSchemeType.Touch, GameControlSchemeType.Keyboard, GameControlSchemeType.Controller, GameControlSchemeType.Touch);
            if (activeControl == GameControlSchemeType.Touch)
                return controlSchemeForTouch;
            else if (activeControl == GameControlSchemeType.Keyboard)
                return controlSchemeForKeyboard;
            else if (activeControl == GameControlSchemeType.Controller)
                return controlSchemeForController;
            else
                return controlSchemeForTouch;
        }

        /// <summary>
        /// Stores the scheme only for the currently detected input type, mirroring
        /// GetControlScheme, so the same scheme is read back while that input stays active.
        /// </summary>
        public void SetControlScheme(GameControlScheme scheme)
        {
            var activeControl = Utils.DetectActiveControl(GameControlSchemeType.Touch, GameControlSchemeType.Keyboard, GameControlSchemeType.Controller, GameControlSchemeType.Touch);
            if (activeControl == GameControlSchemeType.Touch)
                controlSchemeForTouch = scheme;
            else if (activeControl == GameControlSchemeType.Keyboard)
                controlSchemeForKeyboard = scheme;
            else if (activeControl == GameControlSchemeType.Controller)
                controlSchemeForController = scheme;
            else
                controlSchemeForTouch = scheme;
        }

        /// <summary>
        /// The three Link methods attach runtime objects that are kept out of serialization;
        /// PrepareForSave reads all three, so each must be linked before a prepared save.
        /// </summary>
        public void LinkInventory(Inventory inventory)
        {
            this.Inventory = inventory;
        }

        public void LinkRefreshingShop(RefreshingShop refreshingShop)
        {
            this.refreshingShop = refreshingShop;
        }

        public void LinkRuntimeData(RuntimeData runtimeData)
        {
            this.runtimeData = runtimeData;
        }

        /// <summary>
        /// Copies state from the linked runtime objects into serialized fields and stamps the
        /// current version. It throws when Inventory or RefreshingShop is missing, and the checks
        /// run in order, so a missing shop is reported only after InventoryData has already been
        /// replaced.
        /// </summary>
        public void PrepareForSave()
        {
            GameVersion = "1.0.0";

            if (Inventory != null)
            {
                InventoryData = Inventory.GetSerializableData();
            }
            else
            {
                throw new Exception("SaveGame.PrepareForSave(): Inventory is null!");
            }

            if (refreshingShop != null)
            {
                RefreshingShopData = refreshingShop.GetSerializableData();
            }
            else
            {
                throw new Exception("SaveGame.PrepareForSave(): RefreshingShop is null!");
            }

            // runtimeData is dereferenced without a check, so LinkRuntimeData must have been
            // called before this point.
            DailyRewardProgress = runtimeData.DailyReward.Progress;
            DailyRewardNextStartTimestamp = runtimeData.DailyReward.NextRewardStartTimestamp;
        }

        /// <summary>
        /// Optionally runs PrepareForSave, always raises Increment, and when loadFromDisk is true
        /// writes the whole object as JSON to the given or remembered file. It returns false only
        /// when writing was requested but no non-empty file name is known; with loadFromDisk false
        /// it returns true without touching disk, though Increment has still grown.
        /// </summary>
        public bool Save(string fileName = null, bool prepare = true, bool loadFromDisk = true)
        {
            if (prepare)
                PrepareForSave();

            // Raised before serialization, so the written JSON already holds the new count.
            AddToIncrement(1);

            if (loadFromDisk)
            {
                // A name passed here replaces the remembered one for later saves and deletes.
                if (fileName != null)
                    _fileName = fileName;

                if (_fileName != null && _fileName.Length > 0)
                {
                    var path = GetPersistentFilePath(_fileName);
                    var json = JsonUtility.ToJson(this);
                    File.WriteAllText(path, json);
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the given or remembered file and returns true in both branches, including when
        /// no name is known and nothing is deleted.
        /// </summary>
        public bool DeleteFromDisk(string fileName = null)
        {
            if (fileName != null)
                _fileName = fileName;

            if (_fileName != null && _fileName.Length > 0)
            {
                var path = GetPersistentFilePath(_fileName);
                File.Delete(path);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Each of the four FullAtStart mechanics maps to one counter field; any other mechanic has
        /// no counter, so this returns false, GetConsumeableCount returns 0 and AddToConsumeable
        /// does nothing. Example: BoosterFullAtStartAmount 2 with howMany 3 gives false.
        /// </summary>
        public bool HasConsumeable(Mechanic mechanic, int howMany = 1)
        {
            switch (mechanic)
            {
                case Mechanic.BoosterFullAtStart:
                    return BoosterFullAtStartAmount >= howMany;
                case Mechanic.RocketsFullAtStart:
                    return RocketsFullAtStartAmount >= howMany;
                case Mechanic.TeleportFullAtStart:
                    return TeleportFullAtStartAmount >= howMany;
                case Mechanic.JetpackFullAtStart:
                    return JetpackFullAtStartAmount >= howMany;
                default:
                    return false;
            }
        }

        public int GetConsumeableCount(Mechanic mechanic)
        {
            switch (mechanic)
            {
                case Mechanic.BoosterFullAtStart:
                    return BoosterFullAtStartAmount;
                case Mechanic.RocketsFullAtStart:
                    return RocketsFullAtStartAmount;
                case Mechanic.TeleportFullAtStart:
                    return TeleportFullAtStartAmount;
                case Mechanic.JetpackFullAtStart:
                    return JetpackFullAtStartAmount;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Subtracts only after HasConsumeable has passed for the same amount, and returns false
        /// for a mechanic without a counter.
        /// </summary>
        public bool Consume(Mechanic mechanic, int howMany = 1)
        {
            if (this.HasConsumeable(mechanic, howMany))
            {
                AddToConsumeable(mechanic, -howMany);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds with no lower or upper bound; Consume is the path that checks the amount before
        /// subtracting.
        /// </summary>
        public void AddToConsumeable(Mechanic mechanic, int howMany)
        {
            switch (mechanic)
            {
                case Mechanic.BoosterFullAtStart:
                    BoosterFullAtStartAmount += howMany;
                    break;
                case Mechanic.RocketsFullAtStart:
                    RocketsFullAtStartAmount += howMany;
                    break;
                case Mechanic.TeleportFullAtStart:
                    TeleportFullAtStartAmount += howMany;
                    break;
                case Mechanic.JetpackFullAtStart:
                    JetpackFullAtStartAmount += howMany;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks every entry without stopping at the first shortfall and returns true only when
        /// each amount is covered.
        /// </summary>
        public bool HasResources(ResourceBundle resources)
        {
            var allResourcesExist = true;
            foreach (var kv in resources.Resources)
            {
                if (!HasResource(kv.Key, kv.Value))
                    allResourcesExist = false;
            }
            return allResourcesExist;
        }

        public bool HasResource(ResourceAmount resourceAmount)
        {
            return HasResource(resourceAmount.Resource, resourceAmount.Amount);
        }

        public bool HasResource(Resource resource, int amount = 1)
        {
            return GetResource(resource) >= amount;
        }

        /// <summary>
        /// Returns the Amount of the first entry for the resource; a null or empty list gives 0.
        /// </summary>
        public int GetResource(Resource resource)
        {
            if (Resources == null || Resources.Count == 0)
                return 0;

            return Resources.FirstOrDefault(r => r.Resource == resource).Amount;
        }

        public int RemoveResource(ResourceAmount resourceAmount)
        {
            return RemoveResource(resourceAmount.Resource, resourceAmount.Amount);
        }

        /// <summary>
        /// Takes the absolute value, so RemoveResource(Coin, 4) and RemoveResource(Coin, -4) both
        /// try to remove 4. As with AddResource, the amount is left unchanged and a negative number
        /// comes back when there is not enough.
        /// </summary>
        public int RemoveResource(Resource resource, int amountToSpend)
        {
            return AddResource(resource, -Mathf.Abs(amountToSpend));
        }

        /// <summary>
        /// Walks this save's own resource list, so bundle entries for resources absent from
        /// Resources are ignored. Example: 3 keys held and 5 asked for puts Key 2 into the result;
        /// a null bundle gives an empty result.
        /// </summary>
        public ResourceBundle CalcMissingResources(ResourceBundle resourcesToCheck)
        {
            var missingResources = new ResourceBundle();
            if (resourcesToCheck != null)
            {
                int amountToCheck;
                for (int i = 0; i < Resources.Count; i++)
                {
                    amountToCheck = resourcesToCheck.GetResource(Resources[i].Resource);
                    if (amountToCheck > Resources[i].Amount)
                        missingResources.AddResource(Resources[i].Resource, amountToCheck - Resources[i].Amount);
                }
            }

            return missingResources;
        }

        /// <summary>
        /// Converts the shortfall of one resource into resultResource (the same resource when none
        /// is given) with Config.ConvertResourceRounded, and never returns less than 0. Example: 40
        /// coins held and 100 to spend converts the 60 missing. An empty list or a resource without
        /// an entry throws.
        /// </summary>
        public int CalcMissingResourceRounded(Resource resourceToSpend, int amountToSpend, Resource? resultResource = null)
        {
            if (Resources == null || Resources.Count == 0)
                throw new Exception("SaveGame.MissingResource(): Resources are null or empty.");

            if (!resultResource.HasValue)
                resultResource = resourceToSpend;

            for (int i = 0; i < Resources.Count; i++)
            {
                if (Resources[i].Resource == resourceToSpend)
                {
                    return Mathf.Max(Config.ConvertResourceRounded(amountToSpend - Resources[i].Amount, resourceToSpend, resultResource.Value), 0);
                }
            }

            throw new Exception("SaveGame.AddResource(): Trying to add to unknown Resource '" + resourceToSpend + "'.");
        }

        /// <summary>
        /// Overwrites the amount of an existing entry; a negative value is logged and ignored,
        /// while an unknown resource or an empty list throws.
        /// </summary>
        public void SetResource(Resource resource, int amount)
        {
            if (Resources == null || Resources.Count == 0)
                throw new Exception("SaveGame.AddResource(): Resources are null or empty.");

            if (amount < 0)
            {
                Debug.LogError("SaveGame.SetResource(): " + resource + " can not be negative, tried to set to " + amount + ".");
                return;
            }

            for (int i = 0; i < Resources.Count; i++)
            {
                if (Resources[i].Resource == resource)
                {
                    // The entry is copied out, changed and stored back by index; this write-back
                    // is what updates the list element when ResourceAmount is a value type.
                    var res = Resources[i];
                    res.Amount = amount;
                    Resources[i] = res;
                    return;
                }
            }

            throw new Exception("SaveGame.AddResource(): Trying to add to unknown Resource '" + resource + "'.");
        }

        /// <summary>
        /// Returns the result of the addition. If it returns a negative number that means the addition was not executed because
        /// there was not enough of that resource to begin with.
        /// </summary>
        public int AddResource(Resource resource, int amountToAdd)
        {
            // Example: with 5 coins, amountToAdd -8 gives newAmount -3, so nothing changes and -3
            // is returned; amountToAdd -5 stores 0 and returns 0. No upper bound is applied.
            if (Resources == null || Resources.Count == 0)
                throw new Exception("SaveGame.AddResource(): Resources are null or empty.");

            for (int i = 0; i < Resources.Count; i++)
            {
                if (Resources[i].Resource == resource)
                {
                    var newAmount = Resources[i].Amount + amountToAdd;
                    if (newAmount >= 0)
                    {
                        var res = Resources[i];
                        res.Amount = newAmount;
                        Resources[i] = res;
                    }
                    return newAmount;
                }
            }

            throw new Exception("SaveGame.AddResource(): Trying to add to unknown Resource '" + resource + "'.");
        }

        /// <summary>
        /// Only positive bundle values are added; zero and negative ones are skipped, and the
        /// return values of AddResource are discarded.
        /// </summary>
        public void AddResources(ResourceBundle resources)
        {
            foreach (var kv in resources.Resources)
            {
                if (kv.Value > 0)
                    AddResource(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Will try to pay the given resource bundle but paying for resources with gems if not enough is available.
        /// </summary>
        /// <param name="paymentResource">The resource that is used for paying. Default is gems.</param>
        public bool ExchangeResources(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            // The affordability check prices the whole bundle at its full amounts before any
            // single exchange runs; each positive entry is then bought outright with
            // paymentResource, even if some of it is already held.
            if (CanExchangeResources(resources, paymentResource))
            {
                foreach (var kv in resources.Resources)
                {
                    int resourceAmount = Mathf.Max(0, kv.Value);
                    if (resourceAmount > 0)
                    {
                        ExchangeResource(kv.Key, resourceAmount, paymentResource);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Will try to pay the given resource bundle but paying for resources with gems if not enough is available.
        /// </summary>
        /// <param name="paymentResource">The resource that is used for paying. Default is gems.</param>
        public bool TopUpResources(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            // Unlike ExchangeResources, only the shortfall is bought. Example: the bundle asks for
            // 10 coins and 4 are held, so the cost of 6 coins is paid and the total ends at
            // exactly 10; holding 12 buys nothing.
            if (CanTopUpResources(resources, paymentResource))
            {
                foreach (var kv in resources.Resources)
                {
                    int resourceAmount = Mathf.Max(0, kv.Value - GetResource(kv.Key));
                    if (resourceAmount > 0)
                    {
                        ExchangeResource(kv.Key, resourceAmount, paymentResource);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums Config.ConvertResourceRounded of each shortfall into paymentResource units;
        /// resources that are already covered add nothing.
        /// </summary>
        public int CalcResourcesNeededToTopUp(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            int gemsNeeded = 0;
            foreach (var kv in resources.Resources)
            {
                int resourceAmount = Mathf.Max(0, kv.Value - GetResource(kv.Key));
                if (resourceAmount > 0)
                {
                    gemsNeeded += Config.ConvertResourceRounded(resourceAmount, kv.Key, paymentResource);
                }
            }
            return gemsNeeded;
        }

        /// <summary>
        /// Same sum as CalcResourcesNeededToTopUp, but over the full positive amounts, without
        /// regard to what is held.
        /// </summary>
        public int CalcResourcesNeededToExchange(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            int gemsNeeded = 0;
            foreach (var kv in resources.Resources)
            {
                int resourceAmount = Mathf.Max(0, kv.Value);
                if (resourceAmount > 0)
                {
                    gemsNeeded += Config.ConvertResourceRounded(resourceAmount, kv.Key, paymentResource);
                }
            }
            return gemsNeeded;
        }

        /// <summary>
        /// True when the held paymentResource covers the summed top-up cost; an empty bundle costs
        /// 0.
        /// </summary>
        public bool CanTopUpResources(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            return HasResource(paymentResource, CalcResourcesNeededToTopUp(resources, paymentResource));
        }

        public bool CanExchangeResource(ResourceAmount resourceAmount, Resource paymentResource = Resource.Gem)
        {
            return CanExchangeResource(resourceAmount.Resource, resourceAmount.Amount, paymentResource);
        }

        /// <summary>
        /// A negative amount and an empty or null resource list are rejected before any pricing
        /// happens.
        /// </summary>
        public bool CanExchangeResource(Resource resource, int amount, Resource paymentResource = Resource.Gem)
        {
            if (Resources == null || Resources.Count == 0 || amount < 0)
                return false;

            int exchangeValue = Config.ConvertResourceRounded(amount, resource, paymentResource);
            return HasResource(paymentResource, exchangeValue);
        }

        public bool CanExchangeResources(ResourceBundle resources, Resource paymentResource = Resource.Gem)
        {
            return HasResource(paymentResource, CalcResourcesNeededToExchange(resources, paymentResource));
        }

        public int ExchangeResource(ResourceAmount resourceAmount, Resource paymentResource = Resource.Gem)
        {
            return ExchangeResource(resourceAmount.Resource, resourceAmount.Amount, paymentResource);
        }

        /// <summary>
        /// Returns the new amount of the resource after a currency exchange. Will return -1 on error.
        /// </summary>
        /// <returns>New amount of the resource after a currency exchange. Will return -1 on error.</returns>
        public int ExchangeResource(Resource resource, int amount, Resource paymentResource = Resource.Gem)
        {
            // Checks first, then recomputes the same price and pays it; only if the payment result
            // is not negative is the bought resource added, and its new total is returned.
            // Example: buying 6 coins priced at 2 gems with 5 gems held leaves 3 gems and returns
            // the new coin total.
            if (CanExchangeResource(resource, amount, paymentResource))
            {
                // pay the resource with the paymentResource
                int exchangeValue = Config.ConvertResourceRounded(amount, resource, paymentResource);
                var finalPaymentResult = AddResource(paymentResource, -exchangeValue);

                if (finalPaymentResult >= 0)
                {
                    // Actually add the resource to the savegame resource amount
                    return AddResource(resource, amount);
                }
            }

            return -1; // Not enough gems
        }

        /// <summary>
        /// Records the purchase with the current timestamp; buying the same item again adds another
        /// entry.
        /// </summary>
        public void AddPurchase(InAppPurchase iap)
        {
            purchases.Add(new InAppPurchaseWithDate(iap, Zenvelin.Helpers.Utils.GetTimestamp()));
        }

        /// <summary>
        /// True when any stored purchase's InAppPurchase equals iap under ==.
        /// </summary>
        public bool HasPurchased(InAppPurchase iap)
        {
            foreach (var p in purchases)
            {
                if (p.InAppPurchase == iap)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True as soon as any starter pack configured in Config has been purchased.
        /// </summary>
        public bool HasPurchasedStarterPack()
        {
            foreach (var config in Config.StarterPackConfigs)
            {
                if (HasPurchased(config.InAppPurchase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers land in the save.
        /// </summary>
        public List<AbilityData> GetAbilities()
        {
            return Abilities;
        }

        /// <summary>
        /// A null or empty list or an unknown mechanic gives 0 points.
        /// </summary>
        public int GetAbilityPoints(Mechanic mechanic)
        {
            if (Abilities == null || Abilities.Count == 0)
                return 0;

            var abilityData = Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
            if (abilityData != null)
                return abilityData.Points;
            else
                return 0;
        }

        /// <summary>
        /// A null or empty list gives null, but a non-empty list without the mechanic throws.
        /// </summary>
        public AbilityData GetAbilityData(Mechanic mechanic)
        {
            if (Abilities == null || Abilities.Count == 0)
                return null;

            var abilityData = Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
            if (abilityData != null)
                return abilityData;
            else
                throw new Exception("SaveGame.GetAbilityData(): No ability for mechanic '" + mechanic + "'");
        }

        /// <summary>
        /// -1 stands for either no abilities or no entry for the mechanic; IsAbilityAtMaxLevel
        /// passes it on to Config as the level.
        /// </summary>
        public int GetAbilityLevel(Mechanic mechanic)
        {
            if (Abilities == null || Abilities.Count == 0)
                return -1;

            var abilityData = Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
            if (abilityData != null)
                return abilityData.Level;
            else
                return -1;
        }

        /// <summary>
        /// Values below zero are allowed for cheating.
        /// </summary>
        public int AddAbilityPoints(Mechanic mechanic, int pointsToAdd)
        {
            // For an existing entry a result below zero is returned but not stored. Example: 3
            // points plus -5 returns -2 and keeps 3. A mechanic without an entry is appended at
            // level 0 with pointsToAdd as given, even if it is negative.
            if (Abilities == null)
                throw new Exception("SaveGame.AddAbilityPoints(): Abilities list is null!");

            if (Abilities.Count > 0)
            {
                for (int i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].Mechanic == mechanic)
                    {
                        var newPoints = Abilities[i].Points + pointsToAdd;
                        if (newPoints >= 0)
                        {
                            var ab = Abilities[i];
                            ab.Points = newPoints;
                            Abilities[i] = ab;
                        }

                        return newPoints;
                    }
                }
            }

            Abilities.Add(new AbilityData(mechanic, pointsToAdd, 0));
            return pointsToAdd;
        }

        public bool IsAbilityAtMaxLevel(Mechanic mechanic)
        {
            var level = GetAbilityLevel(mechanic);
            return Config.IsAbilityAtMaxLevel(mechanic, level);
        }

        /// <summary>
        /// A level above 0 counts as unlocked; a missing mechanic throws instead of returning
        /// false, so this relies on the list holding every mechanic, as Prepare arranges.
        /// </summary>
        public bool IsAbilityUnlocked(Mechanic mechanic)
        {
            var abl = Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
            if (abl != null)
            {
                return abl.Level > 0;
            }

            throw new Exception("SaveGame.IsAbilityUnlocked(): Abilities does not contain '" + mechanic + "'.");
        }

        /// <summary>
        /// The level given to Config comes from Config.GetUnlockedAbilityLevel(this, mechanic), not
        /// from the stored Level directly.
        /// </summary>
        public bool CanUnlockNewAbilityLevel(Mechanic mechanic)
        {
            int level = Config.GetUnlockedAbilityLevel(this, mechanic);
            return Config.CanUnlockNewAbilityLevel(mechanic, level, GetAbilityPoints(mechanic));
        }

        /// <summary>
        /// Stops at the first ability that can level up; a null or empty list gives false.
        /// </summary>
        public bool CanUnlockAnyNewAbilityLevel()
        {
            if (Abilities == null)
                return false;

            foreach (var a in Abilities)
            {
                if (Config.CanUnlockNewAbilityLevel(a.Mechanic, Config.GetUnlockedAbilityLevel(this, a.Mechanic), GetAbilityPoints(a.Mechanic)))
                    return true;
            }

            return false;
        }

        /// <returns>True if the new level was unlocked.</returns>
        public bool UnlockAbilityLevel(Mechanic mechanic)
        {
            // After the Config check, a level of 0 or below becomes 1 and anything higher goes up
            // by one. No points are taken here, and the change lands on the list entry itself,
            // because FirstOrDefault returns the stored AbilityData object.
            if (CanUnlockNewAbilityLevel(mechanic))
            {
                var ab = Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
                if (ab != null)
                {
                    if (ab.Level <= 0)
                        ab.Level = 1;
                    else
                        ab.Level++;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both config overloads forward their difficulty, region and level, so like the core
        /// overload they add a locked entry when none exists.
        /// </summary>
        public LevelData GetLevelData(ChallengeConfig challengeConfig)
        {
            var d = challengeConfig.Difficulty;
            var r = challengeConfig.Region;
            var l = challengeConfig.Level;
            return GetLevelData(d, r, l);
        }

        public LevelData GetLevelData(LevelConfig levelConfig)
        {
            var d = levelConfig.Difficulty;
            var r = levelConfig.Region;
            var l = levelConfig.Level;
            return GetLevelData(d, r, l);
        }

        /// <summary>
        /// Finds the first entry matching all three numbers; if there is none it appends a locked,
        /// unfinished one and returns it, so every call leaves an entry behind. The Is* queries
        /// below use Any instead and add nothing.
        /// </summary>
        public LevelData GetLevelData(int difficulty, int region, int level)
        {
            var data = Levels.FirstOrDefault(l => {
                return l.Difficulty == difficulty
                    && l.Region == region
                    && l.Level == level;
            });

            if (data == null)
            {
                data = new LevelData(difficulty, region, level, false, false, null);
                Levels.Add(data);
            }

            return data;
        }

        /// <summary>
        /// Works because GetLevelData returns the stored object, so setting Unlocked changes the
        /// saved entry.
        /// </summary>
        public void UnlockLevel(int difficulty, int region, int level)
        {
            var d = GetLevelData(difficulty, region, level);
            d.Unlocked = true;
        }

        /// <summary>
        /// NOTE: This does not increment the FinishedCounter of the level data. Use LevelData.AddCompletion(challengeType).
        /// </summary>
        public void FinishLevel(LevelConfig levelConfig)
        {
            FinishLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
        }

        /// <summary>
        /// NOTE: This does not increment the FinishedCounter of the level data. Use LevelData.AddCompletion(challengeType).
        /// </summary>
        public void FinishLevel(int difficulty, int region, int level)
        {
            // Finishing a level also unlocks it; the following level is not unlocked here.
            var d = GetLevelData(difficulty, region, level);
            d.Unlocked = true;
            d.Finished = true;
        }

        /// <summary>
        /// Creates the level entry if it is missing, then records the challenge type on it.
        /// </summary>
        public void CompleteLevelChallenge(ChallengeConfig challengeConfig)
        {
            var levelData = GetLevelData(challengeConfig.Difficulty, challengeConfig.Region, challengeConfig.Level);
            levelData.AddCompletedChallenge(challengeConfig.ChallengeType);
        }

        /// <summary>
        /// The Count check only short-cuts, since Any on an empty list would also give false.
        /// </summary>
        public bool IsDifficultyUnlocked(int difficulty)
        {
            if (Levels.Count == 0)
                return false;

            return Levels.Any(l => {
                return l.Difficulty == difficulty && l.Unlocked;
            });
        }

        public bool IsRegionUnlocked(int difficulty, int region)
        {
            if (Levels.Count == 0)
                return false;

            return Levels.Any(l => {
                return l.Difficulty == difficulty && l.Region == region && l.Unlocked;
            });
        }

        public bool IsLevelUnlocked(LevelConfig levelConfig)
        {
            return IsLevelUnlocked(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
        }

        /// <summary>
        /// Matches exact coordinates only, so the same level number unlocked in another difficulty
        /// or region does not count.
        /// </summary>
        public bool IsLevelUnlocked(int difficulty, int region, int level)
        {
            if (Levels.Count == 0)
                return false;

            return Levels.Any(l => {
                return l.Difficulty == difficulty && l.Region == region && l.Level == level && l.Unlocked;
            });
        }

        public bool IsLevelFinished(LevelConfig levelConfig)
        {
            return IsLevelFinished(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
        }

        public bool IsLevelFinished(int difficulty, int region, int level)
        {
            if (Levels.Count == 0)
                return false;

            return Levels.Any(l => {
                return l.Difficulty == difficulty && l.Region == region && l.Level == level && l.Finished;
            });
        }

        public bool IsTutorialCompleted(Tutorial tut)
        {
            return CompletedTutorials.Contains(tut);
        }

        /// <summary>
        /// Once a tutorial is completed nothing is shown. The level-based tutorials apply only
        /// between finishing one level of difficulty 1, region 0 and finishing the next: for
        /// example, EquipFirstBikeItem is due when level 2 is finished, level 3 is not, and slot
        /// Bike0 is empty. These cases read the linked Inventory.
        /// </summary>
        public bool NeedsToShowTutorial(Tutorial tut)
        {
            bool isCompleted = IsTutorialCompleted(tut);
            if (isCompleted)
                return false;

            switch (tut)
            {
                case Tutorial.Controls:
                    // Reached only when the tutorial is not completed, so this case always returns
                    // true.
                    return !isCompleted;

                case Tutorial.EquipFirstBikeItem:
                    return IsLevelFinished(1, 0, 2)
                        && !IsLevelFinished(1, 0, 3)
                        && Inventory.GetItemInSlot(SlotCategory.Bike0) == null;

                case Tutorial.EquipSecondBikeItem:
                    return IsLevelFinished(1, 0, 3)
                        && !IsLevelFinished(1, 0, 4)
                        && Inventory.GetItemInSlot(SlotCategory.Bike1) == null;

                case Tutorial.FirstMapLevel:
                    return IsLevelFinished(1, 0, 4)
                        && !IsLevelFinished(1, 0, 5)
                        && Inventory.GetMapForLevel(1, 0, 4) != null;

                // Both action slots must be empty, so an item in either one hides the booster
                // tutorial.
                case Tutorial.EquipBooster:
                    return IsLevelFinished(1, 0, 5)
                        && !IsLevelFinished(1, 0, 6)
                        && Inventory.GetItemInSlot(SlotCategory.Action1) == null
                        && Inventory.GetItemInSlot(SlotCategory.Action2) == null;

                default:
                    return false;
            }
        }

        /// <summary>
        /// An empty argument list gives true.
        /// </summary>
        public bool AreTutorialsCompleted(params Tutorial[] tuts)
        {
            foreach (var t in tuts)
            {
                if (!IsTutorialCompleted(t))
                    return false;
            }
            return true;
        }
        
        public void CompleteTutorial(Tutorial tut)
        {
            CompletedTutorials.AddIfNotContained(tut);
        }

        /// <summary>
        /// Save calls this with 1 on every call, whether or not it writes to disk.
        /// </summary>
        public void AddToIncrement(int value)
        {
            Increment += value;
        }

        #region CSV export

        /// <summary>
        /// Builds a header whose columns line up one-to-one with ToCSVContent: resource names in
        /// list order, ability mechanics in Config order, the total item count, one count for each
        /// ItemQuality value, then daily reward progress and the four consumable counts. The last
        /// column has no trailing separator.
        /// </summary>
        public string ToCSVHeader(string separator = ",")
        {
            string r = "";

            foreach (var ra in Resources)
            {
                r += ra.Resource + separator;
            }

            foreach (var ac in Config.Abilities)
            {
                r += ac.Mechanic + separator;
            }

            r += "# Items" + separator;
            foreach (var iq in Utils.EnumToIntList(typeof(ItemQuality)))
            {
                r += "# " + (ItemQuality)iq + separator;
            }

            r += "DailyRewardProgress" + separator;
            r += "BoosterFullAtStartAmount" + separator;
            r += "RocketsFullAtStartAmount" + separator;
            r += "TeleportFullAtStartAmount" + separator;
            r += "JetpackFullAtStartAmount";

            return r;
        }

        /// <summary>
        /// Takes values from the same sources in the same order as the header; most numbers are
        /// formatted with the invariant culture, so they do not depend on the device locale.
        /// </summary>
        public string ToCSVContent(string separator = ",")
        {
            string r = "";

            foreach (var ra in Resources)
            {
                r += ra.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            }

            foreach (var ac in Config.Abilities)
            {
                r += GetAbilityPoints(ac.Mechanic).ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            }

            // Item counts come from runtimeData.Inventory rather than the linked Inventory field,
            // so LinkRuntimeData must have been called first.
            r += runtimeData.Inventory.CountItems() + separator;
            foreach (var iq in Utils.EnumToIntList(typeof(ItemQuality)))
            {
                r += runtimeData.Inventory.CountItemsOfQuality((ItemQuality)iq) + separator;
            }

            r += DailyRewardProgress.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            r += BoosterFullAtStartAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            r += RocketsFullAtStartAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            r += TeleportFullAtStartAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator;
            r += JetpackFullAtStartAmount.ToString(System.Globalization.CultureInfo.InvariantCulture);

            return r;
        }

        #endregion
    }
}
