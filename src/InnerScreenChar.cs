/*
 * Runs the character screen's inventory and equipment view. Awake builds the equip slots once.
 * Each tab then gets its own paged grid of inventory slots, and clicks on inventory slots and
 * equip slots are routed to equip, unequip, open chests or show details. Shared state is the
 * selected tab (selectedInvSlotType), that tab's items (_currentItems), the flat slot list
 * (totalInvSlots) and the selection (_selectedInventorySlot); RefreshUI re-reads the player's
 * inventory and equipment and pushes both into slots, side panels and stats. Equip rules (locked
 * slots, legendary limits, shared potion cooldowns) show a speech bubble with arrows, and Tick
 * fades it out when its timer runs down. Two server calls are made: one opens an unlocked chest
 * and deletes it with an animation, and one buys a gear inventory row and then plays an unlock
 * flash through the static instance.
 */
namespace PRIDALIN.DQ2
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using PRIDALIN.DQ2.Utils;
    using UnityEngine;

    /// <summary>
    /// A single live screen is published in the static instance field by Awake. The static
    /// row-purchase code and CenterToPage reach the screen through that field rather than through a
    /// reference they were given.
    /// </summary>
    public class InnerScreenChar : UIInnerScreen
    {
        /// <summary>
        /// The serialized references below are filled by RunInstaFinder, which looks each one up by
        /// its field name. HideInInspector keeps them out of the inspector while Unity still saves
        /// them, so a prefab saved after running the finder needs no lookup at startup.
        /// </summary>
        [HideInInspector, SerializeField]
        public UnityEngine.BoxCollider2D IOARTab_Inv_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D IOARTab_Items_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D IOARTab_Abil_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D IOARTab_Tools_BoxCollider2D;
        [HideInInspector, SerializeField]
        public UnityEngine.BoxCollider2D IOARTab_Skills_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D ButtonTrash_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D ButtonDetails_BoxCollider2D;
        [SerializeField, HideInInspector]
        public UnityEngine.BoxCollider2D IOARPagesGrid_BoxCollider2D;
        [HideInInspector, SerializeField]
        public TinyButton IOARTab_Inv_TinyButton;
        [SerializeField, HideInInspector]
        public TinyButton IOARTab_Items_TinyButton;
        [HideInInspector, SerializeField]
        public TinyButton IOARTab_Abil_TinyButton;
        [SerializeField, HideInInspector]
        public TinyButton IOARTab_Tools_TinyButton;
        [HideInInspector, SerializeField]
        public TinyButton IOARTab_Skills_TinyButton;
        [SerializeField, HideInInspector]
        public TinyButton ButtonTrash_TinyButton;
        [SerializeField, HideInInspector]
        public TinyButton ButtonDetails_TinyButton;
        [SerializeField, HideInInspector]
        public TinyLabel Lbl_Recycle_TinyLabel;
        [HideInInspector, SerializeField]
        public TinyLabel Lbl_Details_TinyLabel;
        [SerializeField, HideInInspector]
        public TinyLabel IOARPageCount_TinyLabel;
        [SerializeField, HideInInspector]
        public TinyLabel RulePanel_Label_TinyLabel;
        [HideInInspector, SerializeField]
        public TinyUIAnim IOARNew_Inv_Icon_TinyUIAnim;
        [SerializeField, HideInInspector]
        public TinyUIAnim IOARNew_Items_Icon_TinyUIAnim;
        [SerializeField, HideInInspector]
        public TinyUIAnim IOARNew_Abil_Icon_TinyUIAnim;
        [SerializeField, HideInInspector]
        public TinyUIAnim IOARNew_Tools_Icon_TinyUIAnim;
        [HideInInspector, SerializeField]
        public TinyUIAnim IOARButton_Skills_Icon_TinyUIAnim;
        [SerializeField, HideInInspector]
        public TinyUIAnim IOARNew_Skills_Icon_TinyUIAnim;
        [HideInInspector, SerializeField]
        public TinyUIAnim ButtonBacking_TinyUIAnim;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform InnerScreenChar_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform HINFO_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform PaperBG_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Paper_spots_1_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Paper_spots_2_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Paper_detail_0_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Paper_detail_1_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform StatContainer_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARTabGrid_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARTab_Inv_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARButton_Inv_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARNew_Inv_Icon_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARTab_Items_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARButton_Items_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARNew_Items_Icon_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARTab_Abil_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARButton_Abil_Icon_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARNew_Abil_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARTab_Tools_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARButton_Tools_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARNew_Tools_Icon_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARTab_Skills_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARButton_Skills_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARNew_Skills_Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform GIARBar_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform GIARBackground_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform GIARGearGrid_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform GIARItemsGrid_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform GIARAbilGrid_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform GIARToolsGrid_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform ChestPanelContainer_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Divider_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARBar_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform ButtonTrash_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform Icon_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform Lbl_Recycle_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform ButtonDetails_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform ButtonBacking_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform Lbl_Details_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARBackground3Rows_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARBackground1Row_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARScroll_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARPagesGrid_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform IOARMiniSelectionGrid_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform IOARPageCount_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform AbilityPanelContainer_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform ToolPanelContainer_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform ToolModPanelContainer_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform RuleBubble_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform SpeechBubble_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform WeaponSpeechArrow_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform ArmorSpeechArrow_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform HelmetSpeechArrow_T;
        [HideInInspector, SerializeField]
        public UnityEngine.Transform AccessoryOneSpeechArrow_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform AccessoryTwoSpeechArrow_T;
        [SerializeField, HideInInspector]
        public UnityEngine.Transform RulePanel_Label_T;
        [HideInInspector, SerializeField]
        public UICenterOnChild IOARPagesGrid_UICenterOnChild;
        [HideInInspector, SerializeField]
        public UIDragScrollView IOARTab_Inv_UIDragScrollView;
        [SerializeField, HideInInspector]
        public UIDragScrollView IOARTab_Items_UIDragScrollView;
        [HideInInspector, SerializeField]
        public UIDragScrollView IOARTab_Abil_UIDragScrollView;
        [SerializeField, HideInInspector]
        public UIDragScrollView IOARTab_Tools_UIDragScrollView;
        [HideInInspector, SerializeField]
        public UIDragScrollView IOARTab_Skills_UIDragScrollView;
        [HideInInspector, SerializeField]
        public UIDragScrollView IOARPagesGrid_UIDragScrollView;
        [HideInInspector, SerializeField]
        public UIGrid IOARTabGrid_UIGrid;
        [HideInInspector, SerializeField]
        public UIGrid GIARGearGrid_UIGrid;
        [HideInInspector, SerializeField]
        public UIGrid GIARItemsGrid_UIGrid;
        [SerializeField, HideInInspector]
        public UIGrid GIARAbilGrid_UIGrid;
        [SerializeField, HideInInspector]
        public UIGrid GIARToolsGrid_UIGrid;
        [HideInInspector, SerializeField]
        public UIGrid IOARPagesGrid_UIGrid;
        [HideInInspector, SerializeField]
        public UIGrid IOARMiniSelectionGrid_UIGrid;
        [HideInInspector, SerializeField]
        public UILabel Lbl_Recycle_UILabel;
        [SerializeField, HideInInspector]
        public UILabel Lbl_Details_UILabel;
        [HideInInspector, SerializeField]
        public UILabel IOARPageCount_UILabel;
        [SerializeField, HideInInspector]
        public UILabel RulePanel_Label_UILabel;
        [SerializeField, HideInInspector]
        public UIPanel IOARScroll_UIPanel;
        [HideInInspector, SerializeField]
        public UIScrollView IOARScroll_UIScrollView;
        [SerializeField, HideInInspector]
        public UISprite PaperBG_UISprite;
        [SerializeField, HideInInspector]
        public UISprite Paper_spots_1_UISprite;
        [HideInInspector, SerializeField]
        public UISprite Paper_spots_2_UISprite;
        [HideInInspector, SerializeField]
        public UISprite Paper_detail_0_UISprite;
        [SerializeField, HideInInspector]
        public UISprite Paper_detail_1_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARTab_Inv_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARButton_Inv_Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARNew_Inv_Icon_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARTab_Items_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARButton_Items_Icon_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARNew_Items_Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARTab_Abil_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARButton_Abil_Icon_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARNew_Abil_Icon_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARTab_Tools_UISprite;
        [SerializeField, HideInInspector]
        public UISprite IOARButton_Tools_Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARNew_Tools_Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARTab_Skills_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARButton_Skills_Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARNew_Skills_Icon_UISprite;
        [SerializeField, HideInInspector]
        public UISprite GIARBackground_UISprite;
        [SerializeField, HideInInspector]
        public UISprite Divider_UISprite;
        [HideInInspector, SerializeField]
        public UISprite ButtonTrash_UISprite;
        [SerializeField, HideInInspector]
        public UISprite Icon_UISprite;
        [HideInInspector, SerializeField]
        public UISprite ButtonDetails_UISprite;
        [HideInInspector, SerializeField]
        public UISprite ButtonBacking_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARBackground3Rows_UISprite;
        [HideInInspector, SerializeField]
        public UISprite IOARBackground1Row_UISprite;
        [SerializeField, HideInInspector]
        public UISprite SpeechBubble_UISprite;
        [HideInInspector, SerializeField]
        public UISprite WeaponSpeechArrow_UISprite;
        [SerializeField, HideInInspector]
        public UISprite ArmorSpeechArrow_UISprite;
        [HideInInspector, SerializeField]
        public UISprite HelmetSpeechArrow_UISprite;
        [SerializeField, HideInInspector]
        public UISprite AccessoryOneSpeechArrow_UISprite;
        [HideInInspector, SerializeField]
        public UISprite AccessoryTwoSpeechArrow_UISprite;
        [SerializeField, HideInInspector]
        public UIWidget InnerScreenChar_UIWidget;
        [HideInInspector, SerializeField]
        public UIWidget ChestPanelContainer_UIWidget;
        [HideInInspector, SerializeField]
        public UIWidget AbilityPanelContainer_UIWidget;
        [SerializeField, HideInInspector]
        public UIWidget ToolPanelContainer_UIWidget;
        [SerializeField, HideInInspector]
        public UIWidget ToolModPanelContainer_UIWidget;
        /// <summary>
        /// Page stride used for row numbering and slot-to-page math even on tabs that show one row
        /// per page. For example, SetPages numbers the first row of page 2 as 2 × 3 + 0 = 6.
        /// </summary>
        public const int ROWS_PER_PAGE = 3;
        /// <summary>
        /// With three rows a page holds 3 × 5 = 15 slots; with one row it holds 5.
        /// </summary>
        public const int SLOTS_PER_ROW = 5;
        /// <summary>
        /// SetPages sizes the page-grid collider from these two values: width is pages × 170 and
        /// height is rows × 32, so 4 pages of 3 rows give 680 × 96.
        /// </summary>
        private const float ROW_COLLIDER_HEIGHT = 32f;
        private const float ROW_COLLIDER_WIDTH = 170f;
        /// <summary>
        /// Local y given to IOARScroll_T by ShowInvOfType: -75 when a tab shows one row, -42 when
        /// it shows three.
        /// </summary>
        private const float ONE_ROW_Y_POSITION = -75f;
        private const float THREE_ROW_Y_POSITION = -42f;
        /// <summary>
        /// In DoesBreakEquipRule, when every equipped legendary belongs to the new piece's set, the
        /// limit is enforced only once at least four legendaries are equipped.
        /// </summary>
        private const int MAX_LEGENDARY_SET_SIZE = 4;
        /// <summary>
        /// Rows per page for the current tab. ShowInvOfType sets it to 3 for Gear and Items and to
        /// 1 for Abilities and Tools. It drives page count, slot count, page background, collider
        /// height and the capacity in the page label.
        /// </summary>
        private int _numberOfInventoryRows = 3;
        [NonSerialized]
        public GameObject cmpPagePrefab;
        [NonSerialized]
        public GameObject cmpMiniSelectPrefab;
        /// <summary>
        /// Per-tab rebuild flag, set true for all four tabs in Awake. RefreshUI rebuilds the
        /// selected tab's pages when its flag or its argument is true, and then clears the flag.
        /// </summary>
        [NonSerialized]
        public Dictionary<InvSlotsType, bool> dirtyTabs = new Dictionary<InvSlotsType, bool>();
        /// <summary>
        /// Only weapon, armor, helmet and accessory slots. GetEquipSlot and the legendary count
        /// scan this list.
        /// </summary>
        private List<BaseEquipSlot> _gearEquipSlots;
        /// <summary>
        /// Every equip slot in creation order, the tool slot last. CreateAllEquipSlots uses each
        /// slot's position here as its sibling index.
        /// </summary>
        private List<BaseEquipSlot> _allEquipSlots;
        /// <summary>
        /// Equip slots grouped by type, each list in slot-index order. Awake pre-creates lists for
        /// type values 0–6, so the indexer used elsewhere finds a list for those types.
        /// </summary>
        private Dictionary<EquipSlotType, List<BaseEquipSlot>> _equipSlotsByType;
        /// <summary>
        /// The one tool equip slot, index 0. It also appears in _allEquipSlots and in the Tool list
        /// of _equipSlotsByType.
        /// </summary>
        public CmpToolEquipSlot toolEquipSlot;
        /// <summary>
        /// Pages of the visible tab, rebuilt by SetPages. Each page's index equals its position
        /// here and its sibling index, which OnCenterPage relies on.
        /// </summary>
        [NonSerialized]
        public List<CmpPage<CmpInventoryRow>> currentPages;
        /// <summary>
        /// One mini selection per page, in the same order as currentPages. OnCenterPage marks the
        /// one matching the centered page.
        /// </summary>
        [NonSerialized]
        public List<CmpMiniSelection> pageMiniSelections;
        /// <summary>
        /// Every slot component across all pages of the current tab, in page, row and slot order.
        /// The slot at position i shows _currentItems[i], so one index serves as both slot index
        /// and item index.
        /// </summary>
        [NonSerialized]
        public List<CmpInventorySlot> totalInvSlots;
        /// <summary>
        /// Index of the centered page. OnCenterPage updates it, OnEquipSlotSelected sets it, and
        /// ShowInvOfType clamps it to the new page count.
        /// </summary>
        [NonSerialized]
        public int currentPageIndex;
        /// <summary>
        /// The player's inventory for the selected tab as returned by PlayerManager. It is re-read
        /// on each tab change and in each RefreshUI.
        /// </summary>
        private List<IInventoryItem> _currentItems;
        /// <summary>
        /// The tab shown. RefreshUI briefly sets it to None so that ShowInvOfType, which ignores
        /// the tab already shown, rebuilds the same tab.
        /// </summary>
        private InvSlotsType selectedInvSlotType;
        /// <summary>
        /// The highlighted inventory slot, or null. Equip, unequip, delete, details, stats and side
        /// panels all act on its data.
        /// </summary>
        private CmpInventorySlot _selectedInventorySlot;
        /// <summary>
        /// Sprite names passed to SetNoDataBackgroundImage for empty equip slots. The ability, item
        /// and tool frames share one sprite name.
        /// </summary>
        public const string WEAPON_SLOT_FRAME = "slot_weapon";
        public const string ARMOR_SLOT_FRAME = "slot_armor";
        public const string HELMET_SLOT_FRAME = "slot_helmet";
        public const string ACCESSORY_SLOT_FRAME = "slot_relic";
        public const string ABILITY_SLOT_FRAME = "slot_inv";
        public const string ITEM_SLOT_FRAME = "slot_inv";
        public const string TOOL_SLOT_FRAME = "slot_inv";
        public const string LOCKED_SLOT_FRAME = "slot_inv_locked";
        public const string UNAVAILABLE_SLOT_FRAME = "slot_inv_capped";
        /// <summary>
        /// Equip slot grids in the order Gear, Items, Abilities, Tools. ShowEquipSlotsForType shows
        /// the grid whose position here equals the numeric InvSlotsType value, so this order must
        /// follow that enum.
        /// </summary>
        private List<GameObject> _equipSlotGroups;
        /// <summary>
        /// Five rule arrows in fixed order. DisplayRuleViolation places them over violating slots
        /// in this order and ignores any violating slots past the fifth.
        /// </summary>
        private List<UISprite> _ruleArrows;
        /// <summary>
        /// True while the player picks which occupied slot to replace. In this mode an equip slot
        /// click may overwrite a filled slot. Tick leaves the mode when a click lands outside the
        /// ability, item and accessory slots and the panel equip buttons.
        /// </summary>
        private bool _inEquipMode;
        /// <summary>
        /// Set in Awake. PlayInventoryRowUnlockCR refreshes through it, and CenterToPage checks
        /// whether it is active.
        /// </summary>
        public static InnerScreenChar instance;
        /// <summary>
        /// Character class being shown. It is read in Awake and again in each Init, and every equip
        /// and unequip call goes to it.
        /// </summary>
        private CharacterClassInst _currentClass;
        /// <summary>
        /// Spring strength so large that UICenterOnChild snaps to the target page at once.
        /// CenterToPageCR swaps it in, and OnCenterPage puts back the value saved in
        /// _currentSpringStrength.
        /// </summary>
        public const float INSTANT_SPRING_STRENGTH = 1E+08f;
        private float _currentSpringStrength;
        /// <summary>
        /// Seconds the rule bubble has left. DisplayRuleViolation sets it and Tick counts it down;
        /// when Game.DecrementTimer reports expiry, Tick fades the bubble out. FadeOutRuleViolation
        /// sets it to zero.
        /// </summary>
        private float _ruleViolationTimer;
        /// <summary>
        /// Bob tweens on the four tab icons, from y 10 to y 12, created in Awake and passed to
        /// UI.SetTabSelected when the tab changes.
        /// </summary>
        private TweenPosition _invIconTween;
        private TweenPosition _itemIconTween;
        private TweenPosition _abilIconTween;
        private TweenPosition _toolsIconTween;
        /// <summary>
        /// Side panels spawned in Awake. UpdatePanelsForInventoryItem shows at most one of the
        /// chest, ability and tool panels; ShowToolModPanel shows the mod panel.
        /// </summary>
        public CmpChestPanel chestPanel;
        public CmpInventoryPanel abilityPanel;
        public CmpInventoryPanel toolPanel;
        public CmpInventoryPanel toolModPanel;
        public CmpCharacterStats characterStats;
        /// <summary>
        /// True for the duration of DeleteInventoryItem. Tab switches, the skills tab, inventory
        /// and equip slot clicks, trash and details all do nothing while it is set.
        /// </summary>
        private bool _deletingItem;
        /// <summary>
        /// Only the first CenterToPageCR on this instance waits a frame before centering.
        /// </summary>
        private bool _waitedFirstFrameForCenter;
        /// <summary>
        /// One-shot listener: OnCenterPage invokes it and then clears it, so anything added fires
        /// on the next centering only.
        /// </summary>
        public Action onCenterCallback;
        /// <summary>
        /// Page list handed to PurchaseGearInventoryRow, kept as a reference to that same list
        /// object so the unlock coroutine can reach its rows when the server answers.
        /// </summary>
        private static List<CmpPage<CmpInventoryRow>> _pagesToRefresh;
        /// <summary>
        /// Lazily built by GetAllPanels from the three inventory panels; the chest panel is not in
        /// it.
        /// </summary>
        private CmpInventoryPanel[] _allPanels;
        /// <summary>
        /// Set by RunInstaFinder; when saved as true, Awake skips the name lookup.
        /// </summary>
        [SerializeField]
        public bool isInstaFound;

        // Methods
        private void Awake()
        {
            // Falls back to the name lookup at runtime and logs it, so every reference Awake uses
            // next is filled in either way.
            if (!this.isInstaFound)
            {
                UnityEngine.Debug.Log("InnerScreenChar wasn't insta found. Running now");
                this.RunInstaFinder();
            }
            // The swipe distance needed to move to the next page comes from the shared UI
            // settings.
            this.IOARPagesGrid_UICenterOnChild.nextPageThreshold = UI.CurrentSettings.nextPageThreshold;
            // Published before any other setup. Any code that reads InnerScreenChar.instance after
            // this point gets this screen.
            instance = this;
            this._allEquipSlots = new List<BaseEquipSlot>();
            this._gearEquipSlots = new List<BaseEquipSlot>();
            this._equipSlotsByType = new Dictionary<EquipSlotType, List<BaseEquipSlot>>(new EquipSlotTypeComparer());
            // Adds an empty list for each EquipSlotType value from 0 to 6. CreateAllEquipSlots and
            // OnEquipSlotSelected index the dictionary directly and would throw for a type without
            // a list.
            int index = 0;
            while (index < 7)
            {
                this._equipSlotsByType.Add((EquipSlotType)index, new List<BaseEquipSlot>());
                index++;
            }
            // Empty containers that SetPages fills when the first tab is shown.
            this.pageMiniSelections = new List<CmpMiniSelection>();
            this.currentPages = new List<CmpPage<CmpInventoryRow>>();
            this.totalInvSlots = new List<CmpInventorySlot>();
            this._equipSlotGroups = new List<GameObject>();
            // Gear, Items, Abilities, Tools: this order is what ShowEquipSlotsForType compares
            // against the tab's numeric value.
            this._equipSlotGroups.Add(this.GIARGearGrid_UIGrid.gameObject);
            this._equipSlotGroups.Add(this.GIARItemsGrid_UIGrid.gameObject);
            this._equipSlotGroups.Add(this.GIARAbilGrid_UIGrid.gameObject);
            this._equipSlotGroups.Add(this.GIARToolsGrid_UIGrid.gameObject);
            // The arrow order here is the order DisplayRuleViolation assigns arrows to violating
            // slots.
            this._ruleArrows = new List<UISprite>();
            this._ruleArrows.Add(this.WeaponSpeechArrow_UISprite);
            this._ruleArrows.Add(this.ArmorSpeechArrow_UISprite);
            this._ruleArrows.Add(this.HelmetSpeechArrow_UISprite);
            this._ruleArrows.Add(this.AccessoryOneSpeechArrow_UISprite);
            this._ruleArrows.Add(this.AccessoryTwoSpeechArrow_UISprite);
            // Page centering reports back to OnCenterPage, which updates the page index and mini
            // selections and restores the spring strength.
            this.IOARPagesGrid_UICenterOnChild.onCenter = new UICenterOnChild.OnCenterCallback(this.OnCenterPage);
            this.ButtonTrash_TinyButton.clickCallback = new Action(this.TryToDeleteSelectedInventoryItem);
            this.ButtonDetails_TinyButton.clickCallback = new Action(this.ShowDetailsPopup);
            // Each tab button passes resetSelection true, so switching tabs selects the first
            // filled slot of the new tab. ShowInvOfType itself ignores the click during a
            // deletion.
            this.IOARTab_Inv_TinyButton.Subscribe(delegate
            {
                this.ShowInvOfType(InvSlotsType.Gear, true);
            }, SoundFXType.UiTabSwitch);
            this.IOARTab_Tools_TinyButton.Subscribe(delegate
            {
                this.ShowInvOfType(InvSlotsType.Tools, true);
            }, SoundFXType.UiTabSwitch);
            this.IOARTab_Abil_TinyButton.Subscribe(delegate
            {
                this.ShowInvOfType(InvSlotsType.Abilities, true);
            }, SoundFXType.UiTabSwitch);
            this.IOARTab_Items_TinyButton.Subscribe(delegate
            {
                this.ShowInvOfType(InvSlotsType.Items, true);
            }, SoundFXType.UiTabSwitch);
            // The skills tab leaves the screen, so it carries its own check of the deletion flag.
            this.IOARTab_Skills_TinyButton.Subscribe(delegate
            {
                if (!this._deletingItem)
                {
                    ScreenGame.ShowSkills();
                }
            }, SoundFXType.UiTabSwitch);
            // Every tab starts dirty, so the first RefreshUI showing a tab rebuilds its pages from
            // the current inventory.
            this.dirtyTabs.Add(InvSlotsType.Gear, true);
            this.dirtyTabs.Add(InvSlotsType.Tools, true);
            this.dirtyTabs.Add(InvSlotsType.Abilities, true);
            this.dirtyTabs.Add(InvSlotsType.Items, true);
            // The ability and tool panels get their equip and upgrade handlers here.
            // UpdateAbilityPanel and UpdateToolPanel pass the handlers again on each update.
            this.abilityPanel = CmpInventoryPanel.Spawn(this.AbilityPanelContainer_UIWidget.transform);
            this.abilityPanel.equipButton_TinyButton.clickCallback = new Action(this.EquipSelectedAbility);
            this.abilityPanel.upgradeButton_TinyButton.clickCallback = new Action(this.UpgradeSelectedAbility);
            // A left pivot lines the page grid up from its left edge, so page i sits i page-widths
            // to the right.
            this.IOARPagesGrid_UIGrid.pivot = UIWidget.Pivot.Left;
            this.toolPanel = CmpInventoryPanel.Spawn(this.ToolPanelContainer_T);
            this.toolPanel.equipButton_TinyButton.clickCallback = new Action(this.EquipSelectedTool);
            this.toolPanel.upgradeButton_TinyButton.clickCallback = new Action(this.UpgradeSelectedTool);
            // The tool mod and chest panels are spawned with no buttons wired here.
            this.toolModPanel = CmpInventoryPanel.Spawn(this.ToolModPanelContainer_UIWidget.transform);
            this.chestPanel = CmpChestPanel.Spawn(this.ChestPanelContainer_UIWidget.transform);
            // The tab icons bob between y 10 and y 12 along the shared curve used for player stat
            // arrows.
            Vector3 from = new Vector3(0f, 10f);
            Vector3 to = new Vector3(0f, 12f);
            AnimationCurve speed = Game.Def.curves.playerStatArrow;
            UI.AddTweenFromTo(this.IOARButton_Inv_Icon_UISprite.gameObject, from, to, speed, out this._invIconTween);
            UI.AddTweenFromTo(this.IOARButton_Items_Icon_UISprite.gameObject, from, to, speed, out this._itemIconTween);
            UI.AddTweenFromTo(this.IOARButton_Abil_Icon_UISprite.gameObject, from, to, speed, out this._abilIconTween);
            UI.AddTweenFromTo(this.IOARButton_Tools_Icon_UISprite.gameObject, from, to, speed, out this._toolsIconTween);
            // The "new" badges start hidden; CheckForNewNotifications turns them on.
            this.IOARNew_Inv_Icon_TinyUIAnim.gameObject.SetActive(false);
            this.IOARNew_Items_Icon_TinyUIAnim.gameObject.SetActive(false);
            this.IOARNew_Abil_Icon_TinyUIAnim.gameObject.SetActive(false);
            this.IOARNew_Tools_Icon_TinyUIAnim.gameObject.SetActive(false);
            // Both page backgrounds stay hidden; SetPages passes one of them to each page through
            // SetBackground.
            this.IOARBackground1Row_UISprite.gameObject.SetActive(false);
            this.IOARBackground3Rows_UISprite.gameObject.SetActive(false);
            // Read here so the stats and equip slots built below have a class; Init reads it again
            // each time the screen opens.
            this._currentClass = PlayerManager.CurrentClassInst;
            this.characterStats = CmpCharacterStats.Spawn(this.StatContainer_T, true, true);
            // Runs after the slot lists and the by-type dictionary exist, since it fills both.
            this.CreateAllEquipSlots();
            // A zero-second fade that acts only if the bubble is active in the loaded hierarchy.
            this.HideRuleViolationDisplay(0f);
        }

        /// <summary>
        /// Also runnable from the component's context menu in the editor, which bakes the
        /// references into the scene or prefab. DicAll gathers the object's components into a
        /// dictionary keyed by name, and each field below is read from it by its own field name.
        /// </summary>
        [ContextMenu("RunInstaFinder")]
        public void RunInstaFinder()
        {
            Dictionary<string, Component> dictionary;
            InstaFinderUtils.DicAll(base.gameObject, out dictionary);
            this.IOARTab_Inv_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARTab_Inv_BoxCollider2D", dictionary);
            this.IOARTab_Items_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARTab_Items_BoxCollider2D", dictionary);
            this.IOARTab_Abil_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARTab_Abil_BoxCollider2D", dictionary);
            this.IOARTab_Tools_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARTab_Tools_BoxCollider2D", dictionary);
            this.IOARTab_Skills_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARTab_Skills_BoxCollider2D", dictionary);
            this.ButtonTrash_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "ButtonTrash_BoxCollider2D", dictionary);
            this.ButtonDetails_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "ButtonDetails_BoxCollider2D", dictionary);
            this.IOARPagesGrid_BoxCollider2D = InstaFinderUtils.SetField<UnityEngine.BoxCollider2D>("InnerScreenChar", "IOARPagesGrid_BoxCollider2D", dictionary);
            this.IOARTab_Inv_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "IOARTab_Inv_TinyButton", dictionary);
            this.IOARTab_Items_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "IOARTab_Items_TinyButton", dictionary);
            this.IOARTab_Abil_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "IOARTab_Abil_TinyButton", dictionary);
            this.IOARTab_Tools_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "IOARTab_Tools_TinyButton", dictionary);
            this.IOARTab_Skills_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "IOARTab_Skills_TinyButton", dictionary);
            this.ButtonTrash_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "ButtonTrash_TinyButton", dictionary);
            this.ButtonDetails_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenChar", "ButtonDetails_TinyButton", dictionary);
            this.Lbl_Recycle_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenChar", "Lbl_Recycle_TinyLabel", dictionary);
            this.Lbl_Details_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenChar", "Lbl_Details_TinyLabel", dictionary);
            this.IOARPageCount_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenChar", "IOARPageCount_TinyLabel", dictionary);
            this.RulePanel_Label_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenChar", "RulePanel_Label_TinyLabel", dictionary);
            this.IOARNew_Inv_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARNew_Inv_Icon_TinyUIAnim", dictionary);
            this.IOARNew_Items_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARNew_Items_Icon_TinyUIAnim", dictionary);
            this.IOARNew_Abil_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARNew_Abil_Icon_TinyUIAnim", dictionary);
            this.IOARNew_Tools_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARNew_Tools_Icon_TinyUIAnim", dictionary);
            this.IOARButton_Skills_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARButton_Skills_Icon_TinyUIAnim", dictionary);
            this.IOARNew_Skills_Icon_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "IOARNew_Skills_Icon_TinyUIAnim", dictionary);
            this.ButtonBacking_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>("InnerScreenChar", "ButtonBacking_TinyUIAnim", dictionary);
            this.InnerScreenChar_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "InnerScreenChar_T", dictionary);
            this.HINFO_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "HINFO_T", dictionary);
            this.PaperBG_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "PaperBG_T", dictionary);
            this.Paper_spots_1_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Paper_spots_1_T", dictionary);
            this.Paper_spots_2_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Paper_spots_2_T", dictionary);
            this.Paper_detail_0_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Paper_detail_0_T", dictionary);
            this.Paper_detail_1_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Paper_detail_1_T", dictionary);
            this.StatContainer_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "StatContainer_T", dictionary);
            this.IOARTabGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTabGrid_T", dictionary);
            this.IOARTab_Inv_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTab_Inv_T", dictionary);
            this.IOARButton_Inv_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARButton_Inv_Icon_T", dictionary);
            this.IOARNew_Inv_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARNew_Inv_Icon_T", dictionary);
            this.IOARTab_Items_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTab_Items_T", dictionary);
            this.IOARButton_Items_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARButton_Items_Icon_T", dictionary);
            this.IOARNew_Items_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARNew_Items_Icon_T", dictionary);
            this.IOARTab_Abil_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTab_Abil_T", dictionary);
            this.IOARButton_Abil_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARButton_Abil_Icon_T", dictionary);
            this.IOARNew_Abil_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARNew_Abil_Icon_T", dictionary);
            this.IOARTab_Tools_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTab_Tools_T", dictionary);
            this.IOARButton_Tools_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARButton_Tools_Icon_T", dictionary);
            this.IOARNew_Tools_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARNew_Tools_Icon_T", dictionary);
            this.IOARTab_Skills_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARTab_Skills_T", dictionary);
            this.IOARButton_Skills_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARButton_Skills_Icon_T", dictionary);
            this.IOARNew_Skills_Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARNew_Skills_Icon_T", dictionary);
            this.GIARBar_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARBar_T", dictionary);
            this.GIARBackground_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARBackground_T", dictionary);
            this.GIARGearGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARGearGrid_T", dictionary);
            this.GIARItemsGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARItemsGrid_T", dictionary);
            this.GIARAbilGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARAbilGrid_T", dictionary);
            this.GIARToolsGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "GIARToolsGrid_T", dictionary);
            this.ChestPanelContainer_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ChestPanelContainer_T", dictionary);
            this.Divider_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Divider_T", dictionary);
            this.IOARBar_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARBar_T", dictionary);
            this.ButtonTrash_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ButtonTrash_T", dictionary);
            this.Icon_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Icon_T", dictionary);
            this.Lbl_Recycle_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Lbl_Recycle_T", dictionary);
            this.ButtonDetails_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ButtonDetails_T", dictionary);
            this.ButtonBacking_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ButtonBacking_T", dictionary);
            this.Lbl_Details_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "Lbl_Details_T", dictionary);
            this.IOARBackground3Rows_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARBackground3Rows_T", dictionary);
            this.IOARBackground1Row_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARBackground1Row_T", dictionary);
            this.IOARScroll_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARScroll_T", dictionary);
            this.IOARPagesGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARPagesGrid_T", dictionary);
            this.IOARMiniSelectionGrid_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARMiniSelectionGrid_T", dictionary);
            this.IOARPageCount_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "IOARPageCount_T", dictionary);
            this.AbilityPanelContainer_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "AbilityPanelContainer_T", dictionary);
            this.ToolPanelContainer_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ToolPanelContainer_T", dictionary);
            this.ToolModPanelContainer_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ToolModPanelContainer_T", dictionary);
            this.RuleBubble_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "RuleBubble_T", dictionary);
            this.SpeechBubble_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "SpeechBubble_T", dictionary);
            this.WeaponSpeechArrow_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "WeaponSpeechArrow_T", dictionary);
            this.ArmorSpeechArrow_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "ArmorSpeechArrow_T", dictionary);
            this.HelmetSpeechArrow_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "HelmetSpeechArrow_T", dictionary);
            this.AccessoryOneSpeechArrow_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "AccessoryOneSpeechArrow_T", dictionary);
            this.AccessoryTwoSpeechArrow_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "AccessoryTwoSpeechArrow_T", dictionary);
            this.RulePanel_Label_T = InstaFinderUtils.SetField<UnityEngine.Transform>("InnerScreenChar", "RulePanel_Label_T", dictionary);
            this.IOARPagesGrid_UICenterOnChild = InstaFinderUtils.SetField<UICenterOnChild>("InnerScreenChar", "IOARPagesGrid_UICenterOnChild", dictionary);
            this.IOARTab_Inv_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARTab_Inv_UIDragScrollView", dictionary);
            this.IOARTab_Items_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARTab_Items_UIDragScrollView", dictionary);
            this.IOARTab_Abil_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARTab_Abil_UIDragScrollView", dictionary);
            this.IOARTab_Tools_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARTab_Tools_UIDragScrollView", dictionary);
            this.IOARTab_Skills_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARTab_Skills_UIDragScrollView", dictionary);
            this.IOARPagesGrid_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenChar", "IOARPagesGrid_UIDragScrollView", dictionary);
            this.IOARTabGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "IOARTabGrid_UIGrid", dictionary);
            this.GIARGearGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "GIARGearGrid_UIGrid", dictionary);
            this.GIARItemsGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "GIARItemsGrid_UIGrid", dictionary);
            this.GIARAbilGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "GIARAbilGrid_UIGrid", dictionary);
            this.GIARToolsGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "GIARToolsGrid_UIGrid", dictionary);
            this.IOARPagesGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "IOARPagesGrid_UIGrid", dictionary);
            this.IOARMiniSelectionGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenChar", "IOARMiniSelectionGrid_UIGrid", dictionary);
            this.Lbl_Recycle_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenChar", "Lbl_Recycle_UILabel", dictionary);
            this.Lbl_Details_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenChar", "Lbl_Details_UILabel", dictionary);
            this.IOARPageCount_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenChar", "IOARPageCount_UILabel", dictionary);
            this.RulePanel_Label_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenChar", "RulePanel_Label_UILabel", dictionary);
            this.IOARScroll_UIPanel = InstaFinderUtils.SetField<UIPanel>("InnerScreenChar", "IOARScroll_UIPanel", dictionary);
            this.IOARScroll_UIScrollView = InstaFinderUtils.SetField<UIScrollView>("InnerScreenChar", "IOARScroll_UIScrollView", dictionary);
            this.PaperBG_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "PaperBG_UISprite", dictionary);
            this.Paper_spots_1_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Paper_spots_1_UISprite", dictionary);
            this.Paper_spots_2_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Paper_spots_2_UISprite", dictionary);
            this.Paper_detail_0_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Paper_detail_0_UISprite", dictionary);
            this.Paper_detail_1_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Paper_detail_1_UISprite", dictionary);
            this.IOARTab_Inv_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARTab_Inv_UISprite", dictionary);
            this.IOARButton_Inv_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARButton_Inv_Icon_UISprite", dictionary);
            this.IOARNew_Inv_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARNew_Inv_Icon_UISprite", dictionary);
            this.IOARTab_Items_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARTab_Items_UISprite", dictionary);
            this.IOARButton_Items_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARButton_Items_Icon_UISprite", dictionary);
            this.IOARNew_Items_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARNew_Items_Icon_UISprite", dictionary);
            this.IOARTab_Abil_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARTab_Abil_UISprite", dictionary);
            this.IOARButton_Abil_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARButton_Abil_Icon_UISprite", dictionary);
            this.IOARNew_Abil_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARNew_Abil_Icon_UISprite", dictionary);
            this.IOARTab_Tools_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARTab_Tools_UISprite", dictionary);
            this.IOARButton_Tools_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARButton_Tools_Icon_UISprite", dictionary);
            this.IOARNew_Tools_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARNew_Tools_Icon_UISprite", dictionary);
            this.IOARTab_Skills_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARTab_Skills_UISprite", dictionary);
            this.IOARButton_Skills_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARButton_Skills_Icon_UISprite", dictionary);
            this.IOARNew_Skills_Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARNew_Skills_Icon_UISprite", dictionary);
            this.GIARBackground_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "GIARBackground_UISprite", dictionary);
            this.Divider_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Divider_UISprite", dictionary);
            this.ButtonTrash_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "ButtonTrash_UISprite", dictionary);
            this.Icon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "Icon_UISprite", dictionary);
            this.ButtonDetails_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "ButtonDetails_UISprite", dictionary);
            this.ButtonBacking_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "ButtonBacking_UISprite", dictionary);
            this.IOARBackground3Rows_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARBackground3Rows_UISprite", dictionary);
            this.IOARBackground1Row_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "IOARBackground1Row_UISprite", dictionary);
            this.SpeechBubble_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "SpeechBubble_UISprite", dictionary);
            this.WeaponSpeechArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "WeaponSpeechArrow_UISprite", dictionary);
            this.ArmorSpeechArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "ArmorSpeechArrow_UISprite", dictionary);
            this.HelmetSpeechArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "HelmetSpeechArrow_UISprite", dictionary);
            this.AccessoryOneSpeechArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "AccessoryOneSpeechArrow_UISprite", dictionary);
            this.AccessoryTwoSpeechArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenChar", "AccessoryTwoSpeechArrow_UISprite", dictionary);
            this.InnerScreenChar_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenChar", "InnerScreenChar_UIWidget", dictionary);
            this.ChestPanelContainer_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenChar", "ChestPanelContainer_UIWidget", dictionary);
            this.AbilityPanelContainer_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenChar", "AbilityPanelContainer_UIWidget", dictionary);
            this.ToolPanelContainer_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenChar", "ToolPanelContainer_UIWidget", dictionary);
            this.ToolModPanelContainer_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenChar", "ToolModPanelContainer_UIWidget", dictionary);
            // Marks the references as found, so a saved object skips the lookup in Awake.
            this.isInstaFound = true;
        }

        /// <summary>
        /// Reruns RefreshUI without forcing a rebuild, so labels and panels pick up the new
        /// language.
        /// </summary>
        public override void LocalizationChanged(LocalizedLanguage newLanguage)
        {
            base.LocalizationChanged(newLanguage);
            this.RefreshUI(false);
        }

        /// <summary>
        /// Called each time the screen opens. It re-reads the class, shows the player model, opens
        /// Gear on the first opening of the session, checks the skill tree, and then refreshes,
        /// rebuilding the current tab if it is marked dirty.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Re-read on every opening, so a class changed elsewhere is picked up before any slot
            // or stat is filled.
            this._currentClass = PlayerManager.CurrentClassInst;
            Game.ToggleDisplayPlayer(true);
            // With no skill points to spend, the skills tab icon's animation is stopped.
            if (this._currentClass.skillPoints <= 0)
            {
                this.IOARButton_Skills_Icon_TinyUIAnim.Stop();
            }
            // Starts from an empty list. ShowInvOfType or RefreshUI below fills it with the real
            // inventory for the tab.
            this._currentItems = new List<IInventoryItem>();
            // The flag is static, so only the first Init in the process forces the Gear tab; later
            // openings keep whichever tab was last shown.
            if (!_defaultedToGear)
            {
                _defaultedToGear = true;
                this.ShowInvOfType(InvSlotsType.Gear, true);
            }
            // Loads the display data of the current class into the player model and plays its
            // front idle pose.
            PlayerManager.SetDisplayDataFromClass(PlayerManager.CurrentCharacterClass);
            Game.displayPlayer.SetDisplayData(PlayerManager.displayData, "FrontIdle", 1f, false, true);
            // If the class's skills fail validation, the class is flagged and a popup sends the
            // player to the skills screen when confirmed.
            if (!this.ValidatePlayerClassSkills())
            {
                this._currentClass.invalidSkillsFlag = true;
                UI.ShowConfirmation(new OkRequest
                {
                    title = LocalizationManager.GetText("ui_skill_error_reset_title"),
                    body = LocalizationManager.GetText("ui_skill_error_reset_body"),
                    confirmCallBack = new Action(ScreenGame.ShowSkills)
                });
            }
            // Reads the selected tab's flag, which stays false when the tab has no entry, for
            // example None, and passes it on as the rebuild request.
            bool isDirty = false;
            this.dirtyTabs.TryGetValue(this.selectedInvSlotType, out isDirty);
            this.RefreshUI(isDirty);
            this.initialized = true;
        }

        /// <summary>
        /// Slots are created in the order weapon, armor, helmet, accessory, item, ability, then
        /// tool. That order becomes their order in _allEquipSlots, their sibling index and their
        /// order within each type's list.
        /// </summary>
        private void CreateAllEquipSlots()
        {
            this.CreateEquipSlots(this.GIARGearGrid_UIGrid.transform, EquipSlotType.Weapon, WEAPON_SLOT_FRAME);
            this.CreateEquipSlots(this.GIARGearGrid_UIGrid.transform, EquipSlotType.Armor, ARMOR_SLOT_FRAME);
            this.CreateEquipSlots(this.GIARGearGrid_UIGrid.transform, EquipSlotType.Helmet, HELMET_SLOT_FRAME);
            this.CreateEquipSlots(this.GIARGearGrid_UIGrid.transform, EquipSlotType.Accessory, ACCESSORY_SLOT_FRAME);
            this.CreateEquipSlots(this.GIARItemsGrid_UIGrid.transform, EquipSlotType.Item, ITEM_SLOT_FRAME);
            this.CreateEquipSlots(this.GIARAbilGrid_UIGrid.transform, EquipSlotType.Ability, ABILITY_SLOT_FRAME);
            // The tool slot is a different component with a single slot, so it is spawned here
            // directly instead of through CreateEquipSlots.
            this.toolEquipSlot = CmpToolEquipSlot.Spawn(this.GIARToolsGrid_UIGrid.transform);
            this.toolEquipSlot.SetEquipSlotType(EquipSlotType.Tool, 0);
            this._allEquipSlots.Add(this.toolEquipSlot);
            // Registers each slot under its type and routes its clicks to OnEquipSlotSelected with
            // no click sound; equipping plays its own sound.
            for (int i = 0; i < this._allEquipSlots.Count; i++)
            {
                BaseEquipSlot equipSlot = this._allEquipSlots[i];
                equipSlot.transform.SetSiblingIndex(i);
                this._equipSlotsByType[equipSlot.slotType].Add(equipSlot);
                equipSlot.SetClickCallback(new Action<BaseEquipSlot>(this.OnEquipSlotSelected), SoundFXType.None);
            }
            // Activates and lays out all four grids. ShowInvOfType later leaves only the current
            // tab's grid active.
            this.GIARGearGrid_UIGrid.gameObject.SetActive(true);
            this.GIARItemsGrid_UIGrid.gameObject.SetActive(true);
            this.GIARAbilGrid_UIGrid.gameObject.SetActive(true);
            this.GIARToolsGrid_UIGrid.gameObject.SetActive(true);
            this.GIARGearGrid_UIGrid.Reposition();
            this.GIARItemsGrid_UIGrid.Reposition();
            this.GIARAbilGrid_UIGrid.Reposition();
            this.GIARToolsGrid_UIGrid.Reposition();
        }

        /// <summary>
        /// Spawns the maximum number of slots for the type, numbered from 0, each with an
        /// empty-slot frame. Only gear types also go into _gearEquipSlots.
        /// </summary>
        private void CreateEquipSlots(Transform parent, EquipSlotType slotType, string frameName)
        {
            // The count comes from EquipSlot and is fixed for the screen's life; locking and
            // unlocking only change slot state, not how many slots exist.
            int maxSlotCount = EquipSlot.GetMaxEquipSlotCountForType(slotType);
            for (int i = 0; i < maxSlotCount; i++)
            {
                CmpEquipSlot equipSlot = CmpEquipSlot.Spawn(parent);
                equipSlot.SetEquipSlotType(slotType, i);
                equipSlot.SetNoDataBackgroundImage(frameName);
                this._allEquipSlots.Add(equipSlot);
                if (slotType == EquipSlotType.Helmet || slotType == EquipSlotType.Armor || slotType == EquipSlotType.Weapon || slotType == EquipSlotType.Accessory)
                {
                    this._gearEquipSlots.Add(equipSlot);
                }
            }
        }

        /// <summary>
        /// Returns false when no slot matches the gear type, so a missing slot is never reported as
        /// empty.
        /// </summary>
        public bool IsEquipSlotEmpty(GearType gearType)
        {
            BaseEquipSlot equipSlot = this.GetEquipSlot(gearType);
            return equipSlot != null && equipSlot.IsEmpty;
        }

        /// <summary>
        /// Returns the first gear slot of the matching type, or null for a gear type not listed.
        /// For accessories this is always the first accessory slot, never the second.
        /// </summary>
        public BaseEquipSlot GetEquipSlot(GearType gearType)
        {
            BaseEquipSlot matchingSlot = null;
            for (int i = 0; i < this._gearEquipSlots.Count; i++)
            {
                BaseEquipSlot slot = this._gearEquipSlots[i];
                if ((gearType == GearType.Weapon && slot.slotType == EquipSlotType.Weapon) || (gearType == GearType.Armor && slot.slotType == EquipSlotType.Armor) || (gearType == GearType.Helmet && slot.slotType == EquipSlotType.Helmet) || (gearType == GearType.Accessory && slot.slotType == EquipSlotType.Accessory))
                {
                    matchingSlot = slot;
                    break;
                }
            }
            return matchingSlot;
        }

        /// <summary>
        /// Gear goes to the recycle popup and forces a rebuild when that popup calls back.
        /// Non-quest items go to the delete popup. Chests, quest items and other kinds do nothing.
        /// </summary>
        private void TryToDeleteSelectedInventoryItem()
        {
            if (!this._deletingItem && (this._selectedInventorySlot != null))
            {
                GearInstance gear = this._selectedInventorySlot.data as GearInstance;
                if (gear != null)
                {
                    UI.ShowRecycleGearPopup(gear, delegate
                    {
                        this.RefreshUI(true);
                    });
                }
                else
                {
                    ItemInst item = this._selectedInventorySlot.data as ItemInst;
                    if ((item != null) && (item.Def.type != ItemType.Quest))
                    {
                        PopupItemDetails.ShowDeleteItemPopup(item, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the popup by the selected item's type: gear, then item, then chest. Any other
        /// kind of data shows nothing.
        /// </summary>
        public void ShowDetailsPopup()
        {
            if (!this._deletingItem && (this._selectedInventorySlot != null))
            {
                GearInstance gear = this._selectedInventorySlot.data as GearInstance;
                if (gear != null)
                {
                    UI.ShowGearDetailsPopup(gear, this._currentClass, true);
                }
                else
                {
                    ItemInst item = this._selectedInventorySlot.data as ItemInst;
                    if (item != null)
                    {
                        // Quest items can be viewed but their popup is opened without a delete
                        // option.
                        bool canDelete = item.Def.type != ItemType.Quest;
                        UI.ShowItemDetailsPopup(this._currentClass, item, canDelete, true, null, string.Empty, CurrencyType.None, string.Empty);
                    }
                    else
                    {
                        ChestInst chest = this._selectedInventorySlot.data as ChestInst;
                        if (chest != null)
                        {
                            UI.ShowChestDetailsPopup(chest, true, null, string.Empty, CurrencyType.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected; otherwise the selected slot's data, which may itself be
        /// null.
        /// </summary>
        public IInventoryItem GetSelectedInventorySlotData()
        {
            return (this._selectedInventorySlot == null) ? null : this._selectedInventorySlot.data;
        }

        /// <summary>
        /// Runs each frame while the screen is up. It checks expired blessings, cancels equip mode
        /// on an outside click, counts down the rule bubble, and ticks pages, slots and the chest
        /// panel.
        /// </summary>
        public override void Tick(float dt)
        {
            base.Tick(dt);
            // When a blessing expires, the stats are refreshed against the current selection so
            // the shown numbers drop the blessing.
            if (PlayerManager.CheckBlessingExpired())
            {
                this.characterStats.RefreshStats(this._selectedInventorySlot);
            }
            // Equip mode stays on until a click lands somewhere other than a slot or an equip
            // button.
            if (this._inEquipMode && Input.GetMouseButtonDown(0))
            {
                // Mouse pixels become viewport values clamped to 0–1 and then a world point
                // through the UI camera. For example, x = 480 on a 960-pixel-wide screen gives
                // 0.5.
                Vector3 position = Input.mousePosition;
                position.x = Mathf.Clamp01(position.x / ((float)Screen.width));
                position.y = Mathf.Clamp01(position.y / ((float)Screen.height));
                Vector3 point = UI.Camera.ViewportToWorldPoint(position);
                bool clickedSlot = false;
                // Only ability, item and accessory slots count as valid targets for keeping equip
                // mode, and hidden slots are skipped.
                List<EquipSlotType> slotTypes = new List<EquipSlotType> { EquipSlotType.Ability, EquipSlotType.Item, EquipSlotType.Accessory };
                for (int i = 0; (i < slotTypes.Count) && !clickedSlot; i++)
                {
                    EquipSlotType slotType = slotTypes[i];
                    List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(slotType);
                    if (equipSlotComponentsByType == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < equipSlotComponentsByType.Count; j++)
                    {
                        BaseEquipSlot equipSlot = equipSlotComponentsByType[j];
                        if (equipSlot.gameObject.activeInHierarchy)
                        {
                            Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(equipSlot.transform);
                            clickedSlot = clickedSlot || bounds.Contains(point);
                        }
                    }
                }
                bool clickedEquipButton = false;
                foreach (CmpInventoryPanel panel in this.GetAllPanels())
                {
                    if (panel.gameObject.activeInHierarchy)
                    {
                        Bounds buttonBounds = NGUIMath.CalculateAbsoluteWidgetBounds(panel.equipButton_TinyButton.transform);
                        clickedEquipButton = clickedSlot || buttonBounds.Contains(point);
                    }
                }
                // Leaving equip mode clears the highlights and redraws the side panels for the
                // selection.
                if (!clickedSlot && !clickedEquipButton)
                {
                    this._inEquipMode = false;
                    this.ResetEquipSlotHighlights();
                    this.UpdatePanelsForInventoryItem(this._selectedInventorySlot.data);
                }
            }
            // Once the timer reaches zero the bubble fades out over a quarter second.
            if (Game.DecrementTimer(ref this._ruleViolationTimer, dt))
            {
                this.HideRuleViolationDisplay(0.25f);
            }
            // Pages update their active state against the scroll panel's clip area each frame.
            for (int i = 0; i < this.currentPages.Count; i++)
            {
                this.currentPages[i].TickActiveState(this.IOARScroll_UIPanel);
            }
            for (int k = 0; k < this.totalInvSlots.Count; k++)
            {
                this.totalInvSlots[k].Tick(dt);
            }
            if (this.chestPanel != null)
            {
                this.chestPanel.Tick(dt);
            }
        }

        /// <summary>
        /// Finds the inventory slot of the current tab that holds the gear with this instance id,
        /// or null.
        /// </summary>
        public CmpInventorySlot GetGearSlot(long gearInstId)
        {
            return this.GetInvSlot(x => x is GearInstance && (x as GearInstance).id == gearInstId);
        }

        /// <summary>
        /// Matches on the chest definition id, so with several chests of one kind this returns the
        /// first.
        /// </summary>
        public CmpInventorySlot GetChestSlot(int chestDefId)
        {
            return this.GetInvSlot(x => x is ChestInst && (x as ChestInst).defId == chestDefId);
        }

        /// <summary>
        /// Linear scan of the current tab's slots that skips empty slots and returns the first
        /// whose data passes the predicate, or null.
        /// </summary>
        public CmpInventorySlot GetInvSlot(Predicate<IInventoryItem> predicate)
        {
            CmpInventorySlot matchingSlot = null;
            for (int i = 0; i < this.totalInvSlots.Count; i++)
            {
                CmpInventorySlot slot = this.totalInvSlots[i];
                if (slot.data != null && predicate(slot.data))
                {
                    matchingSlot = slot;
                    break;
                }
            }
            return matchingSlot;
        }

        /// <summary>
        /// Null does nothing. The page comes from UI.GetSlotPageIndex with the fixed three-row page
        /// size, and the resulting index is used directly on currentPages, so it must be below the
        /// page count.
        /// </summary>
        public void CenterOnSlotPage(CmpInventorySlot slot)
        {
            if (slot != null)
            {
                int slotPageIndex = UI.GetSlotPageIndex(slot.index, ROWS_PER_PAGE, SLOTS_PER_ROW);
                CmpPage<CmpInventoryRow> page = this.currentPages[slotPageIndex];
                this.IOARPagesGrid_UICenterOnChild.CenterOn(page.transform);
            }
        }

        /// <summary>
        /// Adds a one-shot flag to onCenterCallback, starts centering, and yields each frame until
        /// OnCenterPage sets the flag, so a caller can wait for the page to settle.
        /// </summary>
        public IEnumerator CenterOnSlotPageCR(CmpInventorySlot slot)
        {
            bool isDone = false;
            this.onCenterCallback += delegate
            {
                isDone = true;
            };
            this.CenterOnSlotPage(slot);
            while (!isDone)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Built on first use. If called before Awake spawns the panels, the cached array would
        /// keep nulls.
        /// </summary>
        private CmpInventoryPanel[] GetAllPanels()
        {
            if (this._allPanels == null)
            {
                this._allPanels = new CmpInventoryPanel[] { this.abilityPanel, this.toolPanel, this.toolModPanel };
            }
            return this._allPanels;
        }

        /// <summary>
        /// The refresh that other screens and popups call. It rebuilds the pages when asked to or
        /// when the tab is marked dirty, then reloads stats, equipped items and inventory contents,
        /// and redraws the panels and page label.
        /// </summary>
        public void RefreshUI(bool isDirty = false)
        {
            bool wasDirty = false;
            // TryGetValue always loads the stored flag into wasDirty. The store is updated only
            // when isDirty is true, which the next line clears again anyway.
            if (this.dirtyTabs.TryGetValue(this.selectedInvSlotType, out wasDirty) && isDirty)
            {
                this.dirtyTabs[this.selectedInvSlotType] = isDirty;
            }
            // Example: Items is selected, the call passes false, and the stored flag is true. The
            // flag is cleared, the tab is set to None so ShowInvOfType won't skip it, and the
            // pages are rebuilt with resetSelection false so the selection position is kept.
            if (wasDirty || isDirty)
            {
                this.dirtyTabs[this.selectedInvSlotType] = false;
                InvSlotsType type = this.selectedInvSlotType;
                this.selectedInvSlotType = InvSlotsType.None;
                this.ShowInvOfType(type, false);
            }
            // Any rule bubble from the previous state fades out.
            this.HideRuleViolationDisplay(0.25f);
            this.characterStats.Refresh();
            this.characterStats.RefreshStats(this._selectedInventorySlot);
            // Re-read even after a rebuild, so the slot contents written next match the player's
            // current inventory.
            this._currentItems = PlayerManager.GetInventoryForType(this.selectedInvSlotType, this._currentClass);
            // Equipped items come from the class per slot type and index; inventory slots get
            // _currentItems by position.
            this.RefreshEquipSlots();
            this.RefreshInventorySlots();
            // The side panels follow whichever item is still selected after the refresh.
            if (this._selectedInventorySlot != null)
            {
                this.UpdatePanelsForInventoryItem(this._selectedInventorySlot.data);
            }
            // Passing -1 makes the label compute the page count itself.
            this.UpdatePageCountLabel(this.selectedInvSlotType, -1);
        }

        /// <summary>
        /// Shows the skills tab's "new" badge when any skill instance of the current class is
        /// flagged new, and returns that result.
        /// </summary>
        private bool CheckForNewSkills()
        {
            bool hasNewSkill = false;
            List<SkillInst> allSkillInstances = PlayerManager.CurrentClassInst.GetAllSkillInstances();
            for (int i = 0; i < allSkillInstances.Count; i++)
            {
                if (allSkillInstances[i].isNew)
                {
                    hasNewSkill = true;
                    break;
                }
            }
            this.IOARNew_Skills_Icon_TinyUIAnim.gameObject.SetActive(hasNewSkill);
            return hasNewSkill;
        }

        /// <summary>
        /// Example: if Items has numeric value 1, only the grid at position 1 is left active. A
        /// value outside 0–3 leaves all four hidden.
        /// </summary>
        public void ShowEquipSlotsForType(InvSlotsType type)
        {
            for (int i = 0; i < this._equipSlotGroups.Count; i++)
            {
                GameObject slotGroup = this._equipSlotGroups[i];
                slotGroup.SetActive((int)type == i);
            }
        }

        /// <summary>
        /// Handles a click on an equip slot. A locked slot shows the unlock rule. With an
        /// equippable item selected, it equips into this slot. A double click on a filled slot
        /// unequips it. A single click on a filled slot selects its item in the inventory and
        /// centers that page.
        /// </summary>
        public void OnEquipSlotSelected(BaseEquipSlot cmpEquipSlot)
        {
            if (this._deletingItem)
            {
                return;
            }
            // Only unlocked slots take items. Clicking a locked slot points arrows at every locked
            // slot of the same type for three seconds. Other non-unlocked states return quietly.
            if (cmpEquipSlot.slotState != EquipSlotState.Unlocked)
            {
                if (cmpEquipSlot.slotState == EquipSlotState.Locked)
                {
                    List<BaseEquipSlot> violatingSlots = new List<BaseEquipSlot>();
                    for (int j = 0; j < this._equipSlotsByType[cmpEquipSlot.slotType].Count; j++)
                    {
                        if (this._equipSlotsByType[cmpEquipSlot.slotType][j].slotState == EquipSlotState.Locked)
                        {
                            violatingSlots.Add(this._equipSlotsByType[cmpEquipSlot.slotType][j]);
                        }
                    }
                    this.DisplayRuleViolation(LocalizationManager.GetText("ui_slot_unlock_rule"), 3f, violatingSlots.ToArray());
                }
                return;
            }
            // The equip path needs a selected item that is not already this slot's content
            // (compared by reference) and that the class can equip.
            if (this._selectedInventorySlot != null && this._selectedInventorySlot.data != null && !ReferenceEquals(this._selectedInventorySlot.data, cmpEquipSlot.data) && this._selectedInventorySlot.data.CanEquip(this._currentClass))
            {
                bool isEquipped = this._selectedInventorySlot.data.IsEquipped(this._currentClass);
                // Outside equip mode the item may only go into an empty slot; in equip mode it may
                // replace an occupant.
                bool canPlace = this._inEquipMode || (!this._inEquipMode && (cmpEquipSlot.data == null));
                bool matchesSlotType = cmpEquipSlot.slotType == this._selectedInventorySlot.data.GetEquipSlotType();
                // Only items are filtered here, and ability books never equip; other kinds pass
                // this check.
                bool canEquipItem = !(this._selectedInventorySlot.data is ItemInst) || this.CanEquipItem(this._selectedInventorySlot.data as ItemInst);
                // Runs the legendary and potion checks, which also show or hide the rule bubble as
                // they decide.
                bool breaksRule = this.DoesBreakEquipRule(this._selectedInventorySlot);
                if (!isEquipped && canEquipItem && !breaksRule && canPlace && matchesSlotType)
                {
                    // The occupant is unequipped from the class first, so the replaced item
                    // returns to the inventory.
                    if (cmpEquipSlot.data != null)
                    {
                        cmpEquipSlot.data.Unequip(this._currentClass);
                    }
                    this.ResetEquipSlotHighlights();
                    this._selectedInventorySlot.data.Equip(this._currentClass, cmpEquipSlot.slotType, cmpEquipSlot.slotIndex);
                    cmpEquipSlot.SetContent(this._selectedInventorySlot.data, this._currentClass);
                    cmpEquipSlot.PlayEquipEffect();
                    cmpEquipSlot.PlayEquipSound();
                    // The inventory selection is redrawn after equipping, and equip mode ends.
                    this._selectedInventorySlot.SetSelected(true, false, this._currentClass);
                    this.RefreshInventorySlots();
                    this._inEquipMode = false;
                    this.UpdatePanelsForInventoryItem(this._selectedInventorySlot.data);
                    return;
                }
            }
            // Nothing is equippable here and the slot is empty, so the click has no effect.
            if (cmpEquipSlot.data == null)
            {
                return;
            }
            this.ResetEquipSlotHighlights();
            // A second click within the double-click time unequips the slot's item and highlights
            // the free slots for the selected item's type.
            if ((cmpEquipSlot.data != null) && this.DoubleClickedSlot<BaseEquipSlot>(ref cmpEquipSlot))
            {
                Audio.PlaySound(SoundFXType.UiUnequip, 0f, 0f, 0f, null, null, null, null);
                cmpEquipSlot.data.Unequip(this._currentClass);
                this.UpdatePanelsForInventoryItem(cmpEquipSlot.data);
                this.HighlightEquipSlotsOfType(this._selectedInventorySlot.data.GetEquipSlotType());
                cmpEquipSlot.SetContent(null, this._currentClass);
                this.RefreshInventorySlots();
                return;
            }
            // Otherwise, a single click moves the inventory selection to this slot's item.
            this.ResetInventorySelections();
            if (cmpEquipSlot.data != null)
            {
                // Looks for the inventory slot holding the same object, not an equal one.
                for (int i = 0; i < this.totalInvSlots.Count; i++)
                {
                    CmpInventorySlot invSlot = this.totalInvSlots[i];
                    if (ReferenceEquals(invSlot.data, cmpEquipSlot.data))
                    {
                        invSlot.SetSelected(true, false, this._currentClass);
                        // The page comes from the tab's actual rows per page. In a three-row tab,
                        // slot 17 gives 17 / 15 = page 1.
                        this.currentPageIndex = i / (this._numberOfInventoryRows * SLOTS_PER_ROW);
                        this.CenterToPage(this.currentPageIndex);
                        this.UpdatePanelsForInventoryItem(invSlot.data);
                        this._selectedInventorySlot = invSlot;
                        this.ResetTrashDetailVisibility();
                        this.toolEquipSlot.ClearSelectedMod();
                        break;
                    }
                }
            }
            // Stats always end showing the final selection, or none.
            this.characterStats.RefreshStats(this._selectedInventorySlot);
        }

        /// <summary>
        /// Shows the trash button when the item is not a quest item and its own ShowTrashIcon
        /// allows it, and shows details when ShowDetailsIcon allows it. Both are hidden when
        /// nothing is selected.
        /// </summary>
        private void ResetTrashDetailVisibility()
        {
            if ((this._selectedInventorySlot != null) && (this._selectedInventorySlot.data != null))
            {
                ItemInst item = this._selectedInventorySlot.data as ItemInst;
                bool isQuestItem = item != null && item.Def.type == ItemType.Quest;
                this.ButtonTrash_UISprite.gameObject.SetActive(!isQuestItem && this._selectedInventorySlot.data.ShowTrashIcon());
                this.ButtonDetails_UISprite.gameObject.SetActive(this._selectedInventorySlot.data.ShowDetailsIcon());
            }
            else
            {
                this.ButtonTrash_UISprite.gameObject.SetActive(false);
                this.ButtonDetails_UISprite.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the highlight on every equip slot, including the tool slot.
        /// </summary>
        private void ResetEquipSlotHighlights()
        {
            for (int i = 0; i < this._allEquipSlots.Count; i++)
            {
                this._allEquipSlots[i].SetHighlighted(false);
            }
        }

        /// <summary>
        /// True when no slot of the type is both unlocked and empty. Example: with slots filled,
        /// filled and locked-empty, the type counts as full. A type with no slots also counts as
        /// full.
        /// </summary>
        private bool AreSlotTypesFull(EquipSlotType slotType)
        {
            List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(slotType);
            for (int i = 0; i < equipSlotComponentsByType.Count; i++)
            {
                BaseEquipSlot slot = equipSlotComponentsByType[i];
                if (slot != null && slot.data == null && slot.slotState == EquipSlotState.Unlocked)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Highlights only unlocked slots of the type, whether or not they are filled.
        /// </summary>
        private void HighlightEquipSlotsOfType(EquipSlotType type)
        {
            List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(type);
            for (int i = 0; i < equipSlotComponentsByType.Count; i++)
            {
                BaseEquipSlot slot = equipSlotComponentsByType[i];
                if (slot.slotState == EquipSlotState.Unlocked)
                {
                    slot.SetHighlighted(true);
                }
            }
        }

        /// <summary>
        /// The centered object's sibling index is taken as the page index; SetPages keeps each
        /// page's index equal to its sibling index.
        /// </summary>
        private void OnCenterPage(GameObject centeredObj)
        {
            // The mini selection whose page index matches is marked, all others cleared.
            int siblingIndex = centeredObj.transform.GetSiblingIndex();
            for (int i = 0; i < this.currentPages.Count; i++)
            {
                CmpPage<CmpInventoryRow> page = this.currentPages[i];
                this.pageMiniSelections[i].SetSelected(page.index == siblingIndex);
            }
            this.IOARMiniSelectionGrid_UIGrid.Reposition();
            this.currentPageIndex = siblingIndex;
            // Restores the strength saved by CenterToPageCR. Before that has ever run the saved
            // value is 0, so nothing is restored.
            if (this._currentSpringStrength > 0f)
            {
                this.IOARPagesGrid_UICenterOnChild.springStrength = this._currentSpringStrength;
            }
            // Fires any waiting one-shot listeners, such as CenterOnSlotPageCR's, and then drops
            // them.
            this.onCenterCallback.SafeInvoke();
            this.onCenterCallback = null;
        }

        /// <summary>
        /// Selects an inventory slot and acts on the click. A real click on an unlocked chest opens
        /// it on the server. An equippable item is equipped on a double click, or puts the screen
        /// in equip mode when its slots are full. A double click on any other item opens details.
        /// </summary>
        public void OnInvSelection(int invSlotIndex, bool surpressSound = false, bool realClick = false)
        {
            if (this._deletingItem)
            {
                return;
            }
            CmpInventorySlot slot = this.totalInvSlots[invSlotIndex];
            // Empty slots on the ability and tool tabs are ignored, so the current selection
            // stays.
            if ((slot.data == null) && ((this.selectedInvSlotType == InvSlotsType.Abilities) || (this.selectedInvSlotType == InvSlotsType.Tools)))
            {
                return;
            }
            // Selection is rebuilt from scratch: all slots deselected and highlights cleared, then
            // this slot recorded.
            this.ResetInventorySelections();
            this.ResetEquipSlotHighlights();
            this._selectedInventorySlot = slot;
            this.ResetTrashDetailVisibility();
            this.characterStats.RefreshStats(this._selectedInventorySlot);
            this.toolEquipSlot.ClearSelectedMod();
            // An empty slot on the gear or item tab clears the selection and hides every side
            // panel.
            if (slot.data == null)
            {
                this._selectedInventorySlot = null;
                this.UpdatePanelsForInventoryItem(null);
                return;
            }
            // surpressSound lets SetPages select the first slot without a click sound.
            slot.SetSelected(true, surpressSound, this._currentClass);
            this.UpdatePanelsForInventoryItem(slot.data);
            this.RefreshInventorySlots();
            // If the item breaks an equip rule it stays selected, with the bubble showing, but no
            // equip or chest action follows.
            if (this.DoesBreakEquipRule(slot))
            {
                return;
            }
            // Only real clicks open chests, so the automatic selection after a rebuild never opens
            // one.
            if ((slot.data is ChestInst) && realClick)
            {
                ChestInst chest = slot.data as ChestInst;
                // An already pending request blocks a second open, and only unlocked chests are
                // sent.
                if ((chest.CurrentState == ChestState.Unlocked) && !chest.hasPendingRequest)
                {
                    OpenChestRequest request = new OpenChestRequest {
                        function = "ChestService.OpenChest",
                        chestId = chest.id,
                        purchasedOpen = false
                    };
                    // The pending flag is set and the panel redrawn before sending, so the panel
                    // can show the pending state and repeat clicks are blocked.
                    chest.hasPendingRequest = true;
                    this.UpdatePanelsForInventoryItem(chest);
                    // On reply the pending flag is cleared and the chest panel refreshed. On
                    // success the selected slot plays its trash animation, and only after that
                    // does the chest leave the player's data and the rewards get handled. The
                    // deletion acts on whichever slot is selected when the reply arrives.
                    ServerManager.SendRequest(request, delegate (string jsonData) {
                        chest.hasPendingRequest = false;
                        this.RefreshChestPanel();
                        // Rarity is read before the chest instance is deleted, so the reward
                        // handler still gets it.
                        Rarity rarity = chest.GetRarity();
                        OpenChestResponse response = JsonUtility.FromJson<OpenChestResponse>(jsonData);
                        if (response.success)
                        {
                            this.DeletedSelectedItem(delegate {
                                PlayerManager.DeleteChestInstance(chest.id);
                                Game.HandleRewards(response.rewardData, null, null, null, rarity, null);
                            });
                        }
                    }, null);
                }
            }
            else if (slot.data.CanEquip(this._currentClass))
            {
                // Items the class can equip go down one of three paths: equip mode, direct tool
                // replacement, or equip into an empty or first slot.
                EquipSlotType equipSlotType = slot.data.GetEquipSlotType();
                bool isEquipped = slot.data.IsEquipped(this._currentClass);
                // Full slots of a type with an equip mode: a double click starts equip mode
                // instead of equipping, and the next equip slot click picks the slot to replace.
                if (slot.data.HasEquipMode() && this.AreSlotTypesFull(equipSlotType) && !isEquipped)
                {
                    if (this.DoubleClickedSlot<CmpInventorySlot>(ref slot))
                    {
                        this._inEquipMode = true;
                        this.HighlightEquipSlotsOfType(equipSlotType);
                        // The ability panel's equip button is switched to its equip-mode actions.
                        if (equipSlotType == EquipSlotType.Ability)
                        {
                            this.abilityPanel.UpdateEquipButton(isEquipped, true, new Action(this.EquipSelectedAbility), new Action(this.UnequipSelectedAbility), new Action(this.CancelSelectedAbility));
                        }
                    }
                }
                else if ((slot.data as ToolInst) != null && this.AreSlotTypesFull(EquipSlotType.Tool) && !isEquipped)
                {
                    // The single tool slot is full, so a double click equips the new tool straight
                    // into slot 0.
                    if (this.DoubleClickedSlot<CmpInventorySlot>(ref slot))
                    {
                        BaseEquipSlot equipSlotComponent = this.GetEquipSlotComponent(EquipSlotType.Tool, 0);
                        slot.data.Equip(this._currentClass, equipSlotComponent.slotType, equipSlotComponent.slotIndex);
                        equipSlotComponent.SetContent(slot.data, this._currentClass);
                        equipSlotComponent.PlayEquipEffect();
                        equipSlotComponent.PlayEquipSound();
                        // Re-selects the same slot to redraw panels and slots. DoubleClickedSlot
                        // zeroed the slot's lastClick, so the re-entrant call counts as a fresh
                        // first click and does not equip again.
                        this.OnInvSelection(this._selectedInventorySlot.index, false, false);
                    }
                }
                else
                {
                    // Plain path: highlight the matching slots, and on a double click equip into
                    // the first empty slot.
                    this._inEquipMode = false;
                    // Ability books are never equipped, so their highlights are cleared and the
                    // click stops here.
                    if (((slot.data as ItemInst) != null) && !this.CanEquipItem(slot.data as ItemInst))
                    {
                        this.ResetEquipSlotHighlights();
                        return;
                    }
                    this.HighlightEquipSlotsOfType(equipSlotType);
                    if (this.DoubleClickedSlot<CmpInventorySlot>(ref slot))
                    {
                        List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(equipSlotType);
                        bool equippedInEmptySlot = false;
                        // Slots are tried in index order. With item slots empty, filled and empty,
                        // the item goes to the slot with index 0.
                        for (int i = 0; i < equipSlotComponentsByType.Count; i++)
                        {
                            BaseEquipSlot emptySlot = equipSlotComponentsByType[i];
                            if (emptySlot.data == null)
                            {
                                equippedInEmptySlot = true;
                                slot.data.Equip(this._currentClass, emptySlot.slotType, emptySlot.slotIndex);
                                emptySlot.SetContent(slot.data, this._currentClass);
                                emptySlot.PlayEquipEffect();
                                emptySlot.PlayEquipSound();
                                this.OnInvSelection(this._selectedInventorySlot.index, false, false);
                                break;
                            }
                        }
                        // With no empty slot, the item goes into the first slot of the type.
                        // Example: with both item slots filled, it lands in slot 0.
                        if (!equippedInEmptySlot)
                        {
                            BaseEquipSlot firstSlot = equipSlotComponentsByType[0];
                            slot.data.Equip(this._currentClass, firstSlot.slotType, firstSlot.slotIndex);
                            firstSlot.SetContent(slot.data, this._currentClass);
                            firstSlot.PlayEquipEffect();
                            firstSlot.PlayEquipSound();
                            this.OnInvSelection(this._selectedInventorySlot.index, false, false);
                        }
                    }
                }
            }
            else if (((slot.data as ItemInst) != null) && this.DoubleClickedSlot<CmpInventorySlot>(ref slot))
            {
                // A double click on an item the class can't equip opens its details popup.
                this.ShowDetailsPopup();
            }
        }

        /// <summary>
        /// Checks two rules for an unequipped selection: the legendary gear limit and one equipped
        /// potion per shared cooldown type. Each check also shows or hides the rule bubble, and the
        /// method returns true when equipping must be blocked.
        /// </summary>
        private bool DoesBreakEquipRule(CmpInventorySlot inventorySlot)
        {
            bool breaksRule = false;
            GearInstance gear = inventorySlot.data as GearInstance;
            // Only unequipped legendary gear is checked; re-selecting an equipped legendary never
            // triggers the rule.
            if (gear != null && gear.rarity == Rarity.Legendary && !inventorySlot.data.IsEquipped(this._currentClass))
            {
                int[] sets = new int[0];
                // Returns the filled gear slots holding legendaries, and in sets the distinct set
                // ids among them.
                BaseEquipSlot[] violatingSlots = this.LegendaryEquipment(out sets);
                // "Same set" means every equipped legendary belongs to one set with an id of 0 or
                // more, and that id equals the new piece's set.
                bool sameSet = sets.Length == 1 && sets[0] >= 0 && gear.GearDef.gearSetId == sets[0];
                // Example with a limit of 2: two legendaries from set 5 are equipped. A new set-5
                // piece passes, because 2 is under 4. A set-7 piece fails this test and goes on to
                // the type check.
                if ((violatingSlots.Length >= Game.def.maxLegendaryEquipment) && (!sameSet || (violatingSlots.Length >= MAX_LEGENDARY_SET_SIZE)))
                {
                    // A legendary of the same gear type may still be equipped, because it can
                    // replace the one already worn, except for accessories.
                    bool sameType = false;
                    for (int i = 0; i < violatingSlots.Length; i++)
                    {
                        BaseEquipSlot slot = violatingSlots[i];
                        if (((slot.data as GearInstance).GearDef.type == gear.GearDef.type) && !gear.IsAccessory)
                        {
                            sameType = true;
                            break;
                        }
                    }
                    // The bubble shows the limit and points at every equipped legendary, even when
                    // the swap is allowed.
                    this.DisplayRuleViolation(LocalizationManager.GetText("ui_legendary_rule").Replace("{LEGENDARY_LIMIT}", Game.def.maxLegendaryEquipment.ToString()), 2f, violatingSlots);
                    // Example with a limit of 2, weapon and armor legendaries equipped: a new
                    // legendary helmet is blocked because no type matches, while a new legendary
                    // weapon is allowed because the count 2 is not above 2.
                    if (!sameType || (violatingSlots.Length > Game.def.maxLegendaryEquipment))
                    {
                        breaksRule = true;
                    }
                }
                else
                {
                    this.HideRuleViolationDisplay(0.25f);
                }
            }
            // Potion rule: an unequipped item with a potion shared cooldown is blocked if any
            // equipped item shares that cooldown type.
            ItemInst item = inventorySlot.data as ItemInst;
            if ((item != null) && !inventorySlot.data.IsEquipped(this._currentClass))
            {
                ItemSharedCooldownType sharedCooldownType = item.Def.sharedCooldownType;
                // Only the HP, AP and alternate potion cooldown types take part; other items skip
                // this rule.
                if ((sharedCooldownType == ItemSharedCooldownType.HPPotion) || (sharedCooldownType == ItemSharedCooldownType.APPotion) || (sharedCooldownType == ItemSharedCooldownType.AltPotion))
                {
                    List<BaseEquipSlot> violatingSlots = new List<BaseEquipSlot>();
                    List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(EquipSlotType.Item);
                    for (int slotIndex = 0; slotIndex < equipSlotComponentsByType.Count; slotIndex++)
                    {
                        BaseEquipSlot itemSlot = equipSlotComponentsByType[slotIndex];
                        ItemInst equipped = itemSlot.data as ItemInst;
                        if ((equipped != null) && (equipped.Def.sharedCooldownType == sharedCooldownType))
                        {
                            violatingSlots.Add(itemSlot);
                        }
                    }
                    // Every equipped potion of that type gets an arrow, and the bubble text names
                    // the potion type.
                    if (violatingSlots.Count > 0)
                    {
                        string potionName = (sharedCooldownType == ItemSharedCooldownType.HPPotion) ? Game.TEXT("ui_hp_potion_name") : ((sharedCooldownType == ItemSharedCooldownType.APPotion) ? Game.TEXT("ui_ap_potion_name") : ((sharedCooldownType == ItemSharedCooldownType.AltPotion) ? Game.TEXT("ui_alt_potion_name") : string.Empty));
                        this.DisplayRuleViolation(Game.TEXT("ui_potion_rule").Replace("{POTION_TYPE}", potionName), 2f, violatingSlots.ToArray());
                        breaksRule = true;
                    }
                    else
                    {
                        this.HideRuleViolationDisplay(0.25f);
                    }
                }
            }
            return breaksRule;
        }

        /// <summary>
        /// Null and ability books return false; every other item passes.
        /// </summary>
        private bool CanEquipItem(ItemInst itemIns)
        {
            return itemIns != null && itemIns.Def.subtype != ItemSubtype.AbilityBook;
        }

        /// <summary>
        /// Scans only the gear slots. Set ids are collected without duplicates, in the order first
        /// met.
        /// </summary>
        private BaseEquipSlot[] LegendaryEquipment(out int[] sets)
        {
            List<BaseEquipSlot> legendarySlots = new List<BaseEquipSlot>();
            List<int> setIds = new List<int>();
            for (int i = 0; i < this._gearEquipSlots.Count; i++)
            {
                BaseEquipSlot slot = this._gearEquipSlots[i];
                GearInstance gear = slot.data as GearInstance;
                if (gear != null && gear.rarity == Rarity.Legendary)
                {
                    if (!setIds.Contains(gear.GearDef.gearSetId))
                    {
                        setIds.Add(gear.GearDef.gearSetId);
                    }
                    legendarySlots.Add(slot);
                }
            }
            sets = setIds.ToArray();
            return legendarySlots.ToArray();
        }

        /// <summary>
        /// Each check runs into its own local before the results are combined, so every badge is
        /// updated even after one check finds something new.
        /// </summary>
        public override bool CheckForNewNotifications()
        {
            bool hasNewGear = this.CheckForNewItemsInInventoryType(InvSlotsType.Gear, this.IOARNew_Inv_Icon_TinyUIAnim);
            bool hasNewItems = this.CheckForNewItemsInInventoryType(InvSlotsType.Items, this.IOARNew_Items_Icon_TinyUIAnim);
            bool hasNewAbilities = this.CheckForNewItemsInInventoryType(InvSlotsType.Abilities, this.IOARNew_Abil_Icon_TinyUIAnim);
            bool hasNewTools = this.CheckForNewItemsInInventoryType(InvSlotsType.Tools, this.IOARNew_Tools_Icon_TinyUIAnim);
            bool hasNewSkills = this.CheckForNewSkills();
            bool hasNewClasses = this.characterStats.CheckForNewClasses();
            return hasNewGear || hasNewItems || hasNewAbilities || hasNewTools || hasNewSkills || hasNewClasses;
        }

        /// <summary>
        /// Plays the badge's new-notification animation on the first new item found and returns
        /// true. With no new item, or an empty inventory, the badge is hidden.
        /// </summary>
        private bool CheckForNewItemsInInventoryType(InvSlotsType inventoryType, TinyUIAnim newIcon)
        {
            List<IInventoryItem> inventoryForType = PlayerManager.GetInventoryForType(inventoryType, this._currentClass);
            for (int i = 0; i < inventoryForType.Count; i++)
            {
                IInventoryItem item = inventoryForType[i];
                if (item.IsNew(this._currentClass))
                {
                    newIcon.PlayAnimation(UIAnimationType.NewNotification);
                    return true;
                }
            }
            newIcon.gameObject.SetActive(false);
            return false;
        }

        /// <summary>
        /// Switches tabs. It does nothing for the tab already shown or during a deletion. Otherwise
        /// it reloads the tab's items, marks the tab buttons, shows that tab's equip slots, sets
        /// the rows per page and the scroll height, rebuilds the pages and centers the current
        /// page.
        /// </summary>
        public void ShowInvOfType(InvSlotsType type, bool resetSelection = true)
        {
            if ((this.selectedInvSlotType != type) && !this._deletingItem)
            {
                this.HideRuleViolationDisplay(0.25f);
                this._currentItems = PlayerManager.GetInventoryForType(type, this._currentClass);
                this.selectedInvSlotType = type;
                // Exactly one of the four tab buttons is marked selected; a value such as None
                // leaves all four unmarked.
                UI.SetTabSelected(type == InvSlotsType.Gear, this.IOARTab_Inv_UISprite, this.IOARButton_Inv_Icon_UISprite, this._invIconTween);
                UI.SetTabSelected(type == InvSlotsType.Tools, this.IOARTab_Tools_UISprite, this.IOARButton_Tools_Icon_UISprite, this._toolsIconTween);
                UI.SetTabSelected(type == InvSlotsType.Abilities, this.IOARTab_Abil_UISprite, this.IOARButton_Abil_Icon_UISprite, this._abilIconTween);
                UI.SetTabSelected(type == InvSlotsType.Items, this.IOARTab_Items_UISprite, this.IOARButton_Items_Icon_UISprite, this._itemIconTween);
                this.ShowEquipSlotsForType(type);
                // Abilities and Tools show one row per page and turn their panel on; Gear and
                // Items show three rows. Other values keep the previous row count.
                switch (type)
                {
                    case InvSlotsType.Abilities:
                        this.abilityPanel.gameObject.SetActive(true);
                        this._numberOfInventoryRows = 1;
                        break;

                    case InvSlotsType.Gear:
                        this._numberOfInventoryRows = 3;
                        break;

                    case InvSlotsType.Tools:
                        this.toolPanel.gameObject.SetActive(true);
                        this._numberOfInventoryRows = 1;
                        break;

                    case InvSlotsType.Items:
                        this._numberOfInventoryRows = 3;
                        break;
                }
                // The scroll area moves only when the row count is 1 or 3.
                float y = 0f;
                if (this._numberOfInventoryRows == 1)
                {
                    y = ONE_ROW_Y_POSITION;
                }
                else if (this._numberOfInventoryRows == 3)
                {
                    y = THREE_ROW_Y_POSITION;
                }
                if (y != 0f)
                {
                    Vector3 localPosition = this.IOARScroll_T.localPosition;
                    localPosition.y = y;
                    this.IOARScroll_T.localPosition = localPosition;
                }
                // Example: in a three-row tab with 16 items, GetNumPages gives 2 and SetPages
                // builds 30 slots.
                int numPages = this.GetNumPages(type);
                this.SetPages(this.selectedInvSlotType, numPages, resetSelection);
                // Example: page 3 was centered and the new tab has 2 pages, so centering goes to
                // page 1. The clamp gives 0 when there is only one page.
                this.currentPageIndex = Mathf.Clamp(this.currentPageIndex, 0, numPages - 1);
                this.CenterToPage(this.currentPageIndex);
                // The panels follow whatever SetPages left selected, or show nothing.
                IInventoryItem inventoryItem = (this._selectedInventorySlot != null) ? this._selectedInventorySlot.data : null;
                this.UpdatePanelsForInventoryItem(inventoryItem);
            }
        }

        /// <summary>
        /// Pages are items divided by slots per page, rounded up: 16 items at 15 per page gives 2.
        /// Gear uses the unlocked gear page count instead. The result is at least 1, so an empty
        /// tab still gets one page.
        /// </summary>
        private int GetNumPages(InvSlotsType type)
        {
            int numPages = Mathf.CeilToInt(((float) this._currentItems.Count) / ((float) (this._numberOfInventoryRows * SLOTS_PER_ROW)));
            if (type == InvSlotsType.Gear)
            {
                numPages = DefManager.GetNumGearInventoryPages(ROWS_PER_PAGE);
            }
            return Mathf.Max(numPages, 1);
        }

        /// <summary>
        /// Starts at index 1, so the first ability slot and the first item slot keep their content
        /// and every later one is emptied. Only the class data and slot visuals change; the
        /// inventory view is not refreshed here.
        /// </summary>
        public void UnequipExtraItemsandAbilities()
        {
            List<BaseEquipSlot> abilitySlots = this.GetEquipSlotComponentsByType(EquipSlotType.Ability);
            for (int i = 1; i < abilitySlots.Count; i++)
            {
                BaseEquipSlot abilitySlot = abilitySlots[i];
                if (abilitySlot.data != null)
                {
                    abilitySlot.data.Unequip(this._currentClass);
                    abilitySlot.SetContent(null, this._currentClass);
                }
            }
            List<BaseEquipSlot> itemSlots = this.GetEquipSlotComponentsByType(EquipSlotType.Item);
            for (int j = 1; j < itemSlots.Count; j++)
            {
                BaseEquipSlot itemSlot = itemSlots[j];
                if (itemSlot.data != null)
                {
                    itemSlot.data.Unequip(this._currentClass);
                    itemSlot.SetContent(null, this._currentClass);
                }
            }
        }

        /// <summary>
        /// StartCoroutine needs an active object, so nothing happens while the screen is hidden.
        /// </summary>
        public void CenterToPage(int pageIndex)
        {
            if (instance.gameObject.activeInHierarchy)
            {
                base.StartCoroutine(this.CenterToPageCR(pageIndex));
            }
        }

        /// <summary>
        /// Only the very first call waits one frame before centering. An index outside currentPages
        /// does nothing.
        /// </summary>
        private IEnumerator CenterToPageCR(int pageIndex)
        {
            if (!this._waitedFirstFrameForCenter)
            {
                this._waitedFirstFrameForCenter = true;
                yield return null;
            }
            if (this.currentPages.IndexInRange<CmpPage<CmpInventoryRow>>(pageIndex))
            {
                // The current strength is saved for OnCenterPage to restore, then the instant
                // value is set so the jump shows no scrolling.
                this._currentSpringStrength = this.IOARPagesGrid_UICenterOnChild.springStrength;
                this.IOARPagesGrid_UICenterOnChild.springStrength = INSTANT_SPRING_STRENGTH;
                this.IOARPagesGrid_UICenterOnChild.CenterOn(this.currentPages[pageIndex].transform);
            }
        }

        /// <summary>
        /// Rebuilds the paged slot grid for a tab: clears the old pages, spawns pageCount pages of
        /// _numberOfInventoryRows rows with 5 slots each, fills them, restores or resets the
        /// selection, and sizes the collider and mini selections.
        /// </summary>
        public void SetPages(InvSlotsType type, int pageCount, bool resetSelection = true)
        {
            // Old pages, mini selections and the flat slot list are reset before new ones are
            // added, so totalInvSlots holds only this tab's slots.
            UI.ResetPagesAndMiniSelections(this.currentPages, this.pageMiniSelections, this.totalInvSlots);
            for (int i = 0; i < pageCount; i++)
            {
                CmpPage<CmpInventoryRow> page = CmpPage<CmpInventoryRow>.Spawn(this.IOARPagesGrid_UIGrid.transform);
                // Page index, sibling index and list position are kept equal; OnCenterPage depends
                // on that.
                page.index = i;
                page.transform.SetSiblingIndex(i);
                this.currentPages.Add(page);
                if (page.rows == null)
                {
                    page.rows = new List<CmpInventoryRow>();
                }
                for (int j = 0; j < this._numberOfInventoryRows; j++)
                {
                    CmpInventoryRow row = CmpInventoryRow.Spawn(page.grid.transform);
                    // Rows are numbered with the three-row stride. Example: page 1, row 2 gets
                    // index 5; on a one-row tab, page 1's single row gets index 3. Each row
                    // reports clicks to PurchaseGearRowClicked with its own index.
                    int rowIndex = (i * ROWS_PER_PAGE) + j;
                    row.SetData(type, rowIndex, new Action<int>(this.PurchaseGearRowClicked));
                    page.rows.Add(row);
                    // Adds this row's five slots to the end of totalInvSlots, keeping the flat
                    // order page by page and row by row.
                    CmpInventorySlot.Populate(this.totalInvSlots, row.inventorySlots, row.Grid_T, SLOTS_PER_ROW);
                    row.Grid_UIGrid.Reposition();
                }
                page.grid.Reposition();
                // The page background matches the row count; other counts get none.
                if (this._numberOfInventoryRows == 1)
                {
                    page.SetBackground(this.IOARBackground1Row_UISprite);
                }
                else if (this._numberOfInventoryRows == 3)
                {
                    page.SetBackground(this.IOARBackground3Rows_UISprite);
                }
            }
            // The page count just built is passed in directly, so the label does not recompute it.
            this.UpdatePageCountLabel(type, pageCount);
            this.RefreshInventorySlots();
            // With no prior selection, or when asked to reset, the first slot is selected quietly
            // if it holds an item; otherwise the selection is cleared.
            if ((this._selectedInventorySlot == null) || resetSelection)
            {
                // At least one slot always exists here, since there is at least one page with at
                // least one row.
                CmpInventorySlot firstSlot = this.totalInvSlots[0];
                if (firstSlot.data != null)
                {
                    this.OnInvSelection(0, true, false);
                }
                else
                {
                    this._selectedInventorySlot = null;
                    this.ResetTrashDetailVisibility();
                }
            }
            else if ((this._selectedInventorySlot.index >= this._currentItems.Count) && (this._currentItems.Count > 0))
            {
                // The old selection lies past the end of the new list, for example index 9 after
                // the tenth item is removed, so the last item, index 8, is selected instead.
                this.OnInvSelection(this._currentItems.Count - 1, false, false);
            }
            else
            {
                // Otherwise the same position is selected again. The stored slot object belongs to
                // the old pages, so only its index is used.
                this.OnInvSelection(this._selectedInventorySlot.index, false, false);
            }
            // Example: 2 pages of 3 rows gives a collider of 340 × 96.
            this.IOARPagesGrid_BoxCollider2D.size = new Vector2(this.currentPages.Count * ROW_COLLIDER_WIDTH, this._numberOfInventoryRows * ROW_COLLIDER_HEIGHT);
            this.IOARPagesGrid_UIGrid.Reposition();
            CmpMiniSelection.Populate(this.pageMiniSelections, this.IOARMiniSelectionGrid_UIGrid, this.currentPages.Count);
            // Click callbacks are attached after every slot exists, so each slot reports its index
            // to OnInvSelection.
            UI.SetPagesCallBacks(this.totalInvSlots, new Action<int, bool, bool>(this.OnInvSelection), new Action(this.ShowDetailsPopup));
        }

        /// <summary>
        /// Shows items over capacity. Example: 16 items with 2 pages × 3 rows × 5 slots reads
        /// "16/30". A pageCount of -1 makes it compute the page count from GetNumPages.
        /// </summary>
        private void UpdatePageCountLabel(InvSlotsType type, int pageCount = -1)
        {
            if (pageCount == -1)
            {
                pageCount = this.GetNumPages(type);
            }
            this.IOARPageCount_UILabel.text = string.Concat(new object[] { this._currentItems.Count, "/", pageCount * this._numberOfInventoryRows * SLOTS_PER_ROW });
        }

        /// <summary>
        /// Checks the player's balance before buying a gear inventory row.
        /// </summary>
        private void PurchaseGearRowClicked(int rowIndex)
        {
            GearInventoryRowDef gearInventoryRowDef = DefManager.GetGearInventoryRowDef(rowIndex);
            // Too few gems opens the not-enough-gems popup.
            if ((gearInventoryRowDef.currencyType == CurrencyType.Gem) && (PlayerManager.Gems < gearInventoryRowDef.cost))
            {
                UI.ShowNotEnoughGems(true, null, null);
            }
            else if ((gearInventoryRowDef.currencyType == CurrencyType.Gold) && (PlayerManager.Gold < gearInventoryRowDef.cost))
            {
                // Too little gold opens a popup. Its retry action runs this same check again, and
                // its other action falls through to the gems popup.
                UI.ShowNotEnoughGoldPopup(gearInventoryRowDef.cost, delegate
                {
                    this.PurchaseGearRowClicked(rowIndex);
                }, delegate
                {
                    UI.ShowNotEnoughGems(true, null, null);
                });
            }
            else
            {
                // With enough currency the request goes out, carrying the current pages so the
                // unlock flash can find the new row.
                PurchaseGearInventoryRow(rowIndex, this.currentPages);
            }
        }

        /// <summary>
        /// Writes item i into slot i and empties slots past the end of the list. It then refreshes
        /// stats and has ScreenGame recheck every notification badge.
        /// </summary>
        public void RefreshInventorySlots()
        {
            for (int i = 0; i < this.totalInvSlots.Count; i++)
            {
                IInventoryItem data = (i < this._currentItems.Count) ? this._currentItems[i] : null;
                this.totalInvSlots[i].SetContent(data, this._currentClass);
            }
            this.characterStats.RefreshStats(this._selectedInventorySlot);
            ScreenGame.instance.CheckForNewNotifications();
        }

        /// <summary>
        /// Fills each equip slot with what the class has equipped at that slot's type and index.
        /// </summary>
        public void RefreshEquipSlots()
        {
            for (int i = 0; i < this._allEquipSlots.Count; i++)
            {
                BaseEquipSlot slot = this._allEquipSlots[i];
                slot.SetContent(this._currentClass.GetInventoryItemForEquipSlot(slot.slotType, slot.slotIndex), this._currentClass);
            }
        }

        /// <summary>
        /// Timing is kept per slot in lastClick, where 0 means no first click is pending. Example
        /// with a 0.3 s window: clicks at 10.0 and 10.2 return true and reset lastClick to 0.
        /// Clicks at 10.0 and 10.5 return false, and 10.5 becomes the new first click.
        /// </summary>
        private bool DoubleClickedSlot<T>(ref T slot) where T: BaseSlot
        {
            if (slot.lastClick == 0f)
            {
                slot.lastClick = Time.time;
                return false;
            }
            float time = Time.time;
            if ((time - slot.lastClick) < UI.CurrentSettings.doubleClickTime)
            {
                slot.lastClick = 0f;
                return true;
            }
            slot.lastClick = time;
            return false;
        }

        /// <summary>
        /// Deselects every slot of the current tab, clears the selection, and hides the trash and
        /// details buttons.
        /// </summary>
        public void ResetInventorySelections()
        {
            for (int i = 0; i < this.totalInvSlots.Count; i++)
            {
                this.totalInvSlots[i].SetSelected(false, false, null);
            }
            this._selectedInventorySlot = null;
            this.ResetTrashDetailVisibility();
        }

        /// <summary>
        /// With a selection, the delete animation runs and completeCallback is called after it; the
        /// data change is expected to happen inside that callback.
        /// </summary>
        public void DeletedSelectedItem(Action completeCallback)
        {
            if (this._selectedInventorySlot != null)
            {
                base.StartCoroutine(this.DeleteInventoryItem(this._selectedInventorySlot, completeCallback));
            }
            else
            {
                // The selection was cleared while the request was pending: no poof, but the
                // deletion still happens.
                completeCallback.SafeInvoke();
                this.RefreshUI(false);
                this.CheckForNewNotifications();
            }
        }

        /// <summary>
        /// Sequence: the deletion flag blocks input, a sound and trash poof play at the slot, and
        /// after 0.2 s the slot is emptied. After another 0.4 s the flag clears, the callback
        /// removes the data, and the screen refreshes and rechecks badges. Input is blocked for
        /// about 0.6 s.
        /// </summary>
        private System.Collections.IEnumerator DeleteInventoryItem(CmpInventorySlot slot, Action completeCallback)
        {
            this._deletingItem = true;
            Audio.PlaySound(SoundFXType.UiItemTrashed, 0f, 0f, 0f, null, null, null, null);
            UI.ShowAnimationAt(this.IOARScroll_T, slot.transform.position, UIAnimationType.TrashPoof, 100);
            yield return new WaitForSeconds(0.2f);
            // Only the slot visual is emptied here. The item stays in the player's data until
            // completeCallback runs.
            slot.SetContent(null, null);
            yield return new WaitForSeconds(0.4f);
            this._deletingItem = false;
            // A null callback is skipped, and the refresh still runs.
            if (completeCallback != null)
            {
                completeCallback();
            }
            this.RefreshUI(false);
            this.CheckForNewNotifications();
            yield return null;
        }

        /// <summary>
        /// Opens the upgrade subscreen only when the class has an instance for the selected
        /// ability's definition.
        /// </summary>
        private void UpgradeSelectedAbility()
        {
            if (this._selectedInventorySlot != null && this._selectedInventorySlot.data != null && this._selectedInventorySlot.data as AbilityInventoryItem != null)
            {
                AbilityInventoryItem ability = this._selectedInventorySlot.data as AbilityInventoryItem;
                AbilityInst abilityInstance = this._currentClass.GetAbilityInstance(ability.def.id);
                if (abilityInstance != null)
                {
                    UI.ShowUpgradeSubscreen(new UpgradeSubScreenRequest(ability, abilityInstance));
                }
            }
        }

        /// <summary>
        /// Leaves equip mode. The equip button goes back to its normal action and the highlights
        /// and panel are redrawn.
        /// </summary>
        private void CancelSelectedAbility()
        {
            this.abilityPanel.equipButton_TinyButton.clickCallback = new Action(this.EquipSelectedAbility);
            this._inEquipMode = false;
            this.ResetEquipSlotHighlights();
            this.UpdateAbilityPanel(this._selectedInventorySlot.data as AbilityInventoryItem);
        }

        /// <summary>
        /// Unequips the selected ability from any ability slot holding it, then redraws the panel.
        /// </summary>
        private void UnequipSelectedAbility()
        {
            Audio.PlaySound(SoundFXType.UiUnequip, 0f, 0f, 0f, null, null, null, null);
            this.UnequipSelectedInventoryItem(EquipSlotType.Ability);
            this.UpdateAbilityPanel(this._selectedInventorySlot.data as AbilityInventoryItem);
        }

        /// <summary>
        /// If the ability is unequipped and a slot is free, it goes into the first empty slot. If
        /// all slots are full, equip mode starts instead and the slots are highlighted, waiting for
        /// an equip slot click.
        /// </summary>
        private void EquipSelectedAbility()
        {
            if (this._selectedInventorySlot != null)
            {
                AbilityInventoryItem ability = this._selectedInventorySlot.data as AbilityInventoryItem;
                if ((ability != null) && !ability.IsEquipped(this._currentClass))
                {
                    List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(EquipSlotType.Ability);
                    if (this.AreSlotTypesFull(EquipSlotType.Ability))
                    {
                        // Repeated presses while already in equip mode change nothing.
                        if (!this._inEquipMode)
                        {
                            this._inEquipMode = true;
                            this.UpdateAbilityPanel(ability);
                            this.HighlightEquipSlotsOfType(EquipSlotType.Ability);
                        }
                    }
                    else
                    {
                        // Slots are tried in index order and the first empty one is taken.
                        for (int i = 0; i < equipSlotComponentsByType.Count; i++)
                        {
                            BaseEquipSlot emptySlot = equipSlotComponentsByType[i];
                            if (emptySlot.data == null)
                            {
                                this._selectedInventorySlot.data.Equip(this._currentClass, emptySlot.slotType, emptySlot.slotIndex);
                                emptySlot.SetContent(this._selectedInventorySlot.data, this._currentClass);
                                emptySlot.PlayEquipEffect();
                                emptySlot.PlayEquipSound();
                                this.ResetEquipSlotHighlights();
                                break;
                            }
                        }
                        this.UpdateAbilityPanel(ability);
                        this.RefreshInventorySlots();
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the ability panel for the given ability, which may be null. The current
        /// equip-mode flag and the equip, unequip and cancel actions are passed along.
        /// </summary>
        public void UpdateAbilityPanel(AbilityInventoryItem ability)
        {
            this.abilityPanel.SetAbilityContent(ability, this._currentClass, this._inEquipMode, new Action(this.EquipSelectedAbility), new Action(this.UnequipSelectedAbility), new Action(this.CancelSelectedAbility));
        }

        /// <summary>
        /// Opens the upgrade subscreen for the selected tool.
        /// </summary>
        private void UpgradeSelectedTool()
        {
            if (this._selectedInventorySlot != null && this._selectedInventorySlot.data != null && this._selectedInventorySlot.data as ToolInst != null)
            {
                ToolInst tool = this._selectedInventorySlot.data as ToolInst;
                UI.ShowUpgradeSubscreen(new UpgradeSubScreenRequest(tool.ToolDef, tool));
            }
        }

        /// <summary>
        /// Equips the selected unequipped tool into the single tool slot at index 0, then
        /// highlights that slot and redraws the panel and inventory.
        /// </summary>
        private void EquipSelectedTool()
        {
            if (this._selectedInventorySlot != null && this._selectedInventorySlot.data != null && (this._selectedInventorySlot.data as ToolInst) != null && !this._selectedInventorySlot.data.IsEquipped(this._currentClass))
            {
                BaseEquipSlot equipSlotComponent = this.GetEquipSlotComponent(EquipSlotType.Tool, 0);
                this._selectedInventorySlot.data.Equip(this._currentClass, equipSlotComponent.slotType, equipSlotComponent.slotIndex);
                equipSlotComponent.SetContent(this._selectedInventorySlot.data, this._currentClass);
                equipSlotComponent.PlayEquipEffect();
                equipSlotComponent.PlayEquipSound();
                this.HighlightEquipSlotsOfType(EquipSlotType.Tool);
                this.UpdateToolPanel(this._selectedInventorySlot.data as ToolInst);
                this.RefreshInventorySlots();
            }
        }

        /// <summary>
        /// Leaves equip mode and restores the tool panel's equip button.
        /// </summary>
        private void CancelSelectedTool()
        {
            this.toolPanel.equipButton_TinyButton.clickCallback = new Action(this.EquipSelectedTool);
            this._inEquipMode = false;
            this.ResetEquipSlotHighlights();
            this.UpdateToolPanel(this._selectedInventorySlot.data as ToolInst);
        }

        /// <summary>
        /// Unequips the selected tool from the tool slot and redraws the tool panel.
        /// </summary>
        private void UnequipSelectedTool()
        {
            Audio.PlaySound(SoundFXType.UiUnequip, 0f, 0f, 0f, null, null, null, null);
            this.UnequipSelectedInventoryItem(EquipSlotType.Tool);
            this.UpdateToolPanel(this._selectedInventorySlot.data as ToolInst);
        }

        /// <summary>
        /// Empties every slot of the type whose content is the selected object, compared by
        /// reference, and unequips it from the class. It then highlights the type's slots and
        /// refreshes the inventory. Nothing happens without a selected item.
        /// </summary>
        private void UnequipSelectedInventoryItem(EquipSlotType equipSlotType)
        {
            if ((this._selectedInventorySlot != null) && (this._selectedInventorySlot.data != null))
            {
                List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(equipSlotType);
                for (int i = 0; i < equipSlotComponentsByType.Count; i++)
                {
                    BaseEquipSlot slot = equipSlotComponentsByType[i];
                    if (ReferenceEquals(slot.data, this._selectedInventorySlot.data))
                    {
                        slot.SetContent(null, this._currentClass);
                        this._selectedInventorySlot.data.Unequip(this._currentClass);
                        this.HideRuleViolationDisplay(0.25f);
                    }
                }
                Audio.PlaySound(SoundFXType.UiUnequip, 0f, 0f, 0f, null, null, null, null);
                this.HighlightEquipSlotsOfType(equipSlotType);
                this.RefreshInventorySlots();
            }
        }

        /// <summary>
        /// Redraws the tool panel for the given tool, which may be null, with the current
        /// equip-mode flag and the tool actions.
        /// </summary>
        public void UpdateToolPanel(ToolInst tool)
        {
            this.toolPanel.SetToolContent(tool, this._currentClass, this._inEquipMode, new Action(this.CancelSelectedTool), new Action(this.EquipSelectedTool), new Action(this.UnequipSelectedTool));
        }

        /// <summary>
        /// Swaps the side area to the mod panel for the tool in the tool slot. If no tool is
        /// equipped, that tool argument is null.
        /// </summary>
        public void ShowToolModPanel(ToolModDef toolModDef)
        {
            this.abilityPanel.gameObject.SetActive(false);
            this.toolPanel.gameObject.SetActive(false);
            this.toolModPanel.gameObject.SetActive(true);
            this.toolModPanel.SetToolModContent(this.toolEquipSlot.data as ToolInst, toolModDef, this._currentClass);
        }

        /// <summary>
        /// Equips a tool mod on the equipped tool.
        /// </summary>
        public void TryToEquipToolMod(int toolModDefId)
        {
            ToolModDef toolModDef = DefManager.GetToolModDef<ToolModDef>(toolModDefId);
            ToolModInst toolModInst = PlayerManager.GetToolModInst(toolModDef.id);
            // Default mods are always allowed; any other mod needs an owned instance with a count
            // above zero.
            if (!toolModDef.isDefaultMod && ((toolModInst == null) || (toolModInst.count <= 0)))
            {
                return;
            }
            ToolInst equippedTool = this.toolEquipSlot.data as ToolInst;
            // The change is applied only when a tool is equipped and the mod differs from the one
            // it has.
            if ((equippedTool != null) && (equippedTool.equippedModDefId != toolModDefId))
            {
                equippedTool.equippedModDefId = toolModDefId;
                this.RefreshToolEquipSlot();
                this.toolModPanel.RefreshToolModContent();
                this.RefreshInventorySlots();
                this.toolEquipSlot.PlayEquipEffect();
                this.toolEquipSlot.PlayEquipSound();
                // The local state and visuals are updated first, then the change is sent to the
                // server.
                ServerManager.SendToolModEquip(equippedTool, toolModDefId);
            }
        }

        public void RefreshToolEquipSlot()
        {
            this.toolEquipSlot.Refresh(this._currentClass);
        }

        public void RefreshChestPanel()
        {
            this.chestPanel.Refresh();
        }

        /// <summary>
        /// Hides all four side panels and then shows at most one: the chest panel for chests, the
        /// ability panel for abilities, or the tool panel whenever the Tools tab is open. The gear
        /// and item tabs show no panel.
        /// </summary>
        private void UpdatePanelsForInventoryItem(IInventoryItem inventoryItem)
        {
            this.abilityPanel.gameObject.SetActive(false);
            this.toolPanel.gameObject.SetActive(false);
            this.toolModPanel.gameObject.SetActive(false);
            this.chestPanel.gameObject.SetActive(false);
            if (inventoryItem as ChestInst != null)
            {
                this.chestPanel.gameObject.SetActive(true);
                this.chestPanel.SetContent(inventoryItem as ChestInst);
            }
            else if (inventoryItem as AbilityInventoryItem != null)
            {
                this.abilityPanel.gameObject.SetActive(true);
                this.UpdateAbilityPanel(inventoryItem as AbilityInventoryItem);
            }
            else if (this.selectedInvSlotType == InvSlotsType.Tools)
            {
                // On the Tools tab the tool panel is shown even with no tool, receiving null.
                this.toolPanel.gameObject.SetActive(true);
                this.UpdateToolPanel(inventoryItem as ToolInst);
            }
        }

        /// <summary>
        /// Returns null when the type has no list or the index is outside 0 to count − 1.
        /// </summary>
        private BaseEquipSlot GetEquipSlotComponent(EquipSlotType slotType, int slotIndex)
        {
            List<BaseEquipSlot> equipSlotComponentsByType = this.GetEquipSlotComponentsByType(slotType);
            return (equipSlotComponentsByType != null && 0 <= slotIndex && slotIndex <= equipSlotComponentsByType.Count - 1) ? equipSlotComponentsByType[slotIndex] : null;
        }

        /// <summary>
        /// Null for a type with no list. Awake creates lists for type values 0–6.
        /// </summary>
        private List<BaseEquipSlot> GetEquipSlotComponentsByType(EquipSlotType slotType)
        {
            List<BaseEquipSlot> slots = null;
            return this._equipSlotsByType.TryGetValue(slotType, out slots) ? slots : null;
        }

        /// <summary>
        /// Shows the rule bubble with text for displayTime seconds and points the arrows at the
        /// violating slots.
        /// </summary>
        public void DisplayRuleViolation(string text, float displayTime, params BaseEquipSlot[] violatingSlots)
        {
            this._ruleViolationTimer = displayTime;
            this.RulePanel_Label_UILabel.text = text;
            // The fade-in runs only when the bubble is hidden. A second violation while it is
            // showing just changes the text, the arrows and the timer.
            if (!this.SpeechBubble_UISprite.gameObject.activeSelf)
            {
                this.FadeInRuleViolation();
                this.SpeechBubble_UISprite.Show();
                this.RulePanel_Label_UILabel.Show();
            }
            // Every arrow is hidden first, so slots from an earlier violation lose their arrows.
            for (int i = 0; i < this._ruleArrows.Count; i++)
            {
                this._ruleArrows[i].Hide();
            }
            // Arrows are used in order, up to five. Example: three violating slots show the first
            // three arrows and leave two hidden.
            for (int i = 0; (i < violatingSlots.Length) && (i < this._ruleArrows.Count); i++)
            {
                UISprite arrow = this._ruleArrows[i];
                BaseEquipSlot slot = violatingSlots[i];
                // Only the arrow's x is moved, to the slot's world x; its height stays as laid
                // out.
                arrow.transform.SetX(slot.transform.position.x);
                arrow.Show();
            }
        }

        /// <summary>
        /// Fades only when the bubble is active in its own right; otherwise it does nothing. The
        /// fade runs through Game.StartCR, not on this component.
        /// </summary>
        private void HideRuleViolationDisplay(float fadeTime = 0.25f)
        {
            if (this.SpeechBubble_UISprite.gameObject.activeSelf)
            {
                Game.StartCR(this.FadeOutRuleViolation(fadeTime));
            }
        }

        /// <summary>
        /// Zeroes the timer so Tick starts no second fade. It fades the bubble, the arrows and the
        /// label together, waits out the fade, then deactivates them so the next
        /// DisplayRuleViolation fades in again.
        /// </summary>
        private IEnumerator FadeOutRuleViolation(float fadeTime)
        {
            this._ruleViolationTimer = 0f;
            Game.StartCR(Coroutines.Fade(this.SpeechBubble_UISprite, 1f, 0f, fadeTime, null, 0f, null));
            for (int i = 0; i < this._ruleArrows.Count; i++)
            {
                Game.StartCR(Coroutines.Fade(this._ruleArrows[i], 1f, 0f, fadeTime, null, 0f, null));
            }
            Game.StartCR(Coroutines.Fade(this.RulePanel_Label_UILabel, 1f, 0f, fadeTime, null, 0f, null));
            yield return new WaitForSeconds(fadeTime);
            for (int i = 0; i < this._ruleArrows.Count; i++)
            {
                this._ruleArrows[i].gameObject.SetActive(false);
            }
            this.SpeechBubble_UISprite.gameObject.SetActive(false);
            this.RulePanel_Label_UILabel.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Fades the bubble, the arrows and the label from 0 to 1 over 0.25 s; arrows not used stay
        /// hidden by Hide.
        /// </summary>
        private void FadeInRuleViolation()
        {
            Game.StartCR(Coroutines.Fade(this.SpeechBubble_UISprite, 0f, 1f, 0.25f, null, 0f, null));
            for (int i = 0; i < this._ruleArrows.Count; i++)
            {
                Game.StartCR(Coroutines.Fade(this._ruleArrows[i], 0f, 1f, 0.25f, null, 0f, null));
            }
            Game.StartCR(Coroutines.Fade(this.RulePanel_Label_UILabel, 0f, 1f, 0.25f, null, 0f, null));
        }

        /// <summary>
        /// Walks every skill of the class and returns false on the first problem, true if none is
        /// found.
        /// </summary>
        public bool ValidatePlayerClassSkills()
        {
            SkillTreeDef skillTree = DefManager.GetSkillTree(this._currentClass.classDefId);
            List<SkillInst> allSkillInstances = this._currentClass.GetAllSkillInstances();
            for (int i = 0; i < allSkillInstances.Count; i++)
            {
                // The skill's node is looked up in the class's skill tree by skill definition id.
                SkillTreeNodeDef nodeDef = skillTree.GetNodeDef(allSkillInstances[i].skillDefId);
                // Fails when the instance is marked invalid against its definition, when the node
                // is missing, or when a leveled skill needs a higher class level. Example: the
                // node requires level 10, the skill is level 1 and the class is level 8, so
                // validation fails.
                if (!allSkillInstances[i].validAgainstDef || nodeDef == null || (nodeDef.requiredLevel > 0 && allSkillInstances[i].level > 0 && nodeDef.requiredLevel > this._currentClass.level))
                {
                    return false;
                }
                // Fails when a child skill has levels while this parent is below the child's
                // required parent level. Example: the child needs parent level 3, the parent is at
                // 2 and the child is at 1.
                foreach (SkillTreeNodeDef childSkill in nodeDef.childSkills)
                {
                    SkillInst skillInstance = this._currentClass.GetSkillInstance((Skill)childSkill.skillDefId);
                    if (skillInstance != null && allSkillInstances[i].level < childSkill.parentSkillRequiredLevel && skillInstance.level > 0)
                    {
                        return false;
                    }
                }
                // A parent id other than -1 must exist in the tree.
                SkillTreeNodeDef parentSkill = skillTree.GetNodeDef(nodeDef.parentSkillDefId);
                if ((nodeDef.parentSkillDefId != -1) && (parentSkill == null))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Static so it can be called without the screen. The page list is stored for the unlock
        /// coroutine, and the purchase request goes to the server.
        /// </summary>
        public static void PurchaseGearInventoryRow(int rowIndex, List<CmpPage<CmpInventoryRow>> pagesToRefresh)
        {
            // Overwritten on every purchase, so only the most recent caller's pages get the unlock
            // flash.
            _pagesToRefresh = pagesToRefresh;
            PurchaseGearInventoryRowRequest req = new PurchaseGearInventoryRowRequest {
                function = "PlayerService.PurchaseGearInventoryRow",
                rowIndex = rowIndex
            };
            ServerManager.SendRequest(req, new Action<string>(InnerScreenChar.OnPurchaseGearInventoryRowCallback), null);
        }

        /// <summary>
        /// On success it stores the new row count and balances, then flashes the newest row. A
        /// failed response changes nothing.
        /// </summary>
        private static void OnPurchaseGearInventoryRowCallback(string jsonData)
        {
            PurchaseGearInventoryRowResponse resp = JsonUtility.FromJson<PurchaseGearInventoryRowResponse>(jsonData);
            if (resp.success)
            {
                PlayerManager.SetGearInventoryRowCount(resp.numGearRows);
                PlayerManager.SetGoldAndGemsFromServer(resp.goldBalance, resp.gemBalance, true);
                // The newest row is the last one: with 5 rows now owned, row index 4 is flashed.
                Game.StartCR(PlayInventoryRowUnlockCR(resp.numGearRows - 1));
            }
        }

        /// <summary>
        /// Flashes one row white, refreshes every row of the stored pages, then forces a full
        /// rebuild through the static instance.
        /// </summary>
        private static IEnumerator PlayInventoryRowUnlockCR(int unlockRowIndex)
        {
            // Integer division already drops the remainder. Row 4 maps to page 4 / 3 = 1 and row 4
            // % 3 = 1 within it.
            int pageIndex = Mathf.FloorToInt(unlockRowIndex / ROWS_PER_PAGE);
            int rowIndex = unlockRowIndex % ROWS_PER_PAGE;
            CmpPage<CmpInventoryRow> page = _pagesToRefresh[pageIndex];
            CmpInventoryRow row = page.rows[rowIndex];
            row.WhiteFlash_T.gameObject.SetActive(true);
            // Fades the white flash in over 0.2 s, refreshes the row while it is covered, then
            // fades the flash out over 0.2 s.
            yield return Game.StartCR(Coroutines.Fade(row.WhiteFlash_UISprite, 0f, 1f, 0.2f, null, 0f, null));
            row.Refresh();
            yield return Game.StartCR(Coroutines.Fade(row.WhiteFlash_UISprite, 1f, 0f, 0.2f, null, 0f, null));
            // Every row on every stored page is refreshed, since unlocking one row can change how
            // the others look.
            for (int i = 0; i < _pagesToRefresh.Count; i++)
            {
                CmpPage<CmpInventoryRow> refreshPage = _pagesToRefresh[i];
                for (int j = 0; j < refreshPage.rows.Count; j++)
                {
                    refreshPage.rows[j].Refresh();
                }
            }
            // A forced refresh marks the current tab dirty, so its pages are rebuilt with the new
            // capacity.
            instance.RefreshUI(true);
            yield return null;
        }

        /// <summary>
        /// Static, so it survives for the whole process and Init opens the Gear tab only once.
        /// </summary>
        private static bool _defaultedToGear;
    }
}
