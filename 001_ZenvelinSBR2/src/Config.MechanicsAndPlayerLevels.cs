using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Zenvelin.Helpers;
using Zenvelin.SBR2;

namespace Zenvelin.SBR2 {
	public static partial class Config {
		
		/// <summary>
		/// Gets all default levels with minDifficulty &lt;= d &lt;= maxDifficulty, 
		/// minRegion &lt;= r &lt;= maxRegion and minLevel &lt;= l &lt;= maxLevel.
		/// </summary>
		public static List<LevelConfig> GetDefaultLevelConfigsBetween(int minDifficulty, int minRegion, int minLevel, 
																	  int maxDifficulty, int maxRegion, int maxLevel, 
																	  bool ignoreTutorial = true)
		{
			// Both bounds are compared on the Difficulty, Region and Level triple by the helper
			// methods, and ignoreTutorial is passed to both.
			return Levels.Where(l => IsDefaultLevelAbove(l.Difficulty, l.Region, l.Level, minDifficulty, minRegion, minLevel, ignoreTutorial)
								  && IsDefaultLevelBelow(l.Difficulty, l.Region, l.Level, maxDifficulty, maxRegion, maxLevel, ignoreTutorial)
						  ).ToList();
		}
		
		public static bool IsMechanicCategory(Mechanic mechanic, MechanicCategory category)
		{
			return Mechanics[mechanic].Category == category;
		}
		
		public static MechanicCategory MechanicToMechanicCategory(Mechanic mechanic)
		{
			return Mechanics[mechanic].Category;
		}
		
		public static List<MechanicConfig> GetMechanicConfigsOfCategory(MechanicCategory category)
		{
			return Mechanics.Values.Where((m) => m.Category == category).ToList();
		}
		
		public static Mechanic? GetDefaultMechanic(Mechanic? mechanic, SlotCategory slotCategory)
		{
			// Only an empty slot gets a default. Action slots outside Action0-2 stay null.
			if (mechanic == null)
			{
				switch (slotCategory)
				{
					case SlotCategory.Action0: return Mechanic.Boost;
					case SlotCategory.Action1: return Mechanic.Jump;
					case SlotCategory.Action2: return Mechanic.Glider;
				}
			}

			return mechanic;
		}
		
		public static string MechanicToString(Mechanic? mechanic)
		{
			if (mechanic != null)
			{
				return MechanicToString(mechanic.Value);
			}
			else
			{
				return "Unknown";
			}
		}
		
		public static string MechanicAndAmountToStringWithName(MechanicAmount mechanicAmount, string separator = " ", bool nameFirst = false, bool missing = false)
		{
			return Config.MechanicAndAmountToStringWithName(mechanicAmount.Mechanic, mechanicAmount.Amount, separator, nameFirst, missing);
		}
		public static string MechanicAndAmountToStringWithName(Mechanic mechanic, int amount, string separator = " ", bool nameFirst = false, bool missing = false)
		{
			return UtilsGame.CombineNameAndAmount(Config.MechanicToLocalizedString(mechanic), amount, separator, nameFirst, missing);
		}
		
		public static string MechanicToString(Mechanic mechanic)
		{
			// These strings are used to build localization keys as "Mechanic.<name>", so renaming
			// one breaks its translations.
			switch(mechanic)
			{
				case (Mechanic.SpeedRight): 
					return "SpeedRight";
				case (Mechanic.SpeedLeft): 
					return "SpeedLeft";
				case (Mechanic.TiltForward): 
					return "TiltForward";
				case (Mechanic.TiltBackward): 
					return "TiltBackward";
				case (Mechanic.CoinsPlusPercentage):
					return "CoinsPlusPercentage";
				case (Mechanic.XPPlusPercentage):
					return "XPPlusPercentage";
				case (Mechanic.GemsPlusPercentage):
					return "GemsPlusPercentage";
				case (Mechanic.ShardsPlusPercentage):
					return "ShardsPlusPercentage";
				case (Mechanic.TournamentChipsPlusPercentage):
					return "TournamentChipsPlusPercentage";
				case (Mechanic.Jump):
					return "Jump";
				case (Mechanic.JumpForcePlus):
					return "JumpForcePlus";
				case (Mechanic.JumpInAir):
					return "JumpInAir";
				case (Mechanic.Boost):
					return "Boost";
				case (Mechanic.BoosterFullAtStart):
					return "BoosterFullAtStart";
				case (Mechanic.BoosterRewardForStuntsPlus):
					return "BoosterRewardForStuntsPlus";
				case (Mechanic.BoosterRewardPlusPercentage):
					return "BoosterRewardPlusPercentage";
				case (Mechanic.BoosterDuration):
					return "BoosterDuration";
				case (Mechanic.BoosterDurationPlus):
					return "BoosterDurationPlus";
				case (Mechanic.BoosterExtraImpulseForce):
					return "BoosterExtraImpulseForce";
				case (Mechanic.Gravity):
					return "Gravity";
				case (Mechanic.GravityImmunity):
					return "GravityImmunity";
				case (Mechanic.Glider):
					return "Glider";
				case (Mechanic.GliderForceX):
					return "GliderForceX";
				case (Mechanic.GliderForceY):
					return "GliderForceY";
				case (Mechanic.GliderExtraForceX):
					return "GliderExtraForceX";
				case (Mechanic.GliderExtraForceY):
					return "GliderExtraForceY";
				case (Mechanic.GliderSpeedIncrease):
					return "GliderSpeedIncrease";
				case (Mechanic.Rocket): 
					return "Rocket";
				case (Mechanic.RocketsFullAtStart): 
					return "RocketsFullAtStart";
				case (Mechanic.RocketSlowMotion): 
					return "RocketSlowMotion";
				case (Mechanic.Jetpack): 
					return "Jetpack";
				case (Mechanic.JetpackDuration): 
					return "JetpackDuration";
				case (Mechanic.JetpackFullAtStart): 
					return "JetpackFullAtStart";
				case (Mechanic.JetpackDurationPlus): 
					return "JetpackDurationPlus";
				case (Mechanic.JetpackRewardPlusPercentage):
					return "JetpackRewardPlusPercentage";
				case (Mechanic.Teleport): 
					return "Teleport";
				case (Mechanic.TeleportDistance): 
					return "TeleportDistance";
				case (Mechanic.TeleportDistancePlus): 
					return "TeleportDistancePlus";
				case (Mechanic.TeleportSlowMotion): 
					return "TeleportSlowMotion";
				case (Mechanic.TeleportFullAtStart): 
					return "TeleportFullAtStart";
				case (Mechanic.TimeMachine): 
					return "TimeMachine";
				case (Mechanic.Brake): 
					return "Brake";
				case (Mechanic.ForceField): 
					return "ForceField";
				case (Mechanic.Size): 
					return "Size";
				case (Mechanic.Dash): 
					return "Dash";
				case (Mechanic.Stop): 
					return "Stop";
				case (Mechanic.Bounce): 
					return "Bounce";
				case (Mechanic.Eject): 
					return "Eject";
				case (Mechanic.NoCrashHelmet): 
					return "NoCrashHelmet";
				case (Mechanic.Magnet): 
					return "Magnet";
				case (Mechanic.MagnetRadiusPlus): 
					return "MagnetRadiusPlus";
				case (Mechanic.Freeze): 
					return "Freeze";
				case (Mechanic.FreezeImmunity): 
					return "FreezeImmunity";
				case (Mechanic.BikeMaxVelocity): 
					return "BikeMaxVelocity";
				case (Mechanic.BikeMaxMotorTorque): 
					return "BikeMaxMotorTorque";
				case (Mechanic.BikeMoveRotation): 
					return "BikeMoveRotation";
				case (Mechanic.BikeMoveRotationPlus): 
					return "BikeMoveRotationPlus";
				case (Mechanic.BikeTorqueForce): 
					return "BikeTorqueForce";
				case (Mechanic.Map): 
					return "Map";
				case (Mechanic.MagnetRadiusPlusExtra): 
					return "MagnetRadiusPlusExtra";
				case (Mechanic.ForceFieldDurationExtra): 
					return "ForceFieldDurationExtra";
				case (Mechanic.CloudWheels): 
					return "CloudWheels";
				
				case (Mechanic.DecoDrop1): 
					return "DecoDrop1";
				case (Mechanic.DecoDrop2): 
					return "DecoDrop2";
				case (Mechanic.DecoDrop3): 
					return "DecoDrop3";
				case (Mechanic.DecoDrop4): 
					return "DecoDrop4";
				case (Mechanic.DecoDrop5): 
					return "DecoDrop5";
				case (Mechanic.DecoShop1): 
					return "DecoShop1";
				case (Mechanic.DecoShop2): 
					return "DecoShop2";
				case (Mechanic.DecoShop3): 
					return "DecoShop3";
				
				case (Mechanic.Paint1): 
					return "Paint1";
				case (Mechanic.Paint2): 
					return "Paint2";
				case (Mechanic.Paint3): 
					return "Paint3";
				case (Mechanic.Paint4): 
					return "Paint4";
				case (Mechanic.Paint5): 
					return "Paint5";
				case (Mechanic.Paint6): 
					return "Paint6";
				case (Mechanic.Paint7): 
					return "Paint7";
				case (Mechanic.Paint8): 
					return "Paint8";
				case (Mechanic.Paint9): 
					return "Paint9";
				case (Mechanic.Paint10): 
					return "Paint10";
				case (Mechanic.Paint11): 
					return "Paint11";
				case (Mechanic.Paint12): 
					return "Paint12";
				case (Mechanic.Paint13): 
					return "Paint13";
				case (Mechanic.Paint14): 
					return "Paint14";
				case (Mechanic.Paint15): 
					return "Paint15";
				case (Mechanic.Paint16): 
					return "Paint16";
				case (Mechanic.Paint17): 
					return "Paint17";
				case (Mechanic.Paint18): 
					return "Paint18";
				case (Mechanic.Paint19): 
					return "Paint19";
				case (Mechanic.Paint20): 
					return "Paint20";

				case (Mechanic.WheelLeeds): 
					return "WheelLeeds";
				case (Mechanic.Charge): 
					return "Charge";
				case (Mechanic.Traction): 
					return "Traction";
			}

			// Any mechanic not listed here produces keys under "Mechanic.Unknown".
			return "Unknown";
		}

		/// <summary>
		/// Upper case the first letter of the string.
		/// </summary>
		public static string UCFirst(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return string.Empty;
			}

			// Only the first character changes. The rest of the string is kept as is.
			return char.ToUpper(s[0]) + s.Substring(1);
		}

		/// <summary>
		/// Get the item name prefix as localized string. The prefix depends on the used item /mechanic, the item quality and the index (which decides bad, worse, normal, better, best, etc.).
		/// </summary>
		/// <param name="mechanic">The mechanic beeing used in the item. Used to determine gender.</param>
		/// <param name="index">If you need a random prefix then randomize the index.</param>
		public static string MechanicToPrefixAsLocalizedString(Mechanic mechanic, ItemQuality itemQuality, int index)
		{
			var prefixes = MechanicToPrefixesAsLocalizedStrings(mechanic, itemQuality);
			// Clamping means an out-of-range or random index never throws while at least one
			// prefix exists. Indices past the end repeat the last prefix.
			index = Mathf.Clamp(index, 0, prefixes.Length - 1);
			return prefixes[index];
		}

		/// <summary>
		/// Get the item name prefixes as localized string array. The prefix depends on the used item /mechanic, the item quality and the index (which decides bad, worse, normal, better, best, etc.).
		/// </summary>
		/// <param name="mechanic">The mechanic beeing used in the item. Used to determine gender.</param>
		public static string[] MechanicToPrefixesAsLocalizedStrings(Mechanic mechanic, ItemQuality itemQuality)
		{
			string gender = Config.UCFirst(GetMechanicGenderAsString(mechanic));
			string quality = Config.UCFirst(GetItemQualityAsString(itemQuality));
			// The term key is built from the capitalised quality and gender strings. A term for
			// every quality and gender combination must therefore exist in the localization data.
			string name = Localize.Term($"ItemNamePrefixes{quality}{gender}");
			// The localized term holds a comma-separated list. The entries are trimmed so that
			// spaces after the commas do not end up in item names.
			string[] names = name.Split(',');
			for(int i = 0; i < names.Length; i++)
			{
				names[i] = names[i].Trim();
			}
			return names;
		}

		/// <summary>
		/// Get the item name suffix as localized string. The suffix depends on the used item /mechanic, the item quality and the index.
		/// </summary>
		/// <param name="mechanic">The mechanic beeing used in the item. Used to determine gender.</param>
		/// <param name="index">If you need a random suffix then randomize the index.</param>
		public static string MechanicToSuffixAsLocalizedString(Mechanic mechanic, ItemQuality itemQuality, int index)
		{
			var suffixes = MechanicToSuffixesAsLocalizedStrings(mechanic, itemQuality);
			index = Mathf.Clamp(index, 0, suffixes.Length - 1);
			return suffixes[index];
		}

		/// <summary>
		/// Get the item name suffixes as localized array. The suffix depends on the used item /mechanic, the item quality and the index.
		/// </summary>
		/// <param name="mechanic">The mechanic beeing used in the item. Used to determine gender.</param>
		public static string[] MechanicToSuffixesAsLocalizedStrings(Mechanic mechanic, ItemQuality itemQuality)
		{
			string name;
			if (itemQuality == ItemQuality.Legendary)
			{
				name = Localize.Term($"ItemNameSuffixesLegendary");
				// Legendary items get the legendary suffixes first, followed by the common ones.
				// Low indices therefore pick the legendary suffixes.
				name += "," + Localize.Term($"ItemNameSuffixes");
			}
			else
			{
				name = Localize.Term($"ItemNameSuffixes");
			}

			string[] names = name.Split(',');
			for(int i = 0; i < names.Length; i++)
			{
				names[i] = names[i].Trim();
			}
			return names;
		}
		
		/// <summary>
		/// Gets the gender of the mechanic.
		/// </summary>
		public static MechanicGender GetMechanicGender(Mechanic mechanic)
		{
			string gender = GetMechanicGenderAsString(mechanic);
			switch (gender)
			{
				// Compares against the trimmed, lowercased term. Any other text, including a
				// missing translation, counts as It.
				case "he": return MechanicGender.He;
				case "she": return MechanicGender.She;
				default: return MechanicGender.It;
			}
		}
		
		/// <summary>
		/// Get the mechanic's gender as localized string.
		/// </summary>
		public static string GetMechanicGenderAsString(Mechanic mechanic)
		{
			// Normalised to lower case so that UCFirst and the gender switch see a consistent
			// form.
			return Localize.Term("Mechanic." + MechanicToString(mechanic) + ".Gender").Trim().ToLower();
		}

		/// <summary>
		/// Get the mechanic's name as localized string.
		/// </summary>
		public static string MechanicToLocalizedString(Mechanic mechanic, bool value=false)
		{
			string valueText = value ? ".Value": "";
			return Localize.Term("Mechanic." + MechanicToString(mechanic) + valueText);
		}
		
		/// <summary>
		/// Get the mechanic's value as a localized string. For example percentage bonuses get a "%" and durations get the localized seconds unit.
		/// </summary>
		public static string MechanicValueToLocalizedString(float value, Mechanic mechanic)
		{
			// Negative values mark an unused mechanic value and render as an empty string.
			if (value < 0f)
				return "";

			switch(mechanic)
			{
				case (Mechanic.SpeedRight): 
				case (Mechanic.SpeedLeft): 
				case (Mechanic.TiltForward): 
				case (Mechanic.TiltBackward): 
					return UtilsGame.FormatNumber(value);

				
				case (Mechanic.CoinsPlusPercentage):
				case (Mechanic.XPPlusPercentage):
				case (Mechanic.GemsPlusPercentage):
				case (Mechanic.ShardsPlusPercentage):
				case (Mechanic.TournamentChipsPlusPercentage):
					return UtilsGame.FormatNumber(value, 0, true) + "%";
				
				case (Mechanic.Jump): 
					value = RescaleMechanicValue(mechanic, value, 0.3f, 80);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.JumpForcePlus): 
					value = RescaleMechanicValue(mechanic, value, 0.3f, -1);
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.JumpInAir): 
					// JumpInAir is stored as a normalized 0-1 value on the Jump range. It is first
					// mapped back to a Jump value so that it displays on the same scale as Jump.
					float jumpValue = DenormalizeMechanicValue(Mechanic.Jump, value);
					value = RescaleMechanicValue(mechanic, jumpValue, 0.3f, 80);
					return UtilsGame.FormatNumber(value, 0, false);
				
				case (Mechanic.Boost): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, 30);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.BoosterFullAtStart): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.BoosterRewardForStuntsPlus):
				case (Mechanic.BoosterRewardPlusPercentage):
					return UtilsGame.FormatNumber(value, 0, true) + "%";
				case (Mechanic.BoosterDuration): 
					return UtilsGame.FormatNumber(value, -1, false) + " " + Localize.Term("Sec.");
				case (Mechanic.BoosterDurationPlus): 
					return "+" + UtilsGame.FormatNumber(value, -1, false) + " " + Localize.Term("Sec.");
				case (Mechanic.BoosterExtraImpulseForce): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, -1);
					return UtilsGame.FormatNumber(value, 0, true);
				
				case (Mechanic.Gravity): 
				case (Mechanic.GravityImmunity):
					return UtilsGame.FormatNumber(value, 0, false);
				
				case (Mechanic.Glider): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.GliderForceX): 
					value = RescaleMechanicValue(mechanic, value, 0.2f, 50);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.GliderForceY): 
					value = RescaleMechanicValue(mechanic, value, 0.2f, 70);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.GliderExtraForceX): 
					value = RescaleMechanicValue(mechanic, value, 0.2f, -1);
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.GliderExtraForceY): 
					value = RescaleMechanicValue(mechanic, value, 0.2f, -1);
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.GliderSpeedIncrease): 
					value = RescaleMechanicValue(mechanic, value, 0.2f, -1);
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.Rocket): 
				case (Mechanic.RocketsFullAtStart): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.Jetpack): 
				case (Mechanic.RocketSlowMotion): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, -1);
					return UtilsGame.FormatNumber(value, 0, false);

				case (Mechanic.JetpackDuration): 
				case (Mechanic.JetpackFullAtStart): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.JetpackDurationPlus): 
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.JetpackRewardPlusPercentage):
					return UtilsGame.FormatNumber(value, 0, true) + "%";

				case (Mechanic.Teleport): 
				case (Mechanic.TeleportDistance): 
					return UtilsGame.FormatNumber(value);
				case (Mechanic.TeleportDistancePlus): 
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.Brake): 
				case (Mechanic.TimeMachine): 
				case (Mechanic.TeleportSlowMotion): 
				case (Mechanic.TeleportFullAtStart): 
					return UtilsGame.FormatNumber(value, 0, false);

				case (Mechanic.ForceField): 
				case (Mechanic.Size):
					return UtilsGame.FormatNumber(value, -1, false) + " " + Localize.Term("Sec.");

				case (Mechanic.Dash): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, -1);
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.Stop): 
				case (Mechanic.Bounce): 
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.Eject): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, -1);
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.NoCrashHelmet): 
					return UtilsGame.FormatNumber(value, 0, false);

				case (Mechanic.Magnet): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.MagnetRadiusPlus): 
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.Freeze): 
				case (Mechanic.FreezeImmunity): 
					return UtilsGame.FormatNumber(value, 0, true);

				case (Mechanic.BikeMaxVelocity): 
					value = RescaleMechanicValue(mechanic, value, 20f, 40);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.BikeMaxMotorTorque): 
					value = RescaleMechanicValue(mechanic, value, 0.3f, 70);
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.BikeMoveRotation): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.BikeMoveRotationPlus): 
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.BikeTorqueForce): 
					value = RescaleMechanicValue(mechanic, value, 0.1f, -1);
					return UtilsGame.FormatNumber(value, 0, false);

				case (Mechanic.Map): 
					return UtilsGame.FormatNumber(value, 0, false);
				case (Mechanic.MagnetRadiusPlusExtra):
					return UtilsGame.FormatNumber(value, 0, true);
				case (Mechanic.ForceFieldDurationExtra):
					return UtilsGame.FormatNumber(value, -1, true) + " " + Localize.Term("Sec.");
			}

			return UtilsGame.FormatNumber(value, 0, false);
		}

		public static float RescaleMechanicValue(Mechanic mechanic, int value, float scale, int newMin = -1)
		{
			// The int overload rounds the result to a whole number but still returns a float.
			return Mathf.RoundToInt(RescaleMechanicValue(mechanic, (float)value, scale, (float)newMin));
		}
		
		/// <summary>
		/// Rescale the given value to be between 0-100%. This is necessary so that we can use 0-100% slider 
		/// regardless of the numbers in the values list.
		/// </summary>
		public static float RescaleMechanicValue(Mechanic mechanic, float value, float scale, float newMin = -1f)
		{
			// GetMechanicConfig returns null for a mechanic missing from Mechanics, so the config
			// access that follows would then throw.
			MechanicConfig config = GetMechanicConfig(mechanic);

			if (Config.HasMechanicValue(config.Values))
			{
				// A negative newMin means plain multiplication by scale. Otherwise the value is
				// mapped onto newMin plus the scaled range. For example, Jump values {1, 3} with
				// Variance 0 and value 2 give 80 + (2 * 0.5) * 0.3 = 80.3.
				if (newMin >= 0)
				{
					float min = config.Values.Min() - config.Variance;
					float max = config.Values.Max() + config.Variance;
					// If all values are equal and Variance is 0, max - min is 0 and the division
					// yields NaN or infinity.
					float normal = (value - min) / (max - min);
					return newMin + ((max - min) * normal) * scale;
				}
				else
				{
					return value * scale;
				}
			}

			return value;
		}
		
		/// <summary>
		/// Normalize a unscaled value for mechanics like Jump, Boost, Brake, etc.
		/// </summary>
		public static float NormalizeMechanicValue(Mechanic mechanic, float value)
		{
			MechanicConfig config = GetMechanicConfig(mechanic);

			if (Config.HasMechanicValue(config.Values))
			{
				float min = config.Values.Min() - config.Variance;
				float max = config.Values.Max() + config.Variance;
				float normal = (value - min) / (max - min);
				return normal;
			}

			return value;
		}
		
		/// <summary>
		/// Denormalize a scaled value between 0-1 for mechanics like Jump, Boost, Brake, etc.
		/// </summary>
		public static float DenormalizeMechanicValue(Mechanic mechanic, float normalizedValue)
		{
			MechanicConfig config = GetMechanicConfig(mechanic);

			if (Config.HasMechanicValue(config.Values))
			{
				float min = config.Values.Min() - config.Variance;
				float max = config.Values.Max() + config.Variance;
				float value = min + ((max - min) * normalizedValue); 
				return value;
			}

			return normalizedValue;
		}
		
		public static Color PaintToColor(Mechanic mechanic)
		{
			switch(mechanic)
			{
				case (Mechanic.Paint1):
					return new Color(0.251f, 0.718f, 0.286f);
				case (Mechanic.Paint2):
					return new Color(0.004f, 0.62f, 0.055f);
				case (Mechanic.Paint3):
					return new Color(0.004f, 0.561f, 0.761f);
				case (Mechanic.Paint4):
					return new Color(0.004f, 0.341f, 0.961f);
				case (Mechanic.Paint5):
					return new Color(0.792f, 0f, 0.722f);
				case (Mechanic.Paint6):
					return new Color(0.58f, 0.012f, 0.671f);
				case (Mechanic.Paint7):
					return new Color(1f, 0.431f, 0.784f);
				case (Mechanic.Paint8):
					return new Color(0.965f, 0f, 0.482f);
				case (Mechanic.Paint9):
					return new Color(0.965f, 0.008f, 0.004f);
				case (Mechanic.Paint10):
					return new Color(0.82f, 0.008f, 0f);
				case (Mechanic.Paint11):
					return new Color(0.965f, 0.306f, 0.008f);
				case (Mechanic.Paint12):
					return new Color(0.973f, 0.878f, 0.125f);
				case (Mechanic.Paint13):
					return new Color(0.675f, 0.408f, 0.11f);
				case (Mechanic.Paint14):
					return new Color(0.545f, 0.263f, 0.012f);
				case (Mechanic.Paint15):
					return new Color(0.169f, 0.169f, 0.157f);
				case (Mechanic.Paint16):
					return new Color(0.012f, 0.027f, 0.094f);
				case (Mechanic.Paint17):
					return new Color(0.78f, 0.78f, 0.78f);
				case (Mechanic.Paint18):
					return new Color(0.933f, 0.929f, 0.961f);
				case (Mechanic.Paint19):
					return new Color(1f, 0f, 0.941f);
				case (Mechanic.Paint20):
					// Paint19 and Paint20 share the same colour.
					return new Color(1f, 0f, 0.941f);
			}

			// Non-paint mechanics fall back to white.
			return Color.white;
		}
		
		/// <summary>
		/// Get the mechanic's description as localized string.
		/// </summary>
		public static string MechanicToLocalizedDescription(Mechanic mechanic)
		{
			string valueText = ".Description";
			return Localize.Term("Mechanic." + MechanicToString(mechanic) + valueText);
		}
		
		/// <summary>
		/// Gets the 0-1 (normalized) power and transforms it into a score (300 for a power of 1, at least 1).
		/// </summary>
		public static int DenormalizePower(float power)
		{
			// 300 is the score at full power. The floor of 1 keeps even zero or negative power
			// from showing a score of 0.
			return Mathf.Max(1, Mathf.RoundToInt(power * 300));
		}
		
		/// <summary>
		/// Calculates the power of an item based on it's itemLevel (1-4) which is based on the mechanic config values.
		/// </summary>
		public static float CalcItemLevelPower(int itemLevel, Mechanic mechanic)
		{
			// ItemLevel is 1-based, so the last level gives exactly 1. For example, level 2 of 4
			// values gives 0.5. An empty Values array divides by zero and yields infinity.
			return (float)itemLevel / GetMechanicConfig(mechanic).Values.Length;
		}
		
		/// <summary>
		/// Calculates the power of an item based on its mechanic value or, if that can not be scaled, on its itemLevel.
		/// </summary>
		public static float CalcItemPower(ItemData itemData)
		{
			float power = CalcMechanicPower(itemData.MechanicInfo);
			if (power < 0f)
			{
				power = CalcItemLevelPower(itemData.ItemLevel, itemData.MechanicInfo.Mechanic);
			}
			return power;
		}
		
		/// <summary>
		/// Calculates the power of an item based on its mechanic value or, if that can not be scaled, on its itemLevel.
		/// </summary>
		public static float CalcItemPower(Item item)
		{
			float power = CalcMechanicPower(item.MechanicInfo);
			if (power < 0f)
			{
				power = CalcItemLevelPower(item.ItemLevel, item.Mechanic);
			}
			return power;
		}

		/// <summary>
		/// Compares the new item with the currently best equipped item an returns the power difference of the two. 
		/// If the equipped item is better then the difference is negative, if it's worse then the difference is positive.
		/// </summary>
		public static float CalcItemPowerDifference(Item item, Inventory inventory)
		{
			float items_power = CalcItemPower(item);
			Item equippedItem = inventory.GetBestItemWithMechanic(item.Mechanic);
			if (equippedItem != null)
			{
				float equippedItem_power = CalcItemPower(equippedItem);
				return items_power - equippedItem_power;
			}
			else
			{
				return items_power;
			}
		}
		
		public static float CalcMechanicPower(MechanicInfo mechanicInfo)
		{
			float[] mechanicValues = Config.GetMechanicConfig(mechanicInfo.Mechanic).Values;

			// mechanics with negative values are not scalable
			bool isNotScalable = mechanicValues.Count((f) => { return f < 0; }) > 0;
			if (isNotScalable)
			{
				return -1;
			}

			MechanicConfig mechanicConfig = Mechanics[mechanicInfo.Mechanic];
			// Uses the first and last entries rather than Min and Max, so this assumes Values is
			// sorted ascending. For example, values {2, 4, 6} with Variance 1 give min 1, delta 6,
			// and a value of 4 has power 0.5.
			float min = mechanicValues[0] - mechanicConfig.Variance;
			float delta = CalcMechanicValueDelta(mechanicConfig);
			return (mechanicInfo.Value - min) / delta;
		}
		
		public static float CalcMechanicValueDelta(MechanicConfig mechanicConfig)
		{
			float min = mechanicConfig.Values[0] - mechanicConfig.Variance;
			float max = mechanicConfig.Values[mechanicConfig.Values.Length - 1] + mechanicConfig.Variance;
			return max - min;
		}
		
		/// <summary>
		/// If power is 0-1 (normalized). Values of a mechanic that can't be scaled are picked
		/// from the config values instead, negative config values are skipped.
		/// </summary>
		public static float CalcMechanicValueBasedOnPower(Mechanic mechanic, float power)
		{
			MechanicConfig mechanicConfig = Mechanics[mechanic];

			// check if values are scaleable
			if (Config.AreMechanicValuesScaleable(mechanicConfig.Values))
			{
				float[] values = mechanicConfig.Values;
				float min = values[0] - mechanicConfig.Variance;
				float max = values[values.Length - 1] + mechanicConfig.Variance;
				return min + ((max - min) * power);
			}
			else if (Config.HasMechanicValue(mechanicConfig.Values))
			{
				float closest = 999f;
				float currentPower;
				// This is the power step of one value, so the targets spread evenly over 0-1.
				// With 4 values it is 1/3, so the targets are 0, 1/3, 2/3 and 1.
				float oneItemDiff = 1f / Mathf.Max(1f, mechanicConfig.Values.Length - 1f);
				float result = -1;
				for (int i = 0; i < mechanicConfig.Values.Length; i++)
				{
					// Negative config values are markers and never a result. If every value is
					// negative, HasMechanicValue already excluded this branch.
					if (mechanicConfig.Values[i] < 0)
						continue;
					currentPower = Mathf.Abs(power - (oneItemDiff * i));
					if (currentPower < closest)
					{
						closest = currentPower;
						result = mechanicConfig.Values[i];
					}
				}
				return result;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Returns the mechanic's value for the level plus or minus a random variance.
		/// </summary>
		public static float CalcMechanicValueForItemLevel(MechanicConfig mechanicConfig, int itemLevel, bool addVariance)
		{
			// ItemLevel is 1-based and indexes Values[itemLevel - 1]. A level above the array
			// length returns 0, while a level of 0 or below would index out of range.
			if (mechanicConfig.Values.Length >= itemLevel)
			{
				float baseValue = mechanicConfig.Values[itemLevel - 1];
				float variance = addVariance ? UnityEngine.Random.Range(-mechanicConfig.Variance, mechanicConfig.Variance) : 0;
				// Variance may not push a non-negative base value below zero, because negative
				// values act as markers. Negative base values keep their variance.
				if (baseValue >= 0 && baseValue + variance < 0)
				{
					return 0;
				}
				return baseValue + variance;
			}
			else
			{
				return 0;
			}
		}
		
		/// <summary>
		/// In general the itemLevel is the array index +1.
		/// </summary>
		public static int CalcItemLevelForMechanicValue(MechanicConfig mechanicConfig, float mechanicValue)
		{
			int level = 1;

			for (int i = 0; i < mechanicConfig.Values.Length; i++)
			{
				// Looks for the interval [Values[i], Values[i+1]), which assumes ascending values.
				// A value below Values[0] matches nothing and stays at level 1. The last entry is
				// open-ended and is the max level.
				if (i < mechanicConfig.Values.Length - 1)
				{
					if (mechanicValue >= mechanicConfig.Values[i] && mechanicValue < mechanicConfig.Values[i + 1])
					{
						level = i + 1;
						break;
					}
				}
				else
				{
					// max level
					if (mechanicValue >= mechanicConfig.Values[i])
					{
						level = i + 1;
						break;
					}
				}
			}

			return level;
		}
		
		public static List<MechanicInfo> GetItemMechanicList(Item item)
		{
			List<MechanicInfo> list = new List<MechanicInfo>();
			// A Glider item does not expose its own value. Its power is split into GliderForceX
			// and GliderForceY values instead.
			if (item.Mechanic == Mechanic.Glider)
			{
				// custom mechanic calculation
				float itemPower = Config.CalcItemPower(item);
				float forceX = Config.CalcMechanicValueBasedOnPower(Mechanic.GliderForceX, itemPower);
				list.Add(new MechanicInfo(Mechanic.GliderForceX, forceX));

				float forceY = Config.CalcMechanicValueBasedOnPower(Mechanic.GliderForceY, itemPower);
				list.Add(new MechanicInfo(Mechanic.GliderForceY, forceY));
			}
			else
			{
				// add the main mechanic and its value
				list.Add(item.MechanicInfo);
			}
		
			// add bonus mechanics
			if (item.HasBonuses())
			{
				for (int i = 0; i < item.Bonuses.Length; i++)
				{
					list.Add(new MechanicInfo(item.Bonuses[i].Mechanic, item.Bonuses[i].Value));
				}
			}
			
			return list;
		}
		
		public static MechanicConfig GetMechanicConfig(Mechanic mechanic)
		{
			if (Config.Mechanics.ContainsKey(mechanic))
			{
				return Config.Mechanics[mechanic];
			}
			return null;
		}
		
		/// <summary>
		/// If not all values are ints and none of them is negative then it is scalable.
		/// </summary>
		public static bool AreMechanicValuesScaleable(float[] mechanicValues)
		{
			// Values that all look whole are treated as discrete steps, such as counts, rather
			// than a continuous range. FloatEqual with a 0.0001 tolerance absorbs float error. Any
			// negative value disables scaling as well.
			bool allValuesAreInt = mechanicValues.Count(v => Zenvelin.Helpers.Utils.FloatEqual(Mathf.Round(v), v, 0.0001f)) == mechanicValues.Length;
			bool anyValueIsNegative = mechanicValues.Count(v => v < 0) > 0;
			return !allValuesAreInt && !anyValueIsNegative;
		}
		
		/// <summary>
		/// Checks if the values contain any values that are used.
		/// </summary>
		public static bool HasMechanicValue(float[] mechanicValues)
		{
			// Only non-negative entries count. An empty array or an all-negative array returns
			// false.
			return mechanicValues.Count(v => v >= 0) > 0;
		}
		
		public static int GetPlayerLevelForXp(int totalXp)
		{
			return GetPlayerLevelConfigForXp(totalXp).PlayerLevel;
		}
		
		public static bool IsPlayerLevelUp(int xpAfterwards, int xpGained)
		{
			// Compares the level before and after the gain, so a gain that crosses several
			// thresholds still reports a single level up. A zero gain always returns false.
			int oldPlayerLevel = GetPlayerLevelForXp(xpAfterwards - xpGained);
			int newPlayerLevel = GetPlayerLevelForXp(xpAfterwards);
			return oldPlayerLevel < newPlayerLevel;
		}
		
		public static PlayerLevelConfig GetPlayerLevelConfigForXp(int totalXp)
		{
			for (int i = 0; i < PlayerLevels.Length - 1; i++)
			{
				// XP below the first threshold stops the scan early and yields the default level.
				if (totalXp < PlayerLevels[i].XP)
					break;
				if (totalXp < PlayerLevels[i+1].XP)
				{
					return PlayerLevels[i];
				}
			}
			return new PlayerLevelConfig(0, 1, 0, null);
		}
		
		/// <summary>
		/// Returns a 0-1 number of how close the current player is to the next level.
		/// </summary>
		public static float GetPlayerLevelProgressForXp(int totalXp)
		{
			for (int i = 0; i < PlayerLevels.Length - 1; i++)
			{
				if (totalXp < PlayerLevels[i].XP)
					break;
				if (totalXp < PlayerLevels[i+1].XP)
				{
					// Progress is the fraction of the current band already covered. For example,
					// thresholds of 100 and 300 with 200 XP give 0.5.
					var nextXp = PlayerLevels[i + 1].XP;
					var currentXp = PlayerLevels[i].XP;
					float dist = nextXp - currentXp;
					return (totalXp - currentXp) / dist;
				}
			}
			// Reached for XP below the first entry and also for XP at or above the last entry. For
			// example, with a first threshold of 100 and 50 XP the result is 0.5, but past the
			// last threshold the result can exceed 1.
			return (float)totalXp / PlayerLevels[0].XP;
		}
		
		/// <summary>
		/// Returns the player level config for the given level.
		/// </summary>
		public static PlayerLevelConfig GetPlayerLevelConfigForLevel(int level)
		{
			foreach (var playerLevel in PlayerLevels)
			{
				if (playerLevel.PlayerLevel == level)
				{
					return playerLevel;
				}
			}
			// An unknown level returns the same default config as an XP lookup outside the table.
			return new PlayerLevelConfig(0, 1, 0, null);
		}
		
		public static string ResourceToString(Resource resource)
		{
			switch (resource)
			{
				case Resource.Gem:  return "Gem";
				case Resource.XP: 	return "XP";
				case Resource.Coin: return "Coin";
				case Resource.Key: 	return "Key";
				case Resource.Shard: return "Shard";
				case Resource.Token: return "Token";
				case Resource.Chip: return "Chip";
				case Resource.CapabilityPoint: return "CapabilityPoint";
				case Resource.Item: return "Item";
				case Resource.Consumeable: return "Consumeable";
				case Resource.Time: return "Time";
			}
			// An unlisted resource is named "Coin".
			return "Coin";
		}
	}
}
