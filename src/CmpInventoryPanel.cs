/*
 * Builds and fills a detail panel, made of NGUI widgets, for one inventory entry: an ability, a
 * tool or a tool mod. Spawn creates or reuses the panel from a cached prefab and resolves its
 * child component fields once through Instafind. It then runs Initialize, which resets the panel
 * to a blank state. Callers fill the panel with SetAbilityContent, SetToolContent or
 * SetToolModContent. Each of these clears the shared controls through HideEverything and sets the
 * labels, icon, cooldown, level, upgrade button and equip button. For abilities and tools the
 * equip actions are caller-supplied delegates; for tool mods the panel keeps the tool, mod and
 * class it was given and routes equipping through its own EquipToolMod.
 */
using System.Collections.Generic;
using UnityEngine;
using PRIDALIN.DQ2.Utils;

namespace PRIDALIN.DQ2 {
	/// <summary>
	/// Spawn is the only path shown that fills the reference fields and resets the panel, so the
	/// Set*Content methods depend on it having run first.
	/// </summary>
	public class CmpInventoryPanel : TinyCmp
	{
		#region Constants
		/// <summary>
		/// Used as the prefab name for ObjFromPrefab, as the context string for each SetField
		/// lookup, and as the name passed to ObjectPooling.Despawn, so all three uses share one
		/// value.
		/// </summary>
		private const string CMP_NAME = "CmpInventoryPanel";
		#endregion

		#region Prefab Instantiation
		/// <summary>
		/// Static, so one prefab reference is shared by all panels; ObjFromPrefab receives it by
		/// ref and can therefore store the loaded prefab here for later spawns.
		/// </summary>
		private static GameObject prefab;
		#endregion

		#region References
		/// <summary>
		/// NonSerialized keeps Unity from saving these references with the prefab; Instafind fills
		/// them at runtime, and instafound records that this has happened so a reused instance
		/// skips the lookup.
		/// </summary>
		[System.NonSerialized]
		public bool instafound;
		
		[System.NonSerialized]
		public BoxCollider2D equipButton_BoxCollider2D;

		[System.NonSerialized]
		public BoxCollider2D upgradeButton_BoxCollider2D;

		[System.NonSerialized]
		public BoxCollider2D apIcon_BoxCollider2D;

		[System.NonSerialized]
		public BoxCollider2D cooldownIcon_BoxCollider2D;

		[System.NonSerialized]
		public TinyButton equipButton_TinyButton;

		[System.NonSerialized]
		public TinyButton upgradeButton_TinyButton;

		[System.NonSerialized]
		public TinyButton apIcon_TinyButton;

		[System.NonSerialized]
		public TinyButton cooldownIcon_TinyButton;

		[System.NonSerialized]
		public TinyLabel modQuantityLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel levelLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel nameLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel descLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel equipButtonLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel upgradeTitleLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel apLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel cooldownLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel requiresLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel requiresItemLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel notificationLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel maxLevelLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel noToolLabel_TinyLabel;

		[System.NonSerialized]
		public TinyLabel abilityNotFound_TinyLabel;
		
		[System.NonSerialized]
		public TinyUIAnim iconFlashAnimation_TinyUIAnim;
		
		[System.NonSerialized]
		public TinyUIAnim upgradeArrow_TinyUIAnim;

		[System.NonSerialized]
		public Transform CmpInventoryPanel_T;

		[System.NonSerialized]
		public Transform bg_T;

		[System.NonSerialized]
		public Transform modIconContainer_T;

		[System.NonSerialized]
		public Transform modIconFrame_T;

		[System.NonSerialized]
		public Transform modIcon_T;

		[System.NonSerialized]
		public Transform modQuantityLabel_T;

		[System.NonSerialized]
		public Transform iconContainer_T;

		[System.NonSerialized]
		public Transform iconFrame_T;

		[System.NonSerialized]
		public Transform Lock_Icon_T;

		[System.NonSerialized]
		public Transform icon_T;

		[System.NonSerialized]
		public Transform iconFlashAnimation_T;

		[System.NonSerialized]
		public Transform levelLabel_T;

		[System.NonSerialized]
		public Transform nameLabel_T;

		[System.NonSerialized]
		public Transform descLabel_T;

		[System.NonSerialized]
		public Transform equipButton_T;

		[System.NonSerialized]
		public Transform equipButtonLabel_T;

		[System.NonSerialized]
		public Transform upgradeBg_T;

		[System.NonSerialized]
		public Transform upgradeTitleLabel_T;

		[System.NonSerialized]
		public Transform upgradeButton_T;

		[System.NonSerialized]
		public Transform upgradeArrow_T;

		[System.NonSerialized]
		public Transform apLabel_T;

		[System.NonSerialized]
		public Transform apIcon_T;

		[System.NonSerialized]
		public Transform cooldownIcon_T;

		[System.NonSerialized]
		public Transform cooldownLabel_T;

		[System.NonSerialized]
		public Transform requiresLabel_T;

		[System.NonSerialized]
		public Transform requiresItemLabel_T;

		[System.NonSerialized]
		public Transform notificationLabel_T;

		[System.NonSerialized]
		public Transform maxLevelContainer_T;

		[System.NonSerialized]
		public Transform maxLevelLabel_T;

		[System.NonSerialized]
		public Transform maxLevelDiamondLeft_T;

		[System.NonSerialized]
		public Transform maxLevelDiamondRight_T;

		[System.NonSerialized]
		public Transform noToolLabel_T;

		[System.NonSerialized]
		public Transform abilityNotFound_T;

		[System.NonSerialized]
		public TweenAlpha upgradeTitleLabel_TweenAlpha;

		[System.NonSerialized]
		public UILabel modQuantityLabel_UILabel;

		[System.NonSerialized]
		public UILabel levelLabel_UILabel;

		[System.NonSerialized]
		public UILabel nameLabel_UILabel;

		[System.NonSerialized]
		public UILabel descLabel_UILabel;

		[System.NonSerialized]
		public UILabel equipButtonLabel_UILabel;

		[System.NonSerialized]
		public UILabel upgradeTitleLabel_UILabel;

		[System.NonSerialized]
		public UILabel apLabel_UILabel;

		[System.NonSerialized]
		public UILabel cooldownLabel_UILabel;

		[System.NonSerialized]
		public UILabel requiresLabel_UILabel;

		[System.NonSerialized]
		public UILabel requiresItemLabel_UILabel;

		[System.NonSerialized]
		public UILabel notificationLabel_UILabel;

		[System.NonSerialized]
		public UILabel maxLevelLabel_UILabel;

		[System.NonSerialized]
		public UILabel noToolLabel_UILabel;

		[System.NonSerialized]
		public UILabel abilityNotFound_UILabel;

		[System.NonSerialized]
		public UISprite bg_UISprite;

		[System.NonSerialized]
		public UISprite modIconFrame_UISprite;

		[System.NonSerialized]
		public UISprite modIcon_UISprite;

		[System.NonSerialized]
		public UISprite iconFrame_UISprite;

		[System.NonSerialized]
		public UISprite Lock_Icon_UISprite;

		[System.NonSerialized]
		public UISprite icon_UISprite;

		[System.NonSerialized]
		public UISprite iconFlashAnimation_UISprite;

		[System.NonSerialized]
		public UISprite equipButton_UISprite;

		[System.NonSerialized]
		public UISprite upgradeBg_UISprite;

		[System.NonSerialized]
		public UISprite upgradeButton_UISprite;

		[System.NonSerialized]
		public UISprite upgradeArrow_UISprite;

		[System.NonSerialized]
		public UISprite apIcon_UISprite;

		[System.NonSerialized]
		public UISprite cooldownIcon_UISprite;

		[System.NonSerialized]
		public UISprite maxLevelDiamondLeft_UISprite;

		[System.NonSerialized]
		public UISprite maxLevelDiamondRight_UISprite;

		[System.NonSerialized]
		public UIWidget CmpInventoryPanel_UIWidget;
		#endregion

		/// <summary>
		/// Tool, mod and class kept from the last SetToolModContent call; RefreshToolModContent and
		/// EquipToolMod dereference them, so calling either before SetToolModContent has supplied
		/// non-null values throws.
		/// </summary>
		private ToolInst _equippedToolInst;

		private ToolModDef _toolModDef;

		private CharacterClassInst _currentClass;

		#region Instafind
		/// <summary>
		/// Collects the components under this panel's GameObject into a string-keyed dictionary,
		/// then assigns each field by looking up a string equal to the field's own name, so
		/// renaming a field without changing its string breaks the match.
		/// </summary>
		private void Instafind() {
			Dictionary<string, Component> dicAll;
			InstaFinderUtils.DicAll(this.gameObject, out dicAll);
			// Set before the assignments below, so a later Spawn of the same instance skips this
			// method whatever each lookup returned.
			this.instafound                 = true;

			this.equipButton_BoxCollider2D  = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "equipButton_BoxCollider2D", dicAll);
			this.upgradeButton_BoxCollider2D                                         = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "upgradeButton_BoxCollider2D", dicAll);
			this.apIcon_BoxCollider2D                                                = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "apIcon_BoxCollider2D", dicAll);
			this.cooldownIcon_BoxCollider2D                                          = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "cooldownIcon_BoxCollider2D", dicAll);
			this.equipButton_TinyButton                                              = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "equipButton_TinyButton", dicAll);
			this.upgradeButton_TinyButton                                            = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "upgradeButton_TinyButton", dicAll);
			this.apIcon_TinyButton                                                   = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "apIcon_TinyButton", dicAll);
			this.cooldownIcon_TinyButton                                             = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "cooldownIcon_TinyButton", dicAll);
			this.modQuantityLabel_TinyLabel                                          = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "modQuantityLabel_TinyLabel", dicAll);
			this.levelLabel_TinyLabel                                                = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "levelLabel_TinyLabel", dicAll);
			this.nameLabel_TinyLabel                                                 = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "nameLabel_TinyLabel", dicAll);
			this.descLabel_TinyLabel                                                 = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "descLabel_TinyLabel", dicAll);
			this.equipButtonLabel_TinyLabel                                          = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "equipButtonLabel_TinyLabel", dicAll);
			this.upgradeTitleLabel_TinyLabel                                         = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "upgradeTitleLabel_TinyLabel", dicAll);
			this.apLabel_TinyLabel                                                   = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "apLabel_TinyLabel", dicAll);
			this.cooldownLabel_TinyLabel                                             = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "cooldownLabel_TinyLabel", dicAll);
			this.requiresLabel_TinyLabel                                             = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "requiresLabel_TinyLabel", dicAll);
			this.requiresItemLabel_TinyLabel                                         = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "requiresItemLabel_TinyLabel", dicAll);
			this.notificationLabel_TinyLabel                                         = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "notificationLabel_TinyLabel", dicAll);
			this.maxLevelLabel_TinyLabel                                             = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "maxLevelLabel_TinyLabel", dicAll);
			this.noToolLabel_TinyLabel                                               = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "noToolLabel_TinyLabel", dicAll);
			this.abilityNotFound_TinyLabel                                           = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "abilityNotFound_TinyLabel", dicAll);
			this.iconFlashAnimation_TinyUIAnim                                       = InstaFinderUtils.SetField<TinyUIAnim>(CMP_NAME, "iconFlashAnimation_TinyUIAnim", dicAll);
			this.upgradeArrow_TinyUIAnim                                             = InstaFinderUtils.SetField<TinyUIAnim>(CMP_NAME, "upgradeArrow_TinyUIAnim", dicAll);
			this.CmpInventoryPanel_T                                                 = InstaFinderUtils.SetField<Transform>(CMP_NAME, "CmpInventoryPanel_T", dicAll);
			this.bg_T                                                                = InstaFinderUtils.SetField<Transform>(CMP_NAME, "bg_T", dicAll);
			this.modIconContainer_T                                                  = InstaFinderUtils.SetField<Transform>(CMP_NAME, "modIconContainer_T", dicAll);
			this.modIconFrame_T                                                      = InstaFinderUtils.SetField<Transform>(CMP_NAME, "modIconFrame_T", dicAll);
			this.modIcon_T                                                           = InstaFinderUtils.SetField<Transform>(CMP_NAME, "modIcon_T", dicAll);
			this.modQuantityLabel_T                                                  = InstaFinderUtils.SetField<Transform>(CMP_NAME, "modQuantityLabel_T", dicAll);
			this.iconContainer_T                                                     = InstaFinderUtils.SetField<Transform>(CMP_NAME, "iconContainer_T", dicAll);
			this.iconFrame_T                                                         = InstaFinderUtils.SetField<Transform>(CMP_NAME, "iconFrame_T", dicAll);
			this.Lock_Icon_T                                                         = InstaFinderUtils.SetField<Transform>(CMP_NAME, "Lock_Icon_T", dicAll);
			this.icon_T                                                              = InstaFinderUtils.SetField<Transform>(CMP_NAME, "icon_T", dicAll);
			this.iconFlashAnimation_T                                                = InstaFinderUtils.SetField<Transform>(CMP_NAME, "iconFlashAnimation_T", dicAll);
			this.levelLabel_T                                                        = InstaFinderUtils.SetField<Transform>(CMP_NAME, "levelLabel_T", dicAll);
			this.nameLabel_T                                                         = InstaFinderUtils.SetField<Transform>(CMP_NAME, "nameLabel_T", dicAll);
			this.descLabel_T                                                         = InstaFinderUtils.SetField<Transform>(CMP_NAME, "descLabel_T", dicAll);
			this.equipButton_T                                                       = InstaFinderUtils.SetField<Transform>(CMP_NAME, "equipButton_T", dicAll);
			this.equipButtonLabel_T                                                  = InstaFinderUtils.SetField<Transform>(CMP_NAME, "equipButtonLabel_T", dicAll);
			this.upgradeBg_T                                                         = InstaFinderUtils.SetField<Transform>(CMP_NAME, "upgradeBg_T", dicAll);
			this.upgradeTitleLabel_T                                                 = InstaFinderUtils.SetField<Transform>(CMP_NAME, "upgradeTitleLabel_T", dicAll);
			this.upgradeButton_T                                                     = InstaFinderUtils.SetField<Transform>(CMP_NAME, "upgradeButton_T", dicAll);
			this.upgradeArrow_T                                                      = InstaFinderUtils.SetField<Transform>(CMP_NAME, "upgradeArrow_T", dicAll);
			this.apLabel_T                                                           = InstaFinderUtils.SetField<Transform>(CMP_NAME, "apLabel_T", dicAll);
			this.apIcon_T                                                            = InstaFinderUtils.SetField<Transform>(CMP_NAME, "apIcon_T", dicAll);
			this.cooldownIcon_T                                                      = InstaFinderUtils.SetField<Transform>(CMP_NAME, "cooldownIcon_T", dicAll);
			this.cooldownLabel_T                                                     = InstaFinderUtils.SetField<Transform>(CMP_NAME, "cooldownLabel_T", dicAll);
			this.requiresLabel_T                                                     = InstaFinderUtils.SetField<Transform>(CMP_NAME, "requiresLabel_T", dicAll);
			this.requiresItemLabel_T                                                 = InstaFinderUtils.SetField<Transform>(CMP_NAME, "requiresItemLabel_T", dicAll);
			this.notificationLabel_T                                                 = InstaFinderUtils.SetField<Transform>(CMP_NAME, "notificationLabel_T", dicAll);
			this.maxLevelContainer_T                                                 = InstaFinderUtils.SetField<Transform>(CMP_NAME, "maxLevelContainer_T", dicAll);
			this.maxLevelLabel_T                                                     = InstaFinderUtils.SetField<Transform>(CMP_NAME, "maxLevelLabel_T", dicAll);
			this.maxLevelDiamondLeft_T                                               = InstaFinderUtils.SetField<Transform>(CMP_NAME, "maxLevelDiamondLeft_T", dicAll);
			this.maxLevelDiamondRight_T                                              = InstaFinderUtils.SetField<Transform>(CMP_NAME, "maxLevelDiamondRight_T", dicAll);
			this.noToolLabel_T                                                       = InstaFinderUtils.SetField<Transform>(CMP_NAME, "noToolLabel_T", dicAll);
			this.abilityNotFound_T                                                   = InstaFinderUtils.SetField<Transform>(CMP_NAME, "abilityNotFound_T", dicAll);
			this.upgradeTitleLabel_TweenAlpha                                        = InstaFinderUtils.SetField<TweenAlpha>(CMP_NAME, "upgradeTitleLabel_TweenAlpha", dicAll);
			this.modQuantityLabel_UILabel                                            = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "modQuantityLabel_UILabel", dicAll);
			this.levelLabel_UILabel                                                  = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "levelLabel_UILabel", dicAll);
			this.nameLabel_UILabel                                                   = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "nameLabel_UILabel", dicAll);
			this.descLabel_UILabel                                                   = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "descLabel_UILabel", dicAll);
			this.equipButtonLabel_UILabel                                            = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "equipButtonLabel_UILabel", dicAll);
			this.upgradeTitleLabel_UILabel                                           = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "upgradeTitleLabel_UILabel", dicAll);
			this.apLabel_UILabel                                                     = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "apLabel_UILabel", dicAll);
			this.cooldownLabel_UILabel                                               = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "cooldownLabel_UILabel", dicAll);
			this.requiresLabel_UILabel                                               = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "requiresLabel_UILabel", dicAll);
			this.requiresItemLabel_UILabel                                           = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "requiresItemLabel_UILabel", dicAll);
			this.notificationLabel_UILabel                                           = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "notificationLabel_UILabel", dicAll);
			this.maxLevelLabel_UILabel                                               = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "maxLevelLabel_UILabel", dicAll);
			this.noToolLabel_UILabel                                                 = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "noToolLabel_UILabel", dicAll);
			this.abilityNotFound_UILabel                                             = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "abilityNotFound_UILabel", dicAll);
			this.bg_UISprite                                                         = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "bg_UISprite", dicAll);
			this.modIconFrame_UISprite                                               = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "modIconFrame_UISprite", dicAll);
			this.modIcon_UISprite                                                    = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "modIcon_UISprite", dicAll);
			this.iconFrame_UISprite                                                  = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "iconFrame_UISprite", dicAll);
			this.Lock_Icon_UISprite                                                  = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "Lock_Icon_UISprite", dicAll);
			this.icon_UISprite                                                       = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "icon_UISprite", dicAll);
			this.iconFlashAnimation_UISprite                                         = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "iconFlashAnimation_UISprite", dicAll);
			this.equipButton_UISprite                                                = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "equipButton_UISprite", dicAll);
			this.upgradeBg_UISprite                                                  = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "upgradeBg_UISprite", dicAll);
			this.upgradeButton_UISprite                                              = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "upgradeButton_UISprite", dicAll);
			this.upgradeArrow_UISprite                                               = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "upgradeArrow_UISprite", dicAll);
			this.apIcon_UISprite                                                     = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "apIcon_UISprite", dicAll);
			this.cooldownIcon_UISprite                                               = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "cooldownIcon_UISprite", dicAll);
			this.maxLevelDiamondLeft_UISprite                                        = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "maxLevelDiamondLeft_UISprite", dicAll);
			this.maxLevelDiamondRight_UISprite                                       = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "maxLevelDiamondRight_UISprite", dicAll);
			this.CmpInventoryPanel_UIWidget                                          = InstaFinderUtils.SetField<UIWidget>(CMP_NAME, "CmpInventoryPanel_UIWidget", dicAll);
		}
		#endregion

		/// <summary>
		/// Resolves references only on the first use of an instance, but runs Initialize on every
		/// spawn, so a reused panel starts blank instead of showing the previous item.
		/// </summary>
		public static CmpInventoryPanel Spawn(Transform parent) {
			CmpInventoryPanel cmp = UIComponents.ObjFromPrefab<CmpInventoryPanel>(ref prefab, CMP_NAME, parent);

			if(!cmp.instafound) {
				cmp.Instafind();
			}

			cmp.Initialize();
			return cmp;
		}

		/// <summary>
		/// Default state: flash overlay hidden, max-level banner laid out but hidden, notification
		/// empty, requires section hidden, mod icon and no-tool text hidden.
		/// </summary>
		private void Initialize() {
			// Hooking the callback and then calling it directly hides the flash overlay now, and
			// hides it again after each flash finishes.
			iconFlashAnimation_TinyUIAnim.onAnimationFinished = OnFlashAnimationFinished;
			OnFlashAnimationFinished();

			maxLevelContainer_T.gameObject.SetActive(false);
			// The text must be set before printedSize is read, because the diamonds are placed
			// from the printed width of this text.
			maxLevelLabel_UILabel.text = LocalizationManager.GetText("ui_common_maxlevel");
			Vector2 maxLevelLabelSize = maxLevelLabel_UILabel.printedSize;
			// The left diamond gets a negative size and -3. With the label at x 0 and a printed
			// width of 80, it lands at 0 - 40 - 3 = -43, and the right diamond at 0 + 40 + 3 = 43.
			SetDiamondPosition(maxLevelDiamondLeft_UISprite,  maxLevelLabel_UILabel, -maxLevelLabelSize, -3);
			SetDiamondPosition(maxLevelDiamondRight_UISprite, maxLevelLabel_UILabel,  maxLevelLabelSize,  3);

			notificationLabel_UILabel.text = string.Empty;

			ShowRequiresSection(false, string.Empty, false);

			modIconContainer_T.gameObject.SetActive(false);
			noToolLabel_T.gameObject.SetActive(false);
		}

		/// <summary>
		/// Runs TinyCmp's teardown first, then hands the object to ObjectPooling under CMP_NAME.
		/// instafound and the found references are not cleared, which lets Spawn skip Instafind if
		/// this object is handed out again.
		/// </summary>
		public override void Destroy() {
			base.Destroy();
			ObjectPooling.Despawn(this, CMP_NAME);
		}
		
		/// <summary>
		/// Only x changes, so y and z keep the diamond's prefab position. x is the label's x plus
		/// half of size.x plus offset, so the signs of size and offset pick the side.
		/// </summary>
		private static void SetDiamondPosition(UISprite diamond, UILabel maxLevelLabel, Vector2 size, int offset) {
			Vector3 pos = diamond.transform.localPosition;
			pos.x = maxLevelLabel.transform.localPosition.x + size.x / 2 + offset;
			diamond.transform.localPosition = pos;
		}

		/// <summary>
		/// Plays the button-flash animation on the icon overlay; when it ends,
		/// OnFlashAnimationFinished hides the overlay object again.
		/// </summary>
		public void PlayUpgradeAnimation() {
			iconFlashAnimation_TinyUIAnim.PlayAnimation(UIAnimationType.ButtonFlash);
		}

		private void OnFlashAnimationFinished() { iconFlashAnimation_T.gameObject.SetActive(false); }

		/// <summary>
		/// Shows or hides both requires labels together and sets the item text. When
		/// meetsRequirements is false, the text is light grey with a transparent stroke; otherwise
		/// it is white with a dark stroke. Initialize and HideEverything call it with false and
		/// empty text.
		/// </summary>
		private void ShowRequiresSection(bool show, string requiresText, bool meetsRequirements) {
			requiresLabel_T    .gameObject.SetActive(show);
			requiresItemLabel_T.gameObject.SetActive(show);
			requiresItemLabel_UILabel .text       = requiresText;
			requiresItemLabel_TinyLabel.Color  = meetsRequirements ? UILabelColorType.White          : UILabelColorType.GreyLight;
			requiresItemLabel_TinyLabel.Stroke = meetsRequirements ? UILabelStrokeType.DarkGreyLight : UILabelStrokeType.DarkGreyTransparent;
		}
		
		/// <summary>
		/// Three outcomes. Equipped: Unequip label, red sprite, light red stroke, unequipCallback.
		/// Not equipped outside equip mode: Equip label, blue sprite, equipCallback. Not equipped
		/// in equip mode: Cancel label, red sprite, red stroke, cancelCallback. inEquipMode is
		/// ignored when isEquipped is true.
		/// </summary>
		public void UpdateEquipButton(bool isEquipped, bool inEquipMode, System.Action equipCallback, System.Action unequipCallback, System.Action cancelCallback) {
			equipButtonLabel_TinyLabel  .Token   = isEquipped ? "ui_common_unequip" : "ui_common_equip";
			equipButtonLabel_TinyLabel  .Stroke  = (isEquipped ? UILabelStrokeType.RedLight : UILabelStrokeType.DarkGreyTransparent);
			equipButton_UISprite.spriteName = isEquipped ? "button_small_red" : "button_small_blue";

			// Overrides the token, stroke and sprite set just above, so those ternaries only
			// decide the non-cancel cases.
			if(!isEquipped && inEquipMode) {
				equipButtonLabel_TinyLabel  .Stroke   = UILabelStrokeType.Red;
				equipButtonLabel_TinyLabel  .Token    = "ui_common_cancel";
				equipButton_UISprite.spriteName  = "button_small_red";
				equipButton_TinyButton  .clickCallback = cancelCallback;
			} else {
				equipButton_TinyButton.clickCallback = isEquipped ? unequipCallback : equipCallback;
			}

			// Always shows the button. Callers that must hide it, such as RefreshToolModContent,
			// do so after this call, and HideEverything has to run before this call, not after.
			equipButton_T.gameObject.SetActive(true);
		}

		/// <summary>
		/// Resets the controls that every content type shares: the buttons, max-level banner,
		/// requires section, notification and upgrade title. Name, description, icons, cooldown and
		/// AP are left alone, so each Set*Content sets those itself.
		/// </summary>
		private void HideEverything() {
			upgradeButton_T          .gameObject.SetActive(false);
			equipButton_T            .gameObject.SetActive(false);
			maxLevelContainer_T      .gameObject.SetActive(false);
			ShowRequiresSection(false, string.Empty, false);
			notificationLabel_TinyLabel.Token                                    = string.Empty;
			upgradeTitleLabel_T            .gameObject.SetActive(false);
		}

		/// <summary>
		/// baseCooldown only decides the colour; the label always shows the modified value. With
		/// base 10 and modified 8 it shows 8 in orange, and equal values show white. The cooldown
		/// icon is switched on every call.
		/// </summary>
		private void SetCooldownLabel(int baseCooldown, int modifiedCooldown) {
			bool modified = baseCooldown != modifiedCooldown;

			cooldownLabel_UILabel .text  = modifiedCooldown.ToString();
			cooldownLabel_TinyLabel.Color = (modified ? UILabelColorType.Orange : UILabelColorType.White);
			cooldownIcon_T         .gameObject.SetActive(true);
		}

		/// <summary>
		/// A null item counts as level 0 for both values, which shows level 0 in white. The
		/// ui_common_level text's {LEVEL} is replaced with the modified level, and orange marks a
		/// modified level that differs from the base.
		/// </summary>
		private void SetLevelLabel(IInventoryItem data, CharacterClassInst currentClass) {
			int baseLevel     = data != null ? data.GetBaseLevel(currentClass) : 0;
			int modifiedLevel = data != null ? data.GetModifiedLevel(currentClass) : 0;
			bool modified = modifiedLevel != baseLevel;

			levelLabel_UILabel .text  = LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", modifiedLevel.ToString());
			levelLabel_TinyLabel.Color = (modified ? UILabelColorType.Orange : UILabelColorType.White);
		}

		public void PopLevelText() {
			Coroutines.FlashNPopText(levelLabel_TinyLabel, 0.2f, 0.1f);
		}

		/// <summary>
		/// When canUpgrade is false, the button and title are hidden, and the button is also greyed
		/// and disabled, so it stays inert if something reactivates it. The arrow animation is
		/// started on every call, whichever value is passed.
		/// </summary>
		private void RefreshUpgradeButton(bool canUpgrade) {
			upgradeButton_T            			.gameObject.SetActive(canUpgrade);
			upgradeButton_UISprite    			.spriteName = canUpgrade ? "button_small_green" : "button_small_grey";
			upgradeButton_TinyButton			.EnableButton(canUpgrade);
			upgradeTitleLabel_T            		.gameObject.SetActive(canUpgrade);

			upgradeArrow_TinyUIAnim				.PlayAnimation(UIAnimationType.UpgradeArrow);
		}

		/// <summary>
		/// A null instance from the class lookup by def id sends the panel to the locked branch,
		/// which shows mystery text instead of real stats. The icon sprite and normal colour are
		/// set before the branch, and the locked branch then dims the colour.
		/// </summary>
		public void SetAbilityContent(AbilityInventoryItem ability, CharacterClassInst currentClass, bool inEquipMode, System.Action equipSelectedAbility, System.Action unequipSelectedAbility, System.Action cancelSelectedAbility) {
			AbilityDef abilityDef = ability.def;
			AbilityInst abilityInstance = currentClass.GetAbilityInstance(ability.def.id);

			icon_UISprite.spriteName = ability.GetIconSpriteName();
			icon_UISprite.color = Colors.NORMAL_COLOR;

			// Runs before the branch, so the locked path can set its own notification after the
			// notification has been cleared.
			HideEverything();
			
			// Shown only when the class has no instance; the lock icon is toggled to match in each
			// branch.
			abilityNotFound_T.gameObject.SetActive(abilityInstance == null);
			if(abilityInstance != null) {
				Lock_Icon_T.SetActive(false);
				bool isEquipped = ability.IsEquipped(currentClass);

				nameLabel_UILabel.text = abilityDef.LocalizedName;
				descLabel_UILabel.text = abilityDef.LocalizedDescription;

				// The AP cost is compared with the def's abilityPoints, and a difference turns the
				// label orange, the same rule used for cooldown and level.
				int modifiedApCost = BattleAbility.GetModifiedApCost(Game.player, ability.def, false);
				bool modified = modifiedApCost != ability.def.abilityPoints;
				apLabel_UILabel.text  = modifiedApCost.ToString();
				apLabel_TinyLabel.Color = (modified? UILabelColorType.Orange : UILabelColorType.White);

				SetCooldownLabel(abilityDef.cooldownSeconds, BattleAbility.GetModifiedCooldownTime(Game.player, abilityDef));

				SetLevelLabel(ability, currentClass);
				
				// Upgrade is offered only while the instance level is above 0 and below the
				// player's level. Level 3 with player level 5 shows it; level 5 or level 0 hides
				// it.
				RefreshUpgradeButton(abilityInstance.level > 0 && abilityInstance.level < Game.player.GetLevel());

				UpdateEquipButton(isEquipped, inEquipMode, equipSelectedAbility, unequipSelectedAbility, cancelSelectedAbility);
			} else {
				Lock_Icon_T.SetActive(true);

				// Mystery texts replace every stat, and colours reset to white so a previous
				// orange does not carry over. No equip button appears: HideEverything hid it and
				// UpdateEquipButton is not called in this branch.
				nameLabel_UILabel            .text  = LocalizationManager.GetText("ui_common_mystery");
				descLabel_TinyLabel .Token = "ability_desc_mystery";
				apLabel_UILabel      .text  = LocalizationManager.GetText("ui_number_mystery");
				apLabel_TinyLabel.Color        = UILabelColorType.White;
				cooldownLabel_UILabel.text  = LocalizationManager.GetText("ui_number_mystery");
				cooldownLabel_TinyLabel.Color = UILabelColorType.White;

				icon_UISprite.color  = Colors.BIGTIME_DISABLED_COLOR;

				notificationLabel_TinyLabel.Token = "ui_char_screen_ability_not_found";

				levelLabel_UILabel.text = string.Empty;

				RefreshUpgradeButton(false);
			}
		}

		/// <summary>
		/// Parameter order is cancel, equip, unequip, unlike UpdateEquipButton, which takes equip,
		/// unequip, cancel; the call at the end passes them in its order.
		/// </summary>
		public void SetToolContent(ToolInst tool, CharacterClassInst currentClass, bool inEquipMode, System.Action cancelSelectedTool, System.Action equipSelectedTool, System.Action unequipSelectedTool) {
			// A null tool empties name, description, cooldown and AP, hides the icon and upgrade
			// background, and shows the no-tool text instead.
			if(tool == null) {
				HideEverything();

				cooldownIcon_T    .gameObject.SetActive(false);
				cooldownLabel_UILabel.text              = string.Empty;
				apIcon_T          .gameObject.SetActive(false);
				apLabel_UILabel    .text              = string.Empty;
				nameLabel_UILabel  .text              = string.Empty;
				descLabel_UILabel  .text              = string.Empty;
				iconContainer_T            .gameObject.SetActive(false);
				upgradeBg_T                .gameObject.SetActive(false);
				noToolLabel_T              .gameObject.SetActive(true); 

			} else {
				// Clears the no-tool text that an earlier call with a null tool may have left
				// showing.
				noToolLabel_T.gameObject.SetActive(false);

				ToolDef toolDef = tool.ToolDef;

				nameLabel_UILabel.text = toolDef.LocalizedName;
				descLabel_UILabel.text = toolDef.LocalizedDescription;

				// Cooldown comes from the mod currently equipped on the tool, not from the tool
				// def; GetModifiedCooldownTime receives both defs.
				ToolModDef toolModDef = DefManager.GetToolModDef<ToolModDef>(tool.equippedModDefId);
				SetCooldownLabel(toolModDef.cooldown, BattleTool.GetModifiedCooldownTime(Game.player, toolDef, toolModDef));

				iconContainer_T      .gameObject.SetActive(true);
				upgradeBg_T          .gameObject.SetActive(true);
				icon_UISprite       .spriteName               = tool.GetIconSpriteName();
				SetLevelLabel(tool, currentClass);

				// No AP cost is shown for tools, so the AP icon and text are cleared.
				apIcon_T    .gameObject.SetActive(false);
				apLabel_UILabel.text              = string.Empty;

				// Runs after the labels above without affecting them, and before
				// UpdateEquipButton, which shows the equip button again.
				HideEverything();

				bool isEquipped = tool.IsEquipped(currentClass);

				// Same rule as for abilities: the level must be above 0 and below the player's
				// level.
				RefreshUpgradeButton(tool.level > 0 && tool.level < Game.player.GetLevel());

				UpdateEquipButton(isEquipped, inEquipMode, equipSelectedTool, unequipSelectedTool, cancelSelectedTool);
			}
		}

		/// <summary>
		/// Stores its arguments so that RefreshToolModContent can redraw and EquipToolMod can act
		/// later without the caller passing them again, then draws once.
		/// </summary>
		public void SetToolModContent(ToolInst equippedToolInst, ToolModDef toolModDef, CharacterClassInst currentClass) {
			_equippedToolInst = equippedToolInst;
			_toolModDef = toolModDef;
			_currentClass = currentClass;

			RefreshToolModContent();
		}

		/// <summary>
		/// Redraws entirely from the stored fields, so it can be called again after the equipped
		/// mod or mod counts change.
		/// </summary>
		public void RefreshToolModContent() {
			apIcon_T.gameObject.SetActive(false);
			apLabel_UILabel.text = string.Empty;
			HideEverything();
			
			// Swaps the normal icon for the mod icon container; a mod without items is drawn in
			// the disabled colour.
			iconContainer_T.gameObject.SetActive(false);
			
			modIconContainer_T.gameObject.SetActive(true);
			modIcon_UISprite.spriteName = _toolModDef.Icon;
			modIcon_UISprite.color = (_toolModDef.HasModItems() ? Colors.NORMAL_COLOR : Colors.DISABLED_COLOR);

			nameLabel_UILabel.text = _toolModDef.Name;
			// The {LEVEL} placeholder in the mod description is replaced with the whole localized
			// level phrase, built from the tool's modified level, not with the bare number.
			string desc = _toolModDef.Desc;
			string levelText = LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", _equippedToolInst.GetModifiedLevel(_currentClass).ToString());
			desc = desc.Replace("{LEVEL}", levelText);
			descLabel_UILabel.text = desc;

			// A mod counts as equipped when its id matches the tool's equippedModDefId. Both the
			// equip and unequip actions are EquipToolMod, which decides the direction itself, and
			// inEquipMode is false, so the null cancel action is never attached.
			bool isEquipped = _equippedToolInst.equippedModDefId == _toolModDef.id;
			UpdateEquipButton(isEquipped, false, EquipToolMod, EquipToolMod, null);

			// The button is hidden when the shown mod is the tool's default and is equipped, or
			// when the mod has no items.
			if ((_equippedToolInst.ToolDef.DefaultModDefId == _toolModDef.id && isEquipped) || !_toolModDef.HasModItems())
			{
				equipButton_T.gameObject.SetActive(false);
			}	

			ToolModInst inst = PlayerManager.GetToolModInst(_toolModDef.id);
			// Only counts of 2 or more are shown; for example, 3 shows x3. A count of 1, a count
			// of 0 or a null instance leaves the label empty.
			if (inst != null && inst.count > 0)
			{
				modQuantityLabel_UILabel.text = inst.count > 1 ? "x" + inst.count.ToString() : string.Empty;
			}
			else
			{
				modQuantityLabel_UILabel.text = string.Empty;
			}

			// The mod def is fetched again by id before its cooldown is read, and the tool's own
			// ToolDef supplies the tool side of the calculation.
			ToolModDef modDef = DefManager.GetToolModDef<ToolModDef>(_toolModDef.id);
			SetCooldownLabel(modDef.cooldown, BattleTool.GetModifiedCooldownTime(Game.player, _equippedToolInst.ToolDef, modDef));
		}
		
		/// <summary>
		/// Toggles the mod. If this panel's mod is the equipped one, it requests the tool's default
		/// mod; otherwise it requests this mod. With mod 7 shown and equipped and a default of 2,
		/// it requests 2. It does not redraw the panel itself, and InnerScreenChar.instance must
		/// exist.
		/// </summary>
		public void EquipToolMod() {
			// Both branches below overwrite this -1.
			int modDefId = -1;
			if (_equippedToolInst.equippedModDefId == _toolModDef.id)
			{
				modDefId = _equippedToolInst.ToolDef.DefaultModDefId;
			}
			else
			{
				modDefId = _toolModDef.id;
			}

			InnerScreenChar.instance.TryToEquipToolMod(modDefId);
		}
	}
}
