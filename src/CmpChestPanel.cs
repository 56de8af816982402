/*
 * Builds and drives a pooled chest details panel. Spawn takes an instance from the shared prefab,
 * fills its child component fields by name on first use, hides every state container and wires the
 * four button callbacks. SetContent writes the chest's icon, name, area and level, then turns on
 * at most one state container, chosen from the chest's pending-request flag and CurrentState.
 * Tick, called from outside, updates the countdown while unlocking and redraws when the state
 * changes. Each button handler marks the chest pending, shows a spinner and sends a server
 * request; the reply clears the flag, then either applies the result or calls Refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenlaVan;

namespace PRIDALIN.DQ2
{
	//The script used for the CmpChestPanel component prefab GameObject
	public class CmpChestPanel : TinyCmp
	{
		//The name of the CmpChestPanel Component. Used by the ObjectPooler when spawning/despawning the prefab GameObject
		const string CMP_NAME = "CmpChestPanel";
		/// <summary>
		/// Static, so every panel instance shares it. It is passed by ref with CMP_NAME to
		/// UIComponents.ObjFromPrefab, which lets that call assign it.
		/// </summary>
		static GameObject prefab;

		//Set to true once the InstaFinderUtils class has finished populating the fields with their objects
		[NonSerialized] public bool instafound = false;

		//Fields to hold the reference to each component, set from code via InstaFinder, rather than by dragging them in the editor
		//References to componenets with a BoxCollider2D attached
		//Note: Specialised typing is required for BoxCollider2D, Animation and Animator componenets
		[NonSerialized] public BoxCollider2D UnlockButton_BoxCollider2D;
		[NonSerialized] public BoxCollider2D SpeedUpUnlockingButton_BoxCollider2D;
		[NonSerialized] public BoxCollider2D OpenButton_BoxCollider2D;
		[NonSerialized] public BoxCollider2D OpenImmediatelyButton_BoxCollider2D;

		//References to components with a TinyButton script attached
		[NonSerialized] public TinyButton UnlockButton_TinyButton;
		[NonSerialized] public TinyButton SpeedUpUnlockingButton_TinyButton;
		[NonSerialized] public TinyButton OpenButton_TinyButton;
		[NonSerialized] public TinyButton OpenImmediatelyButton_TinyButton;

		//References to components with a TinyLabel script attached
		[NonSerialized] public TinyLabel Name_TinyLabel;
		[NonSerialized] public TinyLabel FoundIn_TinyLabel;
		[NonSerialized] public TinyLabel Level_TinyLabel;

		[NonSerialized] public TinyLabel UnlockButtonLabel_TinyLabel;
		[NonSerialized] public TinyLabel UnlockLabel_TinyLabel;
		[NonSerialized] public TinyLabel SpeedUpUnlockingButtonLabel_TinyLabel;
		[NonSerialized] public TinyLabel UnlockNowLabel_TinyLabel;
		[NonSerialized] public TinyLabel TimeRemaining_TinyLabel;

		[NonSerialized] public TinyLabel OpenButtonLabel_TinyLabel;
		[NonSerialized] public TinyLabel OpenImmediatelyButtonLabel_TinyLabel;
		[NonSerialized] public TinyLabel OpenNowLabel_TinyLabel;

		//References to components with a TinyUIAnim script attached
		[NonSerialized] public TinyUIAnim UnlockedIconOverlay_TinyUIAnim;
		[NonSerialized] public TinyUIAnim Spinner_TinyUIAnim;

		//References to componenets with a Transform
		[NonSerialized] public Transform CmpChestPanel_T;
		[NonSerialized] public Transform Bg_T;
		[NonSerialized] public Transform Icon_T;
		[NonSerialized] public Transform Name_T;
		[NonSerialized] public Transform FoundIn_T;
		[NonSerialized] public Transform Level_T;

		[NonSerialized] public Transform LockedStateContainer_T;
		[NonSerialized] public Transform UnlockButton_T;
		[NonSerialized] public Transform UnlockButtonLabel_T;
		[NonSerialized] public Transform UnlockButtonIcon_T;

		[NonSerialized] public Transform UnlockLabel_T;
		[NonSerialized] public Transform UnlockingStateContainer_T;

		[NonSerialized] public Transform SpeedUpUnlockingButton_T;
		[NonSerialized] public Transform SpeedUpUnlockingButtonLabel_T;
		[NonSerialized] public Transform SpeedUpUnlockingButtonIcon_T;

		[NonSerialized] public Transform UnlockNowLabel_T;
		[NonSerialized] public Transform TimeRemaining_T;

		[NonSerialized] public Transform UnlockedStateContainer_T;
		[NonSerialized] public Transform UnlockedIconOverlay_T;

		[NonSerialized] public Transform OpenButton_T;
		[NonSerialized] public Transform OpenButtonLabel_T;

		[NonSerialized] public Transform OpenImmediatelyStateContainer_T;
		[NonSerialized] public Transform OpenImmediatelyButton_T;
		[NonSerialized] public Transform OpenImmediatelyButtonLabel_T;
		[NonSerialized] public Transform OpenImmediatelyButtonIcon_T;
		[NonSerialized] public Transform OpenNowLabel_T;

		[NonSerialized] public Transform WaitingStateContainer_T;
		[NonSerialized] public Transform Spinner_T;

		//References to componenets with a UILabel
		[NonSerialized] public UILabel Name_UILabel;
		[NonSerialized] public UILabel FoundIn_UILabel;
		[NonSerialized] public UILabel Level_UILabel;

		[NonSerialized] public UILabel UnlockButtonLabel_UILabel;
		[NonSerialized] public UILabel UnlockLabel_UILabel;
		[NonSerialized] public UILabel SpeedUpUnlockingButtonLabel_UILabel;
		[NonSerialized] public UILabel UnlockNowLabel_UILabel;
		[NonSerialized] public UILabel TimeRemaining_UILabel;

		[NonSerialized] public UILabel OpenButtonLabel_UILabel;
		[NonSerialized] public UILabel OpenImmediatelyButtonLabel_UILabel;
		[NonSerialized] public UILabel OpenNowLabel_UILabel;

		//References to componenets with a UISprite
		[NonSerialized] public UISprite Bg_UISprite;
		[NonSerialized] public UISprite Icon_UISprite;

		[NonSerialized] public UISprite UnlockButton_UISprite;
		[NonSerialized] public UISprite UnlockButtonIcon_UISprite;

		[NonSerialized] public UISprite SpeedUpUnlockingButton_UISprite;
		[NonSerialized] public UISprite SpeedUpUnlockingButtonIcon_UISprite;

		[NonSerialized] public UISprite UnlockedIconOverlay_UISprite;

		[NonSerialized] public UISprite OpenButton_UISprite;

		[NonSerialized] public UISprite OpenImmediatelyButton_UISprite;
		[NonSerialized] public UISprite OpenImmediatelyButtonIcon_UISprite;

		[NonSerialized] public UISprite Spinner_UISprite;

		/// <summary>
		/// Chest currently shown. It may be null; SetContent then stores the null and leaves every
		/// widget as it was, and Tick does nothing.
		/// </summary>
		ChestInst _chest;
		/// <summary>
		/// Last state drawn or seen. Tick compares CurrentState against it to decide when a full
		/// SetContent redraw is needed.
		/// </summary>
		ChestState _previousState;


		//Instafind

		void Instafind()
		{
			// InstaFinderUtils.DicAll fills this with components found from this gameObject. Each
			// SetObjectByName call below looks one up by the same string as the field name.
			Dictionary<string, UnityEngine.Component> dic;
			InstaFinderUtils.DicAll(this.gameObject, out dic);

			//Type: UnityEngine.BoxCollider2D
			SetObjectByName("UnlockButton_BoxCollider2D", out UnlockButton_BoxCollider2D, dic);
			SetObjectByName("SpeedUpUnlockingButton_BoxCollider2D", out SpeedUpUnlockingButton_BoxCollider2D, dic);
			SetObjectByName("OpenButton_BoxCollider2D", out OpenButton_BoxCollider2D, dic);
			SetObjectByName("OpenImmediatelyButton_BoxCollider2D", out OpenImmediatelyButton_BoxCollider2D, dic);

			//Type: PRIDALIN.DQ2.TinyButton
			SetObjectByName("UnlockButton_TinyButton", out UnlockButton_TinyButton, dic);
			SetObjectByName("SpeedUpUnlockingButton_TinyButton", out SpeedUpUnlockingButton_TinyButton, dic);
			SetObjectByName("OpenButton_TinyButton", out OpenButton_TinyButton, dic);
			SetObjectByName("OpenImmediatelyButton_TinyButton", out OpenImmediatelyButton_TinyButton, dic);

			//Type: PRIDALIN.DQ2.TinyLabel
			SetObjectByName("Name_TinyLabel", out Name_TinyLabel, dic);
			SetObjectByName("FoundIn_TinyLabel", out FoundIn_TinyLabel, dic);
			SetObjectByName("Level_TinyLabel", out Level_TinyLabel, dic);

			SetObjectByName("UnlockButtonLabel_TinyLabel", out UnlockButtonLabel_TinyLabel, dic);
			SetObjectByName("UnlockLabel_TinyLabel", out UnlockLabel_TinyLabel, dic);
			SetObjectByName("SpeedUpUnlockingButtonLabel_TinyLabel", out SpeedUpUnlockingButtonLabel_TinyLabel, dic);
			SetObjectByName("UnlockNowLabel_TinyLabel", out UnlockNowLabel_TinyLabel, dic);
			SetObjectByName("TimeRemaining_TinyLabel", out TimeRemaining_TinyLabel, dic);

			SetObjectByName("OpenButtonLabel_TinyLabel", out OpenButtonLabel_TinyLabel, dic);
			SetObjectByName("OpenImmediatelyButtonLabel_TinyLabel", out OpenImmediatelyButtonLabel_TinyLabel, dic);
			SetObjectByName("OpenNowLabel_TinyLabel", out OpenNowLabel_TinyLabel, dic);

			//Type: PRIDALIN.DQ2.TinyUIAnim
			SetObjectByName("UnlockedIconOverlay_TinyUIAnim", out UnlockedIconOverlay_TinyUIAnim, dic);
			SetObjectByName("Spinner_TinyUIAnim", out Spinner_TinyUIAnim, dic);

			//Type: UnityEngine.Transform
			SetObjectByName("CmpChestPanel_T", out CmpChestPanel_T, dic);
			SetObjectByName("Bg_T", out Bg_T, dic);
			SetObjectByName("Icon_T", out Icon_T, dic);
			SetObjectByName("Name_T", out Name_T, dic);
			SetObjectByName("FoundIn_T", out FoundIn_T, dic);
			SetObjectByName("Level_T", out Level_T, dic);

			SetObjectByName("LockedStateContainer_T", out LockedStateContainer_T, dic);
			SetObjectByName("UnlockButton_T", out UnlockButton_T, dic);
			SetObjectByName("UnlockButtonLabel_T", out UnlockButtonLabel_T, dic);
			SetObjectByName("UnlockButtonIcon_T", out UnlockButtonIcon_T, dic);

			SetObjectByName("UnlockLabel_T", out UnlockLabel_T, dic);
			SetObjectByName("UnlockingStateContainer_T", out UnlockingStateContainer_T, dic);

			SetObjectByName("SpeedUpUnlockingButton_T", out SpeedUpUnlockingButton_T, dic);
			SetObjectByName("SpeedUpUnlockingButtonLabel_T", out SpeedUpUnlockingButtonLabel_T, dic);
			SetObjectByName("SpeedUpUnlockingButtonIcon_T", out SpeedUpUnlockingButtonIcon_T, dic);

			SetObjectByName("UnlockNowLabel_T", out UnlockNowLabel_T, dic);
			SetObjectByName("TimeRemaining_T", out TimeRemaining_T, dic);

			SetObjectByName("UnlockedStateContainer_T", out UnlockedStateContainer_T, dic);
			SetObjectByName("UnlockedIconOverlay_T", out UnlockedIconOverlay_T, dic);

			SetObjectByName("OpenButton_T", out OpenButton_T, dic);
			SetObjectByName("OpenButtonLabel_T", out OpenButtonLabel_T, dic);

			SetObjectByName("OpenImmediatelyStateContainer_T", out OpenImmediatelyStateContainer_T, dic);
			SetObjectByName("OpenImmediatelyButton_T", out OpenImmediatelyButton_T, dic);
			SetObjectByName("OpenImmediatelyButtonLabel_T", out OpenImmediatelyButtonLabel_T, dic);
			SetObjectByName("OpenImmediatelyButtonIcon_T", out OpenImmediatelyButtonIcon_T, dic);
			SetObjectByName("OpenNowLabel_T", out OpenNowLabel_T, dic);

			SetObjectByName("WaitingStateContainer_T", out WaitingStateContainer_T, dic);
			SetObjectByName("Spinner_T", out Spinner_T, dic);

			//Type: UILabel
			SetObjectByName("Name_UILabel", out Name_UILabel, dic);
			SetObjectByName("FoundIn_UILabel", out FoundIn_UILabel, dic);
			SetObjectByName("Level_UILabel", out Level_UILabel, dic);

			SetObjectByName("UnlockButtonLabel_UILabel", out UnlockButtonLabel_UILabel, dic);
			SetObjectByName("UnlockLabel_UILabel", out UnlockLabel_UILabel, dic);
			SetObjectByName("SpeedUpUnlockingButtonLabel_UILabel", out SpeedUpUnlockingButtonLabel_UILabel, dic);
			SetObjectByName("UnlockNowLabel_UILabel", out UnlockNowLabel_UILabel, dic);
			SetObjectByName("TimeRemaining_UILabel", out TimeRemaining_UILabel, dic);

			SetObjectByName("OpenButtonLabel_UILabel", out OpenButtonLabel_UILabel, dic);
			SetObjectByName("OpenImmediatelyButtonLabel_UILabel", out OpenImmediatelyButtonLabel_UILabel, dic);
			SetObjectByName("OpenNowLabel_UILabel", out OpenNowLabel_UILabel, dic);

			//Type: UISprite
			SetObjectByName("Bg_UISprite", out Bg_UISprite, dic);
			SetObjectByName("Icon_UISprite", out Icon_UISprite, dic);

			SetObjectByName("UnlockButton_UISprite", out UnlockButton_UISprite, dic);
			SetObjectByName("UnlockButtonIcon_UISprite", out UnlockButtonIcon_UISprite, dic);

			SetObjectByName("SpeedUpUnlockingButton_UISprite", out SpeedUpUnlockingButton_UISprite, dic);
			SetObjectByName("SpeedUpUnlockingButtonIcon_UISprite", out SpeedUpUnlockingButtonIcon_UISprite, dic);

			SetObjectByName("UnlockedIconOverlay_UISprite", out UnlockedIconOverlay_UISprite, dic);

			SetObjectByName("OpenButton_UISprite", out OpenButton_UISprite, dic);

			SetObjectByName("OpenImmediatelyButton_UISprite", out OpenImmediatelyButton_UISprite, dic);
			SetObjectByName("OpenImmediatelyButtonIcon_UISprite", out OpenImmediatelyButtonIcon_UISprite, dic);

			SetObjectByName("Spinner_UISprite", out Spinner_UISprite, dic);

		}

		/// <summary>
		/// Writes the field through the out parameter using InstaFinderUtils.SetField, scoped by
		/// CMP_NAME, and returns the same value. Instafind relies only on the out assignment.
		/// </summary>
		T SetObjectByName<T>(string GameObjectID, out T targetObject, Dictionary<String, Component> dic) where T : UnityEngine.Component
		{
			targetObject = InstaFinderUtils.SetField<T>(CMP_NAME, GameObjectID, dic);
			return targetObject;
		}

		/// <summary>
		/// Instafind is skipped when instafound is already true. Initialize runs on every spawn, so
		/// a panel reused from the pool starts with all state containers hidden and its callbacks
		/// set again before any SetContent call.
		/// </summary>
		public static CmpChestPanel Spawn (Transform parent)
		{
			var cmp = UIComponents.ObjFromPrefab<CmpChestPanel>(ref prefab, CMP_NAME, parent);

			if (!cmp.instafound)
			{
				cmp.Instafind();
			}

			cmp.Initialize();

			return cmp;
		}
			
		/// <summary>
		/// Callbacks are assigned with =, so running this on every spawn replaces the previous
		/// handlers instead of adding to them.
		/// </summary>
		void Initialize()
		{
			HideAllStateContainers();
			UnlockButton_TinyButton.clickCallback = UnlockClicked;
			SpeedUpUnlockingButton_TinyButton.clickCallback = SpeedUpUnlocking;
			OpenButton_TinyButton.clickCallback = OpenClicked;
			OpenImmediatelyButton_TinyButton.clickCallback = OpenImmediatelyClicked;
		}

		/// <summary>
		/// Base cleanup runs first. The panel then goes back to the pool under CMP_NAME, the same
		/// name Spawn uses to obtain it.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			ObjectPooling.Despawn(this, CMP_NAME);
		}

		void HideAllStateContainers()
		{
			LockedStateContainer_T.gameObject.SetActive(false);
			UnlockingStateContainer_T.gameObject.SetActive(false);
			UnlockedStateContainer_T.gameObject.SetActive(false);
			OpenImmediatelyStateContainer_T.gameObject.SetActive(false);
			WaitingStateContainer_T.gameObject.SetActive(false);
		}

		/// <summary>
		/// All containers are hidden first. With show false, nothing stays visible until a later
		/// SetContent or Refresh draws a state again, which is why every reply handler below ends
		/// in one of those calls.
		/// </summary>
		void ShowWaitingState(bool show)
		{
			HideAllStateContainers();
			WaitingStateContainer_T.gameObject.SetActive(show);
			if (show) 
				UIComponents.ShowSpinner(Spinner_TinyUIAnim);
			else
				UIComponents.HideSpinner(Spinner_TinyUIAnim);
		}	

		/// <summary>
		/// Redraws with the stored chest. This is the recovery path after a failed server reply and
		/// does nothing when _chest is null.
		/// </summary>
		public void Refresh()
		{
			SetContent(_chest);
		}

		/// <summary>
		/// Storing the chest before the null check means a null call also clears what Tick and
		/// Refresh work with.
		/// </summary>
		public void SetContent(ChestInst chest)
		{
			_chest = chest;

			if (_chest != null)
			{
				Icon_UISprite.spriteName = _chest.GetIconSpriteName();
				Name_UILabel.text = _chest.ChestDef.LocalizedName;
				Name_TinyLabel.Color = _chest.ChestDef.rarity.GetRarityColorType();

				// Found in
				MapArea area = Game.def.AdventureMap.GetMapArea(_chest.areaId);
				// The localized template holds a {AREA_NAME} placeholder that is replaced with the
				// area's name. The level line uses {LEVEL} the same way.
				FoundIn_UILabel.text = LocalizationManager.GetText("ui_chest_panel_details_found_in").Replace("{AREA_NAME}", area.Name);
				Level_UILabel.text = LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", _chest.level.ToString());

				// Hiding every container first keeps a container left over from an earlier state
				// from showing beside the new one.
				HideAllStateContainers();

				//If there is a pending request just show a spinner
				if (_chest.hasPendingRequest)
				{
					// The early return skips the _previousState update below. Tick still stores
					// the state itself after its own comparison.
					ShowWaitingState(true);
					return;
				}

				//Check the state
				ChestState state = _chest.CurrentState;
				if (state == ChestState.Unlocked)
				{
					ShowUnlockedState();
				}
				else if (state == ChestState.Unlocking)
				{
					ShowUnlockingState();
				}
				else if (state == ChestState.Locked)
				{
					//If any other chest is unlocking
					if (PlayerManager.HasChestUnlocking())
					{
						//No slots free so only option is open immediately
						ShowOpenNowState();
					}
					else
					{
						//The slot is free so we can start the unlocking process
						ShowLockedState();
					}
				}

				_previousState = state;
			}
		}


		/// <summary>
		/// Runs only while the panel is active in the hierarchy and has a chest. For example, if
		/// the previous state was Unlocking and CurrentState now reports Unlocked, the countdown is
		/// updated once more and SetContent then redraws the panel into the unlocked container.
		/// </summary>
		public void Tick (float dt)
		{
			if (gameObject.activeInHierarchy && _chest != null)
			{
				ChestState newState = _chest.CurrentState;
				if (newState == ChestState.Unlocking)
				{
					UpdateTimeLeftLabel();
				}

				if (_previousState != newState)
				{
					SetContent(_chest);
				}

				_previousState = newState;
			}
		}

		/// <summary>
		/// Counts down to openedAfterUnixTime using ServerManager's time and fills the "{TIME}"
		/// placeholder. The speed-up gem cost label is rewritten on the same call, so it is
		/// refreshed on every tick while unlocking.
		/// </summary>
		void UpdateTimeLeftLabel()
		{
			TimeSpan timeLeft = ServerManager.GetTimeSpanUntil(_chest.openedAfterUnixTime);
			TimeRemaining_UILabel.text = Game.TEXT("ui_common_readyin").Replace("{TIME}", timeLeft.ToHMSTimeLeftString());

			SpeedUpUnlockingButtonLabel_UILabel.text = _chest.SpeedUpUnlockingGemCost.ToString();
		}
			
		/// <summary>
		/// When the chest reports no overlay animation, the overlay object is switched off instead
		/// of playing anything.
		/// </summary>
		void ShowUnlockedState()
		{
			UnlockedStateContainer_T.gameObject.SetActive(true);

			UIAnimationType anim = _chest.GetOverlayAnimation();
			if (anim != UIAnimationType.NONE)
			{
				UnlockedIconOverlay_TinyUIAnim.PlayAnimation(anim);
			}
			else
			{
				UnlockedIconOverlay_T.gameObject.SetActive(false);
			}
		}

		void ShowUnlockingState()
		{
			UnlockingStateContainer_T.gameObject.SetActive(true);
			UpdateTimeLeftLabel();
		}

		/// <summary>
		/// The button label shows the gem cost, the same OpenImmediatelyGemCost that
		/// OpenImmediatelyClicked later checks against the player's gems.
		/// </summary>
		void ShowOpenNowState()
		{
			OpenImmediatelyStateContainer_T.gameObject.SetActive(true);
			OpenImmediatelyButtonLabel_UILabel.text = _chest.OpenImmediatelyGemCost.ToString();
		}

		/// <summary>
		/// Shows how long unlocking will take. For example, UnlockTimeSeconds 3600 becomes a
		/// one-hour TimeSpan that is formatted by ToCondensedHMSLeftString.
		/// </summary>
		void ShowLockedState()
		{
			LockedStateContainer_T.gameObject.SetActive(true);
			UnlockButtonLabel_UILabel.text = TimeSpan.FromSeconds(_chest.UnlockTimeSeconds).ToCondensedHMSLeftString();
		}

		/// <summary>
		/// The chest is captured in a local, so the reply updates the chest that was clicked even
		/// if the panel shows a different chest by the time the server answers.
		/// </summary>
		void UnlockClicked()
		{
			ChestInst chestToUnlock = _chest;

			UnlockChestRequest request = new UnlockChestRequest();
			request.function = "ChestService.UnlockChest";
			request.chestId = chestToUnlock.id;
			ShowWaitingState(true);
			chestToUnlock.hasPendingRequest = true;
			ServerManager.SendRequest(request, delegate(string jsonData)
				{
					// The flag and spinner are cleared before parsing and before checking success,
					// so a failed reply still returns the panel to a usable state.
					// ShowWaitingState(false) hides every state container, so on failure the
					// panel redraws whichever chest it shows by then.
					ShowWaitingState(false);
					chestToUnlock.hasPendingRequest = false;

					UnlockChestResponse response = JsonUtility.FromJson<UnlockChestResponse>(jsonData);
					if (response.success)
					{
						Audio.PlaySound(SoundFXType.BattleChestDrop);

						// Stores the server's unlock end time, the timestamp that
						// UpdateTimeLeftLabel counts down to.
						chestToUnlock.openedAfterUnixTime = response.openedAfterUnixTimestamp;

						//Refresh the Chest Panel if it's still the one being viewed
						if (_chest == chestToUnlock)
						{
							SetContent(chestToUnlock);
						}

						// The character screen and notification checks run whether or not this
						// panel still shows the chest.
						InnerScreenChar.instance.RefreshUI();
						ScreenGame.instance.CheckForNewNotifications();

						MetricManager.Submit(MetricType.ChestStarted, "ChestId", chestToUnlock.defId);

					}
					else
					{
						// On failure the panel redraws whatever chest it now shows, which restores
						// a visible state after ShowWaitingState(false) hid them all.
						Refresh();
					}
				});
		}
			
		/// <summary>
		/// Gems are checked before anything is sent. With too few gems the player sees a notice,
		/// and the chest never enters the pending state.
		/// </summary>
		void SpeedUpUnlocking()
		{
			ChestInst chestToUnlock = _chest;
			int speedUpGemCost = chestToUnlock.SpeedUpUnlockingGemCost;

			if (PlayerManager.Gems < speedUpGemCost)
			{
				UI.ShowNotEnoughGems();
				return;
			}

			SpeedUpUnlockingChestRequest request = new SpeedUpUnlockingChestRequest();
			request.function = "ChestService.SpeedUpUnlocking";
			request.chestId = chestToUnlock.id;
			ShowWaitingState(true);
			chestToUnlock.hasPendingRequest = true;
			ServerManager.SendRequest(request, delegate(string jsonData)
				{
					// The flag and spinner are cleared before the reply is parsed, as in
					// UnlockClicked, so a failed reply does not leave the chest stuck as pending.
					chestToUnlock.hasPendingRequest = false;
					ShowWaitingState(false);

					SpeedUpUnlockingChestResponse response = JsonUtility.FromJson<SpeedUpUnlockingChestResponse>(jsonData);
					if (response.success)
					{
						//If server confirms speed up was purchased then set Gems from response
						if (response.purchasedSpeedUp)
						{
							// The local gem balance is replaced only when the server reports that
							// the speed-up was actually purchased. A successful reply without a
							// purchase still updates the unlock time below.
							PlayerManager.SetGemsFromServer(response.newGemBalance);
						}

						chestToUnlock.openedAfterUnixTime = response.openedAfterUnixTimestamp;

						//Refresh the Chest Panel if it's still the one being viewed
						if (_chest == chestToUnlock)
						{
							SetContent(chestToUnlock);
						}

						InnerScreenChar.instance.RefreshUI();
						ScreenGame.instance.CheckForNewNotifications();

						MetricManager.Submit(MetricType.GemsChestFinish);
					}
					else
					{
						Refresh();
					}
				});
		}

		/// <summary>
		/// Opens without paying: purchasedOpen is sent as false.
		/// </summary>
		void OpenClicked()
		{
			OpenChest(false);
		}

		/// <summary>
		/// The check uses strict less-than, so a balance equal to the cost passes. For example,
		/// with 5 gems and a cost of 5 the request goes ahead.
		/// </summary>
		void OpenImmediatelyClicked()
		{
			int gemCost = _chest.OpenImmediatelyGemCost;

			if (PlayerManager.Gems < gemCost)
			{
				UI.ShowNotEnoughGems();
				return;
			}

			OpenChest(true);
		}

		/// <summary>
		/// Shared by the free and paid open buttons. Only purchaseOpen differs in the request, and
		/// the reply handling is the same for both.
		/// </summary>
		void OpenChest(bool purchaseOpen)
		{
			ChestInst chestToOpen = _chest;

			OpenChestRequest request = new OpenChestRequest();
			request.function = "ChestService.OpenChest";
			request.chestId = chestToOpen.id;
			request.purchasedOpen = purchaseOpen;
			// Setting the flag means any SetContent call made before the reply arrives shows the
			// spinner instead of the buttons.
			chestToOpen.hasPendingRequest = true;
			ShowWaitingState(true);
			ServerManager.SendRequest(request, delegate(string jsonData)
				{
					chestToOpen.hasPendingRequest = false;
					ShowWaitingState(false);

					OpenChestResponse response = JsonUtility.FromJson<OpenChestResponse>(jsonData);
					if (response.success)
					{
						// The rarity is read inside the callback before DeleteChestInstance
						// removes the chest by id, and is then passed to Game.HandleRewards with
						// the server's reward data.
						InnerScreenChar.instance.DeletedSelectedItem (delegate() {
							Rarity rarity = chestToOpen.GetRarity();

							PlayerManager.DeleteChestInstance(chestToOpen.id);
							Game.HandleRewards (response.rewardData, null, null, null, rarity);
						});
					}
					else
					{
						// A failed open leaves the chest in place and redraws the panel from its
						// current state.
						Refresh();
					}
				});
		}
	}
}
