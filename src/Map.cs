/*
 * Describes the adventure map as serializable data: areas and nodes looked up by id, links between
 * nodes, and the components placed on nodes. A node component starts NotActive. Each TrySpawn call
 * counts its activation delay down, and once the delay reaches zero it checks every activation
 * condition. Only when all of them pass does the component become Active, after which Tick adds to
 * its active time. Conditions stay true once met, so Clone gives each component its own condition
 * objects, letting copies keep separate met flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// The adventure map: its areas and nodes, from GameDef.
    /// </summary>
    [Serializable]
    public class Map
    {
        public List<MapArea> areas = new List<MapArea>();
        public List<MapNode> nodes = new List<MapNode>();

        /// <summary>
        /// Nothing is stored here; each read goes to Game.def, so the value follows whatever
        /// definition is loaded at that moment.
        /// </summary>
        public static Map CurrentMap
        {
            get { return Game.def.AdventureMap; }
        }

        public MapNode GetMapNode(int nodeId)
        {
            // Linear search: when ids repeat, the first node with the id wins.
            return nodes.Find(n => n.id == nodeId);
        }

        public MapArea GetMapArea(int areaId)
        {
            // Same linear search as GetMapNode; the first area with a matching id is returned.
            return areas.Find(a => a.id == areaId);
        }
    }

    [Serializable]
    public class MapArea
    {
        public int id;
        public string nameToken;

        public string Name
        {
            // The token is passed to LocalizationManager on every read; the result is not cached.
            get { return LocalizationManager.GetText(nameToken); }
        }
    }

    /// <summary>
    /// The visual part of a node, loaded by path when the node is played.
    /// </summary>
    public class MapSection : ScriptableObject
    {
    }

    /// <summary>
    /// Marks a string field that holds a Resources path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResPathAttribute : Attribute
    {
    }

    [Serializable]
    public class NodeLink
    {
        public MapPathType pathType;
        public int targetNodeId;
    }

    [Serializable]
    public class ConditionalMapNode
    {
        public int nodeId;
        public List<NodeCondition> conditions = new List<NodeCondition>();
    }

    /// <summary>
    /// A condition on a key item and the class level; once met it stays met until Reset.
    /// </summary>
    [Serializable]
    public class NodeCondition
    {
        /// <summary>
        /// -1 means no key item is required; any negative value skips the key item test entirely.
        /// </summary>
        public int requiredKeyItemDefId = -1;
        public int requiredClassLevel;
        /// <summary>
        /// Not serialized, so a loaded condition always starts unmet and is evaluated again on its
        /// first Check.
        /// </summary>
        [NonSerialized]
        public bool met;

        public bool Check()
        {
            if (!met)
            {
                // Once true, met is never recomputed, so losing the key item or level later does
                // not undo it; only Reset clears it. Example: requiredKeyItemDefId -1 and
                // requiredClassLevel 5 with the current class at level 5 gives met = true.
                met = (requiredKeyItemDefId < 0 || PlayerManager.keyItems.HasKeyItem(requiredKeyItemDefId)) && PlayerManager.CurrentClassInst.level >= requiredClassLevel;
            }
            return met;
        }

        public void Reset()
        {
            met = false;
        }

        public NodeCondition Clone()
        {
            // MemberwiseClone copies every field, including met, so a clone of a met condition
            // starts met.
            return (NodeCondition)MemberwiseClone();
        }
    }

    /// <summary>
    /// Something placed on a map node. It becomes active once its activation delay has run down
    /// and its conditions are met, then ticks.
    /// </summary>
    [Serializable]
    public class NodeComponent
    {
        public enum State
        {
            NotActive,
            Active
        }

        /// <summary>
        /// Not serialized, so a loaded component starts NotActive.
        /// </summary>
        [NonSerialized]
        public State state;
        public float activationDelay;
        /// <summary>
        /// TrySpawn counts this down; the component keeps waiting while it stays above zero.
        /// </summary>
        [NonSerialized]
        public float curActivationDelay;
        [NonSerialized]
        public bool spawnedIntoWorldAtSomePoint;
        [NonSerialized]
        public MapSection visualMapSection;
        [NonSerialized]
        public float activeTime;
        public List<NodeCondition> activationConditions = new List<NodeCondition>();

        public void TrySpawn(float dt)
        {
            // The delay is subtracted before the test. Example: 1.0 with dt 0.4 gives 0.6, then
            // 0.2, then -0.2, and on that third call the conditions are checked.
            curActivationDelay -= dt;
            if (curActivationDelay > 0f)
            {
                return;
            }
            // Checking stops at the first failing condition, and later ones are not evaluated on
            // that call. Conditions that already passed stay met because Check latches. With an
            // empty list, the component activates as soon as the delay runs out.
            for (int i = 0; i < activationConditions.Count; i++)
            {
                if (!activationConditions[i].Check())
                {
                    return;
                }
            }
            state = State.Active;
            // This flag is set on activation, and nothing here clears it, not even Reset.
            spawnedIntoWorldAtSomePoint = true;
            Debug.Log("[Map] " + GetType().Name + " active");
        }

        public virtual void Tick(float dt)
        {
            activeTime += dt;
        }

        public virtual void Reset()
        {
            // Only activeTime is cleared; state, the delay and the conditions keep their values.
            activeTime = 0f;
        }

        /// <summary>
        /// A copy with its own conditions.
        /// </summary>
        public virtual NodeComponent Clone()
        {
            // MemberwiseClone shares references, so without the next line the clone would share
            // condition objects, and with them their met flags.
            NodeComponent clone = (NodeComponent)MemberwiseClone();
            clone.activationConditions = activationConditions.ConvertAll(c => c.Clone());
            return clone;
        }
    }

    [Serializable]
    public class PlayerControlNC : NodeComponent
    {
        public enum PlayerControlType
        {
            Move,
            Jump,
            Attack,
            Interact
        }

        public List<PlayerControlType> controlTypes = new List<PlayerControlType>();

        public override NodeComponent Clone()
        {
            // base.Clone has already copied the conditions; controlTypes is copied here so the
            // clone gets a separate list.
            PlayerControlNC clone = (PlayerControlNC)base.Clone();
            clone.controlTypes = new List<PlayerControlType>(controlTypes);
            return clone;
        }
    }

    [Serializable] public class BreakableNC : NodeComponent { }
    [Serializable] public class SpawnerNC : NodeComponent { }
    [Serializable] public class SplitPathChoiceNC : NodeComponent { }
    [Serializable] public class ObstacleNC : NodeComponent { }
    [Serializable] public class PickupNC : NodeComponent { }
    [Serializable] public class SwitchNC : NodeComponent { }
    [Serializable] public class MerchantNC : NodeComponent { }
    [Serializable] public class EmberprintNC : NodeComponent { }
    [Serializable] public class TrunkNC : NodeComponent { }
    [Serializable] public class PropNC : NodeComponent { }
    [Serializable] public class SplitAreaChoiceNC : NodeComponent { }
    [Serializable] public class WarpPortalNC : NodeComponent { }
    [Serializable] public class GameModeChoiceNC : NodeComponent { }
    [Serializable] public class FishingNookNC : NodeComponent { }
    [Serializable] public class TriggerNC : NodeComponent { }
    [Serializable] public class EventNC : NodeComponent { }
    [Serializable] public class CutSceneNC : NodeComponent { }
    [Serializable] public class ClickableNC : NodeComponent { }
    [Serializable] public class TutorialActionNC : NodeComponent { }
    [Serializable] public class ClickWarpNC : NodeComponent { }
    [Serializable] public class Future1NC : NodeComponent { }
    [Serializable] public class Future2NC : NodeComponent { }

    /// <summary>
    /// Where and how a game starts.
    /// </summary>
    public class StartGameParams
    {
        public object source;
        public int nodeId;
        public int p3;
        public StartGameEntryPoint entryPoint;

        public StartGameParams(object source, int nodeId, int p3, StartGameEntryPoint entryPoint)
        {
            this.source = source;
            this.nodeId = nodeId;
            this.p3 = p3;
            this.entryPoint = entryPoint;
        }
    }
}
