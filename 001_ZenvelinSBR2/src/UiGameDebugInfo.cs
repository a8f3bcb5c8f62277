/*
 * Shows a text snapshot of input and bike flags from the running Game. The text is built once in
 * OnEnable, reading each field by its name through Utils.GetFieldValue. It therefore shows the
 * values at the moment the panel opened and is refreshed only by closing and reopening it through
 * GameDebug.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;
using TMPro;

namespace Zenvelin.SBR2
{
	/// <summary>
	/// Displays text infos via Text
	/// </summary>
	public class UiGameDebugInfo : Zenvelin.InputSystem.UiBaseForMatrix<Zenvelin.SBR2.UiStack>
	{
		public TextMeshProUGUI Text;

		protected GameDebug gameDebug;

		public override UiStack GetUiStack()
		{
			return UiStack.Debug;
		}

		void Awake()
		{
			gameDebug = Utils.FindObjectInAllLoadedScenes<GameDebug>();
		}

		void OnEnable()
		{ 
			string output = "";

			if (gameDebug.Game != null)
			{
				output += "Game: \n";
				// The second argument must match the field's name in Game as written; the label
				// before it is separate text.
				output += "speedRightPressed: " + Utils.GetFieldValue<bool>(gameDebug.Game, "speedRightPressed") + "\n";
				output += "speedLeftPressed: " + Utils.GetFieldValue<bool>(gameDebug.Game, "speedLeftPressed") + "\n";
				output += "tiltLeft: " + Utils.GetFieldValue<bool>(gameDebug.Game, "tiltLeft") + "\n";
				output += "tiltRight: " + Utils.GetFieldValue<bool>(gameDebug.Game, "tiltRight") + "\n";
				output += "bikeSpeedUp: " + Utils.GetFieldValue<bool>(gameDebug.Game, "bikeSpeedUp") + "\n";
				output += "bikeBoost: " + Utils.GetFieldValue<bool>(gameDebug.Game, "bikeBoost") + "\n";
				output += "bikeBrake: " + Utils.GetFieldValue<bool>(gameDebug.Game, "bikeBrake") + "\n";
				output += "useGravityInvertedControls: " + Utils.GetFieldValue<bool>(gameDebug.Game, "useGravityInvertedControls") + "\n";
			}

			output += "\n";
			output += "Bike: \n";
			// Bike
			var bike = Utils.GetFieldValue<Bike>(gameDebug.Game, "bike");
			if (bike != null)
			{
				output += "isSpeedingUp: " + Utils.GetFieldValue<bool>(bike, "isSpeedingUp") + "\n";
				output += "isBraking: " + Utils.GetFieldValue<bool>(bike, "isBraking") + "\n";
				// The label reads 'normalizedInputTorque', but the value comes from the field
				// nextNormalizedInputTorque.
				output += "normalizedInputTorque: " + Utils.GetFieldValue<float>(bike, "nextNormalizedInputTorque") + "\n";
				output += "isBoosting: " + Utils.GetFieldValue<bool>(bike, "isBoosting") + "\n";
				output += "bikeRotationQuadrant: " + Utils.GetFieldValue<int>(bike, "bikeRotationQuadrant") + "\n";
			}

			Text.text = output;
		}
	}
}
