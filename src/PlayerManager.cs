/*
 * Holds the player's state in static fields. Load fills them from the saved JSON file, or from the
 * bundled starting player when there is no save, and Save writes data back to that file. The
 * fields keyItems, npcStateData, emberPrint and playerAchievements point into data, so Load must
 * run before anything reads them, and each later Load sets them again. Screens read balances,
 * inventories and class instances through the accessors. Server replies write into data through
 * the setters, TrySwitchCharacter and AddRewards. Ability inventory entries are made on first use
 * and kept in a cache keyed by def id, which Load empties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// The player's data on this device: loaded from the local save, else from the starting
    /// player, and changed by the screens and by the server's replies.
    /// </summary>
    public static class PlayerManager
    {
        /// <summary>
        /// File name under Application.persistentDataPath; Load reads it and Save overwrites it.
        /// </summary>
        private const string SAVE_FILE = "player.json";
        /// <summary>
        /// Resources path of a text asset with the starting player's JSON, used only when no save
        /// file exists.
        /// </summary>
        private const string STARTING_PLAYER = "StartingPlayer";

        public static PlayerData data;
        /// <summary>
        /// True from the moment TrySwitchCharacter sends its request until its reply or error
        /// arrives; Load also clears it.
        /// </summary>
        public static bool processingRequest;
        public static KeyItemsData keyItems;
        public static NPCStateData npcStateData;
        public static PlayerDisplayData displayData;
        public static EmberPrintData emberPrint;
        public static PlayerAchievements playerAchievements;

        public static event Action OnClassSwitch;

        /// <summary>
        /// Holds one AbilityInventoryItem per ability def id, so repeated inventory builds hand out
        /// the same objects; Load replaces it with an empty dictionary.
        /// </summary>
        private static Dictionary<int, AbilityInventoryItem> _abilityItems = new Dictionary<int, AbilityInventoryItem>();

        /// <summary>
        /// Looked up in data on every read, so it follows the current class as soon as
        /// data.currentClass changes.
        /// </summary>
        public static CharacterClassInst CurrentClassInst
        {
            get { return data.GetClass(data.currentClass); }
        }

        public static CharacterClass CurrentCharacterClass
        {
            get { return data.currentClass; }
        }

        public static string PlayerClassNameString
        {
            get { return DefManager.GetCharacterDefForClass(CurrentCharacterClass).Name; }
        }

        public static long Gems
        {
            get { return data.gems; }
        }

        public static long Gold
        {
            get { return data.gold; }
        }

        public static int GearInventoryRowCount
        {
            get { return data.gearInventoryRows; }
        }

        private static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, SAVE_FILE); }
        }

        public static void Load()
        {
            // A save on disk wins over the starting player; JsonUtility builds a fresh PlayerData,
            // so references taken before Load still point at the old objects.
            string json = File.Exists(SavePath) ? File.ReadAllText(SavePath) : Resources.Load<TextAsset>(STARTING_PLAYER).text;
            data = JsonUtility.FromJson<PlayerData>(json);
            keyItems = data.keyItems;
            npcStateData = data.npcStateData;
            emberPrint = data.emberPrint;
            playerAchievements = data.playerAchievements;
            processingRequest = false;
            // Drops every OnClassSwitch subscriber, so listeners have to subscribe again after
            // each Load.
            OnClassSwitch = null;
            _abilityItems = new Dictionary<int, AbilityInventoryItem>();
        }

        public static void Save()
        {
            // Only data is serialized, as indented JSON replacing the previous save; the shortcut
            // fields reach the file only through the objects they share with data.
            File.WriteAllText(SavePath, JsonUtility.ToJson(data, true));
        }

        public static CharacterClassInst GetClassInstance(CharacterClass characterClass)
        {
            return data.GetClass(characterClass);
        }

        public static void SetGemsFromServer(long gems)
        {
            data.gems = gems;
        }

        public static void SetGoldFromServer(long gold)
        {
            data.gold = gold;
        }

        /// <summary>
        /// Overwrites both balances with the server's totals rather than adding to them.
        /// </summary>
        public static void SetGoldAndGemsFromServer(long gold, long gems, bool fromPurchase)
        {
            data.gold = gold;
            data.gems = gems;
        }

        public static void SetGearInventoryRowCount(int numRows)
        {
            data.gearInventoryRows = numRows;
        }

        public static void DeleteChestInstance(int chestId)
        {
            // Removes every chest with that id; an unknown id leaves the list unchanged.
            data.chests.RemoveAll(c => c.id == chestId);
        }

        public static bool HasChestUnlocking()
        {
            return data.chests.Exists(c => c.CurrentState == ChestState.Unlocking);
        }

        public static BlessingInst GetBlessingInst(int blessingDefId)
        {
            // Returns the first blessing with that def id, or null when the player has none.
            return data.blessings.Find(b => b.blessingDefId == blessingDefId);
        }

        public static ToolModInst GetToolModInst(int toolModDefId)
        {
            return data.toolMods.Find(m => m.defId == toolModDefId);
        }

        /// <summary>
        /// True once when an active blessing has run out; the blessing is then over.
        /// </summary>
        public static bool CheckBlessingExpired()
        {
            bool expired = false;
            // Expiry is compared in whole Unix seconds.
            long now = ServerManager.GetServerUnixTime();
            for (int i = 0; i < data.blessings.Count; i++)
            {
                BlessingInst blessing = data.blessings[i];
                // An expiry of zero marks a blessing with no running timer, so it is skipped; an
                // expiry of 1000 with now at 1000 already counts as run out.
                if (blessing.expiresUnixTime > 0 && now >= blessing.expiresUnixTime)
                {
                    // Zeroing the time makes the report one-shot: the next call skips this
                    // blessing and returns false unless another one has run out.
                    blessing.expiresUnixTime = 0;
                    expired = true;
                }
            }
            return expired;
        }

        /// <summary>
        /// Gear; chests then items; the class's abilities, found or not; tools.
        /// </summary>
        public static List<IInventoryItem> GetInventoryForType(InvSlotsType type, CharacterClassInst classInst)
        {
            // A new list on each call, so callers can reorder or trim it without touching data.
            List<IInventoryItem> inventory = new List<IInventoryItem>();
            switch (type)
            {
                case InvSlotsType.Gear:
                    inventory.AddRange(data.gear.ConvertAll(g => (IInventoryItem)g));
                    break;
                case InvSlotsType.Items:
                    // Chests are added before items, so they always head the Items list.
                    inventory.AddRange(data.chests.ConvertAll(c => (IInventoryItem)c));
                    inventory.AddRange(data.items.ConvertAll(i => (IInventoryItem)i));
                    break;
                case InvSlotsType.Abilities:
                    // Abilities come from the game defs rather than from data: every ability whose
                    // def belongs to the class is listed, in def order.
                    List<AbilityDef> defs = Game.def.abilityDefs;
                    for (int i = 0; i < defs.Count; i++)
                    {
                        if (defs[i].characterClass == classInst.classDefId)
                        {
                            inventory.Add(GetAbilityItem(defs[i]));
                        }
                    }
                    break;
                case InvSlotsType.Tools:
                    inventory.AddRange(data.tools.ConvertAll(t => (IInventoryItem)t));
                    break;
            }
            return inventory;
        }

        public static AbilityInventoryItem GetAbilityItem(AbilityDef def)
        {
            AbilityInventoryItem item;
            // Creates the entry on the first request for a def and reuses it afterwards, so state
            // kept on the item lasts until the next Load.
            if (!_abilityItems.TryGetValue(def.id, out item))
            {
                item = new AbilityInventoryItem(def);
                _abilityItems.Add(def.id, item);
            }
            return item;
        }

        /// <summary>
        /// The item that an equip slot of this type holds under this id.
        /// </summary>
        public static IInventoryItem GetEquippableItem(EquipSlotType slotType, long itemId)
        {
            switch (slotType)
            {
                case EquipSlotType.Item:
                    return data.items.Find(i => i.id == itemId);
                case EquipSlotType.Ability:
                    // The slot stores an ability def id in the long id; an unknown id gives null
                    // instead of a cached item.
                    AbilityDef def = Game.def.GetAbilityDef((int)itemId);
                    return def != null ? GetAbilityItem(def) : null;
                case EquipSlotType.Tool:
                    return data.tools.Find(t => t.id == itemId);
                // Every slot type other than Item, Ability and Tool is looked up among gear.
                default:
                    return data.gear.Find(g => g.id == itemId);
            }
        }

        public static void SetDisplayDataFromClass(CharacterClass characterClass)
        {
            CharacterClassDef def = DefManager.GetCharacterDefForClass(characterClass);
            displayData = new PlayerDisplayData
            {
                characterClass = characterClass,
                spritePrefix = def != null ? def.heroSprite : "hero_none"
            };
        }

        /// <summary>
        /// Asks the server to switch the current class; on success the class is switched, the
        /// emberprint dropped and OnClassSwitch raised.
        /// </summary>
        public static void TrySwitchCharacter(CharacterClass characterClass)
        {
            // Set before sending so screens can see a request is in flight; both the reply and the
            // error path clear it.
            processingRequest = true;
            SwitchCharacterClassRequest request = new SwitchCharacterClassRequest
            {
                function = "CharacterClassService.SwitchClass",
                classDefId = (int)characterClass
            };
            ServerManager.SendRequest(request, jsonData =>
            {
                processingRequest = false;
                SwitchCharacterClassResponse response = JsonUtility.FromJson<SwitchCharacterClassResponse>(jsonData);
                // On an unsuccessful reply nothing changes except the cleared flag.
                if (response.success)
                {
                    data.currentClass = characterClass;
                    // The switch loses the emberprint, as the switch warning says.
                    emberPrint = data.emberPrint = null;
                    // Runs after currentClass changes, so attributes are computed for the new
                    // class.
                    Game.player.RefreshAttributes();
                    // All four character screen tabs are marked dirty, since each shows content of
                    // the current class; with no character screen open this is skipped.
                    if (InnerScreenChar.instance != null)
                    {
                        InnerScreenChar.instance.dirtyTabs[InvSlotsType.Gear] = true;
                        InnerScreenChar.instance.dirtyTabs[InvSlotsType.Items] = true;
                        InnerScreenChar.instance.dirtyTabs[InvSlotsType.Abilities] = true;
                        InnerScreenChar.instance.dirtyTabs[InvSlotsType.Tools] = true;
                    }
                    // Listeners run last, after data, attributes and tabs already reflect the new
                    // class.
                    if (OnClassSwitch != null)
                    {
                        OnClassSwitch();
                    }
                }
            }, error => processingRequest = false);
        }

        /// <summary>
        /// Recycling takes the gear off every class and out of the inventory.
        /// </summary>
        public static void RemoveGear(GearInstance gear)
        {
            // Unequips from every class, not just the current one, so no class keeps a slot
            // pointing at gear that is gone.
            for (int i = 0; i < data.classes.Count; i++)
            {
                gear.Unequip(data.classes[i]);
            }
            data.gear.Remove(gear);
        }

        public static void RemoveItem(ItemInst item)
        {
            // Same order as RemoveGear: unequip from every class first, then drop the item from
            // the list.
            for (int i = 0; i < data.classes.Count; i++)
            {
                item.Unequip(data.classes[i]);
            }
            data.items.Remove(item);
        }

        /// <summary>
        /// Adds what a chest gave and takes the server's balances; the new gear and items are
        /// marked new. An item joins the player's item of its def when there is one.
        /// </summary>
        public static void AddRewards(RewardData rewards)
        {
            // Balances arrive as totals from the server and replace the local ones.
            SetGoldAndGemsFromServer(rewards.goldBalance, rewards.gemBalance, false);
            for (int i = 0; i < rewards.gear.Count; i++)
            {
                // Reward gear objects are added as they are, each flagged new.
                rewards.gear[i].isNew = true;
                data.gear.Add(rewards.gear[i]);
            }
            for (int i = 0; i < rewards.items.Count; i++)
            {
                ItemInst reward = rewards.items[i];
                // Items stack by def: a reward of 2 for a def already owned with count 3 leaves
                // one entry with count 5.
                ItemInst owned = data.items.Find(item => item.defId == reward.defId);
                if (owned == null)
                {
                    // With no match, an entry is made with the reward's id and count 0, so the
                    // next line adds the reward's count to it.
                    data.items.Add(owned = new ItemInst { id = reward.id, defId = reward.defId, count = 0 });
                }
                owned.count += reward.count;
                // The stack is flagged new whether it was just created or already owned.
                owned.isNew = true;
            }
        }
    }
}
