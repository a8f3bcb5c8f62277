/*
 * Drives one button on a level map. SetData stores the level's config, save data and map flag,
 * then updateVisuals colours the button and picks its icons, tooltip and decoration from the
 * unlock and finish state and the level type. On the first update after the button is enabled, it
 * also plays a highlight tween. UpdateNeighbours calls GetNeighbours, which finds sibling buttons
 * by GridPosition, and then draws connection lines to some of them. SimulateLockedVisualState
 * saves the current icon and fill state before it shows the locked look, and the coroutine from
 * ScheduleUnlockAnimation restores that saved state, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
	public class UiLevelButton : MonoBehaviour
	{
		/// <summary>
		/// The decoration shown on the button; None (-1) hides every decoration object.
		/// </summary>
		public enum LevelBtnDeco
		{
			None = -1,
			Beach = 0,
			Fall = 1,
			Spring = 2,
			Forest = 3,
			Cloud = 4,
			Winter = 5
		}

		/// <summary>
		/// Links a decoration value to the object updateVisuals turns on when the level's deco
		/// config matches it.
		/// </summary>
		[System.Serializable]
		public class LevelBtnDecoInfo
		{
			public LevelBtnDeco Deco;
			public GameObject GameObject;
		}

		/// <summary>
		/// Cell on the level grid. GetNeighbours treats +x as east and +y as north, so (2,4) is
		/// north of (2,3).
		/// </summary>
		public Vector2Int GridPosition;
		public GameObject Content;

		/// <summary>
		/// A pool of line images filled in order by UpdateNeighbours. It needs one entry for each
		/// drawn neighbour, up to five, or indexing goes out of range.
		/// </summary>
		public Image[] ConnectionLines;

		public Image Fill;
		public Image IconRace;
		public Image IconCoins;
		public Image IconShards;
		public Image IconFinished;
		public Image IconChallengeMedal;
		public Image IconLocked;
		public Image IconMap;
		public UiItem UiItem;
		public UiTooltip UiTooltip;

		public LevelBtnDecoInfo[] LevelButtonDecos;

		protected LevelConfig levelConfig;
		public LevelConfig LevelConfig => levelConfig;

		protected LevelData levelData;

		protected bool hasMap;

		protected bool hasChallengeMedal;

		protected Button button;

		public Button Button => button;

		protected CanvasGroup canvasGroup;
		/// <summary>
		/// Fetched lazily on first access and cached after that.
		/// </summary>
		public CanvasGroup CanvasGroup
		{
			get
			{
				if (canvasGroup == null)
				{
					canvasGroup = GetComponent<CanvasGroup>();
				}
				return canvasGroup;
			}
		}

		/// <summary>
		/// Includes inactive children when looking for the Button, so it is found even if that
		/// child starts hidden.
		/// </summary>
		private void Awake()
		{
			button = GetComponentInChildren<Button>(true);
			UiTooltip.gameObject.SetActive(false);
		}

		protected DG.Tweening.Tween tweenRaceIconHiglight;
		/// <summary>
		/// Set on enable and cleared at the end of updateVisuals, so only the first visual update
		/// after enabling plays the highlight.
		/// </summary>
		protected bool wasJustEnabled = false;
		public void OnEnable()
		{
			wasJustEnabled = true;
		}

		/// <summary>
		/// levelConfig must not be null, because updateVisuals reads its fields straight away.
		/// </summary>
		public void SetData(LevelConfig levelConfig, LevelData levelData, bool hasMap, SaveGame saveGame)
		{
			this.levelConfig = levelConfig;
			this.levelData   = levelData;
			this.hasMap      = hasMap;

			updateVisuals(saveGame);
		}
    
		/// <summary>
		/// Only clears the stored state; the icons and colours keep showing the last level until
		/// SetData runs again.
		/// </summary>
		public void ClearData()
		{
			this.levelConfig = null;
			this.levelData = null;
			this.hasMap = false;
		}

		protected void updateVisuals(SaveGame saveGame)
		{
			// With no levelData the button counts as locked and is drawn grey.
			Fill.color = IsUnlocked() ? Config.ColorBrownBtn : Config.ColorGreyBtn;
			IconRace.color = IsUnlocked() ? new Color(212f/255f, 156f/255f, 129f/255f) : new Color(0.377f, 0.179f, 0.084f);

			var levelType = LevelConfig.GetLevelType(levelConfig.Level);
			// The race icon only shows on unlocked, unfinished Item or Default levels. Coin and
			// Shard levels show their own icon whatever their state.
			IconRace.gameObject.SetActive(!IsFinished() && IsUnlocked() && (levelType == LevelType.Item || levelType == LevelType.Default));
			IconShards.gameObject.SetActive(levelType == LevelType.Shard);
			IconCoins.gameObject.SetActive(levelType == LevelType.Coin);
			IconFinished.gameObject.SetActive(IsFinished());
			IconChallengeMedal.gameObject.SetActive(HasChallengeMedal());
			// Coin and Shard levels never show the lock icon, even when they are locked.
			IconLocked.gameObject.SetActive(!IsUnlocked() && levelType != LevelType.Coin && levelType != LevelType.Shard);

			var reward = Config.GetReward(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
			// Only the first potential drop matters; it can be null, and every branch that uses it
			// checks for that first.
			var potentialItemDrop = Config.GetItemDropsForLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, saveGame).FirstOrDefaultNonAlloc();

			UiTooltip.transform.SetLocalPositionX(Content.transform.localPosition.x);

			// Three outcomes: a half-scale tooltip with the map icon (map present, not an Item
			// level), a full-scale tooltip with the item preview, or no tooltip at all.
			if (HasMap() && levelType != LevelType.Item)
			{
				UiTooltip.gameObject.SetActive(true);
				UiTooltip.transform.SetLocalScaleUniform(0.5f);
				IconMap.gameObject.SetActive(true);
				UiItem.gameObject.SetActive(false);
			}
			else if (
				levelType == LevelType.Item && reward.Items > 0 && potentialItemDrop != null && potentialItemDrop.IsRatio100Percent
				|| levelType == LevelType.Default && reward.Items > 0 && potentialItemDrop != null && potentialItemDrop.IsRatio100Percent && !IsFinished()
				)
			{
				// Because && binds tighter than ||, this runs for an Item level with a guaranteed
				// drop, or for an unfinished Default level with a guaranteed drop.
				UiTooltip.gameObject.SetActive(true);
				UiTooltip.transform.SetLocalScaleUniform(1f);
				IconMap.gameObject.SetActive(false);
				UiItem.gameObject.SetActive(true);
				UiItem.SetData(potentialItemDrop.Mechanic, potentialItemDrop.ItemQuality);
			}
			else
			{
				UiTooltip.gameObject.SetActive(false);
				UiTooltip.transform.SetLocalScaleUniform(1f);
				IconMap.gameObject.SetActive(false);
				UiItem.gameObject.SetActive(false);
			}

			// On difficulty 1, region 0, the tooltip is hidden for every level except level 5, and
			// level 4 while its map icon is active. For example, level 4 without a map is hidden
			// here, but level 5 keeps whatever the branch above set.
			if (levelConfig.Difficulty == 1 && levelConfig.Region == 0)
			{
				// Hide level 1-4 (intro level always shows the map, so that should be left out)
				if (levelConfig.Level != 4 || !IconMap.gameObject.activeInHierarchy)
					if (levelConfig.Level != 5)
					{
						UiTooltip.gameObject.SetActive(false);
					}
			}
			
			// A missing deco config is handled like None; otherwise only the object whose Deco
			// matches is active.
			var levelBtnDecoConfig = Config.GetLevelBtnDecoConfig(levelConfig);
			if (levelBtnDecoConfig == null || levelBtnDecoConfig.Deco == LevelBtnDeco.None)
			{
				foreach (var item in LevelButtonDecos)
				{
					item.GameObject.SetActive(false);
				}
			}
			else
			{
				foreach (var item in LevelButtonDecos)
				{
					item.GameObject.SetActive(levelBtnDecoConfig.Deco == item.Deco);
				}
			}
			
			// Any running highlight is killed first so tweens do not stack. From() makes the icon
			// start white and fade back to its colour, with two one-second loops.
			if (wasJustEnabled)
			{
				UtilsDoTween.KillIfActive(tweenRaceIconHiglight);
				this.tweenRaceIconHiglight = IconRace.DOColor(Color.white, duration: 1f).From();
				this.tweenRaceIconHiglight.SetEase(Ease.InOutQuad);
				this.tweenRaceIconHiglight.SetLoops(2);
				this.tweenRaceIconHiglight.Play();
			}
			wasJustEnabled = false;
		}

		/// <summary>
		/// The parameter shadows the field, and the predicate checks the parameter's UnlocksLevels.
		/// A neighbour only counts if it has a config, is active, is not an All-type level, and is
		/// unlocked by that config, with none counted when UnlocksLevels contains 999.
		/// </summary>
		public void UpdateNeighbours(LevelConfig levelConfig)
		{
			GetNeighbours(
				out var north, out var northEast, out var east, out var southEast, out var south, out var southWest, out var west, out var northWest, 
				predicate: (neighbour) =>
				{
					if (neighbour.levelConfig == null || !neighbour.gameObject.activeInHierarchy || LevelConfig.GetLevelType(neighbour.levelConfig.Level) == LevelType.All)
						return false;

					// Used to hide long lines if the other level is unlocked by this one.
					return !levelConfig.UnlocksLevels.Contains(999) && levelConfig.UnlocksLevels.Contains(neighbour.levelConfig.Level);
				}
			);

			int usedLine = 0;
			// Every line is hidden first, so lines for neighbours that no longer pass are cleared.
			// Only north, north-east, east, south-east and south get lines; the other three
			// outputs are ignored here.
			Array.ForEach(ConnectionLines, (c) => { c.gameObject.SetActive(false); });
			if (north != null) setConnectionLineVisible(north, ConnectionLines[usedLine], ref usedLine, longLine: false);
			if (northEast != null) setConnectionLineVisible(northEast, ConnectionLines[usedLine], ref usedLine, longLine: true);
			if (east != null) setConnectionLineVisible(east, ConnectionLines[usedLine], ref usedLine, longLine: false);
			if (southEast != null) setConnectionLineVisible(southEast, ConnectionLines[usedLine], ref usedLine, longLine: true);
			if (south != null) setConnectionLineVisible(south, ConnectionLines[usedLine], ref usedLine, longLine: false);
		}

		/// <summary>
		/// Scans every UiLevelButton under the same parent, inactive ones included, and sorts each
		/// one into a compass slot by its grid offset. If two buttons share a cell, the later one
		/// in hierarchy order wins. Example: this button at (2,3) and one at (3,4) gives northEast.
		/// </summary>
		public void GetNeighbours(out UiLevelButton north, out UiLevelButton northEast, out UiLevelButton east, out UiLevelButton southEast, out UiLevelButton south, out UiLevelButton southWest, out UiLevelButton west, out UiLevelButton northWest, Predicate<UiLevelButton> predicate = null)
		{
			north = null;
			northEast = null;
			east = null;
			southEast = null;
			south = null;
			southWest = null;
			west = null;
			northWest = null;

			var computed_levels = transform.parent.GetComponentsInChildren<UiLevelButton>(true);
			// Used to skip the button itself and as the origin for all grid offsets.
			var uiLevelBtn = GetComponent<UiLevelButton>();
			foreach (var otherBtn in computed_levels)
			{
				if (otherBtn == uiLevelBtn)
					continue;
				var neighbour = otherBtn;

				if (neighbour == null)
					continue;
				
				// With no predicate, every sibling other than itself is placed.
				if (predicate != null && !predicate(neighbour))
					continue;

				if (neighbour.GridPosition.y == uiLevelBtn.GridPosition.y)
				{
					if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x - 1)
					{
						west = neighbour;
					}
					else if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x + 1)
					{
						east = neighbour;
					}
				}

				if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x)
				{
					if (neighbour.GridPosition.y == uiLevelBtn.GridPosition.y - 1)
					{
						south = neighbour;
					}
					else if (neighbour.GridPosition.y == uiLevelBtn.GridPosition.y + 1)
					{
						north = neighbour;
					}
				}

				if (neighbour.GridPosition.y == uiLevelBtn.GridPosition.y + 1) {
					if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x - 1) {
						northWest = neighbour;
					} else if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x + 1) {
						northEast = neighbour;
					}
				}

				if (neighbour.GridPosition.y == uiLevelBtn.GridPosition.y - 1) {
					if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x - 1) {
						southWest = neighbour;
					} else if (neighbour.GridPosition.x == uiLevelBtn.GridPosition.x + 1) {
						southEast = neighbour;
					}
				}
			}
		}


		/// <summary>
		/// Straight lines are 100 units long and diagonal ones 155. The line is dark brown only
		/// when both ends are unlocked and pale otherwise, and usedLine advances so the next
		/// neighbour takes the next pooled image.
		/// </summary>
		protected void setConnectionLineVisible(UiLevelButton btn, Image ConnectionLine, ref int usedLine, bool longLine)
		{
			if (btn == null)
			{
				return;
			}

			ConnectionLine.gameObject.SetActive(true);
			Color color = (btn.IsUnlocked() && IsUnlocked()) ? new Color(0.538f, 0.331f, 0.221f) : new Color(0.679f, 0.57f, 0.509f);
			ConnectionLine.color = color;
			// Rotates the line to point at the neighbour in world space; a neighbour directly
			// above gives SignedAngle 90, so the line turns 90° about z.
			ConnectionLine.transform.localRotation = Quaternion.Euler(0f, 0f, Vector2.SignedAngle(Vector2.right, btn.transform.position - transform.position));
			ConnectionLine.transform.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (longLine ? 155f : 100f));
			usedLine++;
		}



		public LevelConfig GetConfig()
		{
			return levelConfig;
		}

		public LevelData GetData()
		{
			return levelData;
		}

		public bool IsUnlocked()
		{
			// False when no data is set, so cleared buttons count as locked.
			return levelData != null && levelData.Unlocked;
		}

		public bool IsFinished()
		{
			return levelData != null && levelData.Finished;
		}

		public bool HasMap()
		{
			return hasMap;
		}

		public bool HasChallengeMedal()
		{
			return levelData != null && levelData.HasCompletetedAllChallenges();
		}

		/// <summary>
		/// Returns false for a button whose data was cleared, instead of passing a null config on.
		/// </summary>
		public bool IsLevel(LevelConfig levelConfig)
		{
			if (this.levelConfig == null)
				return false;

			return this.levelConfig.IsLevel(levelConfig);
		}

		// simulates its state as if it would be locked
		public void SimulateLockedVisualState()
		{
			// The current icon states and fill colour go into the tmp fields below so that
			// unlockedAnimation can restore them. Calling this twice in a row would save the
			// locked look itself.
			IconLocked.gameObject.SetActive(true);
			tmpRaceIconActive = IconRace.gameObject.activeSelf;
			IconRace.gameObject.SetActive(false);
			tmpCoinsIconActive = IconCoins.gameObject.activeSelf;
			IconCoins.gameObject.SetActive(false);
			tmpShardsIconActive = IconShards.gameObject.activeSelf;
			IconShards.gameObject.SetActive(false);
			tmpFillColor = Fill.color;
			Fill.color = Config.ColorGreyBtn;
		}

		protected bool tmpRaceIconActive;
		protected bool tmpCoinsIconActive;
		protected bool tmpShardsIconActive;
		protected Color tmpFillColor;

		/// <summary>
		/// Wraps unlockedAnimation with this behaviour and the onStart callback; the icons only
		/// change when the returned animation runs the coroutine.
		/// </summary>
		public IControllableAnimation ScheduleUnlockAnimation(Action onStart)
		{
			return new ControllableAnimationCoroutine(unlockedAnimation, this, null, onStart);
		}

		/// <summary>
		/// Restores the saved state in a single step and ends without waiting.
		/// </summary>
		protected System.Collections.IEnumerator unlockedAnimation(ControllableAnimationCoroutine animCoroutine)
		{
			IconLocked.gameObject.SetActive(false);
			IconRace.gameObject.SetActive(tmpRaceIconActive);
			IconCoins.gameObject.SetActive(tmpCoinsIconActive);
			IconShards.gameObject.SetActive(tmpShardsIconActive);
			Fill.color = tmpFillColor;

			yield break;
		}

		public void OnDisable()
		{
			// Stops coroutines started on this behaviour, such as a running unlock coroutine; the
			// highlight tween is not touched here.
			StopAllCoroutines();
		}
	}
}
