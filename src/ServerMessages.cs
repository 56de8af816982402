/*
 * Serializable request and response types for calls to the game server. Every request inherits a
 * `function` string naming the service function to run, and every response derives from the empty
 * `BaseServerResponse`. Each operation pairs one request with one response that carries a success
 * flag and the server's resulting state, such as balances, timestamps or rebuilt skill arrays. The
 * JSON is built from the public fields by `JsonUtility`, so the field names are the wire names:
 * renaming a field changes the key sent or read.
 */
using System;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Every request names the service function it calls.
    /// </summary>
    [Serializable]
    public class AuthenticatedServerRequest
    {
        /// <summary>
        /// Set by the sender in an object initializer to a "Service.Method" string, for example
        /// "PlayerService.PurchaseMissingGold". The server uses it to pick the handler.
        /// </summary>
        public string function;
    }

    /// <summary>
    /// No fields. It gives every response a common base type.
    /// </summary>
    [Serializable]
    public class BaseServerResponse
    {
    }

    [Serializable]
    public class UnlockChestRequest : AuthenticatedServerRequest
    {
        public int chestId;
    }

    [Serializable]
    public class UnlockChestResponse : BaseServerResponse
    {
        public bool success;
        /// <summary>
        /// Seconds since the Unix epoch, held in a long. The chest can be opened once that time is
        /// reached.
        /// </summary>
        public long openedAfterUnixTimestamp;
    }

    [Serializable]
    public class SpeedUpUnlockingChestRequest : AuthenticatedServerRequest
    {
        public int chestId;
    }

    [Serializable]
    public class SpeedUpUnlockingChestResponse : BaseServerResponse
    {
        public bool success;
        public bool purchasedSpeedUp;
        /// <summary>
        /// This is the server's balance after the call. It is meant to replace the local value
        /// rather than be added to it.
        /// </summary>
        public long newGemBalance;
        public long openedAfterUnixTimestamp;
    }

    [Serializable]
    public class OpenChestRequest : AuthenticatedServerRequest
    {
        public int chestId;
        public bool purchasedOpen;
    }

    [Serializable]
    public class OpenChestResponse : BaseServerResponse
    {
        public bool success;
        public RewardData rewardData;
    }

    [Serializable]
    public class PurchaseGearInventoryRowRequest : AuthenticatedServerRequest
    {
        public int rowIndex;
    }

    [Serializable]
    public class PurchaseGearInventoryRowResponse : BaseServerResponse
    {
        public bool success;
        public int numGearRows;
        public long goldBalance;
        public long gemBalance;
    }

    [Serializable]
    public class ResetSkillPointsRequest : AuthenticatedServerRequest
    {
        public int classDefId;
        /// <summary>
        /// The client sends the cost it expects alongside the class def id.
        /// </summary>
        public int goldCost;
        public bool isForcedReset;
    }

    [Serializable]
    public class ResetSkillPointsResponse : BaseServerResponse
    {
        public bool success;
        public int skillPointsToAdd;
        public bool wasForced;
        public long goldTotal;
        /// <summary>
        /// Whole arrays sent back by the server. `JsonUtility` fills them element by element from
        /// the JSON.
        /// </summary>
        public SkillInst[] skills;
        public AbilityInst[] abilities;
    }

    [Serializable]
    public class UpgradeSkillClassRequest : AuthenticatedServerRequest
    {
        public int classDefId;
        public int skillDefId;
    }

    [Serializable]
    public class UpgradeSkillClassResponse : BaseServerResponse
    {
        public bool success;
        /// <summary>
        /// The skill and ability sets of the class as they stand after the upgrade.
        /// </summary>
        public SkillInst[] newSkills;
        public AbilityInst[] newAbilities;
    }

    [Serializable]
    public class SwitchCharacterClassRequest : AuthenticatedServerRequest
    {
        public int classDefId;
    }

    [Serializable]
    public class SwitchCharacterClassResponse : BaseServerResponse
    {
        public bool success;
    }

    [Serializable]
    public class EquipToolModRequest : AuthenticatedServerRequest
    {
        public long toolId;
        public int toolModDefId;
    }

    [Serializable]
    public class EquipToolModResponse : BaseServerResponse
    {
        public bool success;
    }
}
