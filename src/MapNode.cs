/*
 * Holds the serialized data for one map node: identity, area, outpost, music, camera transition,
 * UI position, atmosphere, outgoing links, conditional nodes and one typed list per node component
 * kind. The MapSection is loaded on demand from mapSectionPath into a non-serialized cache that
 * SetDirty and UnloadDependencies clear. RunFuncOnLists walks every typed component list in a
 * fixed order, applying a callback, an optional removal test and optional cloning into another
 * node's matching lists. Tick and Reset are both built on that walk. The two lookups return the
 * first match or null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PRIDALIN;
using PRIDALIN.DQ2;

namespace PRIDALIN.DQ2
{
    [System.Serializable]
    public class MapNode
    {
        public int id;
        public int areaId;
        public MapNodeType nodeType;
        public MapNodeAreaPosition areaPosition;

        public OutpostId outpostId;
        public MusicType music = MusicType.NONE;

        public CameraTransition inCamTransition;
        public Vector2 uiMapPos;

        [ResPath]
        [SerializeField]
        public string mapSectionPath;
        /// <summary>
        /// Kept out of serialization; holds whatever GetMapSection loaded until SetDirty or
        /// UnloadDependencies sets it back to null.
        /// </summary>
        [NonSerialized]
        private MapSection cachedMapSection;

        public EnviroAtmosphere enviroAtmosphere;

        public float outpostYStopPos;

        public List<NodeLink> nextLinks = new List<NodeLink>();

        //CONDITIONAL NODES
        public List<ConditionalMapNode> conditionalNodes = new List<ConditionalMapNode>();

        /// <summary>
        /// Not serialized, and not one of the lists that RunFuncOnLists visits, so Tick and Reset
        /// do not reach components held only here.
        /// </summary>
        [NonSerialized]
        public List<NodeComponent> allComponents = new List<NodeComponent>();

        //list of all component types on the map
        public List<BreakableNC> breakables = new List<BreakableNC>();
        public List<SpawnerNC> spawners = new List<SpawnerNC>();
        public List<SplitPathChoiceNC> pathTriggers = new List<SplitPathChoiceNC>();
        public List<ObstacleNC> obstacles = new List<ObstacleNC>();
        public List<PickupNC> pickups = new List<PickupNC>();
        public List<SwitchNC> switches = new List<SwitchNC>();
        public List<MerchantNC> shops = new List<MerchantNC>();
        public List<EmberprintNC> emberprints = new List<EmberprintNC>();
        public List<TrunkNC> trunks = new List<TrunkNC>();
        public List<PropNC> props = new List<PropNC>();
        public List<SplitAreaChoiceNC> splitAreaChoices = new List<SplitAreaChoiceNC>();
        public List<PlayerControlNC> playerControls = new List<PlayerControlNC>();
        public List<WarpPortalNC> warpPortals = new List<WarpPortalNC>();
        public List<GameModeChoiceNC> gameModeChoices = new List<GameModeChoiceNC>();
        public List<FishingNookNC> fishingSpots = new List<FishingNookNC>();
        public List<TriggerNC> triggers = new List<TriggerNC>();
        public List<EventNC> events = new List<EventNC>();
        public List<CutSceneNC> cutScenes = new List<CutSceneNC>();
        public List<ClickableNC> clickables = new List<ClickableNC>();
        public List<TutorialActionNC> tutorialActions = new List<TutorialActionNC>();
        public List<ClickWarpNC> clickWarps = new List<ClickWarpNC>();
        public List<Future1NC> future1s = new List<Future1NC>();
        public List<Future2NC> future2s = new List<Future2NC>();

        public MapSection GetMapSection()
        {
            // The cache is passed by ref so GameDef.LazyLoad can store the section it resolves
            // from mapSectionPath, letting later calls reuse it.
            return GameDef.LazyLoad<MapSection>(ref cachedMapSection, mapSectionPath);
        }

        public void SetDirty()
        {
            cachedMapSection = null;
        }

        public void UnloadDependencies()
        {
            // Assigning null only drops this node's reference to the section; the path is kept, so
            // the next GetMapSection call can load it again.
            if (cachedMapSection)
            {
                cachedMapSection = null;
            }
        }

        public override string ToString()
        {
            return "Node [{0}]".Formatted(id);
        }

        public string OutpostName
        {
            get
            {
                // The key is built from the numeric enum value, so outpost id 3 looks up
                // "ui_outpost_name_3".
                return LocalizationManager.GetText("ui_outpost_name_" + ((int)outpostId).ToString());
            }
        }

        public void Tick(float dt)
        {
            // Spawning is attempted whatever the game state, while per-frame ticking of active
            // components only happens while the game is Playing.
            RunFuncOnLists<NodeComponent>((cmp) =>
            {
                if (cmp.state == NodeComponent.State.NotActive)
                {
                    cmp.TrySpawn(dt);
                }

                // State is read again after TrySpawn, so a component that TrySpawn leaves Active
                // is also ticked in the same call.
                if (cmp.state == NodeComponent.State.Active && Game.state == GameState.Playing)
                {
                    cmp.Tick(dt);
                }
            });
        }
        //NOTE: this runs on every list of NC on the Map. It includes a removal predicate and a function that runs on every NC instance.
        //Every NC Instance will be cloned into the matching list of the given node clone if one is provided.
        public void RunFuncOnLists<T>(Action<NodeComponent> func, Predicate<NodeComponent> removal = null, MapNode newNodeClone = null) where T : NodeComponent
        {
            // Lists are visited in this fixed order, which sets the order in which callbacks see
            // components; note pickups come before obstacles here, unlike the field order. Each
            // list is paired with the same-named list on newNodeClone.
            RunFuncOnList<BreakableNC>(this.breakables, func, removal, newNodeClone == null ? null : newNodeClone.breakables);
            RunFuncOnList<SpawnerNC>(this.spawners, func, removal, newNodeClone == null ? null : newNodeClone.spawners);
            RunFuncOnList<SplitPathChoiceNC>(this.pathTriggers, func, removal, newNodeClone == null ? null : newNodeClone.pathTriggers);
            RunFuncOnList<PickupNC>(this.pickups, func, removal, newNodeClone == null ? null : newNodeClone.pickups);
            RunFuncOnList<ObstacleNC>(this.obstacles, func, removal, newNodeClone == null ? null : newNodeClone.obstacles);
            RunFuncOnList<SwitchNC>(this.switches, func, removal, newNodeClone == null ? null : newNodeClone.switches);
            RunFuncOnList<MerchantNC>(this.shops, func, removal, newNodeClone == null ? null : newNodeClone.shops);
            RunFuncOnList<EmberprintNC>(this.emberprints, func, removal, newNodeClone == null ? null : newNodeClone.emberprints);
            RunFuncOnList<PropNC>(this.props, func, removal, newNodeClone == null ? null : newNodeClone.props);
            RunFuncOnList<TrunkNC>(this.trunks, func, removal, newNodeClone == null ? null : newNodeClone.trunks);
            RunFuncOnList<SplitAreaChoiceNC>(this.splitAreaChoices, func, removal, newNodeClone == null ? null : newNodeClone.splitAreaChoices);
            RunFuncOnList<PlayerControlNC>(this.playerControls, func, removal, newNodeClone == null ? null : newNodeClone.playerControls);
            RunFuncOnList<WarpPortalNC>(this.warpPortals, func, removal, newNodeClone == null ? null : newNodeClone.warpPortals);
            RunFuncOnList<GameModeChoiceNC>(this.gameModeChoices, func, removal, newNodeClone == null ? null : newNodeClone.gameModeChoices);
            RunFuncOnList<FishingNookNC>(this.fishingSpots, func, removal, newNodeClone == null ? null : newNodeClone.fishingSpots);
            RunFuncOnList<TriggerNC>(this.triggers, func, removal, newNodeClone == null ? null : newNodeClone.triggers);
            RunFuncOnList<EventNC>(this.events, func, removal, newNodeClone == null ? null : newNodeClone.events);
            RunFuncOnList<CutSceneNC>(this.cutScenes, func, removal, newNodeClone == null ? null : newNodeClone.cutScenes);
            RunFuncOnList<ClickableNC>(this.clickables, func, removal, newNodeClone == null ? null : newNodeClone.clickables);
            RunFuncOnList<TutorialActionNC>(this.tutorialActions, func, removal, newNodeClone == null ? null : newNodeClone.tutorialActions);
            RunFuncOnList<ClickWarpNC>(this.clickWarps, func, removal, newNodeClone == null ? null : newNodeClone.clickWarps);
            RunFuncOnList<Future1NC>(this.future1s, func, removal, newNodeClone == null ? null : newNodeClone.future1s);
            RunFuncOnList<Future2NC>(this.future2s, func, removal, newNodeClone == null ? null : newNodeClone.future2s);
        }

        public void RunFuncOnList<T>(List<T> inList, Action<NodeComponent> func, Predicate<NodeComponent> removal = null, List<T> outList = null) where T : NodeComponent
        {
            // Clearing first makes the clone list a replacement for the target's existing contents
            // rather than an addition to them.
            if (outList != null)
            {
                outList.Clear();
            }

            for (int i = 0; i < inList.Count; i++)
            {
                var cmp = inList[i];

                if(func != null)
                {
                    func(cmp);
                }

                // The removal test runs after func, so func still sees every component, including
                // ones about to be removed. After RemoveAt the next element shifts down into index
                // i, and i-- cancels the loop's increment so it is not skipped: removing index 2
                // of 5 leaves i at 1, then 2 again.
                if(removal != null && removal(cmp))
                {
                    inList.RemoveAt(i);
                    i--;
                }

                // This runs after the removal check, so a component removed from inList is still
                // cloned into outList.
                if(outList != null)
                {
                    outList.Add(cmp.Clone() as T);
                }
            }
        }

        /// <summary>
        /// Puts every component back into its pre-spawn state and binds it to the given section,
        /// then resets each activation condition and each conditional node's conditions.
        /// </summary>
        public void Reset(MapSection currentSection)
        {
            RunFuncOnLists<NodeComponent>((cmp) =>
            {
                cmp.visualMapSection = currentSection;
                // NotActive is the state Tick checks before calling TrySpawn, so components become
                // eligible to spawn again.
                cmp.state = NodeComponent.State.NotActive;
                // Copies the configured activationDelay back into the working value that runs
                // alongside it.
                cmp.curActivationDelay = cmp.activationDelay;
                cmp.spawnedIntoWorldAtSomePoint = false;
                cmp.Reset();

                for (int i = 0; i < cmp.activationConditions.Count; i++)
                {
                    cmp.activationConditions[i].Reset();
                }
            });

            for (int i = 0; i < conditionalNodes.Count; i++)
            {
                for (int j = 0; j < conditionalNodes[i].conditions.Count; j++)
                {
                    conditionalNodes[i].conditions[j].Reset();
                }
            }
        }

        /// <summary>
        /// Returns the first link whose path type matches, or null when no link has it; later links
        /// with the same type are never returned.
        /// </summary>
        public NodeLink GetLinkFromPath(MapPathType mapPathType)
        {
            NodeLink foundLink = null;

            for (int i = 0; i < nextLinks.Count; i++)
            {
                var link = nextLinks[i];

                if (link.pathType == mapPathType)
                {
                    foundLink = link;
                    break;
                }
            }

            return foundLink;
        }

        /// <summary>
        /// Returns the first control, in list order, whose controlTypes contains the requested
        /// type, or null if none does.
        /// </summary>
        public PlayerControlNC GetPlayerControlOfType(PlayerControlNC.PlayerControlType type)
        {
            PlayerControlNC foundControl = null;
            for (int i = 0; i < playerControls.Count; i++)
            {
                var control = playerControls[i];
                for(int j = 0; j < control.controlTypes.Count; j++)
                {
                    var controlType = control.controlTypes[j];
                    if(controlType == type)
                    {
                        foundControl = control;
                        break;
                    }
                }

                // The inner break only leaves the controlTypes loop, so this check is what stops
                // the outer loop once a match is found.
                if(foundControl != null)
                {
                    break;
                }
            }

            return foundControl;
        }
    }
}
