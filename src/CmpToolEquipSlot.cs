/*
 * Shows one tool in an equipment slot, with its icon, a level label capped at the character's
 * level and one child slot for each modification id in the tool's def. Spawn binds child
 * components once per instance through Instafind, then Initialize activates the slot, blanks the
 * icon and label and starts a new mod slot list. SetContent replaces all mod slots for the new
 * item, lays out the grid and calls Refresh. Clicking a mod slot selects it and shows its panel on
 * InnerScreenChar. A second click on the selected slot within the double-click time asks
 * InnerScreenChar to equip that mod, or the default mod when it is already equipped.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PRIDALIN.DQ2
{
    public class CmpToolEquipSlot : BaseEquipSlot
    {
        private const string CMP_NAME = "CmpToolEquipSlot";
        /// <summary>
        /// Shared by every instance and passed by ref to ObjFromPrefab, which can assign it once
        /// for later spawns.
        /// </summary>
        private static GameObject prefab;

        [System.NonSerialized]
        public bool instafound = false;
        [System.NonSerialized]
        public BoxCollider2D CmpToolEquipSlot_BoxCollider2D;
        [System.NonSerialized]
        public TinyButton CmpToolEquipSlot_TinyButton;
        [System.NonSerialized]
        public TinyLabel toolLevelLabel_TinyLabel;
        [System.NonSerialized]
        public TinyUIAnim equipEffect_TinyUIAnim;
        [System.NonSerialized]
        public Transform CmpToolEquipSlot_T;
        [System.NonSerialized]
        public Transform toolSpriteFrame_T;
        [System.NonSerialized]
        public Transform equipEffect_T;
        [System.NonSerialized]
        public Transform toolSpriteIcon_T;
        [System.NonSerialized]
        public Transform toolLevelLabel_T;
        [System.NonSerialized]
        public Transform ModificationsPanel_T;
        [System.NonSerialized]
        public Transform ModGrid_T;
        [System.NonSerialized]
        public Transform diamondL_T;
        [System.NonSerialized]
        public Transform diamondR_T;
        [System.NonSerialized]
        public Transform slotBG1_T;
        [System.NonSerialized]
        public Transform slotBG2_T;
        [System.NonSerialized]
        public Transform slotBG3_T;
        [System.NonSerialized]
        public Transform slotBG4_T;
        [System.NonSerialized]
        public Transform bg_T;
        [System.NonSerialized]
        public UIGrid ModificationsPanel_UIGrid;
        [System.NonSerialized]
        public UIGrid ModGrid_UIGrid;
        [System.NonSerialized]
        public UILabel toolLevelLabel_UILabel;
        [System.NonSerialized]
        public UISprite CmpToolEquipSlot_UISprite;
        [System.NonSerialized]
        public UISprite toolSpriteFrame_UISprite;
        [System.NonSerialized]
        public UISprite equipEffect_UISprite;
        [System.NonSerialized]
        public UISprite toolSpriteIcon_UISprite;
        [System.NonSerialized]
        public UISprite diamondL_UISprite;
        [System.NonSerialized]
        public UISprite diamondR_UISprite;
        [System.NonSerialized]
        public UISprite slotBG1_UISprite;
        [System.NonSerialized]
        public UISprite slotBG2_UISprite;
        [System.NonSerialized]
        public UISprite slotBG3_UISprite;
        [System.NonSerialized]
        public UISprite slotBG4_UISprite;
        [System.NonSerialized]
        public UISprite bg_UISprite;

        /// <summary>
        /// Entry i belongs to modificationDefIds[i] and sits at sibling index i; each slot's click
        /// callback captures that same i.
        /// </summary>
        public List<CmpToolModificationSlot> modSlots;
        /// <summary>
        /// The last mod slot clicked. ClearSelectedMod sets it back to null, and OnModSlotSelected
        /// compares it with the slot just clicked.
        /// </summary>
        public CmpToolModificationSlot selectedModSlot = null;

        /// <summary>
        /// The Time.time of the first click in a possible double-click; 0 means no click is
        /// pending.
        /// </summary>
        private float _lastModSlotClickTime;

        private void Instafind()
        {
            Dictionary<string, Component> dicAll;

            // Field names in the SetField calls below must match the keys DicAll builds from this
            // object's components.
            InstaFinderUtils.DicAll(this.gameObject, out dicAll);

            instafound = true;
            CmpToolEquipSlot_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "CmpToolEquipSlot_BoxCollider2D", dicAll);
            CmpToolEquipSlot_TinyButton = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "CmpToolEquipSlot_TinyButton", dicAll);
            toolLevelLabel_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(CMP_NAME, "toolLevelLabel_TinyLabel", dicAll);
            equipEffect_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>(CMP_NAME, "equipEffect_TinyUIAnim", dicAll);
            CmpToolEquipSlot_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "CmpToolEquipSlot_T", dicAll);
            toolSpriteFrame_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "toolSpriteFrame_T", dicAll);
            equipEffect_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "equipEffect_T", dicAll);
            toolSpriteIcon_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "toolSpriteIcon_T", dicAll);
            toolLevelLabel_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "toolLevelLabel_T", dicAll);
            ModificationsPanel_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "ModificationsPanel_T", dicAll);
            ModGrid_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "ModGrid_T", dicAll);
            diamondL_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "diamondL_T", dicAll);
            diamondR_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "diamondR_T", dicAll);
            slotBG1_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "slotBG1_T", dicAll);
            slotBG2_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "slotBG2_T", dicAll);
            slotBG3_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "slotBG3_T", dicAll);
            slotBG4_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "slotBG4_T", dicAll);
            bg_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "bg_T", dicAll);
            ModificationsPanel_UIGrid = InstaFinderUtils.SetField<UIGrid>(CMP_NAME, "ModificationsPanel_UIGrid", dicAll);
            ModGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>(CMP_NAME, "ModGrid_UIGrid", dicAll);
            toolLevelLabel_UILabel = InstaFinderUtils.SetField<UILabel>(CMP_NAME, "toolLevelLabel_UILabel", dicAll);
            CmpToolEquipSlot_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "CmpToolEquipSlot_UISprite", dicAll);
            toolSpriteFrame_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "toolSpriteFrame_UISprite", dicAll);
            equipEffect_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "equipEffect_UISprite", dicAll);
            toolSpriteIcon_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "toolSpriteIcon_UISprite", dicAll);
            diamondL_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "diamondL_UISprite", dicAll);
            diamondR_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "diamondR_UISprite", dicAll);
            slotBG1_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "slotBG1_UISprite", dicAll);
            slotBG2_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "slotBG2_UISprite", dicAll);
            slotBG3_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "slotBG3_UISprite", dicAll);
            slotBG4_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "slotBG4_UISprite", dicAll);
            bg_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "bg_UISprite", dicAll);
        }

        public static CmpToolEquipSlot Spawn(Transform parent)
        {
            var cmp = UIComponents.ObjFromPrefab<CmpToolEquipSlot>(ref prefab, CMP_NAME, parent);

            if (!cmp.instafound)
            {
                cmp.Instafind();
            }

            cmp.Initialize();
            return cmp;
        }

        private void Initialize()
        {
            // Re-enables the object if it is inactive, so a spawned slot is always visible.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // Hands the equip effect and the button to the base class, passing null for its last
            // two arguments.
            SetEquipSlotReferences(equipEffect_TinyUIAnim, CmpToolEquipSlot_TinyButton, null, null);

            this.toolSpriteIcon_UISprite.spriteName = string.Empty;
            this.toolLevelLabel_UILabel.text = string.Empty;

            // A fresh list on each spawn; slots from an earlier use are removed by Destroy through
            // CleanupModSlots.
            this.modSlots = new List<CmpToolModificationSlot>();
        }

        public override void Destroy()
        {
            base.Destroy();

            ObjectPooling.Despawn(this, CMP_NAME);

            CleanupModSlots();
        }

        private void CleanupModSlots()
        {
            // After the child slots are cleaned up, Reposition lays out whatever remains in the
            // grid.
            UIComponents.CleanupTinyCmpList(this.modSlots);
            this.ModGrid_UIGrid.Reposition();
        }

        public override void SetContent(IInventoryItem data, CharacterClassInst character)
        {
            base.SetContent(data, character);

            // Old mod slots are removed before new ones are spawned, so reusing the slot for
            // another tool never leaves extra entries, nor a selection or click time of theirs.
            CleanupModSlots();
            ClearSelectedMod();

            // Data that is not a ToolInst spawns no mod slots, and Refresh then blanks the slot
            // and hides the grid.
            var toolInst = data as ToolInst;
            if (toolInst != null)
            {
                for (int i = 0; i < toolInst.ToolDef.modificationDefIds.Length; i++)
                {
                    var modDefId = toolInst.ToolDef.modificationDefIds[i];
                    var modDef = DefManager.GetToolModDef<ToolModDef>(modDefId);
                    // Copied into a local so that each lambda captures its own index; a for-loop
                    // variable is shared, and capturing i would give every callback its final
                    // value.
                    int slotIndex = i;

                    var cmp = CmpToolModificationSlot.Spawn(this.ModGrid_T);
                    // Keeps the grid order the same as the def's modification order.
                    cmp.transform.SetSiblingIndex(slotIndex);
                    cmp.CmpToolModificationSlot_TinyButton.clickCallback = () => OnModSlotSelected(slotIndex);

                    cmp.SetContent(toolInst.ToolDef, modDef);
                    cmp.SetSelected(false);
                    this.modSlots.Add(cmp);
                }
            }

            // The grid is repositioned once, after every mod slot has been spawned.
            this.ModGrid_UIGrid.Reposition();
            Refresh(character);
        }

        public void ClearSelectedMod()
        {
            // Resets the double-click state too, so a click after this starts a new timing.
            selectedModSlot = null;
            _lastModSlotClickTime = 0;
            for (int i = 0; i < modSlots.Count; i++)
            {
                modSlots[i].SetSelected(false);
            }
        }

        /// <summary>
        /// Trace with a doubleClickTime of 0.5: slot 2 clicked at t=10 records 10 and selects it.
        /// Slot 2 clicked again at t=10.3 gives 0.3 &lt; 0.5, so the time resets to 0 and the mod
        /// is equipped. Clicking a different slot resets the time to 0 and selects that slot, so
        /// its next click only starts timing. A slow second click on the same slot replaces the
        /// stored time, and the next click is measured against it.
        /// </summary>
        private void OnModSlotSelected(int index)
        {
            if(_lastModSlotClickTime == 0f)
            {
                _lastModSlotClickTime = Time.time;
            }
            else
            {
                var cmp = modSlots[index];
                if(cmp != selectedModSlot)
                {
                    _lastModSlotClickTime = 0f;
                }
                else
                {
                    var time = Time.time;
                    if(time - _lastModSlotClickTime < UI.CurrentSettings.doubleClickTime)
                    {
                        _lastModSlotClickTime = 0f;

                        int modDefId = -1;
                        var toolInst = data as ToolInst;
                        if(toolInst != null)
                        {
                            // Double-clicking the mod that is already equipped swaps it back to
                            // the tool's default mod; any other mod is equipped as clicked.
                            if(toolInst.equippedModDefId == cmp.toolModDef.id)
                                modDefId = toolInst.ToolDef.DefaultModDefId;
                            else
                                modDefId = cmp.toolModDef.id;

                            InnerScreenChar.instance.TryToEquipToolMod(modDefId);
                        }
                    }
                    else
                    {
                        _lastModSlotClickTime = time;
                    }
                }
            }

            // Selection and the mod panel update on every click, including the one that triggers
            // equipping.
            selectedModSlot = modSlots[index];

            // Select just this one, deselect all others    
            for (int i = 0; i < modSlots.Count; i++)
            {
                modSlots[i].SetSelected(i == index);
            }

            InnerScreenChar.instance.ResetInventorySelections();
            InnerScreenChar.instance.ShowToolModPanel(modSlots[index].toolModDef);
        }

        /// <summary>
        /// With null or non-tool data, this blanks the icon, label and frame sprite and hides the
        /// mod grid. Level example: a modified level of 12 on a level 10 character shows 10 in
        /// LightBlue, 8 shows 8 in White, and 0 leaves the label empty.
        /// </summary>
        public void Refresh(CharacterClassInst character)
        {
            var toolInst = data as ToolInst;
            if(toolInst == null)
            {
                toolSpriteIcon_UISprite.spriteName = string.Empty;
                toolLevelLabel_UILabel.text = string.Empty;
                this.CmpToolEquipSlot_UISprite.spriteName = string.Empty;
                this.ModGrid_T.gameObject.SetActive(false);
                return;
            }

            this.toolSpriteIcon_UISprite.spriteName = data != null ? data.GetIconSpriteName() : string.Empty;
            if (data != null) this.toolSpriteIcon_UISprite.MakePixelPerfect();

            toolLevelLabel_TinyLabel.Color = UILabelColorType.White;
            var toolCharLevel = data != null ? data.GetModifiedLevel(character) : 0;
            if (toolCharLevel > character.level)
            {
                toolCharLevel = character.level;
                toolLevelLabel_TinyLabel.Color = UILabelColorType.LightBlue;
            }
            // The localized text's {LEVEL} placeholder is replaced with the capped level.
            this.toolLevelLabel_UILabel.text = data != null && toolCharLevel > 0 ? Game.TEXT("ui_common_level").Replace("{LEVEL}", toolCharLevel.ToString()) : string.Empty;
            
            // Only existing mod slots are refreshed; the set of slots changes only through
            // SetContent.
            for (int i = 0; i < modSlots.Count; i++)
            {
                modSlots[i].Refresh();
            }

            this.ModGrid_T.gameObject.SetActive(true);
        }
    }
}
