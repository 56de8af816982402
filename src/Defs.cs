/*
 * Holds the game's static definitions in one ScriptableObject and answers id lookups over them.
 * GameDef keeps one list per kind of definition plus the level, XP and equip slot tables. Each Get
 * method scans its list with Find and returns the first match or null. The small definition
 * classes add localized-name properties that resolve tokens through LocalizationManager on every
 * read, and a few carry logic: chest speed-up pricing, tool mod availability and skill tree walks.
 * DefManager wraps the loaded Game.def so callers need no GameDef reference, which means Game.def
 * must be set before any DefManager member is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Every definition list and game constant, loaded from Resources/GameDef.json. The lookups
    /// are instance methods so the server stand-in can use its own copy.
    /// </summary>
    public class GameDef : ScriptableObject
    {
        public GameCurves curves;
        public AnimPaletteDefs animPaletteDefs;
        public UIAtlas miscAtlas;
        public UIAtlas uiAtlas;
        public Map AdventureMap;

        public int maxLegendaryEquipment;
        public int maxLevel;
        public int[] xpPerLevel = new int[0];
        public int goldResetCostPerSkillPoint;
        public int goldPerGem;
        public int startTownNodeId;
        /// <summary>
        /// Indexed by EquipSlotType: the most slots of a type, and how many every class has unlocked.
        /// </summary>
        public int[] maxEquipSlots = new int[0];
        public int[] baseEquipSlots = new int[0];

        public List<CharacterClassDef> characterClassDefs = new List<CharacterClassDef>();
        public List<GearDef> gearDefs = new List<GearDef>();
        public List<ItemDef> itemDefs = new List<ItemDef>();
        public List<AbilityDef> abilityDefs = new List<AbilityDef>();
        public List<ToolDef> toolDefs = new List<ToolDef>();
        public List<ToolModDef> toolModDefs = new List<ToolModDef>();
        public List<ChestDef> chestDefs = new List<ChestDef>();
        public List<KeyItemDef> keyItemDefs = new List<KeyItemDef>();
        public List<BlessingDef> blessingDefs = new List<BlessingDef>();
        public List<QuestDef> questDefs = new List<QuestDef>();
        public List<DashTownNodeDef> dashTownNodeDefs = new List<DashTownNodeDef>();
        /// <summary>
        /// One per gear inventory row, owned or not; the index is the row index.
        /// </summary>
        public List<GearInventoryRowDef> gearInventoryRowDefs = new List<GearInventoryRowDef>();
        public List<SkillDef> skillDefs = new List<SkillDef>();
        public List<SkillTreeDef> skillTrees = new List<SkillTreeDef>();

        /// <summary>
        /// Loads from Resources only while cached is null or refers to a destroyed object, since
        /// Unity's object truth test treats both as false. After a successful load, later calls
        /// return the cached reference. If the asset is missing, Resources.Load yields null and
        /// every call tries again.
        /// </summary>
        public static T LazyLoad<T>(ref T cached, string resPath) where T : UnityEngine.Object
        {
            if (!cached)
            {
                cached = Resources.Load<T>(resPath);
            }
            return cached;
        }

        /// <summary>
        /// Each lookup scans its list linearly with Find. A missing id gives null, the class
        /// default, and when two defs share an id the first in list order wins, so callers must
        /// handle null.
        /// </summary>
        public CharacterClassDef GetCharacterClassDef(CharacterClass characterClass)
        {
            return characterClassDefs.Find(d => d.id == characterClass);
        }

        public GearDef GetGearDef(int id)
        {
            return gearDefs.Find(d => d.id == id);
        }

        public ItemDef GetItemDef(int id)
        {
            return itemDefs.Find(d => d.id == id);
        }

        public AbilityDef GetAbilityDef(int id)
        {
            return abilityDefs.Find(d => d.id == id);
        }

        public ToolDef GetToolDef(int id)
        {
            return toolDefs.Find(d => d.id == id);
        }

        public ToolModDef GetToolModDef(int id)
        {
            return toolModDefs.Find(d => d.id == id);
        }

        public ChestDef GetChestDef(int id)
        {
            return chestDefs.Find(d => d.id == id);
        }

        public SkillDef GetSkillDef(int id)
        {
            return skillDefs.Find(d => d.id == id);
        }

        /// <summary>
        /// Matched by the tree's characterClass field; the first tree for the class is returned, or
        /// null if there is none.
        /// </summary>
        public SkillTreeDef GetSkillTree(CharacterClass characterClass)
        {
            return skillTrees.Find(d => d.characterClass == characterClass);
        }

        /// <summary>
        /// The level is clamped into the table, so a level past the end reads the last entry and a
        /// negative level reads the first: with three entries, level 7 reads index 2 and level -1
        /// reads index 0. The table must hold at least one entry, or the clamp range becomes 0 to
        /// -1 and the read falls outside the array.
        /// </summary>
        public int GetXpForNextLevel(int level)
        {
            return xpPerLevel[Mathf.Clamp(level, 0, xpPerLevel.Length - 1)];
        }
    }

    [Serializable]
    public class GameCurves
    {
        public AnimationCurve playerStatArrow;
    }

    [Serializable]
    public class AnimPaletteDefs
    {
        public AnimPaletteDef yellowAnim;
        public AnimPaletteDef redYellowAnim;
        public AnimPaletteDef lightPurpleAnim;
        public AnimPaletteDef purpleAnim;
    }

    /// <summary>
    /// A tint the whole hero flashes to.
    /// </summary>
    [Serializable]
    public class AnimPaletteDef
    {
        public Color color = Color.white;
    }

    [Serializable]
    public class CharacterClassDef
    {
        public CharacterClass id;
        public string nameToken;
        public string descToken;
        public string icon;
        public string heroSprite;
        public bool disabled;
        /// <summary>
        /// -1 when no key item is needed.
        /// </summary>
        public int requiredKeyItemDefId = -1;
        public string superNameToken;
        public string superIcon;

        public string Icon { get { return icon; } }
        public string Name { get { return LocalizationManager.GetText(nameToken); } }
        /// <summary>
        /// A token: the description label resolves it itself.
        /// </summary>
        public string Desc { get { return descToken; } }
    }

    [Serializable]
    public class GearDef
    {
        public int id;
        public GearType type;
        /// <summary>
        /// -1 when the gear belongs to no set.
        /// </summary>
        public int gearSetId = -1;
        public string nameToken;
        public string descToken;
        public string icon;
        public int attack;
        public int defense;

        /// <summary>
        /// Both properties localize on every read rather than caching, so a language change shows
        /// on the next access.
        /// </summary>
        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }
        public string LocalizedDescription { get { return LocalizationManager.GetText(descToken); } }
    }

    [Serializable]
    public class ItemDef
    {
        public int id;
        public ItemType type;
        public ItemSubtype subtype;
        public ItemSharedCooldownType sharedCooldownType;
        public string nameToken;
        public string descToken;
        public string icon;

        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }
        public string LocalizedDescription { get { return LocalizationManager.GetText(descToken); } }
    }

    [Serializable]
    public class AbilityDef
    {
        public int id;
        public CharacterClass characterClass;
        public int abilityPoints;
        public int cooldownSeconds;
        public string nameToken;
        public string descToken;
        public string icon;

        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }
        public string LocalizedDescription { get { return LocalizationManager.GetText(descToken); } }
    }

    [Serializable]
    public class ToolDef
    {
        public int id;
        public string nameToken;
        public string descToken;
        public string icon;
        public int[] modificationDefIds = new int[0];
        public int defaultModDefId;

        public int DefaultModDefId { get { return defaultModDefId; } }
        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }
        public string LocalizedDescription { get { return LocalizationManager.GetText(descToken); } }
    }

    [Serializable]
    public class ToolModDef
    {
        public int id;
        public int cooldown;
        public bool isDefaultMod;
        public string icon;
        public string nameToken;
        public string descToken;

        public string Icon { get { return icon; } }
        public string Name { get { return LocalizationManager.GetText(nameToken); } }
        public string Desc { get { return LocalizationManager.GetText(descToken); } }

        /// <summary>
        /// The default mod is always at hand; the others need an owned copy.
        /// </summary>
        public bool HasModItems()
        {
            // The owned instance is looked up on every call, so the answer follows the player's
            // current stock. A null instance or a count of zero makes a non-default mod
            // unavailable.
            ToolModInst inst = PlayerManager.GetToolModInst(id);
            return isDefaultMod || (inst != null && inst.count > 0);
        }
    }

    [Serializable]
    public class ChestDef
    {
        public int id;
        public Rarity rarity;
        public string nameToken;
        public string icon;
        public int unlockTimeSeconds;
        public int openNowGemCost;
        public int rewardGold;
        public int rewardGems;
        public int[] rewardGearDefIds = new int[0];
        public int[] rewardItemDefIds = new int[0];

        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }

        /// <summary>
        /// The open-now price in proportion to the time left, at least 1 gem while any is left.
        /// </summary>
        public int SpeedUpGemCost(double secondsLeft)
        {
            // A finished or overdue countdown costs nothing.
            if (secondsLeft <= 0)
            {
                return 0;
            }
            // Example: openNowGemCost 30, unlockTimeSeconds 3600 and 1800 seconds left give 30 *
            // 1800 / 3600 = 15 gems, while 10 seconds left gives 0.083, rounded up to 1. The
            // product is computed in double because secondsLeft is a double, so a large cost does
            // not overflow int before the division.
            return Math.Max(1, (int)Math.Ceiling(openNowGemCost * secondsLeft / unlockTimeSeconds));
        }
    }

    [Serializable]
    public class KeyItemDef
    {
        public int id;
        public string icon;
        public string nameToken;

        public string Icon { get { return icon; } }
        public string Name { get { return LocalizationManager.GetText(nameToken); } }
    }

    [Serializable]
    public class BlessingDef
    {
        public int id;
        public bool allowFreeUse;
        public int freeUseCooldownSeconds;
    }

    [Serializable]
    public class QuestDef
    {
        public int id;
        public QuestNotifier notifier;
    }

    [Serializable]
    public class DashTownNodeDef
    {
        public int id;
        public int defId;
        public int nodeId;
        public DashTownNodeType type;
        public Vector2 position;
        public Vector2 clickBounds;
        public Vector2 clickOffset;
        public Vector3 notificationPosition;
        public UITinyAnimClip idleClip;
        public Character resident;
        public bool noResidents;
        public QuestNotifier[] notifiersWithin = new QuestNotifier[0];
        public KeyItemTypes requiresKeyItem = KeyItemTypes.None;
    }

    [Serializable]
    public class GearInventoryRowDef
    {
        public CurrencyType currencyType;
        public int cost;
    }

    [Serializable]
    public class AttribMod
    {
        public Attrib attrib;
        public int value;
    }

    [Serializable]
    public class SkillDef
    {
        public int id;
        public string nameToken;
        public string descToken;
        public string icon;
        public int costPerLevel;
        /// <summary>
        /// What one level of the skill gives.
        /// </summary>
        public List<AttribMod> attributes = new List<AttribMod>();
        /// <summary>
        /// The ability the class learns with the skill's first level, -1 for none.
        /// </summary>
        public int unlockAbilityDefId = -1;

        public string LocalizedName { get { return LocalizationManager.GetText(nameToken); } }
        public string LocalizedDesc { get { return LocalizationManager.GetText(descToken); } }

        public bool HasAttribute(Attrib attrib)
        {
            // True if any entry names the attribute, whatever its value.
            return attributes.Exists(a => a.attrib == attrib);
        }
    }

    [Serializable]
    public class SkillTreeDef
    {
        public CharacterClass characterClass;
        /// <summary>
        /// The roots; their children hang below them.
        /// </summary>
        public List<SkillTreeNodeDef> nodes = new List<SkillTreeNodeDef>();

        /// <summary>
        /// Every node, each parent before its children.
        /// </summary>
        public List<SkillTreeNodeDef> AllNodes
        {
            get
            {
                // A fresh list is built on every read, so callers may change it freely, but each
                // access walks the whole tree.
                List<SkillTreeNodeDef> all = new List<SkillTreeNodeDef>();
                AddNodes(nodes, all);
                return all;
            }
        }

        /// <summary>
        /// Depth-first: a node's whole subtree is added before its next sibling, so each root is
        /// followed by all of its descendants. The recursion goes as deep as the tree.
        /// </summary>
        private static void AddNodes(List<SkillTreeNodeDef> nodes, List<SkillTreeNodeDef> all)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                all.Add(nodes[i]);
                AddNodes(nodes[i].childSkills, all);
            }
        }

        public SkillTreeNodeDef GetNodeDef(int skillDefId)
        {
            // Searches the flattened tree. It returns null when the skill is not in this tree, and
            // the first node in walk order when an id appears twice.
            return AllNodes.Find(n => n.skillDefId == skillDefId);
        }

        /// <summary>
        /// The points that the class's skills start with and a reset cannot refund.
        /// </summary>
        public int DefaultSkillPointCount(CharacterClassInst classInst)
        {
            // Example: a skill whose node starts at level 2 and whose def costs 3 per level adds 6
            // points.
            int count = 0;
            List<SkillInst> skills = classInst.GetAllSkillInstances();
            for (int i = 0; i < skills.Count; i++)
            {
                SkillTreeNodeDef node = GetNodeDef(skills[i].skillDefId);
                // The skill def comes from the loaded Game.def through DefManager, not from the
                // GameDef that holds this tree.
                SkillDef skillDef = DefManager.GetSkillDef((Skill)skills[i].skillDefId);
                // Skills missing from this tree or without a def add nothing instead of throwing.
                if (node != null && skillDef != null)
                {
                    count += node.startLevel * skillDef.costPerLevel;
                }
            }
            return count;
        }
    }

    [Serializable]
    public class SkillTreeNodeDef
    {
        public int skillDefId;
        public int requiredLevel;
        /// <summary>
        /// -1 for a root node.
        /// </summary>
        public int parentSkillDefId = -1;
        /// <summary>
        /// Defaults to -1 alongside parentSkillDefId for a root node.
        /// </summary>
        public int parentSkillRequiredLevel = -1;
        public int maxLevel = 1;
        /// <summary>
        /// The level the skill holds from the start; DefaultSkillPointCount multiplies it by the
        /// def's costPerLevel.
        /// </summary>
        public int startLevel;
        public List<SkillTreeNodeDef> childSkills = new List<SkillTreeNodeDef>();

        public int MaxLevel { get { return maxLevel; } }
    }

    /// <summary>
    /// Definition lookups on the loaded GameDef.
    /// </summary>
    public static class DefManager
    {
        /// <summary>
        /// Every DefManager member reads Game.def at call time, so they all follow whichever
        /// GameDef is loaded there.
        /// </summary>
        public static int MaxLevel
        {
            get { return Game.def.maxLevel; }
        }

        public static int GoldResetCostPerSkillPoint
        {
            get { return Game.def.goldResetCostPerSkillPoint; }
        }

        public static List<BlessingDef> GetBlessingDefs()
        {
            return Game.def.blessingDefs;
        }

        public static KeyItemDef GetKeyItemDef(int keyItemDefId)
        {
            return Game.def.keyItemDefs.Find(d => d.id == keyItemDefId);
        }

        /// <summary>
        /// The as cast yields null both when no def has the id and when the def is not a T.
        /// </summary>
        public static T GetToolModDef<T>(int toolModDefId) where T : ToolModDef
        {
            return Game.def.GetToolModDef(toolModDefId) as T;
        }

        public static int GetNumGearInventoryPages(int rowsPerPage)
        {
            // Pages round up, so a partial page still counts: 7 rows at 5 per page give ceil(1.4)
            // = 2 pages, and no rows give 0.
            return Mathf.CeilToInt((float)Game.def.gearInventoryRowDefs.Count / rowsPerPage);
        }

        public static GearInventoryRowDef GetGearInventoryRowDef(int rowIndex)
        {
            List<GearInventoryRowDef> rows = Game.def.gearInventoryRowDefs;
            // Out-of-range indices, negatives included, return null instead of throwing.
            // CmpInventoryRow.Refresh relies on this to find rows past the last definition.
            return rowIndex >= 0 && rowIndex < rows.Count ? rows[rowIndex] : null;
        }

        public static SkillTreeDef GetSkillTree(CharacterClass characterClass)
        {
            return Game.def.GetSkillTree(characterClass);
        }

        public static bool IsCharacterClassDisabled(CharacterClass characterClass)
        {
            CharacterClassDef def = Game.def.GetCharacterClassDef(characterClass);
            // A class with no definition counts as disabled.
            return def == null || def.disabled;
        }

        public static CharacterClassDef GetCharacterDefForClass(CharacterClass characterClass)
        {
            return Game.def.GetCharacterClassDef(characterClass);
        }

        /// <summary>
        /// The Skill value is cast straight to the def id, so any int held in the enum works,
        /// including values with no name.
        /// </summary>
        public static SkillDef GetSkillDef(Skill skill)
        {
            return Game.def.GetSkillDef((int)skill);
        }
    }
}
