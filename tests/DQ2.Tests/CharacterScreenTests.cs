/*
 * These tests drive the character screen from the shared starting data, with clicks,
 * double-clicks, drags, taps, keys and waits. After each action they check sprites, label texts,
 * visibility and colours in the scene, and also read the client state and the fake server record.
 * `Wait` and `WaitUntil` move time forward so that animations, fades and server round trips finish
 * before the next assertion. Each test starts over from the starting data, so the slot numbers,
 * ids and counts used below all refer to that starting data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIDALIN.DQ2;
using UnityEngine;
using Xunit;

namespace DQ2.Tests
{
    /// <summary>
    /// The character screen (C1 to C13) from the starting data: Adventurer level 5, two of four
    /// ability slots unlocked, gear with legendaries of sets 1 and 2, potions of one shared
    /// cooldown, a quest map, an ability book, two tools and the Pickaxe's mods.
    /// </summary>
    public class CharacterScreenTests : GameTest
    {
        /// <summary>
        /// The same `CmpInventoryPanel` name sits under the ability, tool and mod containers, so
        /// each prefix selects which container's panel a label path points into.
        /// </summary>
        private const string ABIL = "AbilityPanelContainer/CmpInventoryPanel/";
        private const string TOOL = "ToolPanelContainer/CmpInventoryPanel/";
        private const string MOD = "ToolModPanelContainer/CmpInventoryPanel/";

        /// <summary>
        /// Reads the tint of the `UILabel` at the found object, so the tests can compare it with
        /// `Colors.GetLabelColor` or `Color.white`.
        /// </summary>
        private Color LabelColor(string nameOrPathTail)
        {
            return runner.Find(nameOrPathTail).GetComponent<UILabel>().color;
        }

        /// <summary>
        /// Returns the item id equipped in the slot of the given type and index on the current
        /// class, or -1 when no equipment entry matches.
        /// </summary>
        private long Equipped(EquipSlotType type, int index = 0)
        {
            EquippedItem entry = PlayerManager.CurrentClassInst.equipment.Find(e => e.slotType == type && e.slotIndex == index);
            return entry != null ? entry.itemId : -1;
        }

        /// <summary>
        /// With no clicks, the screen must already show page 0 of the gear, the equip slots, the
        /// stats, the currency and the new marks. The Tools tab is the only tab without a new mark.
        /// </summary>
        [Fact]
        public void C1_OpenShowsGearPagesEquipSlotsStatsAndNewMarks()
        {
            Assert.Equal("page_dot_on", Sprite("PageDot_0"));
            Assert.Equal("page_dot_off", Sprite("PageDot_1"));
            Assert.Equal("icon_gear_steel_sword", Sprite("Row_2/Grid/Slot_10/Icon"));
            Assert.True(IsShown("Slot_10/New"));
            Assert.True(IsShown("Slot_1/Equipped"));
            // Row 3 is not bought yet, so its row stays hidden on the first page.
            Assert.False(IsShown("Row_3"));
            Assert.Equal("icon_gear_leather_cap", Sprite("HelmetSlot0/Icon"));
            Assert.Equal("icon_gear_jade_amulet", Sprite("AccessorySlot1/Icon"));
            Assert.Equal("14", Text("CmpCharacterStats/Attack"));
            Assert.Equal("12", Text("CmpCharacterStats/Defense"));
            Assert.Equal("30", Text("Currency/Gems"));
            Assert.True(IsShown("IOARNew_Inv_Icon") && IsShown("IOARNew_Items_Icon") && IsShown("IOARNew_Abil_Icon"));
            Assert.False(IsShown("IOARNew_Tools_Icon"));
        }

        /// <summary>
        /// Each tab shows its own count and capacity in `IOARPageCount`: items 9/15, abilities 4/5,
        /// tools 2/5 and gear 11/30. Each tab also shows only its own side panel.
        /// </summary>
        [Fact]
        public void C2_TabsShowTheirInventoriesSlotsAndPanels()
        {
            Click("IOARTab_Items");
            Assert.Equal("tab_selected", Sprite("IOARTab_Items"));
            Assert.Equal("9/15", Text("IOARPageCount"));
            Assert.Equal("icon_item_health_potion", Sprite("ItemSlot0/Icon"));
            Assert.Equal("Wooden Chest", Text("CmpChestPanel/Name"));
            Click("IOARTab_Abil");
            Assert.Equal("4/5", Text("IOARPageCount"));
            Assert.Equal("inv_bg_1row", Sprite("CmpPage/Background"));
            Assert.Equal("icon_ability_guard", Sprite("AbilitySlot1/Icon"));
            Assert.Equal("Slash", Text(ABIL + "nameLabel"));
            Click("IOARTab_Tools");
            Assert.Equal("2/5", Text("IOARPageCount"));
            Assert.Equal("Pickaxe", Text(TOOL + "nameLabel"));
            // On the Tools tab the ability panel is hidden, even though it shares the
            // `CmpInventoryPanel` name with the tool panel.
            Assert.False(IsShown("AbilityPanelContainer/CmpInventoryPanel"));
            Click("IOARTab_Inv");
            Assert.Equal("11/30", Text("IOARPageCount"));
            Click("IOARTab_Skills");
            Assert.True(IsShown("InnerScreenSkills"));
            Assert.False(IsShown("InnerScreenChar"));
        }

        /// <summary>
        /// The buttons offered follow the selected item. Gear gets both trash and details, while an
        /// item such as Slot_6 on the Items tab gets details only.
        /// </summary>
        [Fact]
        public void C3_ASlotClickSelectsAndShowsWhatTheItemAllows()
        {
            Click("Slot_10");
            Assert.True(IsShown("Slot_10/Selected"));
            Assert.True(IsShown("ButtonTrash") && IsShown("ButtonDetails"));
            // The delta shows the change in the attack stat if the selected gear replaced the
            // current weapon. C4 traces it: 14 - 5 = 9 after equipping.
            Assert.Equal("-5", Text("AttackDelta"));
            // Selecting Slot_12 deselects Slot_10 and hides both buttons.
            Click("Slot_12");
            Assert.False(IsShown("Slot_10/Selected"));
            Assert.False(IsShown("ButtonTrash") || IsShown("ButtonDetails"));
            Click("IOARTab_Items");
            Click("Slot_6");
            Assert.False(IsShown("ButtonTrash"));
            Assert.True(IsShown("ButtonDetails"));
            Click("Slot_1");
            Assert.Equal("Silver Chest", Text("CmpChestPanel/Name"));
            Click("IOARTab_Abil");
            Click("Slot_2");
            Assert.Equal("Dash", Text(ABIL + "nameLabel"));
        }

        [Fact]
        public void C4_DoubleClicksAndSlotClicksEquipAndUnequip()
        {
            // A double-click equips the Steel Sword (id 111), and attack drops from 14 to 9 as
            // C3's delta predicted. The gear in Slot_0, which was equipped before, loses its
            // Equipped mark.
            DoubleClick("Slot_10");
            Assert.Equal("icon_gear_steel_sword", Sprite("WeaponSlot0/Icon"));
            Assert.Equal(111, Equipped(EquipSlotType.Weapon));
            Assert.Equal("9", Text("CmpCharacterStats/Attack"));
            Assert.False(IsShown("Slot_0/Equipped"));
            Assert.Equal("anim_EquipFlash", Sprite("WeaponSlot0/EquipEffect"));
            // The equip flash lasts under 0.6 seconds.
            Wait(0.6f);
            Assert.False(IsShown("WeaponSlot0/EquipEffect"));
            // A double-click on a filled equip slot empties it. The slot then shows its empty
            // sprite and is highlighted.
            DoubleClick("WeaponSlot0");
            Assert.Equal(-1, Equipped(EquipSlotType.Weapon));
            Assert.Equal("slot_weapon", Sprite("WeaponSlot0"));
            Assert.True(IsShown("WeaponSlot0/Highlight"));
            // Selecting gear and then clicking the matching equip slot also equips it, here the
            // Iron Sword, id 109.
            Click("Slot_8");
            Click("WeaponSlot0");
            Assert.Equal("icon_gear_iron_sword", Sprite("WeaponSlot0/Icon"));
            Assert.Equal(109, Equipped(EquipSlotType.Weapon));
        }

        [Fact]
        public void C5_ALegendaryPastTheLimitIsBlockedWithTheRuleBubbleThatFades()
        {
            // The starting data already wears the two allowed legendaries, so a double-click on
            // the legendary in Slot_6 is refused. The helmet stays 103.
            Wait(0.3f);
            DoubleClick("Slot_6");
            Wait(0.3f);
            Assert.Equal("Only 2 legendary items may be equipped.", Text("RulePanel_Label"));
            // The rule bubble points at the weapon and armor slots, not at the helmet slot, and it
            // is gone within 2.2 seconds.
            Assert.True(IsShown("WeaponSpeechArrow") && IsShown("ArmorSpeechArrow"));
            Assert.False(IsShown("HelmetSpeechArrow"));
            Assert.Equal(103, Equipped(EquipSlotType.Helmet));
            Wait(2.2f);
            Assert.False(IsShown("SpeechBubble"));
        }

        /// <summary>
        /// Dash costs 3 AP, shown in orange, and has a cooldown of 4, shown in white. Its upgrade
        /// button opens the upgrade sub-screen titled with the ability's name.
        /// </summary>
        [Fact]
        public void C6_AbilityPanelShowsCostsAndOpensTheUpgrade()
        {
            Click("IOARTab_Abil");
            Click("Slot_2");
            Assert.Equal("Charge ahead.", Text(ABIL + "descLabel"));
            Assert.Equal("3", Text(ABIL + "apLabel"));
            Assert.Equal(Colors.GetLabelColor(UILabelColorType.Orange), LabelColor(ABIL + "apLabel"));
            Assert.Equal("4", Text(ABIL + "cooldownLabel"));
            Assert.Equal(Color.white, LabelColor(ABIL + "cooldownLabel"));
            Assert.Equal("Level 1", Text(ABIL + "levelLabel"));
            Assert.Equal("Equip", Text(ABIL + "equipButton/equipButtonLabel"));
            Click(ABIL + "upgradeButton");
            Assert.Equal("Upgrade Dash", Text("SubScreenUpgrade/Title"));
            Click("CloseButton");
            // A locked ability shows "???" and a lock icon, and neither its equip button nor its
            // upgrade button is shown.
            Click("Slot_3");
            Assert.Equal("???", Text(ABIL + "nameLabel"));
            Assert.True(IsShown(ABIL + "iconContainer/Lock_Icon"));
            Assert.False(IsShown(ABIL + "equipButton") || IsShown(ABIL + "upgradeButton"));
        }

        /// <summary>
        /// The Pickaxe starts equipped, so the first click on the equip button unequips it, and the
        /// tool slot's sprite empties.
        /// </summary>
        [Fact]
        public void C7_ToolPanelEquipsUnequipsAndUpgrades()
        {
            Click("IOARTab_Tools");
            Click(TOOL + "equipButton");
            Assert.Equal(-1, Equipped(EquipSlotType.Tool));
            Assert.Equal(string.Empty, Sprite("ToolSlot0/toolSpriteIcon"));
            Assert.Equal("Equip", Text(TOOL + "equipButton/equipButtonLabel"));
            Click("Slot_1");
            Click(TOOL + "upgradeButton");
            Assert.Equal("Upgrade Fishing Rod", Text("SubScreenUpgrade/Title"));
            Click("CloseButton");
            // Equipping the Fishing Rod (302) while no tool is equipped puts its icon in the tool
            // slot.
            Click(TOOL + "equipButton");
            Assert.Equal(302, Equipped(EquipSlotType.Tool));
            Assert.Equal("icon_tool_fishing_rod", Sprite("ToolSlot0/toolSpriteIcon"));
            // The list is copied before `Clear` because `data.tools` is the list the screen reads.
            // Switching to another tab and back rebuilds the tool panel from that list.
            List<ToolInst> tools = new List<ToolInst>(PlayerManager.data.tools);
            PlayerManager.data.tools.Clear();
            Click("IOARTab_Inv");
            Click("IOARTab_Tools");
            Assert.Equal("No tool equipped", Text(TOOL + "noToolLabel"));
            Assert.False(IsShown(TOOL + "upgradeBg"));
            // A tool again after the empty view: its upgrade background is back.
            PlayerManager.data.tools.AddRange(tools);
            Click("IOARTab_Inv");
            Click("IOARTab_Tools");
            Assert.True(IsShown(TOOL + "upgradeBg"));
            Assert.False(IsShown(TOOL + "noToolLabel"));
        }

        /// <summary>
        /// The equipped tool shows Level 5 in light blue. Mod 63 has a count of 3, shown as "x3"
        /// both on its slot and in the mod panel.
        /// </summary>
        [Fact]
        public void C8_ModSlotsShowTheModPanelAndEquipThroughTheServer()
        {
            Click("IOARTab_Tools");
            Assert.Equal("Level 5", Text("ToolSlot0/toolLevelLabel"));
            Assert.Equal(Colors.GetLabelColor(UILabelColorType.LightBlue), LabelColor("ToolSlot0/toolLevelLabel"));
            Assert.Equal("x3", Text("ModSlot_63/Count"));
            Click("ModSlot_62");
            Assert.True(IsShown("ModSlot_62/Selected"));
            Assert.Equal("Power Strike", Text(MOD + "nameLabel"));
            Assert.Equal("Breaks hard rock at Level 6.", Text(MOD + "descLabel"));
            Assert.Equal("5", Text(MOD + "cooldownLabel"));
            // The second click on ModSlot_62 makes a double-click, and the equip only counts once
            // the server record shows mod 62.
            Click("ModSlot_62");
            WaitUntil(() => server.Record.tools[0].equippedModDefId == 62, "mod 62 on the server");
            Assert.Equal("Unequip", Text(MOD + "equipButton/equipButtonLabel"));
            // Unequipping a mod puts mod 61 back, not an empty mod.
            Click(MOD + "equipButton");
            WaitUntil(() => server.Record.tools[0].equippedModDefId == 61, "the default mod back");
            Click("ModSlot_63");
            Assert.Equal("x3", Text(MOD + "modIconContainer/modQuantityLabel"));
            Click(MOD + "equipButton");
            WaitUntil(() => server.Record.tools[0].equippedModDefId == 63, "mod 63 on the server");
            // Mod 66 offers no equip button, and a double-click on it changes neither the client
            // nor the server from 63.
            Click("ModSlot_66");
            Assert.False(IsShown(MOD + "equipButton"));
            DoubleClick("ModSlot_66");
            Wait(0.3f);
            Assert.Equal(63, PlayerManager.data.tools[0].equippedModDefId);
            Assert.Equal(63, server.Record.tools[0].equippedModDefId);
        }

        [Fact]
        public void C9_TrashRecyclesGearAndDeletesItemsOnTheServer()
        {
            // Slot_8 holds the Iron Sword (109). Gear is recycled locally: the count goes from 11
            // to 10 after the trash animation.
            Click("Slot_8");
            Click("ButtonTrash");
            Assert.Equal("Recycle Iron Sword?", Text("PopupConfirmation/Body"));
            Click("YesButton");
            Assert.True(IsShown("IOARScroll/Anim_TrashPoof"));
            Wait(1f);
            Assert.Equal("10/30", Text("IOARPageCount"));
            Assert.DoesNotContain(PlayerManager.data.gear, g => g.id == 109);
            // The rebuilt pages keep the selection where it was, on the gear that moved up.
            Assert.Equal("icon_gear_leather_armor", Sprite("Slot_8/Icon"));
            Assert.True(IsShown("Slot_8/Selected") && IsShown("Slot_9/New"));
            // Items are deleted through `ItemService.DeleteItem`. The potion is gone from both the
            // client and the server, and the count goes from 9 to 8.
            Click("IOARTab_Items");
            Click("Slot_5");
            Click("ButtonTrash");
            Assert.Equal("Delete Mana Potion?", Text("PopupConfirmation/Body"));
            Click("YesButton");
            WaitUntil(() => !PlayerManager.data.items.Exists(i => i.id == 203), "the deleted potion");
            Assert.DoesNotContain(server.Record.items, i => i.id == 203);
            Wait(1f);
            Assert.Equal("8/15", Text("IOARPageCount"));
            // After the deletion nothing is selected, so the trash button is hidden.
            Assert.False(IsShown("ButtonTrash"));
        }

        [Fact]
        public void C9_ARefusedDeleteKeepsTheItem()
        {
            // Item 206 is removed only from the server record, so the server refuses the delete.
            // The client then keeps the item and still counts 9/15.
            server.Record.items.RemoveAll(i => i.id == 206);
            Click("IOARTab_Items");
            Click("Slot_8");
            Click("ButtonTrash");
            Click("YesButton");
            WaitUntil(() => requests.Contains("ItemService.DeleteItem -> refused"), "the refusal");
            Wait(1f);
            Assert.Contains(PlayerManager.data.items, i => i.id == 206);
            Assert.Equal("9/15", Text("IOARPageCount"));
        }

        /// <summary>
        /// The details popup is titled with the item's name. On the Items tab a double-click on
        /// Slot_6 opens the same popup as the Details button.
        /// </summary>
        [Fact]
        public void C10_DetailsShowTheGearItemAndChestNames()
        {
            Click("Slot_10");
            Click("ButtonDetails");
            Assert.Equal("Steel Sword", Text("PopupConfirmation/Title"));
            Click("OkButton");
            Click("IOARTab_Items");
            DoubleClick("Slot_6");
            Assert.Equal("Old Map", Text("PopupConfirmation/Title"));
            Click("OkButton");
            Click("Slot_1");
            Click("ButtonDetails");
            Assert.Equal("Silver Chest", Text("PopupConfirmation/Title"));
        }

        [Fact]
        public void C11_GearRowsAreBoughtWithGoldMissingGoldAndGems()
        {
            // A swipe past the page threshold centres the second page.
            runner.Drag("IOARPagesGrid", -100f, 0f);
            Assert.Equal("page_dot_on", Sprite("PageDot_1"));
            // Only the first locked row, Row_3, offers a buy button, priced at 200 gold.
            Assert.Equal("200", Text("Row_3/LockedContainer/BuyButton/Price"));
            Assert.False(IsShown("Row_4/LockedContainer/BuyButton"));
            // With 100 gold the 200-gold row is refused. The row count stays 3 and the row's grid
            // stays hidden.
            server.Record.gold = 100;
            Click("Row_3/LockedContainer/BuyButton");
            WaitUntil(() => requests.Contains("PlayerService.PurchaseGearInventoryRow -> refused"), "the refusal");
            Wait(0.5f);
            Assert.Equal(3, PlayerManager.GearInventoryRowCount);
            Assert.False(IsShown("Row_3/Grid"));
            // With 500 gold the purchase succeeds: 500 - 200 leaves 300 gold, and the next row's
            // price rises to 600. The white flash plays, and after 0.5 seconds the row's grid is
            // shown.
            server.Record.gold = 500;
            Click("Row_3/LockedContainer/BuyButton");
            WaitUntil(() => PlayerManager.GearInventoryRowCount == 4, "row 3 bought");
            Assert.True(IsShown("Row_3/WhiteFlash"));
            Wait(0.5f);
            Assert.True(IsShown("Row_3/Grid"));
            Assert.Equal("300", Text("Currency/Gold"));
            Assert.Equal("600", Text("Row_4/LockedContainer/BuyButton/Price"));
            // 300 gold against a price of 600 leaves 300 missing, which the popup offers for 3
            // gems. After the purchase the server shows 0 gold, 27 gems (30 - 3) and 5 rows.
            Click("Row_4/LockedContainer/BuyButton");
            Assert.Equal("Buy the missing 300 gold for 3 gems?", Text("PopupConfirmation/Body"));
            Click("YesButton");
            WaitUntil(() => PlayerManager.GearInventoryRowCount == 5, "row 4 bought");
            Assert.Equal(0, server.Record.gold);
            Assert.Equal(27, server.Record.gems);
            Assert.Equal(5, server.Record.gearInventoryRows);
            Wait(0.5f);
            // Only 27 gems are left, and the popup shows "Not enough gems" when the next row is
            // tried.
            Click("Row_5/LockedContainer/BuyButton");
            Assert.Equal("Not enough gems", Text("PopupConfirmation/Title"));
        }

        /// <summary>
        /// Switching to the Warrior happens on the classes screen. Pressing Escape returns to the
        /// character screen, which shows the forced skills-reset popup because the class's
        /// invalid-skills flag is set.
        /// </summary>
        [Fact]
        public void C12_InvalidSkillsAskForTheForcedResetOnOpening()
        {
            Click("ClassButton");
            Click("ClassSlot_1");
            Click("ClassInfo_Switch");
            Click("YesButton");
            WaitUntil(() => PlayerManager.CurrentCharacterClass == CharacterClass.Warrior, "the switch");
            runner.Key(KeyCode.Escape);
            Assert.Equal("Skills reset", Text("PopupConfirmation/Title"));
            Assert.True(PlayerManager.CurrentClassInst.invalidSkillsFlag);
            // Confirming opens the skills screen. The reset leaves one skill on both the client
            // and the server, and the server still holds 500 gold.
            Click("OkButton");
            Assert.True(IsShown("InnerScreenSkills"));
            WaitUntil(() => PlayerManager.CurrentClassInst.skills.Count == 1, "the forced reset");
            Assert.Single(server.Record.GetClass(CharacterClass.Warrior).skills);
            Assert.Equal(500, server.Record.gold);
        }

        [Fact]
        public void C13_NewMarksClearAsItemsAreSeen()
        {
            // Selecting an item clears its own new mark and, here, its tab's new mark. For the
            // ability Dash (id 13), the `isNew` flag is cleared on the class instance itself.
            Assert.True(IsShown("IOARNew_Skills_Icon") && IsShown("ClassButtonNew"));
            Click("Slot_10");
            Assert.False(IsShown("IOARNew_Inv_Icon") || IsShown("Slot_10/New"));
            Click("IOARTab_Items");
            Click("Slot_8");
            Assert.False(IsShown("IOARNew_Items_Icon"));
            Click("IOARTab_Abil");
            Assert.True(IsShown("Slot_2/New"));
            Click("Slot_2");
            Assert.False(IsShown("IOARNew_Abil_Icon"));
            Assert.False(PlayerManager.CurrentClassInst.GetAbilityInstance(13).isNew);
        }

        /// <summary>
        /// Armor 108 is worn once the double-click is handled, and the rule text appears at the
        /// same time.
        /// </summary>
        [Fact]
        public void LegendaryLimitLetsOneSetGrowAndAllowsOnlyReplacementsPastIt()
        {
            Wait(0.3f);
            DoubleClick("Slot_7");
            Wait(0.3f);
            Assert.Equal(108, Equipped(EquipSlotType.Armor));
            Assert.Equal("Only 2 legendary items may be equipped.", Text("RulePanel_Label"));
            Wait(0.6f);
            // The helmet in Slot_5 is refused while that armor is worn and stays 103. Replacing
            // the armor with 102 lets the same helmet, 106, go on without a bubble.
            DoubleClick("Slot_5");
            Assert.Equal(103, Equipped(EquipSlotType.Helmet));
            Wait(0.6f);
            DoubleClick("Slot_1");
            Assert.Equal(102, Equipped(EquipSlotType.Armor));
            Wait(0.6f);
            DoubleClick("Slot_5");
            Wait(0.3f);
            Assert.Equal(106, Equipped(EquipSlotType.Helmet));
            Assert.False(IsShown("SpeechBubble"));
            Wait(0.6f);
            // Once helmet 106 is worn, armor 108 can no longer go back on, and the armor stays
            // 102.
            DoubleClick("Slot_7");
            Assert.Equal(102, Equipped(EquipSlotType.Armor));
        }

        [Fact]
        public void OnePotionOfASharedCooldownAndNoAbilityBook()
        {
            // The health potion in Slot_4 is refused with the rule text, and item slot 1 stays
            // empty.
            Click("IOARTab_Items");
            Wait(0.3f);
            DoubleClick("Slot_4");
            Wait(0.3f);
            Assert.Equal("Only one health potion may be equipped.", Text("RulePanel_Label"));
            Assert.Equal(-1, Equipped(EquipSlotType.Item, 1));
            // Neither a double-click on Slot_7 nor a click on the item slot after it equips
            // anything.
            DoubleClick("Slot_7");
            Click("ItemSlot1");
            Assert.Equal(-1, Equipped(EquipSlotType.Item, 1));
            // The Mana Potion (203) is accepted into the free item slot 1.
            DoubleClick("Slot_5");
            Assert.Equal("icon_item_mana_potion", Sprite("ItemSlot1/Icon"));
            Assert.Equal(203, Equipped(EquipSlotType.Item, 1));
        }

        [Fact]
        public void LockedSlotsPointTheRuleAtThemAndTakeNothing()
        {
            // Ability slots 0 and 1 are unlocked and 2 and 3 are locked, as their sprites show.
            Click("IOARTab_Abil");
            Wait(0.3f);
            Assert.Equal("slot_inv", Sprite("AbilitySlot1"));
            Assert.Equal("slot_inv_locked", Sprite("AbilitySlot2"));
            Click("Slot_2");
            // Clicking a locked slot with Dash selected shows the unlock rule. Dash does not go
            // into slot 3.
            Click("AbilitySlot3");
            Wait(0.3f);
            Assert.Equal("Unlock this slot with skills.", Text("RulePanel_Label"));
            Assert.True(IsShown("WeaponSpeechArrow") && IsShown("ArmorSpeechArrow"));
            Assert.False(IsShown("HelmetSpeechArrow"));
            Assert.Equal(-1, Equipped(EquipSlotType.Ability, 3));
        }

        [Fact]
        public void EquipModeIsEnteredWithFullSlotsAndLeftByCancelTapOrSwap()
        {
            Click("IOARTab_Abil");
            // With both unlocked ability slots full, a double-click enters equip mode instead of
            // equipping. The button then reads Cancel and both slots are highlighted.
            DoubleClick("Slot_2");
            Assert.Equal("Cancel", Text(ABIL + "equipButton/equipButtonLabel"));
            Assert.True(IsShown("AbilitySlot0/Highlight") && IsShown("AbilitySlot1/Highlight"));
            // A tap away from the slots leaves equip mode. The equip button then toggles it: the
            // first press enters, the next press cancels.
            runner.Tap(2, 2);
            Assert.Equal("Equip", Text(ABIL + "equipButton/equipButtonLabel"));
            Assert.False(IsShown("AbilitySlot0/Highlight"));
            Click(ABIL + "equipButton");
            Assert.Equal("Cancel", Text(ABIL + "equipButton/equipButtonLabel"));
            Click(ABIL + "equipButton");
            Assert.Equal("Equip", Text(ABIL + "equipButton/equipButtonLabel"));
            // Entering equip mode and then clicking slot 0 puts Dash (13) there, and the button
            // now offers Unequip.
            Click(ABIL + "equipButton");
            Click("AbilitySlot0");
            Assert.Equal(13, Equipped(EquipSlotType.Ability));
            Assert.Equal("icon_ability_dash", Sprite("AbilitySlot0/Icon"));
            Assert.Equal("Unequip", Text(ABIL + "equipButton/equipButtonLabel"));

            // Items too: the Smoke Bomb fills the free item slot, then the Mana Potion enters equip
            // mode over the two unlocked slots, never the locked ones.
            Click("IOARTab_Items");
            // The wait lets the Smoke Bomb's equip finish before the next double-click.
            DoubleClick("Slot_8");
            Wait(0.6f);
            DoubleClick("Slot_5");
            // Only item slots 0 and 1 are highlighted. ItemSlot2 shows no icon.
            Assert.True(IsShown("ItemSlot0/Highlight") && IsShown("ItemSlot1/Highlight"));
            Assert.False(IsShown("ItemSlot2/Icon"));
            Click("ItemSlot1");
            Assert.Equal(203, Equipped(EquipSlotType.Item, 1));
            Assert.Equal("icon_item_mana_potion", Sprite("ItemSlot1/Icon"));
        }

        [Fact]
        public void OnlyTwoClicksWithinTheDoubleClickTimeEquip()
        {
            // Two clicks one second apart do not make a double-click, so the weapon stays 101. The
            // third click, made within the double-click time of the second, equips 111.
            Click("Slot_10");
            Wait(1f);
            Click("Slot_10");
            Assert.Equal(101, Equipped(EquipSlotType.Weapon));
            Click("Slot_10");
            Assert.Equal(111, Equipped(EquipSlotType.Weapon));
            Click("IOARTab_Tools");
            // For mods a double-click needs two clicks on the same slot. The sequence 62, wait,
            // 62, 63, 62 has no such pair, so the tool keeps 61. The final click on 62 pairs with
            // the one before it and equips 62.
            Click("ModSlot_62");
            Wait(1f);
            Click("ModSlot_62");
            Click("ModSlot_63");
            Click("ModSlot_62");
            Assert.Equal(61, PlayerManager.data.tools[0].equippedModDefId);
            Click("ModSlot_62");
            Assert.Equal(62, PlayerManager.data.tools[0].equippedModDefId);
        }

        [Fact]
        public void PageCountFollowsGearRowsOrItemsPerPage()
        {
            Assert.Equal("11/30", Text("IOARPageCount"));
            // 9 items plus 7 makes 16, more than one page of 15 holds. The capacity becomes 30 and
            // a second page dot appears.
            for (int i = 0; i < 7; i++)
            {
                PlayerManager.data.items.Add(new ItemInst { id = 210 + i, defId = 36 });
            }
            Click("IOARTab_Items");
            Assert.Equal("16/30", Text("IOARPageCount"));
            Assert.True(IsShown("PageDot_1"));
            // The Abilities tab keeps 4/5 and has no second page.
            Click("IOARTab_Abil");
            Assert.Equal("4/5", Text("IOARPageCount"));
            Assert.False(IsShown("PageDot_1"));
        }
    }
}
