/*
 * Lists every mechanic with a stored integer value and attributes that tag it. Every member
 * carries GameInputEventCategory Custom, a Gender and a Type category. Some members also carry an
 * InventorySlot and a Description key. Values run from 0 to 93, and no member has 14, so casting a
 * stored 14 gives an unnamed value. Only Active, Map and most Bike entries take an InventorySlot.
 * Controls, Helmet, Suit, Bonus, Decoration and Paint entries have none, and neither do the last
 * three Bike entries.
 */
using System;

namespace Zenvelin.SBR2
{
    // WARNING: These values get serialized and if you change them then you'll lose backward compatability.
    // DO NOT CHANGE THE INT VALUES.

    public enum Mechanic
    {
        /// <summary>
        /// Value 0 is the first of six Controls entries, 0 to 5, and none of them takes an
        /// inventory slot.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Controls)] SpeedRight = 0,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Controls)] SpeedLeft = 1,

        /// <summary>
        /// TiltForward and TiltBackward both use gender It. The speed entries use She, and Brake
        /// and Jump use He.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Controls)] TiltForward = 2,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Controls)] TiltBackward = 3,

        /// <summary>
        /// Brake and Jump close the Controls group at 4 and 5, and the Active group starts at 6.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Controls)] Brake = 4,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Controls)] Jump = 5,

        /// <summary>
        /// First Active entry. Its InventorySlot names Action0 with -1 as the second argument, as
        /// Rocket, Size and Dash also do.
        /// </summary>
        [InventorySlot(SlotCategory.Action0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Active)] Boost = 6,

        /// <summary>
        /// Rocket uses the same Action0 slot with -1 as Boost. RocketsFullAtStart and
        /// RocketSlowMotion appear later, among the Bike entries.
        /// </summary>
        [InventorySlot(SlotCategory.Action0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Active)] Rocket = 7,

        /// <summary>
        /// ForceField is the only Action0 entry without the -1 argument. It is also the first entry
        /// with a Description key.
        /// </summary>
        [Description("MechanicForceFieldDescription")]
        [InventorySlot(SlotCategory.Action0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Active)] ForceField = 8,

        [InventorySlot(SlotCategory.Action0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Active)] Size = 9,

        /// <summary>
        /// The Action1 entries are Glider, Teleport, Jetpack and Eject. The first three also carry
        /// a Description key.
        /// </summary>
        [Description("MechanicGliderDescription")]
        [InventorySlot(SlotCategory.Action1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Active)] Glider = 10,

        [InventorySlot(SlotCategory.Action0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Active)] Dash = 11,

        /// <summary>
        /// Teleport uses Action1 and gender He. Its Bike entries are TeleportDistance,
        /// TeleportDistancePlus, TeleportSlowMotion and TeleportFullAtStart, at 48 to 51.
        /// </summary>
        [Description("MechanicTeleportDescription")]
        [InventorySlot(SlotCategory.Action1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Active)] Teleport = 12,

        /// <summary>
        /// Stop at 13 and Bounce at 15 share Action2. No member has value 14, so that number never
        /// maps back to a name.
        /// </summary>
        [InventorySlot(SlotCategory.Action2)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Active)] Stop = 13,

        [InventorySlot(SlotCategory.Action2)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Active)] Bounce = 15,

        /// <summary>
        /// Jetpack's Bike entries, JetpackDuration, JetpackFullAtStart, JetpackDurationPlus and
        /// JetpackRewardPlusPercentage, sit at 44 to 47.
        /// </summary>
        [Description("MechanicJetpackDescription")]
        [InventorySlot(SlotCategory.Action1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Active)] Jetpack = 16,

        /// <summary>
        /// Eject ends the Active group at 17. It is the only Action1 entry without a Description
        /// key.
        /// </summary>
        [InventorySlot(SlotCategory.Action1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Active)] Eject = 17,

        /// <summary>
        /// The Helmet group runs from 18 to 20, all with gender He and none with an inventory slot.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Helmet)] NoCrashHelmet = 18,

        /// <summary>
        /// Magnet is a Helmet entry. MagnetRadiusPlus at 52 and MagnetRadiusPlusExtra at 60 are
        /// Bike entries, both on Bike1.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Helmet)] Magnet = 19,

        /// <summary>
        /// Freeze closes the Helmet group. FreezeImmunity at 53 is a Bike1 entry with a matching
        /// name.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Helmet)] Freeze = 20,

        /// <summary>
        /// Gravity and TimeMachine are the two Suit entries, 21 and 22, and neither has a slot.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Suit)] Gravity = 21,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Suit)] TimeMachine = 22,

        /// <summary>
        /// The first Bonus block runs from 23 to 27, all with gender It. A second Bonus block
        /// follows at 54 to 58.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] CoinsPlusPercentage = 23,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] XPPlusPercentage = 24,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] GemsPlusPercentage = 25,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] ShardsPlusPercentage = 26,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] TournamentChipsPlusPercentage = 27,

        /// <summary>
        /// The Bike category runs from 28 to 53, with more Bike entries later at 60 to 62 and 91 to
        /// 93.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] JumpForcePlus = 28,

        /// <summary>
        /// JumpInAir uses Bike0 without -1, like JumpForcePlus, but its gender is She where
        /// JumpForcePlus has He.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] JumpInAir = 29,

        /// <summary>
        /// Bike0 appears both with and without -1 across the Bike group, so matching a slot means
        /// checking both arguments.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] BoosterFullAtStart = 30,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] BoosterRewardForStuntsPlus = 31,

        /// <summary>
        /// This is the first Bike1 entry. Bike1 is used from here through 60, and only
        /// TeleportFullAtStart pairs it with -1.
        /// </summary>
        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] BoosterRewardPlusPercentage = 32,

        /// <summary>
        /// The Booster Bike entries span 30 to 35 across Bike0 and Bike1, and only 30, 31 and 33
        /// carry -1.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] BoosterDuration = 33,

        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] BoosterDurationPlus = 34,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] BoosterExtraImpulseForce = 35,

        /// <summary>
        /// GravityImmunity is on Bike1, while the Suit entry Gravity at 21 has no slot at all.
        /// </summary>
        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] GravityImmunity = 36,

        /// <summary>
        /// The Glider Bike entries run from 37 to 41. There are two force entries with -1, two
        /// extra-force entries without it, then GliderSpeedIncrease on Bike1.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] GliderForceX = 37,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] GliderForceY = 38,

        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] GliderExtraForceX = 39,

        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] GliderExtraForceY = 40,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] GliderSpeedIncrease = 41,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] RocketsFullAtStart = 42,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] RocketSlowMotion = 43,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] JetpackDuration = 44,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] JetpackFullAtStart = 45,

        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] JetpackDurationPlus = 46,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] JetpackRewardPlusPercentage = 47,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] TeleportDistance = 48,

        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] TeleportDistancePlus = 49,

        [InventorySlot(SlotCategory.Bike0, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] TeleportSlowMotion = 50,

        /// <summary>
        /// This is the only Bike1 slot with the -1 second argument. Every other -1 slot uses
        /// Action0 or Bike0.
        /// </summary>
        [InventorySlot(SlotCategory.Bike1, -1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] TeleportFullAtStart = 51,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] MagnetRadiusPlus = 52,

        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bike)] FreezeImmunity = 53,

        /// <summary>
        /// The second Bonus block runs from 54 to 58. It sits between Bike entries 53 and 60 and
        /// likewise has no slot.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Bonus)] BikeMaxVelocity = 54,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] BikeMaxMotorTorque = 55,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] BikeMoveRotation = 56,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] BikeMoveRotationPlus = 57,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bonus)] BikeTorqueForce = 58,

        /// <summary>
        /// Map is the only Map-category entry and the only one using the Map slot.
        /// </summary>
        [InventorySlot(SlotCategory.Map)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.He)]
        [Type(MechanicCategory.Map)] Map = 59,

        /// <summary>
        /// Bike entries resume at 60, after Map, so categories do not form contiguous value ranges.
        /// Read the Type attribute instead of assuming ranges.
        /// </summary>
        [InventorySlot(SlotCategory.Bike1)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] MagnetRadiusPlusExtra = 60,

        /// <summary>
        /// ForceFieldDurationExtra at 61 uses Bike0 without -1, just as ForceField uses Action0
        /// without it.
        /// </summary>
        [InventorySlot(SlotCategory.Bike0)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] ForceFieldDurationExtra = 61,

        /// <summary>
        /// CloudWheels is the only entry on the Bike2 slot, and no entry uses Bike3 to Bike5.
        /// </summary>
        [InventorySlot(SlotCategory.Bike2)]
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Bike)] CloudWheels = 62,

        /// <summary>
        /// The Decoration entries run from 63 to 70: five DecoDrop and three DecoShop, all with
        /// gender It and none with a slot.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoDrop1 = 63,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoDrop2 = 64,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoDrop3 = 65,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoDrop4 = 66,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoDrop5 = 67,

        /// <summary>
        /// DecoShop1 to DecoShop3, at 68 to 70, directly follow the five DecoDrop entries.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoShop1 = 68,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoShop2 = 69,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Decoration)] DecoShop3 = 70,

        /// <summary>
        /// Paint1 to Paint20 occupy 71 to 90 in order, so PaintN has value 70 plus N; for example,
        /// Paint5 is 75.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint1 = 71,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint2 = 72,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint3 = 73,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint4 = 74,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint5 = 75,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint6 = 76,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint7 = 77,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint8 = 78,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint9 = 79,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint10 = 80,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint11 = 81,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint12 = 82,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint13 = 83,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint14 = 84,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint15 = 85,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint16 = 86,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint17 = 87,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint18 = 88,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint19 = 89,

        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.It)]
        [Type(MechanicCategory.Paint)] Paint20 = 90,

        // Bike traits that only the abilities raise (Config.Abilities); no item slot.
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] WheelLeeds = 91,

        /// <summary>
        /// Charge and Traction follow WheelLeeds at 92 and 93, and all three use gender She.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] Charge = 92,

        /// <summary>
        /// Traction, at 93, is the highest value in the enum.
        /// </summary>
        [GameInputEventCategory(GameControlCallback.Category.Custom)]
        [Gender(MechanicGender.She)]
        [Type(MechanicCategory.Bike)] Traction = 93
    }
}
