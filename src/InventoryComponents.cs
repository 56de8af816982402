/*
 * Builds the pooled UI components of the inventory and character screens: equip slots, inventory
 * slots, the rows and pages that hold them, page dots, a stats panel and tool mod slots. Each
 * component has a static Spawn that gets an instance from UIComponents.ObjFromPrefab and looks up
 * its child widgets only while its cached references are still empty. Each also has a Destroy that
 * passes it to ObjectPooling.Despawn under the same CMP_NAME. Content arrives through SetContent,
 * SetData or Refresh, which read the class instance and PlayerManager state each time; a null
 * class instance locks equip slots and hides per-class marks. Slots report clicks through
 * callbacks their owner sets, and inventory slots update chest timers through Tick.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.DQ2.Utils;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// A clickable slot; lastClick times double clicks (0 while no first click is pending).
    /// </summary>
    public class BaseSlot : TinyCmp
    {
        public float lastClick;
    }

    /// <summary>
    /// An equip slot of the character screen. The class decides whether the slot is unlocked.
    /// </summary>
    public class BaseEquipSlot : BaseSlot
    {
        /// <summary>
        /// Null means the slot is empty, as IsEmpty reports.
        /// </summary>
        public IInventoryItem data;
        public EquipSlotType slotType;
        public int slotIndex;
        /// <summary>
        /// Recomputed by every SetContent call.
        /// </summary>
        public EquipSlotState slotState;

        private TinyUIAnim _equipEffect;
        private TinyButton _button;
        private UISprite _highlight;
        private UISprite _lockIcon;
        /// <summary>
        /// The owner's handler. The button's click lambda reads this field at click time, so it can
        /// be set or swapped after the references are wired.
        /// </summary>
        private Action<BaseEquipSlot> _clickCallback;

        public bool IsEmpty
        {
            get { return data == null; }
        }

        /// <summary>
        /// The highlight and lock sprites may be null when the slot shows neither.
        /// </summary>
        public void SetEquipSlotReferences(TinyUIAnim equipEffect, TinyButton button, UISprite highlight, UISprite lockIcon)
        {
            _equipEffect = equipEffect;
            _button = button;
            _highlight = highlight;
            _lockIcon = lockIcon;
            // equipEffect and button must not be null, since only the highlight and lock are
            // checked. The effect object hides itself when its animation ends.
            _equipEffect.onAnimationFinished = () => _equipEffect.gameObject.SetActive(false);
            _button.clickCallback = () =>
            {
                if (_clickCallback != null)
                {
                    _clickCallback(this);
                }
            };
            // Starts unhighlighted, so a reused slot does not keep an old highlight.
            SetHighlighted(false);
        }

        public void SetEquipSlotType(EquipSlotType slotType, int slotIndex)
        {
            this.slotType = slotType;
            this.slotIndex = slotIndex;
            // Example: Weapon slot 1 gets the object name WeaponSlot1.
            name = slotType + "Slot" + slotIndex;
        }

        public void SetClickCallback(Action<BaseEquipSlot> callback, SoundFXType sound)
        {
            _clickCallback = callback;
            // Writes to the button, so SetEquipSlotReferences must have run first.
            _button.clickSound = sound;
        }

        public virtual void SetContent(IInventoryItem data, CharacterClassInst character)
        {
            this.data = data;
            // Unlocked only when a class is given and the index is below that class's unlocked
            // count for the type: with 2 unlocked, indices 0 and 1 are open and 2 is locked. A
            // null class locks every slot.
            slotState = character != null && slotIndex < character.GetUnlockedEquipSlotCount(slotType) ? EquipSlotState.Unlocked : EquipSlotState.Locked;
            if (_lockIcon != null)
            {
                _lockIcon.gameObject.SetActive(slotState == EquipSlotState.Locked);
            }
        }

        public void SetHighlighted(bool highlighted)
        {
            if (_highlight != null)
            {
                _highlight.gameObject.SetActive(highlighted);
            }
        }

        public void PlayEquipEffect()
        {
            _equipEffect.PlayAnimation(UIAnimationType.EquipFlash);
        }

        public void PlayEquipSound()
        {
            Audio.PlaySound(SoundFXType.UiEquip);
        }
    }

    public class CmpEquipSlot : BaseEquipSlot
    {
        private const string CMP_NAME = "CmpEquipSlot";
        private static GameObject prefab;

        private UISprite _frame;
        private UISprite _icon;
        private UILabel _level;
        private string _noDataSprite;

        public static CmpEquipSlot Spawn(Transform parent)
        {
            // The lookups below run only while _frame is unset, so a component that already has
            // its references skips them. The prefab must have Icon, Level, EquipEffect, Highlight
            // and Lock children.
            CmpEquipSlot cmp = UIComponents.ObjFromPrefab<CmpEquipSlot>(ref prefab, CMP_NAME, parent);
            if (cmp._frame == null)
            {
                cmp._frame = cmp.GetComponent<UISprite>();
                cmp._icon = cmp.transform.Find("Icon").GetComponent<UISprite>();
                cmp._level = cmp.transform.Find("Level").GetComponent<UILabel>();
                cmp.SetEquipSlotReferences(cmp.transform.Find("EquipEffect").GetComponent<TinyUIAnim>(), cmp.GetComponent<TinyButton>(), cmp.transform.Find("Highlight").GetComponent<UISprite>(), cmp.transform.Find("Lock").GetComponent<UISprite>());
            }
            return cmp;
        }

        public void SetNoDataBackgroundImage(string spriteName)
        {
            // Stored so that every later SetContent on an empty, unlocked slot shows this frame
            // again.
            _noDataSprite = spriteName;
            _frame.spriteName = spriteName;
        }

        /// <summary>
        /// A locked slot shows the locked frame, an empty one its type's frame, a filled one the
        /// item's icon and level.
        /// </summary>
        public override void SetContent(IInventoryItem data, CharacterClassInst character)
        {
            base.SetContent(data, character);
            // Locked wins over content: the locked frame shows even when the slot holds data,
            // though the icon below still shows whenever data is set.
            _frame.spriteName = slotState == EquipSlotState.Locked ? InnerScreenChar.LOCKED_SLOT_FRAME : (data == null ? _noDataSprite : "slot_inv");
            _icon.spriteName = data != null ? data.GetIconSpriteName() : string.Empty;
            _icon.gameObject.SetActive(data != null);
            // The level needs both an item and a class; zero or below leaves the label blank.
            int level = data != null && character != null ? data.GetModifiedLevel(character) : 0;
            _level.text = level > 0 ? level.ToString() : string.Empty;
        }

        public override void Destroy()
        {
            // Runs the base teardown before handing the component to the pool under its name.
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// A slot of the inventory pages: the item's icon, count, equipped and new marks, and for a
    /// chest its countdown.
    /// </summary>
    public class CmpInventorySlot : BaseSlot
    {
        private const string CMP_NAME = "CmpInventorySlot";
        private static GameObject prefab;

        public IInventoryItem data;
        public int index;
        public TinyButton button;

        private UISprite _icon;
        private UILabel _count;
        private UISprite _equipped;
        private UISprite _new;
        private UISprite _selected;
        private UILabel _timer;

        public static CmpInventorySlot Spawn(Transform parent)
        {
            // The child references are looked up once, keyed on button being unset.
            CmpInventorySlot cmp = UIComponents.ObjFromPrefab<CmpInventorySlot>(ref prefab, CMP_NAME, parent);
            if (cmp.button == null)
            {
                cmp.button = cmp.GetComponent<TinyButton>();
                cmp._icon = cmp.transform.Find("Icon").GetComponent<UISprite>();
                cmp._count = cmp.transform.Find("Count").GetComponent<UILabel>();
                cmp._equipped = cmp.transform.Find("Equipped").GetComponent<UISprite>();
                cmp._new = cmp.transform.Find("New").GetComponent<UISprite>();
                cmp._selected = cmp.transform.Find("Selected").GetComponent<UISprite>();
                cmp._timer = cmp.transform.Find("Timer").GetComponent<UILabel>();
            }
            // Reset on every spawn, so a pooled slot cannot pair a new click with one from its
            // earlier use.
            cmp.lastClick = 0f;
            // Clears the selection mark without sound, and the null class skips MarkSeen.
            cmp.SetSelected(false, true, null);
            return cmp;
        }

        /// <summary>
        /// Spawns count slots under parent; they are numbered on from the slots already there.
        /// </summary>
        public static void Populate(List<CmpInventorySlot> allSlots, List<CmpInventorySlot> rowSlots, Transform parent, int count)
        {
            for (int i = 0; i < count; i++)
            {
                CmpInventorySlot slot = Spawn(parent);
                // Example: with 10 slots already in allSlots and count 5, the new slots get
                // indices 10 to 14 and names Slot_10 to Slot_14, and each goes into both lists. A
                // count of 0 adds nothing.
                slot.index = allSlots.Count;
                slot.name = "Slot_" + slot.index;
                allSlots.Add(slot);
                rowSlots.Add(slot);
            }
        }

        public void SetContent(IInventoryItem data, CharacterClassInst character)
        {
            this.data = data;
            _icon.gameObject.SetActive(data != null);
            _icon.spriteName = data != null ? data.GetIconSpriteName() : string.Empty;
            // An ability the class has not found yet is shown dimmed.
            _icon.color = data is AbilityInventoryItem && !data.CanEquip(character) ? Colors.BIGTIME_DISABLED_COLOR : Colors.NORMAL_COLOR;
            ItemInst item = data as ItemInst;
            // Only ItemInst stacks show a count, and only above one: 1 shows nothing and 3 shows
            // x3.
            _count.text = item != null && item.count > 1 ? "x" + item.count : string.Empty;
            // Both marks need a class; without one they stay hidden.
            _equipped.gameObject.SetActive(data != null && character != null && data.IsEquipped(character));
            _new.gameObject.SetActive(data != null && character != null && data.IsNew(character));
            // Runs the timer at once, so a chest shows its state right away and a reused slot that
            // held a chest loses its old text.
            Tick(0f);
        }

        /// <summary>
        /// Selecting an item clears its new mark.
        /// </summary>
        public void SetSelected(bool selected, bool suppressSound, CharacterClassInst character)
        {
            _selected.gameObject.SetActive(selected);
            if (selected && !suppressSound)
            {
                Audio.PlaySound(SoundFXType.UiButton);
            }
            // Only an InventoryItem can be marked seen; for other data the new mark is left as it
            // is.
            InventoryItem item = data as InventoryItem;
            if (selected && item != null && character != null)
            {
                item.MarkSeen(character);
                // Deselecting later does not bring the mark back.
                _new.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A chest shows the time left while it unlocks, and "ready" once it can be opened.
        /// </summary>
        public void Tick(float dt)
        {
            ChestInst chest = data as ChestInst;
            if (chest == null)
            {
                _timer.text = string.Empty;
                return;
            }
            // The state is read from the chest on every tick, so the label switches to ready as
            // soon as CurrentState does.
            ChestState state = chest.CurrentState;
            if (state == ChestState.Unlocking)
            {
                // The time left is measured on ServerManager's clock up to openedAfterUnixTime.
                _timer.text = RenlaVan.TimeSpanExtensions.ToHMSTimeLeftString(ServerManager.GetTimeSpanUntil(chest.openedAfterUnixTime));
            }
            else
            {
                // A Locked chest shows no text.
                _timer.text = state == ChestState.Unlocked ? LocalizationManager.GetText("ui_chest_ready") : string.Empty;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Drops the item reference so a pooled slot does not keep it.
            data = null;
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// A row of five inventory slots. A gear row the player has not bought shows a lock, and the
    /// next one to buy its price and buy button.
    /// </summary>
    public class CmpInventoryRow : TinyCmp
    {
        private const string CMP_NAME = "CmpInventoryRow";
        private static GameObject prefab;

        public List<CmpInventorySlot> inventorySlots = new List<CmpInventorySlot>();
        [NonSerialized] public Transform Grid_T;
        [NonSerialized] public UIGrid Grid_UIGrid;
        [NonSerialized] public Transform WhiteFlash_T;
        [NonSerialized] public UISprite WhiteFlash_UISprite;
        [NonSerialized] public Transform LockedContainer_T;
        [NonSerialized] public Transform BuyButton_T;
        [NonSerialized] public TinyButton BuyButton_TinyButton;
        [NonSerialized] public UILabel Price_UILabel;
        [NonSerialized] public UISprite CurrencyIcon_UISprite;

        private InvSlotsType _type;
        private int _rowIndex;

        public static CmpInventoryRow Spawn(Transform parent)
        {
            CmpInventoryRow cmp = UIComponents.ObjFromPrefab<CmpInventoryRow>(ref prefab, CMP_NAME, parent);
            if (cmp.Grid_T == null)
            {
                Dictionary<string, Component> dic;
                // Gathers the row's components once into a name-keyed dictionary, and each
                // SetField below reads one entry by its name.
                InstaFinderUtils.DicAll(cmp.gameObject, out dic);
                cmp.Grid_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "Grid_T", dic);
                cmp.Grid_UIGrid = InstaFinderUtils.SetField<UIGrid>(CMP_NAME, "Grid_UIGrid", dic);
                cmp.WhiteFlash_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "WhiteFlash_T", dic);
                cmp.WhiteFlash_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "WhiteFlash_UISprite", dic);
                cmp.LockedContainer_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "LockedContainer_T", dic);
                cmp.BuyButton_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "BuyButton_T", dic);
                cmp.BuyButton_TinyButton = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "BuyButton_TinyButton", dic);
                cmp.Price_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Price_UILabel", dic);
                cmp.CurrencyIcon_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "CurrencyIcon_UISprite", dic);
            }
            return cmp;
        }

        public void SetData(InvSlotsType type, int rowIndex, Action<int> onPurchaseRowClicked)
        {
            _type = type;
            _rowIndex = rowIndex;
            name = "Row_" + rowIndex;
            WhiteFlash_T.gameObject.SetActive(false);
            // The row index is captured, so the buy button reports this row even after other rows
            // are set up.
            BuyButton_TinyButton.clickCallback = () => onPurchaseRowClicked(rowIndex);
            Refresh();
        }

        public void Refresh()
        {
            // Only gear rows lock; rows of other types are always open.
            bool locked = _type == InvSlotsType.Gear && _rowIndex >= PlayerManager.GearInventoryRowCount;
            GearInventoryRowDef rowDef = DefManager.GetGearInventoryRowDef(_rowIndex);
            // Example: with 3 gear rows owned, rows 0 to 2 show their grid. Row 3 shows a lock,
            // plus its price and buy button if a definition exists for it. Rows 4 and up show only
            // the lock.
            bool purchasable = locked && _rowIndex == PlayerManager.GearInventoryRowCount && rowDef != null;
            Grid_T.gameObject.SetActive(!locked);
            LockedContainer_T.gameObject.SetActive(locked);
            BuyButton_T.gameObject.SetActive(purchasable);
            if (purchasable)
            {
                Price_UILabel.text = rowDef.cost.ToString();
                // Any currency other than Gem shows the gold icon.
                CurrencyIcon_UISprite.spriteName = rowDef.currencyType == CurrencyType.Gem ? "icon_gem" : "icon_gold";
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Hands the row's slots to CleanupTinyCmpList before the row itself goes back to the
            // pool.
            UIComponents.CleanupTinyCmpList(inventorySlots);
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// A page of rows in the inventory scroll; only the page in the scroll's view shows its rows.
    /// </summary>
    public class CmpPage<T> : TinyCmp where T : TinyCmp
    {
        private const string CMP_NAME = "CmpPage";
        /// <summary>
        /// Static fields of a generic class exist once per type argument, so each CmpPage&lt;T&gt;
        /// keeps its own cached prefab.
        /// </summary>
        private static GameObject prefab;

        public int index;
        public List<T> rows;
        public UIGrid grid;

        private UISprite _background;

        public static CmpPage<T> Spawn(Transform parent)
        {
            CmpPage<T> cmp = UIComponents.ObjFromPrefab<CmpPage<T>>(ref prefab, CMP_NAME, parent);
            if (cmp.grid == null)
            {
                cmp.grid = cmp.transform.Find("Grid").GetComponent<UIGrid>();
                cmp._background = cmp.transform.Find("Background").GetComponent<UISprite>();
            }
            return cmp;
        }

        public void SetBackground(UISprite background)
        {
            _background.spriteName = background.spriteName;
        }

        public void TickActiveState(UIPanel clipPanel)
        {
            // A page counts as visible when its own position lies in the clip panel's view.
            bool visible = clipPanel.IsVisible(transform.position);
            // Toggles only on a change, so calling this every frame does no work while the state
            // holds.
            if (grid.gameObject.activeSelf != visible)
            {
                grid.gameObject.SetActive(visible);
                _background.gameObject.SetActive(visible);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // rows stays null until the owner assigns it.
            if (rows != null)
            {
                UIComponents.CleanupTinyCmpList(rows);
            }
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// A page dot.
    /// </summary>
    public class CmpMiniSelection : TinyCmp
    {
        private const string CMP_NAME = "CmpMiniSelection";
        private static GameObject prefab;

        public static void Populate(List<CmpMiniSelection> list, UIGrid grid, int count)
        {
            // Despawns the old dots first, so repeated calls replace the dots rather than add to
            // them.
            UIComponents.CleanupTinyCmpList(list);
            for (int i = 0; i < count; i++)
            {
                CmpMiniSelection cmp = UIComponents.ObjFromPrefab<CmpMiniSelection>(ref prefab, CMP_NAME, grid.transform);
                cmp.name = "PageDot_" + i;
                cmp.SetSelected(false);
                list.Add(cmp);
            }
            // Repositions once, after all the dots exist; a count of 0 leaves an empty grid.
            grid.Reposition();
        }

        public void SetSelected(bool selected)
        {
            // Looks up the sprite on every call.
            GetComponent<UISprite>().spriteName = selected ? "page_dot_on" : "page_dot_off";
        }

        public override void Destroy()
        {
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// The character stats panel: class, level, gold and gems, the attack and defense of the
    /// equipped gear with the change the selected gear would make, and the button to the classes.
    /// </summary>
    public class CmpCharacterStats : TinyCmp
    {
        private const string CMP_NAME = "CmpCharacterStats";
        private static GameObject prefab;

        [NonSerialized] public UILabel ClassName_UILabel;
        [NonSerialized] public UILabel Level_UILabel;
        [NonSerialized] public UILabel Gold_UILabel;
        [NonSerialized] public UILabel Gems_UILabel;
        [NonSerialized] public UILabel Attack_UILabel;
        [NonSerialized] public UILabel Defense_UILabel;
        [NonSerialized] public UILabel AttackDelta_UILabel;
        [NonSerialized] public TinyLabel AttackDelta_TinyLabel;
        [NonSerialized] public UILabel DefenseDelta_UILabel;
        [NonSerialized] public TinyLabel DefenseDelta_TinyLabel;
        [NonSerialized] public Transform Currency_T;
        [NonSerialized] public Transform ClassButton_T;
        [NonSerialized] public TinyButton ClassButton_TinyButton;
        [NonSerialized] public Transform ClassButtonNew_T;

        public static CmpCharacterStats Spawn(Transform parent, bool showClassButton, bool showCurrency)
        {
            CmpCharacterStats cmp = UIComponents.ObjFromPrefab<CmpCharacterStats>(ref prefab, CMP_NAME, parent);
            if (cmp.ClassName_UILabel == null)
            {
                Dictionary<string, Component> dic;
                InstaFinderUtils.DicAll(cmp.gameObject, out dic);
                cmp.ClassName_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "ClassName_UILabel", dic);
                cmp.Level_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Level_UILabel", dic);
                cmp.Gold_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Gold_UILabel", dic);
                cmp.Gems_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Gems_UILabel", dic);
                cmp.Attack_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Attack_UILabel", dic);
                cmp.Defense_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "Defense_UILabel", dic);
                cmp.AttackDelta_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "AttackDelta_UILabel", dic);
                cmp.AttackDelta_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "AttackDelta_TinyLabel", dic);
                cmp.DefenseDelta_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "DefenseDelta_UILabel", dic);
                cmp.DefenseDelta_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "DefenseDelta_TinyLabel", dic);
                cmp.Currency_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "Currency_T", dic);
                cmp.ClassButton_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "ClassButton_T", dic);
                cmp.ClassButton_TinyButton = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "ClassButton_TinyButton", dic);
                cmp.ClassButtonNew_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "ClassButtonNew_T", dic);
            }
            // The flags apply on every spawn, since a pooled panel may have been spawned with
            // other ones.
            cmp.ClassButton_T.gameObject.SetActive(showClassButton);
            cmp.Currency_T.gameObject.SetActive(showCurrency);
            // Assigned fresh each time, replacing any earlier handler.
            cmp.ClassButton_TinyButton.clickCallback = ScreenGame.ShowClasses;
            return cmp;
        }

        public void Refresh()
        {
            // Expects a current class instance; its level and equipment are read directly.
            CharacterClassInst classInst = PlayerManager.CurrentClassInst;
            ClassName_UILabel.text = PlayerManager.PlayerClassNameString;
            // The localized text must contain the {LEVEL} placeholder, which is replaced with the
            // level number.
            Level_UILabel.text = LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", classInst.level.ToString());
            Gold_UILabel.text = PlayerManager.Gold.ToString();
            Gems_UILabel.text = PlayerManager.Gems.ToString();
            Attack_UILabel.text = SumEquippedGear(classInst, true).ToString();
            Defense_UILabel.text = SumEquippedGear(classInst, false).ToString();
        }

        /// <summary>
        /// For selected gear that is not equipped: how attack and defense would change if it
        /// replaced the gear in the first slot of its type.
        /// </summary>
        public void RefreshStats(CmpInventorySlot selectedSlot)
        {
            // Refreshes the totals first, so the base stats and the deltas come from the same
            // state.
            Refresh();
            CharacterClassInst classInst = PlayerManager.CurrentClassInst;
            GearInstance gear = selectedSlot != null ? selectedSlot.data as GearInstance : null;
            // No selection, non-gear data or gear that is already equipped clears both deltas.
            if (gear == null || gear.IsEquipped(classInst))
            {
                SetDelta(AttackDelta_UILabel, AttackDelta_TinyLabel, 0);
                SetDelta(DefenseDelta_UILabel, DefenseDelta_TinyLabel, 0);
                return;
            }
            // Compared only with slot 0 of the gear's slot type. An empty slot counts as 0 attack
            // and 0 defense, so the delta is the gear's full value.
            GearInstance equipped = classInst.GetInventoryItemForEquipSlot(gear.GetEquipSlotType(), 0) as GearInstance;
            int attack = equipped != null ? equipped.GearDef.attack : 0;
            int defense = equipped != null ? equipped.GearDef.defense : 0;
            // Example: selected attack 12 against equipped 8 shows +4 in green, and defense 3
            // against 5 shows -2 in red.
            SetDelta(AttackDelta_UILabel, AttackDelta_TinyLabel, gear.GearDef.attack - attack);
            SetDelta(DefenseDelta_UILabel, DefenseDelta_TinyLabel, gear.GearDef.defense - defense);
        }

        private static void SetDelta(UILabel label, TinyLabel tinyLabel, int delta)
        {
            // Zero leaves the label blank. A negative number already carries its minus sign, so
            // only positives get a plus.
            label.text = delta == 0 ? string.Empty : (delta > 0 ? "+" : string.Empty) + delta;
            // Zero also sets red, but the label is blank, so no color shows.
            tinyLabel.Color = delta > 0 ? UILabelColorType.Green : UILabelColorType.Red;
        }

        private static int SumEquippedGear(CharacterClassInst classInst, bool attack)
        {
            int sum = 0;
            for (int i = 0; i < classInst.equipment.Count; i++)
            {
                // Each equipment entry is resolved to its item; entries that are empty or hold
                // something other than a GearInstance add nothing.
                GearInstance gear = classInst.GetInventoryItemForEquipSlot(classInst.equipment[i].slotType, classInst.equipment[i].slotIndex) as GearInstance;
                if (gear != null)
                {
                    sum += attack ? gear.GearDef.attack : gear.GearDef.defense;
                }
            }
            return sum;
        }

        /// <summary>
        /// Marks the class button while any owned class is new.
        /// </summary>
        public bool CheckForNewClasses()
        {
            // Reads every owned class's isNew flag on each call; the return value lets the caller
            // act on the same check.
            bool hasNew = PlayerManager.data.classes.Exists(c => c.isNew);
            ClassButtonNew_T.gameObject.SetActive(hasNew);
            return hasNew;
        }

        public override void Destroy()
        {
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// One mod of the equipped tool: its icon, dimmed when none is owned, and the count owned.
    /// </summary>
    public class CmpToolModificationSlot : TinyCmp
    {
        private const string CMP_NAME = "CmpToolModificationSlot";
        private static GameObject prefab;

        public TinyButton CmpToolModificationSlot_TinyButton;
        public ToolModDef toolModDef;

        private UISprite _icon;
        private UILabel _count;
        private UISprite _selected;

        public static CmpToolModificationSlot Spawn(Transform parent)
        {
            CmpToolModificationSlot cmp = UIComponents.ObjFromPrefab<CmpToolModificationSlot>(ref prefab, CMP_NAME, parent);
            if (cmp.CmpToolModificationSlot_TinyButton == null)
            {
                cmp.CmpToolModificationSlot_TinyButton = cmp.GetComponent<TinyButton>();
                cmp._icon = cmp.transform.Find("Icon").GetComponent<UISprite>();
                cmp._count = cmp.transform.Find("Count").GetComponent<UILabel>();
                cmp._selected = cmp.transform.Find("Selected").GetComponent<UISprite>();
            }
            return cmp;
        }

        public void SetContent(ToolDef toolDef, ToolModDef modDef)
        {
            toolModDef = modDef;
            // Example: mod 7 gets the object name ModSlot_7.
            name = "ModSlot_" + modDef.id;
            Refresh();
        }

        public void SetSelected(bool selected)
        {
            _selected.gameObject.SetActive(selected);
        }

        public void Refresh()
        {
            _icon.spriteName = toolModDef.Icon;
            // Dimmed unless HasModItems holds, so the default mod is always shown at normal color.
            _icon.color = toolModDef.HasModItems() ? Colors.NORMAL_COLOR : Colors.DISABLED_COLOR;
            ToolModInst inst = PlayerManager.GetToolModInst(toolModDef.id);
            // The default mod never shows a count. Another mod shows xN from its owned instance,
            // x0 included, and nothing when there is no instance.
            _count.text = !toolModDef.isDefaultMod && inst != null ? "x" + inst.count : string.Empty;
        }

        public override void Destroy()
        {
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }
}
