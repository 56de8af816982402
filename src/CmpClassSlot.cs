/*
 * Builds a pooled UI slot for one character class and shows its icon, level, equipped mark, lock
 * and new badge. Spawn binds child widgets by name when a pooled object lacks them. SetContent
 * derives status flags from the definition and the player's instance, then drives every widget
 * from those flags. The static SetSelected highlights slots in a list by selectionIndex. Destroy
 * returns the object to the pool under cmpName.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PRIDALIN.DQ2
{
	public class CmpClassSlot : TinyCmp
	{
		public static GameObject prefab;
		public static string cmpName = "CmpClassSlot";

		public UISprite equiped;
		public UILabel level;

		public UISprite icon;
		public UISprite selectedFrame;
		public UISprite bg;
		public UISprite lockIcon;
		public UISprite dim;
		public UISprite newIcon;

	
		// Button
		public TinyButton button;

		// Data
		public CharacterClassDef def;
		public CharacterClassInst inst;
		public int selectionIndex;
		public int index;

		// Status
		public bool hasClass;
		public bool hasDef;
		public bool hasKeyItem;
		public bool disabled;
		public CharacterClass slotClass;

		public static CmpClassSlot Spawn(Transform parent, string transformName)
		{
			CmpClassSlot cmp = UIComponents.ObjFromPrefab<CmpClassSlot>(ref prefab, cmpName, parent);

			if (cmp != null)
			{
				cmp.transform.name = transformName;

				// Child lookups run only while icon is unset, so a reused pooled object keeps its
				// existing bindings; each Find expects the named child to exist.
				if (cmp.icon == null)
				{
					cmp.bg = cmp.transform.GetComponent<UISprite>();
					cmp.button = cmp.transform.GetComponent<TinyButton>();
					cmp.icon = cmp.transform.Find("icon").GetComponent<UISprite>();
					cmp.selectedFrame = cmp.transform.Find("selectedFrame").GetComponent<UISprite>();
					cmp.lockIcon = cmp.transform.Find("lock").GetComponent<UISprite>();
					cmp.dim = cmp.transform.Find("dim").GetComponent<UISprite>();
					cmp.equiped = cmp.transform.Find("equiped").GetComponent<UISprite>();
					cmp.level = cmp.transform.Find("level").GetComponent<UILabel>();
					cmp.newIcon = cmp.transform.Find("new_Icon").GetComponent<UISprite>();
				}
			}

			cmp.SetSelected(false);

			return cmp;
		}

        public override void LocalizationChanged(LocalizedLanguage newLanguage)
        {
            base.LocalizationChanged(newLanguage);

            // Rebuilding from the stored def and inst refreshes the localized level text.
            SetContent(def, inst);
        }

		public void SetContent(CharacterClassDef classDef, CharacterClassInst classInst)
		{
			this.def = classDef;
			this.inst = classInst;
			this.hasClass = inst != null;
			this.hasDef = classDef != null;
			this.slotClass = hasDef ? classDef.id : CharacterClass.None;
			// A negative requiredKeyItemDefId means no key item is needed; otherwise the player
			// must own it. Without a def this is false.
			this.hasKeyItem = hasDef ? classDef.requiredKeyItemDefId < 0 || PlayerManager.keyItems.keyItemDic.ContainsKey(classDef.requiredKeyItemDefId) : false;
			// Only a slot with a def can be disabled, so an empty slot shows no dim or lock.
			// Example: def with key item -1 and inst null gives hasKeyItem true, hasClass false,
			// disabled true.
			this.disabled = hasDef && (!hasKeyItem || !hasClass);

            icon.color = !disabled ? Colors.NORMAL_COLOR : Colors.DISABLED_COLOR;
			icon.spriteName = hasDef ? classDef.Icon : string.Empty;
			icon.gameObject.SetActive(hasDef);

            bg.spriteName = "slot_inv";
            equiped.gameObject.SetActive(hasClass && PlayerManager.CurrentCharacterClass == inst.classDefId);

            level.gameObject.SetActive(!disabled);
            // For an instance at level 5, {LEVEL} in the localized text becomes "5".
            level.text = hasClass ? LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", inst.level.ToString()) : string.Empty;

            dim.gameObject.SetActive(disabled);
            lockIcon.gameObject.SetActive(disabled);

            newIcon.gameObject.SetActive(hasClass && classInst.isNew);
		}

		public override void Destroy()
		{
			base.Destroy();
            ObjectPooling.Despawn(this, cmpName);
		}

		// helper method
		public static CmpClassSlot SetSelected(List<CmpClassSlot> slots, int selectedIndex)
		{
			CmpClassSlot selected = null;
			for (int i = 0; i < slots.Count; i++)
			{
				CmpClassSlot cmpSlot = slots[i];
				// Slots match on selectionIndex, not list position; if none match, null is
				// returned, and if several match, the last one wins.
				bool isSelected = cmpSlot.selectionIndex == selectedIndex;
				cmpSlot.SetSelected(isSelected);
				if (isSelected)
				{
					selected = cmpSlot;
					// Clearing isNew on the instance keeps later SetContent calls from showing the
					// badge again.
					if (cmpSlot.inst != null)
					{
						cmpSlot.newIcon.gameObject.SetActive(false);
						cmpSlot.inst.isNew = false;
					}
				}
			}

			return selected;
		}

		public void SetSelected(bool active)
		{
			this.selectedFrame.gameObject.SetActive(active);
		}
	}
}
