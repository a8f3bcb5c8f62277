/*
 * Static helpers for the game's UI and gameplay code. Most of them turn durations, race times,
 * scores and numbers into display strings, map Unity key codes to readable labels, and fill key
 * placeholders in text from the current bindings on Game. The localized time formatters fetch
 * their unit words through Localize.Term and hand them to the parameterized FormatTimeFullText,
 * which builds the text. Two static fields are shared by every caller: FormatRaceTime clears and
 * refills one capped StringBuilder on each call, and each FormatNumber call rewrites the group
 * separator on one shared format object. The remaining helpers clone buttons, pick
 * per-control-scheme components, tint renderers through property blocks, and run coroutines that
 * tween UI out before hiding it.
 */
using System;
using UnityEngine;
using TMPro;
using System.Text;
using System.Globalization;
using Zenvelin.InputSystem;
using System.Collections;
using Zenvelin.Helpers;
using System.Linq;
using Zenvelin.Helpers.Tweening;

namespace Zenvelin.SBR2
{
	public class UtilsGame
	{
		/// <summary>
		/// Initial capacity 9 and maximum capacity 10, so FormatRaceTime output must fit in 10
		/// characters: "9999:59.99" is exactly 10, and appending past the maximum throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		protected static StringBuilder raceTimeBuilderMSS = new StringBuilder(9, 10);

		/// <summary>
		/// The invariant culture's own NumberFormat is read-only, so a clone is kept; the clone is
		/// writable, which lets FormatNumber set its group separator.
		/// </summary>
		public static NumberFormatInfo InvariantNumberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

		/// <summary>
		/// A copy of a button template beside it. A copy keeps the template's trigger but not the
		/// callbacks added at run time, so it is wired to the event catcher on its own.
		/// </summary>
		public static GameObject InstantiateButton(GameObject template, InputMatrixProvider inputMatrixProvider)
		{
			// Passing the template's parent places the copy under the same parent as the template.
			var copy = UnityEngine.Object.Instantiate(template, template.transform.parent);
			// DestroyImmediate rather than Destroy, because Destroy is deferred to the end of the
			// frame and the copied helper would still be on the object when triggers are created
			// on the copy below.
			var helper = copy.GetComponent<UiEventCatcherHelper>();
			if (helper != null)
				UnityEngine.Object.DestroyImmediate(helper);
			inputMatrixProvider.InputMatrix.UiEventCatcherProvider.UiEventCatcher.CreateEventTriggersInChildren(copy);
			return copy;
		}

		public static string GetLevelSzeneName(int difficulty, int region, int level)
		{
			// The three numbers are appended with no separator, so (1, 2, 3) gives "Level-123".
			return "Level-" + difficulty + "" + region + "" + level;
		}

		public static int timeToMilliSec(float time)
		{
			// FloorToInt rounds toward negative infinity, so 1.2349 s gives 1234 ms and -0.0005 s
			// gives -1.
			return Mathf.FloorToInt(time * 1000f);
		}

		public static string FormatTime(int seconds)
		{
			string text = "";
			// A negative count makes negative ticks, and the DateTime constructor throws
			// ArgumentOutOfRangeException for them. The DateTime has date 1/1/0001 plus the span,
			// so only its time-of-day fields are printed and whole days never appear: 90000 s
			// prints as "01:00:00".
			TimeSpan timeSpan = new TimeSpan(0, 0, seconds);

			// Examples: 45 gives "45", 125 gives "2:05", 725 gives "12:05" and 3725 gives
			// "01:02:05"; "ss" always pads to two digits, so 5 gives "05".
			if (seconds < 60)
			{
				text = new DateTime(timeSpan.Ticks).ToString("ss");
			}
			else if (seconds < 600)
			{
				text = new DateTime(timeSpan.Ticks).ToString("m:ss");
			}
			else if (seconds < 3600)
			{
				text = new DateTime(timeSpan.Ticks).ToString("mm:ss");
			}
			else
			{
				text = new DateTime(timeSpan.Ticks).ToString("HH:mm:ss");
			}

			return text;
		}

		public static string FormatTimeFullText(int seconds, string separator)
		{
			return FormatTimeFullText(seconds, showSeconds: false, separator);
		}

		public static string FormatTimeFullText(int seconds, bool showSeconds, string separator)
		{
			// The long unit words come from localization; the parameterized overload below does
			// the formatting.
			var strDay = Localize.Term("Day");
			var strDays = Localize.Term("Days");
			var strHour = Localize.Term("Hour");
			var strHours = Localize.Term("Hours");
			var strMinute = Localize.Term("Minute");
			var strMinutes = Localize.Term("Minutes");
			var strSecond = Localize.Term("Second");
			var strSeconds = Localize.Term("Seconds");
			return FormatTimeFullText(seconds, showSeconds, strDays, strDay, strHours, strHour, strMinutes, strMinute, strSeconds, strSecond, separator);
		}

		public static string FormatTimeShortText(int seconds, bool showSeconds, string separator = "  ")
		{
			// Same formatter as above, but with abbreviated localized unit words and a two-space
			// default separator.
			var strDay = Localize.Term("Day");
			var strDays = Localize.Term("Days");
			var strHour = Localize.Term("Hr.");
			var strHours = Localize.Term("Hrs.");
			var strMinute = Localize.Term("Min.");
			var strMinutes = Localize.Term("Mins.");
			var strSecond = Localize.Term("Sec.");
			var strSeconds = Localize.Term("Secs.");
			return FormatTimeFullText(seconds, showSeconds, strDays, strDay, strHours, strHour, strMinutes, strMinute, strSeconds, strSecond, separator);
		}

		/// <summary>
		/// Each unit becomes "N word", with the singular word when N is 1; units that are zero are
		/// left out, and the rest are joined by the separator from days down to seconds. Example:
		/// 93784 s with showSeconds gives "1 Day 2 Hours 3 Minutes 4 Seconds". The wrappers above
		/// never pass shorten, so it stays false unless a caller names it.
		/// </summary>
		public static string FormatTimeFullText(int seconds, bool showSeconds, string strDays = "Days", string strDay = "Day", string strHours = "Hours", string strHour = "Hour", string strMinutes = "Minutes", string strMinute = "Minute", string strSeconds = "Seconds", string strSecond = "Second", string separator = " ", bool shorten=false)
		{
			// A negative count is logged and formatting still runs, but every TimeSpan component
			// is then zero or negative, so all parts stay empty and the result is "".
			if(seconds < 0)
			{
				Debug.LogError($"UtilsGame.FormatTimeFullText(): seconds value is negative ({seconds}).");
			}

			TimeSpan timeSpan = new TimeSpan(0, 0, seconds);

			// Seconds
			var strSec = "";
			if (showSeconds)
			{	
				if (timeSpan.Seconds == 1)
				{
					strSec = timeSpan.Seconds + " " + strSecond;
				}
				else if (timeSpan.Seconds > 0 && timeSpan.Seconds < 60)
				{
					strSec = timeSpan.Seconds + " " + strSeconds;
				}
			}

			// Minutes
			var strMin = "";
			// When seconds are hidden, 1–59 s shows as "1 Minute" instead of an empty string.
			// Longer spans drop leftover seconds, so 125 s gives "2 Minutes" and 3601 s gives "1
			// Hour"; 0 s gives "".
			if (!showSeconds && seconds > 0 && seconds < 60)
			{
				strMin = "1 " + strMinute;
			}
			else if (timeSpan.Minutes == 1)
			{
				strMin = timeSpan.Minutes + " " + strMinute;
			}
			else if (timeSpan.Minutes > 0 && timeSpan.Minutes < 60)
			{
				strMin = timeSpan.Minutes + " " + strMinutes;
			}

			// Hours
			var strHr = "";
			if (timeSpan.Hours == 1)
			{
				strHr = timeSpan.Hours + " " + strHour;
			}
			else if (timeSpan.Hours > 0 && timeSpan.Hours < 24)
			{
				strHr = timeSpan.Hours + " " + strHours;
			}

			// Days
			var strD = "";
			if (timeSpan.Days == 1)
			{
				strD = timeSpan.Days + " " + strDay;
			}
			else if (timeSpan.Days > 0)
			{
				strD = timeSpan.Days + " " + strDays;
			}

			// The shorten checks run in order. At one day or more, only days and hours are kept.
			// At two hours or more, only hours are kept, because days are empty then. Above 300 s,
			// seconds are dropped: 7385 s gives "2 Hours", and 3725 s gives "1 Hour 2 Minutes"
			// even with showSeconds.
			if (shorten && timeSpan.Days >= 1)
			{
				var shortText = new string[] { strD, strHr }.Where(s => s.Length > 0).ToArray();
				return string.Join(separator, shortText);
			}

			if (shorten && timeSpan.Hours >= 2)
			{
				var shortText = new string[] { strD, strHr }.Where(s => s.Length > 0).ToArray();
				return string.Join(separator, shortText);
			}
			
			if (shorten && seconds > 300)
			{
				var shortText = new string[] { strD, strHr, strMin }.Where(s => s.Length > 0).ToArray();
				return string.Join(separator, shortText);
			}

			var text = new string[] { strD, strHr, strMin, strSec }.Where(s => s.Length > 0).ToArray();
			return string.Join(separator, text);
		}

		public static string FormatTimeEventExpiration(TimeSpan duration)
		{
			// The DateTime conversion prints only time-of-day, so durations of 24 hours or more
			// lose their days, and a negative duration throws.
			var text = "";

			// < 60 sec
			if (duration.TotalSeconds < 60)
			{
				text = new DateTime(duration.Ticks).ToString("H:mm:ss");
			}
			// < 10 min
			else if (duration.TotalSeconds < 600)
			{
				text = new DateTime(duration.Ticks).ToString("H:mm");
			}
			else if (duration.TotalSeconds < 3600)
			{
				text = new DateTime(duration.Ticks).ToString("H:mm");
			}
			else
			{
				text = new DateTime(duration.Ticks).ToString("HH:mm");
			}

			return text;
		}

		public static string FormatRaceTime(float timeInSeconds, bool forceShowMinutes = false)
		{
			// if it's negative then just convert it to positive
			// do NOT use abs! Because in need in the race time events table.
			if (timeInSeconds < 0)
				timeInSeconds *= -1;

			// Minutes, whole seconds and hundredths (truncated, 0–99) are derived in turn.
			// Example: 75.456 gives min 1, sec 15 and msec floor(0.456 × 100) = 45, giving
			// "1:15.45".
			int min = Mathf.FloorToInt(timeInSeconds / 60f);
			int sec = Mathf.FloorToInt(timeInSeconds - min * 60);
			int msec = Mathf.FloorToInt((timeInSeconds - sec - (min * 60)) * 100);

			// The shared builder is cleared and reused on each call; the returned string is a new
			// copy made by ToString.
			raceTimeBuilderMSS.Clear();
			if (min > 0 || forceShowMinutes)
			{
				raceTimeBuilderMSS.Append(min.ToString());
				raceTimeBuilderMSS.Append(':');
				if (sec < 10)
				{
					raceTimeBuilderMSS.Append('0');
				}
				raceTimeBuilderMSS.Append(sec.ToString());
				raceTimeBuilderMSS.Append('.');
				if (msec < 10)
				{
					raceTimeBuilderMSS.Append('0');
				}
				raceTimeBuilderMSS.Append(msec.ToString());
			}
			else if(sec > 0)
			{
				if (sec < 10)
				{
					raceTimeBuilderMSS.Append('0');
				}
				raceTimeBuilderMSS.Append(sec.ToString());
				raceTimeBuilderMSS.Append('.');
				if (msec < 10)
				{
					raceTimeBuilderMSS.Append('0');
				}
				raceTimeBuilderMSS.Append(msec.ToString());
			}
			else
			{
				raceTimeBuilderMSS.Append('0');
				raceTimeBuilderMSS.Append('.');
				if (msec < 10)
				{
					raceTimeBuilderMSS.Append('0');
				}
				raceTimeBuilderMSS.Append(msec.ToString());
			}

			return raceTimeBuilderMSS.ToString();
		}

		public static string FormatRaceTimeDifference(float timeDifference)
		{
			string str = "";

			// FormatRaceTime drops the sign, so it is added back here. Zero counts as non-positive
			// and gives "-0.00", and NaN passes neither test and returns "".
			if (timeDifference <= 0)
			{
				str = "-" + FormatRaceTime(timeDifference);
			}

			if (timeDifference > 0)
			{
				str = "+" + FormatRaceTime(timeDifference);
			}
			return str;
		}

		public static string FormatRaceScoreDifference(int scoreDifference, bool invertColorsAndSign = false)
		{
			string str = "";

			// Zero stays plain and uncolored. Otherwise the magnitude is wrapped in a TextMeshPro
			// color tag: by default negatives are green with "-" and positives amber with "+", and
			// invertColorsAndSign swaps both, so -5 then gives amber "+5".
			if (scoreDifference == 0)
				str = FormatRaceScore(scoreDifference);

			if (!invertColorsAndSign)
			{
				if (scoreDifference < 0)
				{
					str = $"<color=#00ff00>-{FormatRaceScore(Math.Abs(scoreDifference))}</color>";
				}

				if (scoreDifference > 0)
				{
					str = $"<color=#ffb500>+{FormatRaceScore(scoreDifference)}</color>";
				}
			}
			else
			{
				if (scoreDifference < 0)
				{
					str = $"<color=#ffb500>+{FormatRaceScore(Math.Abs(scoreDifference))}</color>";
				}

				if (scoreDifference > 0)
				{
					str = $"<color=#00ff00>-{FormatRaceScore(scoreDifference)}</color>";
				}
			}
			return str;
		}

		public static string FormatRaceScore(int score)
		{
			return score.ToString();
		}

		public static string FormatTimer(float timeInSeconds, bool forceShowMinutes = false)
		{
			string str = "";

			// Same split as FormatRaceTime, but hundredths follow a colon and there is no sign
			// handling: 75.456 gives "1:15:45", 5.07 gives "05:07" and 0.5 gives "00:50".
			int min = Mathf.FloorToInt(timeInSeconds / 60f);
			int sec = Mathf.FloorToInt(timeInSeconds - min * 60);
			int msec = Mathf.FloorToInt((timeInSeconds - sec - (min * 60)) * 100);
			if (min > 0 || forceShowMinutes)
			{
				str = string.Format("{0:0}:{1:00}:{2:00}", min, sec, msec);
			}
			else if (sec > 0)
			{
				str = string.Format("{0:00}:{1:00}", sec, msec);
			}
			else
			{
				str = string.Format("00:{0:00}", msec);
			}

			return str;
		}

		public static string FormatNumber(int? num)
		{
			// Calling .Value on a null argument throws InvalidOperationException; the float?
			// overloads below do the same.
			return FormatNumber(num.Value);
		}

		public static string FormatNumber(int num)
		{
			// The int converts to float, which holds integers exactly only up to 16777216, so
			// larger values may print rounded.
			return FormatNumber(num, digits: 0);
		}

		public static string FormatNumber(int num, bool withSign)
		{
			return FormatNumber(num, digits: 0, withSign);
		}

		public static string FormatNumber(float? num)
		{
			return FormatNumber(num.Value, digits: -1);
		}

		public static string FormatNumber(float? num, bool withSign)
		{
			return FormatNumber(num.Value, digits: -1, withSign);
		}

		public static string FormatNumber(float num)
		{
			return FormatNumber(num, digits: -1);
		}

		public static string FormatNumber(float num, bool withSign)
		{
			return FormatNumber(num, digits: -1, withSign);
		}

		public static string FormatNumber(float num, int digits, bool withSign=false)
		{
			// Always use the space as number group separator
			InvariantNumberFormatInfo.NumberGroupSeparator = " ";

			// digits -1 shows at most one decimal and drops it when zero: 1234.5 gives "1 234.5"
			// and 1234 gives "1 234". digits 0 rounds to a whole number: 1234.6 gives "1 235".
			// Digits 1–4 keep that many decimals. With withSign, zero and positives get "+", and
			// negatives keep the minus the format already writes.
			if (digits == -1)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0.#", InvariantNumberFormatInfo);
			}
			else if(digits == 0)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0", InvariantNumberFormatInfo);
			}
			else if(digits == 1)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0.0", InvariantNumberFormatInfo);
			}
			else if (digits == 2)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0.00", InvariantNumberFormatInfo);
			}
			else if (digits == 3)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0.000", InvariantNumberFormatInfo);
			}
			else if (digits == 4)
			{
				return (withSign ? (num < 0 ? "" : "+") : "")
					+ num.ToString("###,###,##0.0000", InvariantNumberFormatInfo);
			}

			// Any other digits value, such as 5 or -2, reaches this pattern, which also shows at
			// most one decimal.
			return (withSign ? (num < 0 ? "" : "+") : "")
				+ num.ToString("###,##0.#", InvariantNumberFormatInfo);
		}

		public static int ApplyVariance(int baseValue, int variance, bool allowNegative = false)
		{
			// Random.Range with int arguments excludes its maximum, so the +1 makes the spread
			// inclusive: base 10 and variance 3 give 7–13. The clamp matters only when
			// allowNegative is false: base 2 and variance 5 draw -3–7, and results below 0 become
			// 0.
			return Mathf.Clamp(baseValue + UnityEngine.Random.Range(-variance, variance + 1),
				allowNegative ? baseValue - variance : 0, baseValue + variance);
		}

		public static int RoundCoins(float coins)
		{
			// The roundTo step is chosen by bands: below 200 it is 1, 200–999 it is 10, 1000–19999
			// it is 100, and 20000 or more it is 1000; exactly 200 already uses 10.
			if (coins < 200)
				return coins.RoundToInt(roundTo: 1);
			else if (coins < 1000)
				return coins.RoundToInt(roundTo: 10);
			else if (coins < 20000)
				return coins.RoundToInt(roundTo: 100);
			else // > 20.000
				return coins.RoundToInt(roundTo: 1000);
		}

		public static T GetByControlScheme<T>(GameControlScheme controlScheme, T touch, T keyboard, T controller = default(T)) where T : MonoBehaviour
		{
			// The scheme is first mapped to its type through Game.GetControlSchemeType, and the
			// choice is then made by type.
			return GetByControlType(Game.GetControlSchemeType(controlScheme), touch, keyboard, controller);
		}

		public static T GetByControlType<T>(GameControlSchemeType control, T touch, T keyboard, T controller = default(T)) where T : MonoBehaviour
		{
			// Any type other than the three listed returns null, and controller is itself null
			// when not passed.
			return control == GameControlSchemeType.Touch ? touch : (control == GameControlSchemeType.Keyboard ? keyboard : (control == GameControlSchemeType.Controller ? controller : null));
		}

		/// <summary>
		/// Left and right variants of most modifiers share one label, and keypad digits and
		/// operators give the same text as their main-row keys. With richText, arrows become
		/// TextMeshPro sprite tags that name a sprite instead of words.
		/// </summary>
		public static string KeyCodeToKeyName(KeyCode keyCode, bool richText = false)
		{
			switch (keyCode)
			{
				case KeyCode.None: return "None";
				case KeyCode.Backspace: return "Backspace";
				case KeyCode.Tab: return "Tab";
				case KeyCode.Clear: return "Clear";
				case KeyCode.Return: return "Return";
				case KeyCode.Pause: return "Pause";
				case KeyCode.Escape: return "Esc";
				case KeyCode.Space: return "Space";
				case KeyCode.Exclaim: return "!";
				case KeyCode.DoubleQuote: return "\"";
				case KeyCode.Hash: return "#";
				case KeyCode.Dollar: return "$";
				case KeyCode.Percent: return "%";
				case KeyCode.Ampersand: return "&";
				case KeyCode.Quote: return "'";
				case KeyCode.LeftParen: return "(";
				case KeyCode.RightParen: return ")";
				case KeyCode.Asterisk: return "*";
				case KeyCode.Plus: return "+";
				case KeyCode.Comma: return ",";
				case KeyCode.Minus: return "-";
				case KeyCode.Period: return ".";
				case KeyCode.Slash: return "/";
				case KeyCode.Alpha0: return "0";
				case KeyCode.Alpha1: return "1";
				case KeyCode.Alpha2: return "2";
				case KeyCode.Alpha3: return "3";
				case KeyCode.Alpha4: return "4";
				case KeyCode.Alpha5: return "5";
				case KeyCode.Alpha6: return "6";
				case KeyCode.Alpha7: return "7";
				case KeyCode.Alpha8: return "8";
				case KeyCode.Alpha9: return "9";
				case KeyCode.Colon: return ":";
				case KeyCode.Semicolon: return ";";
				case KeyCode.Less: return "<";
				case KeyCode.Equals: return "=";
				case KeyCode.Greater: return ">";
				case KeyCode.Question: return "?";
				case KeyCode.At: return "@";
				case KeyCode.LeftBracket: return "[";
				case KeyCode.Backslash: return "\\";
				case KeyCode.RightBracket: return "]";
				case KeyCode.Caret: return "^";
				case KeyCode.Underscore: return "_";
				case KeyCode.BackQuote: return "`";
				case KeyCode.A: return "A";
				case KeyCode.B: return "B";
				case KeyCode.C: return "C";
				case KeyCode.D: return "D";
				case KeyCode.E: return "E";
				case KeyCode.F: return "F";
				case KeyCode.G: return "G";
				case KeyCode.H: return "H";
				case KeyCode.I: return "I";
				case KeyCode.J: return "J";
				case KeyCode.K: return "K";
				case KeyCode.L: return "L";
				case KeyCode.M: return "M";
				case KeyCode.N: return "N";
				case KeyCode.O: return "O";
				case KeyCode.P: return "P";
				case KeyCode.Q: return "Q";
				case KeyCode.R: return "R";
				case KeyCode.S: return "S";
				case KeyCode.T: return "T";
				case KeyCode.U: return "U";
				case KeyCode.V: return "V";
				case KeyCode.W: return "W";
				case KeyCode.X: return "X";
				case KeyCode.Y: return "Y";
				case KeyCode.Z: return "Z";
				case KeyCode.LeftCurlyBracket: return "{";
				case KeyCode.Pipe: return "|";
				case KeyCode.RightCurlyBracket: return "}";
				case KeyCode.Tilde: return "~";
				case KeyCode.Delete: return "Del";
				case KeyCode.Keypad0: return "0";
				case KeyCode.Keypad1: return "1";
				case KeyCode.Keypad2: return "2";
				case KeyCode.Keypad3: return "3";
				case KeyCode.Keypad4: return "4";
				case KeyCode.Keypad5: return "5";
				case KeyCode.Keypad6: return "6";
				case KeyCode.Keypad7: return "7";
				case KeyCode.Keypad8: return "8";
				case KeyCode.Keypad9: return "9";
				case KeyCode.KeypadPeriod: return ".";
				case KeyCode.KeypadDivide: return "/";
				case KeyCode.KeypadMultiply: return "*";
				case KeyCode.KeypadMinus: return "-";
				case KeyCode.KeypadPlus: return "+";
				case KeyCode.KeypadEnter: return "Enter";
				case KeyCode.KeypadEquals: return "=";
				case KeyCode.UpArrow: return richText ? "<sprite name=\"KeyArrowUp\">" : "Up Arrow";
				case KeyCode.DownArrow: return richText ? "<sprite name=\"KeyArrowDown\">" : "Down Arrow";
				case KeyCode.RightArrow: return richText ? "<sprite name=\"KeyArrowRight\">" : "Right Arrow";
				case KeyCode.LeftArrow: return richText ? "<sprite name=\"KeyArrowLeft\">" : "Left Arrow";
				case KeyCode.Insert: return "Insert";
				case KeyCode.Home: return "Home";
				case KeyCode.End: return "End";
				case KeyCode.PageUp: return "Page Up";
				case KeyCode.PageDown: return "Page Down";
				case KeyCode.F1: return "F1";
				case KeyCode.F2: return "F2";
				case KeyCode.F3: return "F3";
				case KeyCode.F4: return "F4";
				case KeyCode.F5: return "F5";
				case KeyCode.F6: return "F6";
				case KeyCode.F7: return "F7";
				case KeyCode.F8: return "F8";
				case KeyCode.F9: return "F9";
				case KeyCode.F10: return "F10";
				case KeyCode.F11: return "F11";
				case KeyCode.F12: return "F12";
				case KeyCode.F13: return "F13";
				case KeyCode.F14: return "F14";
				case KeyCode.F15: return "F15";
				case KeyCode.Numlock: return "NumLock";
				case KeyCode.CapsLock: return "CapsLock";
				case KeyCode.ScrollLock: return "ScrollLock";
				case KeyCode.RightShift: return "Shift";
				case KeyCode.LeftShift: return "Shift";
				case KeyCode.RightControl: return "Ctrl";
				case KeyCode.LeftControl: return "Ctrl";
				case KeyCode.RightAlt: return "Alt";
				case KeyCode.LeftAlt: return "Alt";
				case KeyCode.RightCommand: return "Cmd";
				case KeyCode.LeftCommand: return "Cmd";
				case KeyCode.LeftWindows: return "Win";
				case KeyCode.RightWindows: return "RightWindows";
				case KeyCode.AltGr: return "AltGr";
				case KeyCode.Help: return "Help";
				case KeyCode.Print: return "Print";
				case KeyCode.SysReq: return "SysReq";
				case KeyCode.Break: return "Break";
				case KeyCode.Menu: return "Menu";
				case KeyCode.Joystick1Button0: return "Joy0";
				case KeyCode.Joystick1Button1: return "Joy1";
				case KeyCode.Joystick1Button2: return "Joy2";
				case KeyCode.Joystick1Button3: return "Joy3";
				case KeyCode.Joystick1Button4: return "Joy4";
				case KeyCode.Joystick1Button5: return "Joy5";
				case KeyCode.Joystick1Button6: return "Joy6";
				case KeyCode.Joystick1Button7: return "Joy7";
				case KeyCode.Joystick1Button8: return "Joy8";
				case KeyCode.Joystick1Button9: return "Joy9";
				case KeyCode.Joystick1Button10: return "Joy10";
				case KeyCode.Joystick1Button11: return "Joy11";
				case KeyCode.Joystick1Button12: return "Joy12";
				case KeyCode.Joystick1Button13: return "Joy13";
				case KeyCode.Joystick1Button14: return "Joy14";
				case KeyCode.Joystick1Button15: return "Joy15";
				case KeyCode.Joystick1Button16: return "Joy16";
				case KeyCode.Joystick1Button17: return "Joy17";
				case KeyCode.Joystick1Button18: return "Joy18";
				case KeyCode.Joystick1Button19: return "Joy19";
			}

			// Codes not listed, such as mouse buttons or second-joystick buttons, fall back to the
			// enum name, so Mouse0 gives "Mouse0".
			return keyCode.ToString();
		}

		/// <summary>
		/// Replaces all keys in the text that are surrounded with {}.
		/// Example text:
		/// `test {key}`
		/// `test {key}`
		/// 
		/// If keyCodeForKey is not set / 0 then the method will NOT replace {key}. But the other keys will still be replaced.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string ReplaceKeysInText(string text, KeyCode keyCodeForKey=KeyCode.None, bool richText = true)
		{
			StringBuilder builder = new StringBuilder(text);

			// "{key}" cannot match inside "{key:...}" because a colon follows "key" there, so the
			// order of replacements does not matter; placeholders not listed below stay in the
			// text as written.
			if(keyCodeForKey != KeyCode.None)
			{
				builder.Replace("{key}", KeyCodeToKeyName(keyCodeForKey, richText));
			}

			// Each named placeholder is filled from the binding currently stored on Game, read at
			// call time.
			builder.Replace("{key:SpeedLeft}", KeyCodeToKeyName(Game.KeySpeedLeft, richText));
			builder.Replace("{key:SpeedRight}", KeyCodeToKeyName(Game.KeySpeedRight, richText));

			builder.Replace("{key:TiltLeft}", KeyCodeToKeyName(Game.KeyTiltLeft, richText));
			builder.Replace("{key:TiltRight}", KeyCodeToKeyName(Game.KeyTiltRight, richText));

			builder.Replace("{key:Action0}", KeyCodeToKeyName(Game.KeyAction0, richText));
			builder.Replace("{key:Action1}", KeyCodeToKeyName(Game.KeyAction1, richText));
			builder.Replace("{key:Action2}", KeyCodeToKeyName(Game.KeyAction2, richText));

			builder.Replace("{key:Checkpoint}", KeyCodeToKeyName(Game.KeyRestartFromCheckpoint, richText));

			return builder.ToString();
		}

		public static void ReplaceKeysInText(TextMeshProUGUI textfield, KeyCode keyCodeForKey = KeyCode.None)
		{
			// Same replacements as the string overload, but the field's own richText flag decides
			// between sprite tags and words for arrows, and the result is written back into the
			// field.
			StringBuilder builder = new StringBuilder(textfield.text);

			if (keyCodeForKey != KeyCode.None)
			{
				builder.Replace("{key}", KeyCodeToKeyName(keyCodeForKey, textfield.richText));
			}

			builder.Replace("{key:SpeedLeft}", KeyCodeToKeyName(Game.KeySpeedLeft, textfield.richText));
			builder.Replace("{key:SpeedRight}", KeyCodeToKeyName(Game.KeySpeedRight, textfield.richText));

			builder.Replace("{key:TiltLeft}", KeyCodeToKeyName(Game.KeyTiltLeft, textfield.richText));
			builder.Replace("{key:TiltRight}", KeyCodeToKeyName(Game.KeyTiltRight, textfield.richText));

			builder.Replace("{key:Action0}", KeyCodeToKeyName(Game.KeyAction0, textfield.richText));
			builder.Replace("{key:Action1}", KeyCodeToKeyName(Game.KeyAction1, textfield.richText));
			builder.Replace("{key:Action2}", KeyCodeToKeyName(Game.KeyAction2, textfield.richText));

			builder.Replace("{key:Checkpoint}", KeyCodeToKeyName(Game.KeyRestartFromCheckpoint, textfield.richText));

			textfield.text = builder.ToString();
		}		

		public static void SetMeshColorViaPropertyBlock(Renderer renderer, MaterialPropertyBlock PropertyBlock, int materialIndex, Color newColor)
		{
			// Reading the existing block first keeps any other properties already set for that
			// material slot. Only the _BaseColor shader property is changed, and no material
			// instance is created. The caller's block is overwritten by this read.
			renderer.GetPropertyBlock(PropertyBlock, materialIndex);
			PropertyBlock.SetColor("_BaseColor", newColor);
			renderer.SetPropertyBlock(PropertyBlock, materialIndex);
		}

		public static IEnumerator TweenGroupOutAndDisable(UiTweenGroup tweenGroup, UiBaseForMatrix<UiStack> ui)
		{
			// Meant to be run with StartCoroutine. It polls isTweening once per frame and hides
			// the UI only after the tween reports it is done, so a tween that never finishes
			// leaves the UI shown.
			tweenGroup.TweenOut();
			while (tweenGroup.isTweening)
			{
				yield return null;
			}

			ui.Hide();
		}

		public static IEnumerator TweenGroupOutAndDisable(UiTweenGroup tweenGroup, GameObject ui)
		{
			// Same wait-then-hide sequence as above, but the plain GameObject is deactivated
			// instead of hidden through the UI stack.
			tweenGroup.TweenOut();
			while (tweenGroup.isTweening)
			{
				yield return null;
			}

			ui.SetActive(false);
		}

		/// <summary>
		/// Combines the given name and amount and wraps the number in red if it's missing.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="amount"></param>
		/// <param name="separator"></param>
		/// <param name="nameFirst"></param>
		/// <param name="missing"></param>
		/// <returns></returns>
		public static string CombineNameAndAmount(string name, int amount, string separator = " ", bool nameFirst = false, bool missing = false)
		{
			// The amount goes through FormatNumber, so it gets space grouping: ("Coins", 1500,
			// nameFirst: true, missing: true) gives "Coins <color=#C8360A>1 500</color>", and the
			// defaults give "1 500 Coins".
			if (nameFirst)
			{
				if (missing)
					return name + separator + "<color=#C8360A>" + FormatNumber(amount) + "</color>";
				return name + separator + FormatNumber(amount);
			}

			if (missing)
				return "<color=#C8360A>" + FormatNumber(amount) + "</color>" + separator + name;
			return FormatNumber(amount) + separator + name;
		}
	}
}
