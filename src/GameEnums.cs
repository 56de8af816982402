/*
 * Declares the shared enums that definitions, player state and UI components switch on. Several
 * are stored or compared as numbers, so their order and explicit values matter: CharacterClass
 * indexes class slots, KeyItemTypes equals key item def ids, and Skill is cast to and from def
 * ids.
 */
namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Playable classes are numbered from 0 and double as class slot indices; Count follows them.
    /// </summary>
    public enum CharacterClass
    {
        /// <summary>
        /// None sits at -1 so the playable classes start at 0, and Count then equals 4, the number
        /// of playable classes.
        /// </summary>
        None = -1,
        Adventurer,
        Warrior,
        Mage,
        Rogue,
        Count
    }

    public enum ChestState
    {
        /// <summary>
        /// CmpInventorySlot.Tick shows a countdown only for Unlocking and a ready label only for
        /// Unlocked; Locked shows nothing.
        /// </summary>
        Locked,
        Unlocking,
        Unlocked
    }

    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary
    }

    public enum UIAnimationType
    {
        NONE,
        ButtonFlash,
        UpgradeArrow,
        NewNotification,
        TrashPoof,
        ChestGlow,
        Spinner,
        /// <summary>
        /// Played by BaseEquipSlot.PlayEquipEffect.
        /// </summary>
        EquipFlash,
        SkillUpgrade
    }

    public enum UILabelColorType
    {
        White,
        LightBlue,
        GreyLight,
        Orange,
        Yellow,
        DisabledGrey,
        Red,
        Gold,
        Green,
        Purple
    }

    public enum UILabelStrokeType
    {
        None,
        DarkGreyLight,
        DarkGreyTransparent,
        RedLight,
        Red,
        DarkGrey,
        DisabledGrey
    }

    public enum SoundFXType
    {
        None,
        UiButton,
        UiTabSwitch,
        UiEquip,
        UiUnequip,
        UiItemTrashed,
        UiClassChanged,
        UiSkillMaxed,
        UiSkillUpgrade,
        BattleChestDrop
    }

    public enum MusicType
    {
        NONE,
        DashTown,
        Adventure
    }

    public enum MetricType
    {
        ChestStarted,
        GemsChestFinish,
        PlayerResetSkills
    }

    /// <summary>
    /// The order is fixed: the equip slot groups are matched by value (Gear, Items, Abilities, Tools).
    /// </summary>
    public enum InvSlotsType
    {
        /// <summary>
        /// None comes after the four groups, so it is 4 and matches no group.
        /// </summary>
        Gear,
        Items,
        Abilities,
        Tools,
        None
    }

    public enum EquipSlotType
    {
        /// <summary>
        /// The first four values equal the GearType values of the same name, 0 to 3; Item, Ability
        /// and Tool follow.
        /// </summary>
        Weapon,
        Armor,
        Helmet,
        Accessory,
        Item,
        Ability,
        Tool
    }

    public enum EquipSlotState
    {
        Unlocked,
        Locked
    }

    public enum GearType
    {
        Weapon,
        Armor,
        Helmet,
        Accessory
    }

    public enum ItemType
    {
        Consumable,
        Quest
    }

    public enum ItemSubtype
    {
        None,
        Potion,
        AbilityBook
    }

    public enum ItemSharedCooldownType
    {
        None,
        HPPotion,
        APPotion,
        AltPotion
    }

    public enum CurrencyType
    {
        /// <summary>
        /// None is the default value. The inventory row shows the gold icon for any currency other
        /// than Gem, None included.
        /// </summary>
        None,
        Gold,
        Gem
    }

    public enum DashTownNodeType
    {
        DebugStore,
        Merchant,
        Alchemy,
        GotoNode,
        StartGameAtNode,
        Blacksmith
    }

    public enum UISubType
    {
        ScreenTownView,
        ScreenGame,
        ScreenHud,
        SubScreenDebugShop,
        SubScreenAlchemy,
        SubScreenMerchant,
        SubScreenBlacksmith,
        SubScreenUpgrade
    }

    public enum StartGameEntryPoint
    {
        DashTown
    }

    public enum GameState
    {
        None,
        TownView,
        Playing
    }

    /// <summary>
    /// Town residents.
    /// </summary>
    public enum Character
    {
        None,
        Alchemist,
        Merchant,
        Blacksmith,
        Guide
    }

    public enum NPCStateType
    {
        InTown,
        Away
    }

    /// <summary>
    /// Values are key item def ids.
    /// </summary>
    public enum KeyItemTypes
    {
        /// <summary>
        /// None is -1, the same value a CharacterClassDef uses for no required key item, and it is
        /// the default of DashTownNodeDef.requiresKeyItem.
        /// </summary>
        None = -1,
        CellarKey = 1,
        RogueSigil = 2
    }

    public enum QuestNotifier
    {
        None,
        Alchemy,
        Smithing,
        Trading
    }

    public enum Achieve
    {
        Indecisive
    }

    public enum Attrib
    {
        UnlockedSuper,
        ApCostReduction,
        AbilityCooldownReduction,
        ToolCooldownReduction,
        ToolLevelBonus,
        ExtraAbilitySlot,
        ExtraItemSlot
    }

    /// <summary>
    /// Skill def ids, cast from int.
    /// </summary>
    public enum Skill
    {
        /// <summary>
        /// The only named member. Other def ids pass through casts unchanged, since C# does not
        /// check enum casts.
        /// </summary>
        None = -1
    }

    /// <summary>
    /// The numeric value is the suffix of the outpost name's localization key.
    /// </summary>
    public enum OutpostId
    {
        None,
        Emberhold,
        Saltmarsh
    }

    public enum MapPathType
    {
        Main,
        Left,
        Right
    }

    public enum MapNodeType
    {
        Outpost,
        Path,
        Boss
    }

    public enum MapNodeAreaPosition
    {
        Start,
        Middle,
        End
    }

    public enum CameraTransition
    {
        None,
        Cut,
        Pan
    }

    public enum EnviroAtmosphere
    {
        Clear,
        Fog,
        Rain
    }
}

/// <summary>
/// Declared outside PRIDALIN.DQ2, so it is a global type that needs no namespace qualifier.
/// </summary>
public enum LocalizedLanguage
{
    English,
    Spanish
}
