/*
 * Holds the player's saved state and the inventory items it owns. Gear, items, tools, chests and
 * abilities all derive from InventoryItem, which equips an item by writing an EquippedItem (slot
 * type, slot index, item id) into the class instance's equipment list. Reading a slot back goes
 * through PlayerManager to find the item by that id. Skill instances turn their def's attributes,
 * multiplied by level, into modifiers, and CharacterClassInst sums those per attribute. Player
 * caches the sums for every attribute on RefreshAttributes, and the battle helpers subtract them
 * from costs and cooldowns, with results clamped at zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Everything the player owns, as saved to disk and as the server keeps it.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        public long gold;
        public long gems;
        public CharacterClass currentClass;
        public int gearInventoryRows;
        public List<CharacterClassInst> classes = new List<CharacterClassInst>();
        public List<GearInstance> gear = new List<GearInstance>();
        public List<ItemInst> items = new List<ItemInst>();
        public List<ToolInst> tools = new List<ToolInst>();
        public List<ToolModInst> toolMods = new List<ToolModInst>();
        public List<ChestInst> chests = new List<ChestInst>();
        public List<BlessingInst> blessings = new List<BlessingInst>();
        public List<int> activeQuestDefIds = new List<int>();
        public KeyItemsData keyItems = new KeyItemsData();
        public NPCStateData npcStateData = new NPCStateData();
        public EmberPrintData emberPrint;
        public PlayerAchievements playerAchievements = new PlayerAchievements();

        public CharacterClassInst GetClass(CharacterClass characterClass)
        {
            // Linear search; returns null when the player has no instance of that class.
            return classes.Find(c => c.classDefId == characterClass);
        }
    }

    public interface IInventoryItem
    {
        string GetIconSpriteName();
        int GetBaseLevel(CharacterClassInst classInst);
        int GetModifiedLevel(CharacterClassInst classInst);
        bool CanEquip(CharacterClassInst classInst);
        bool IsEquipped(CharacterClassInst classInst);
        bool IsNew(CharacterClassInst classInst);
        bool HasEquipMode();
        bool ShowTrashIcon();
        bool ShowDetailsIcon();
        EquipSlotType GetEquipSlotType();
        void Equip(CharacterClassInst classInst, EquipSlotType slotType, int slotIndex);
        void Unequip(CharacterClassInst classInst);
    }

    /// <summary>
    /// What equipping means for every kind of item: the class remembers the item's id in the
    /// slot, per slot type and index.
    /// </summary>
    [Serializable]
    public abstract class InventoryItem : IInventoryItem
    {
        /// <summary>
        /// The default IsNew and MarkSeen read and clear this flag; AbilityInventoryItem uses its
        /// AbilityInst's flag instead.
        /// </summary>
        public bool isNew;

        /// <summary>
        /// This value goes into EquippedItem.itemId. For abilities it is the def id, for the other
        /// items the instance id. Matches are always made together with the slot type.
        /// </summary>
        protected abstract long EquipId { get; }
        public abstract string GetIconSpriteName();
        public abstract EquipSlotType GetEquipSlotType();

        public virtual int GetBaseLevel(CharacterClassInst classInst) { return 0; }
        /// <summary>
        /// By default the modified level equals the base level; only ToolInst adds a bonus.
        /// </summary>
        public virtual int GetModifiedLevel(CharacterClassInst classInst) { return GetBaseLevel(classInst); }
        public virtual bool CanEquip(CharacterClassInst classInst) { return true; }
        public virtual bool HasEquipMode() { return false; }
        public virtual bool ShowTrashIcon() { return true; }
        public virtual bool ShowDetailsIcon() { return true; }
        public virtual bool IsNew(CharacterClassInst classInst) { return isNew; }

        /// <summary>
        /// Clears the "new" mark once the item has been seen.
        /// </summary>
        public virtual void MarkSeen(CharacterClassInst classInst)
        {
            isNew = false;
        }

        public bool IsEquipped(CharacterClassInst classInst)
        {
            // An item counts as equipped when any slot of its own slot type holds its id, at
            // whatever index.
            return classInst.equipment.Exists(e => e.slotType == GetEquipSlotType() && e.itemId == EquipId);
        }

        public virtual void Equip(CharacterClassInst classInst, EquipSlotType slotType, int slotIndex)
        {
            // Order matters. First this item leaves any slot it holds, then the target slot is
            // emptied, then the new entry is written. Example: an ability at index 0 equipped to
            // index 2 loses its entry at 0, whatever sat at 2 is dropped, and a single entry at 2
            // remains.
            Unequip(classInst);
            classInst.equipment.RemoveAll(e => e.slotType == slotType && e.slotIndex == slotIndex);
            classInst.equipment.Add(new EquippedItem { slotType = slotType, slotIndex = slotIndex, itemId = EquipId });
        }

        public void Unequip(CharacterClassInst classInst)
        {
            // Removes every entry with this slot type and id, so repeated entries are cleared too.
            classInst.equipment.RemoveAll(e => e.slotType == GetEquipSlotType() && e.itemId == EquipId);
        }
    }

    [Serializable]
    public class EquippedItem
    {
        public EquipSlotType slotType;
        public int slotIndex;
        public long itemId;
    }

    [Serializable]
    public class GearInstance : InventoryItem
    {
        public long id;
        public int defId;
        public Rarity rarity;
        public int level;

        /// <summary>
        /// The def is looked up from Game.def by defId on every access, as are the derived
        /// properties below.
        /// </summary>
        public GearDef GearDef { get { return Game.def.GetGearDef(defId); } }
        public bool IsAccessory { get { return GearDef.type == GearType.Accessory; } }

        protected override long EquipId { get { return id; } }
        public override string GetIconSpriteName() { return GearDef.icon; }
        public override int GetBaseLevel(CharacterClassInst classInst) { return level; }
        public override bool HasEquipMode() { return IsAccessory; }

        public override EquipSlotType GetEquipSlotType()
        {
            switch (GearDef.type)
            {
                case GearType.Armor: return EquipSlotType.Armor;
                case GearType.Helmet: return EquipSlotType.Helmet;
                case GearType.Accessory: return EquipSlotType.Accessory;
                // Any gear type not listed above maps to the Weapon slot.
                default: return EquipSlotType.Weapon;
            }
        }
    }

    [Serializable]
    public class ItemInst : InventoryItem
    {
        public long id;
        public int defId;
        /// <summary>
        /// A new stack holds one item.
        /// </summary>
        public int count = 1;

        public ItemDef Def { get { return Game.def.GetItemDef(defId); } }

        protected override long EquipId { get { return id; } }
        public override string GetIconSpriteName() { return Def.icon; }
        public override EquipSlotType GetEquipSlotType() { return EquipSlotType.Item; }
        /// <summary>
        /// Only quest items are barred from equipping.
        /// </summary>
        public override bool CanEquip(CharacterClassInst classInst) { return Def.type != ItemType.Quest; }
        public override bool HasEquipMode() { return true; }
    }

    [Serializable]
    public class ToolInst : InventoryItem
    {
        public long id;
        public int defId;
        public int level;
        public int equippedModDefId;

        public ToolDef ToolDef { get { return Game.def.GetToolDef(defId); } }

        protected override long EquipId { get { return id; } }
        public override string GetIconSpriteName() { return ToolDef.icon; }
        public override EquipSlotType GetEquipSlotType() { return EquipSlotType.Tool; }
        public override int GetBaseLevel(CharacterClassInst classInst) { return level; }
        public override bool ShowTrashIcon() { return false; }
        public override bool ShowDetailsIcon() { return false; }

        /// <summary>
        /// The class's skills may raise the tool's level.
        /// </summary>
        public override int GetModifiedLevel(CharacterClassInst classInst)
        {
            // Example: a tool at level 3, with skills giving ToolLevelBonus 2, reports 5.
            return level + classInst.GetAttribute(Attrib.ToolLevelBonus);
        }
    }

    [Serializable]
    public class ToolModInst
    {
        public int defId;
        public int count;
    }

    /// <summary>
    /// An ability of the class in the inventory: found once the class has its AbilityInst.
    /// PlayerManager keeps one per def, so inventory and equip slots share it.
    /// </summary>
    public class AbilityInventoryItem : InventoryItem
    {
        public AbilityDef def;

        public AbilityInventoryItem(AbilityDef def)
        {
            this.def = def;
        }

        /// <summary>
        /// The def id is the equip id, so one instance per def is enough for the inventory and the
        /// slots to agree.
        /// </summary>
        protected override long EquipId { get { return def.id; } }
        public override string GetIconSpriteName() { return def.icon; }
        public override EquipSlotType GetEquipSlotType() { return EquipSlotType.Ability; }
        public override bool HasEquipMode() { return true; }
        public override bool ShowTrashIcon() { return false; }
        public override bool ShowDetailsIcon() { return false; }

        public override int GetBaseLevel(CharacterClassInst classInst)
        {
            AbilityInst inst = classInst.GetAbilityInstance(def.id);
            // 0 when the class has not learned the ability.
            return inst != null ? inst.level : 0;
        }

        public override bool CanEquip(CharacterClassInst classInst)
        {
            // Only abilities the class has learned can be equipped.
            return classInst.GetAbilityInstance(def.id) != null;
        }

        public override bool IsNew(CharacterClassInst classInst)
        {
            AbilityInst inst = classInst.GetAbilityInstance(def.id);
            // Newness lives on the class's AbilityInst, so the same item can read differently for
            // different classes.
            return inst != null && inst.isNew;
        }

        public override void MarkSeen(CharacterClassInst classInst)
        {
            AbilityInst inst = classInst.GetAbilityInstance(def.id);
            // Does nothing when the class has not learned the ability.
            if (inst != null)
            {
                inst.isNew = false;
            }
        }
    }

    [Serializable]
    public class AbilityInst
    {
        public int abilityDefId;
        public int level;
        public bool isNew;

        /// <summary>
        /// Readies an instance that came from the server for the class that learned it.
        /// </summary>
        public void Initialize(CharacterClassInst classInst)
        {
            // A level of zero or below becomes 1; a positive level is kept as it is.
            if (level <= 0)
            {
                level = 1;
            }
        }
    }

    [Serializable]
    public class ChestInst : InventoryItem
    {
        public int id;
        public int defId;
        public int areaId;
        public int level;
        /// <summary>
        /// 0 while locked; then the server time at which unlocking ends.
        /// </summary>
        public long openedAfterUnixTime;
        /// <summary>
        /// Not serialized, so it is always false after loading.
        /// </summary>
        [NonSerialized]
        public bool hasPendingRequest;

        public ChestDef ChestDef { get { return Game.def.GetChestDef(defId); } }
        public double UnlockTimeSeconds { get { return ChestDef.unlockTimeSeconds; } }
        public int OpenImmediatelyGemCost { get { return ChestDef.openNowGemCost; } }

        public int SpeedUpUnlockingGemCost
        {
            // The seconds left until openedAfterUnixTime are passed to the def's cost function,
            // which decides the price.
            get { return ChestDef.SpeedUpGemCost(ServerManager.GetTimeSpanUntil(openedAfterUnixTime).TotalSeconds); }
        }

        public ChestState CurrentState
        {
            get
            {
                // Example: 0 gives Locked. With a value of 1000 and server time 900 the chest is
                // Unlocking; at 1000 or later it is Unlocked, because the comparison is strict.
                if (openedAfterUnixTime <= 0)
                {
                    return ChestState.Locked;
                }
                return ServerManager.GetServerUnixTime() < openedAfterUnixTime ? ChestState.Unlocking : ChestState.Unlocked;
            }
        }

        protected override long EquipId { get { return id; } }
        public override string GetIconSpriteName() { return ChestDef.icon; }
        public override EquipSlotType GetEquipSlotType() { return EquipSlotType.Item; }
        /// <summary>
        /// Chests report the Item slot type but can never be equipped.
        /// </summary>
        public override bool CanEquip(CharacterClassInst classInst) { return false; }
        public override bool ShowTrashIcon() { return false; }
        public override int GetBaseLevel(CharacterClassInst classInst) { return level; }

        public Rarity GetRarity()
        {
            return ChestDef.rarity;
        }

        /// <summary>
        /// Rare and better chests glow once they can be opened.
        /// </summary>
        public UIAnimationType GetOverlayAnimation()
        {
            // Only the def's rarity is checked, by enum order: Rare and every rank after it glow.
            return ChestDef.rarity >= Rarity.Rare ? UIAnimationType.ChestGlow : UIAnimationType.NONE;
        }
    }

    [Serializable]
    public class SkillInst
    {
        public int skillDefId;
        public int level;
        public bool isNew;
        public bool validAgainstDef = true;
        /// <summary>
        /// Not serialized; CreateAttributeModifiers builds it, and CharacterClassInst.GetAttribute
        /// builds it on demand while it is null.
        /// </summary>
        [NonSerialized]
        public List<AttribMod> attributeModifiers;

        public SkillDef skillDef { get { return DefManager.GetSkillDef((Skill)skillDefId); } }

        /// <summary>
        /// What the skill gives at its current level.
        /// </summary>
        public void CreateAttributeModifiers()
        {
            // The list is replaced before the def check, so an unknown def leaves an empty list
            // rather than null, and GetAttribute does not rebuild it again.
            attributeModifiers = new List<AttribMod>();
            SkillDef def = skillDef;
            if (def == null)
            {
                return;
            }
            for (int i = 0; i < def.attributes.Count; i++)
            {
                // The modifier grows linearly with level. Example: a def attribute of 2 at skill
                // level 3 adds 6.
                attributeModifiers.Add(new AttribMod { attrib = def.attributes[i].attrib, value = def.attributes[i].value * level });
            }
        }
    }

    [Serializable]
    public class CharacterClassInst
    {
        public CharacterClass classDefId;
        public int level = 1;
        public int xp;
        public bool isNew;
        public int skillPoints;
        public bool invalidSkillsFlag;
        public List<SkillInst> skills = new List<SkillInst>();
        public List<AbilityInst> abilities = new List<AbilityInst>();
        public List<EquippedItem> equipment = new List<EquippedItem>();

        public string XpToNextLevelString
        {
            // Example output: "40/100" for 40 xp against a level that needs 100.
            get { return xp + "/" + Game.def.GetXpForNextLevel(level); }
        }

        public float XpProgress
        {
            // Clamp01 keeps the progress value between 0 and 1 even when xp exceeds the amount
            // needed.
            get { return Mathf.Clamp01((float)xp / Game.def.GetXpForNextLevel(level)); }
        }

        public AbilityInst GetAbilityInstance(int abilityDefId)
        {
            return abilities.Find(a => a.abilityDefId == abilityDefId);
        }

        public List<SkillInst> GetAllSkillInstances()
        {
            // Returns the live list rather than a copy, so changes made by callers change the
            // class.
            return skills;
        }

        public SkillInst GetSkillInstance(Skill skill)
        {
            return skills.Find(s => s.skillDefId == (int)skill);
        }

        public IInventoryItem GetInventoryItemForEquipSlot(EquipSlotType slotType, int slotIndex)
        {
            EquippedItem entry = equipment.Find(e => e.slotType == slotType && e.slotIndex == slotIndex);
            // Null when nothing is in the slot. Otherwise the item is resolved through
            // PlayerManager from the slot type and the stored id.
            return entry != null ? PlayerManager.GetEquippableItem(slotType, entry.itemId) : null;
        }

        /// <summary>
        /// The points in the skills' levels.
        /// </summary>
        public int GetAllSkillPoints()
        {
            int points = 0;
            for (int i = 0; i < skills.Count; i++)
            {
                SkillDef def = skills[i].skillDef;
                if (def != null)
                {
                    // Skills whose def cannot be found add nothing. Example: a level 3 skill
                    // costing 2 per level and a level 1 skill costing 5 give 11.
                    points += skills[i].level * def.costPerLevel;
                }
            }
            return points;
        }

        /// <summary>
        /// The skills are replaced; the abilities they taught are dropped until the server's list
        /// is added again.
        /// </summary>
        public void ResetSkills(SkillInst[] newSkills)
        {
            // The array is copied into a new list, but the SkillInst objects themselves stay
            // shared with the caller's array.
            skills = new List<SkillInst>(newSkills);
            for (int i = 0; i < skills.Count; i++)
            {
                skills[i].CreateAttributeModifiers();
            }
            // Abilities are cleared after the skills are set; callers add them back through
            // AddAbilityInst.
            abilities.Clear();
        }

        /// <summary>
        /// Adds the ability, or when the class has it already, replaces it if asked to.
        /// </summary>
        public void AddAbilityInst(AbilityInst ability, bool replace = false)
        {
            // Matching by def id keeps at most one instance per ability. Without replace, an
            // existing instance wins and the new one is ignored.
            int index = abilities.FindIndex(a => a.abilityDefId == ability.abilityDefId);
            if (index < 0)
            {
                abilities.Add(ability);
            }
            else if (replace)
            {
                abilities[index] = ability;
            }
        }

        public void AddSkillInstance(SkillInst skill)
        {
            // Any earlier instance of the same skill is removed first, so one remains per def. The
            // new one goes to the end with its modifiers already built.
            skills.RemoveAll(s => s.skillDefId == skill.skillDefId);
            skills.Add(skill);
            skill.CreateAttributeModifiers();
        }

        public int GetAttribute(Attrib attrib)
        {
            int value = 0;
            for (int i = 0; i < skills.Count; i++)
            {
                // Skills loaded from a save have no modifiers yet, so they are built here on first
                // use.
                if (skills[i].attributeModifiers == null)
                {
                    skills[i].CreateAttributeModifiers();
                }
                List<AttribMod> mods = skills[i].attributeModifiers;
                for (int j = 0; j < mods.Count; j++)
                {
                    if (mods[j].attrib == attrib)
                    {
                        value += mods[j].value;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Base slots from the defs, plus what the class's skills add for abilities and items.
        /// </summary>
        public int GetUnlockedEquipSlotCount(EquipSlotType slotType)
        {
            // Both baseEquipSlots here and maxEquipSlots in EquipSlot are indexed by the slot
            // type's integer value.
            int count = Game.def.baseEquipSlots[(int)slotType];
            if (slotType == EquipSlotType.Ability)
            {
                count += GetAttribute(Attrib.ExtraAbilitySlot);
            }
            else if (slotType == EquipSlotType.Item)
            {
                count += GetAttribute(Attrib.ExtraItemSlot);
            }
            // Example: 2 base ability slots plus 1 from skills, with a maximum of 4, gives 3. If
            // the skills gave 5, the result would be capped at 4.
            return Mathf.Min(count, EquipSlot.GetMaxEquipSlotCountForType(slotType));
        }
    }

    [Serializable]
    public class KeyItemsData
    {
        /// <summary>
        /// Key item def id to the count owned.
        /// </summary>
        public Dictionary<int, int> keyItemDic = new Dictionary<int, int>();

        public bool HasKeyItem(int keyItemDefId)
        {
            // Only the presence of the key is tested, not the count, so an entry with a count of 0
            // still counts as owned.
            return keyItemDic.ContainsKey(keyItemDefId);
        }
    }

    [Serializable]
    public class NPCState
    {
        public Character character;
        public NPCStateType state;
        public bool visited;
    }

    [Serializable]
    public class NPCStateData
    {
        public List<NPCState> npcs = new List<NPCState>();

        /// <summary>
        /// A resident in town that the player has not visited yet.
        /// </summary>
        public bool IsNPCNew(Character npc)
        {
            NPCState npcState = npcs.Find(n => n.character == npc);
            return npcState != null && npcState.state == NPCStateType.InTown && !npcState.visited;
        }

        public NPCStateType GetNPCState(Character npc)
        {
            NPCState npcState = npcs.Find(n => n.character == npc);
            // An NPC with no entry is treated as InTown.
            return npcState != null ? npcState.state : NPCStateType.InTown;
        }

        public void VisitedResident(Character npc)
        {
            NPCState npcState = npcs.Find(n => n.character == npc);
            // Does nothing for an NPC without an entry; no entry is created.
            if (npcState != null)
            {
                npcState.visited = true;
            }
        }
    }

    [Serializable]
    public class BlessingInst
    {
        public int blessingDefId;
        public long lastFreeUseUnixTime;
        /// <summary>
        /// 0 when the blessing is not active.
        /// </summary>
        public long expiresUnixTime;

        /// <summary>
        /// A free use is ready when the def allows one and its cooldown has passed since the last.
        /// </summary>
        public static bool HasFreeUse(BlessingInst inst, BlessingDef def)
        {
            if (!def.allowFreeUse)
            {
                return false;
            }
            // A null instance, meaning the blessing was never used, counts as ready whenever the
            // def allows free use. Example: last use at 1000 with a 3600 second cooldown is ready
            // from 4600.
            return inst == null || ServerManager.GetServerUnixTime() >= inst.lastFreeUseUnixTime + def.freeUseCooldownSeconds;
        }
    }

    [Serializable]
    public class EmberPrintData
    {
        public int startingNodeId;
    }

    [Serializable]
    public class AchievementProgress
    {
        public Achieve achievement;
        public int progress;
    }

    [Serializable]
    public class PlayerAchievements
    {
        public List<AchievementProgress> progress = new List<AchievementProgress>();

        public void ModProgress(Achieve achievement, int amount)
        {
            AchievementProgress entry = progress.Find(p => p.achievement == achievement);
            // The entry is created on first progress. The amount is added as given, so a negative
            // amount lowers the progress.
            if (entry == null)
            {
                entry = new AchievementProgress { achievement = achievement };
                progress.Add(entry);
            }
            entry.progress += amount;
        }
    }

    /// <summary>
    /// What the hero preview shows: the class and the prefix of its sprites.
    /// </summary>
    public class PlayerDisplayData
    {
        public CharacterClass characterClass;
        public string spritePrefix;
    }

    /// <summary>
    /// What a chest gave: amounts of gold and gems and the new gear and items, with the server's
    /// balances after the chest was opened (and paid for, when opened at once).
    /// </summary>
    [Serializable]
    public class RewardData
    {
        public long gold;
        public long gems;
        public long goldBalance;
        public long gemBalance;
        public List<GearInstance> gear = new List<GearInstance>();
        public List<ItemInst> items = new List<ItemInst>();
    }

    /// <summary>
    /// The player in play: the attributes that the current class's skills give.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Filled only by RefreshAttributes; before the first refresh every attribute reads 0.
        /// </summary>
        private readonly Dictionary<Attrib, int> _attributes = new Dictionary<Attrib, int>();

        public int GetLevel()
        {
            return PlayerManager.CurrentClassInst.level;
        }

        public int GetAttribute(Attrib attrib)
        {
            int value;
            return _attributes.TryGetValue(attrib, out value) ? value : 0;
        }

        public void RefreshAttributes()
        {
            // The cache is rebuilt for every Attrib value from the current class. It does not
            // follow later skill or class changes until this is called again.
            _attributes.Clear();
            CharacterClassInst classInst = PlayerManager.CurrentClassInst;
            foreach (Attrib attrib in Enum.GetValues(typeof(Attrib)))
            {
                _attributes[attrib] = classInst.GetAttribute(attrib);
            }
        }
    }

    public static class EquipSlot
    {
        public static int GetMaxEquipSlotCountForType(EquipSlotType type)
        {
            return Game.def.maxEquipSlots[(int)type];
        }
    }

    public class EquipSlotTypeComparer : IEqualityComparer<EquipSlotType>
    {
        public bool Equals(EquipSlotType x, EquipSlotType y)
        {
            return x == y;
        }

        public int GetHashCode(EquipSlotType obj)
        {
            // The hash is the enum's integer value, which matches Equals comparing the values
            // directly.
            return (int)obj;
        }
    }

    /// <summary>
    /// Ability costs and cooldowns after the player's attributes.
    /// </summary>
    public static class BattleAbility
    {
        public static int GetModifiedApCost(Player player, AbilityDef def, bool isSuper)
        {
            // Example: an ability costing 5 AP with a reduction of 2 costs 3; with a reduction of
            // 7 it costs 0.
            return Mathf.Max(0, def.abilityPoints - player.GetAttribute(Attrib.ApCostReduction));
        }

        public static int GetModifiedCooldownTime(Player player, AbilityDef def)
        {
            // Example: a 10 second cooldown with a reduction of 3 becomes 7, and never drops below
            // 0.
            return Mathf.Max(0, def.cooldownSeconds - player.GetAttribute(Attrib.AbilityCooldownReduction));
        }
    }

    public static class BattleTool
    {
        public static int GetModifiedCooldownTime(Player player, ToolDef toolDef, ToolModDef modDef)
        {
            // Only the mod's cooldown is used, less the player's reduction, with a floor of 0.
            return Mathf.Max(0, modDef.cooldown - player.GetAttribute(Attrib.ToolCooldownReduction));
        }
    }

    /// <summary>
    /// Each class's super ability, as its class def names it.
    /// </summary>
    public static class BattleSuperAbility
    {
        public static string GetNameToken(CharacterClass characterClass)
        {
            // Both methods look up the class's character def on every call.
            return DefManager.GetCharacterDefForClass(characterClass).superNameToken;
        }

        public static string GetIconName(CharacterClass characterClass)
        {
            return DefManager.GetCharacterDefForClass(characterClass).superIcon;
        }
    }
}
