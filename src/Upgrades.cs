/*
 * Two serializable records, each pairing an item definition id with a count.
 */
using System;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    [System.Serializable]
    public class UsedBattleItems
    {
        public int itemDefId;
        public int count;
    }

    [System.Serializable]
    public class UpgradeMaterialReq
    {
        public int itemDefId;
        public int count;
    }
}
