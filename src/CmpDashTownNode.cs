/*
 * Builds and runs one clickable node on a town map from a DashTownNodeDef. It sizes the node's
 * click area, positions the node with y flipped, plays the def's idle clip and shows a badge when
 * something new waits there. Spawn creates or reuses an instance from a shared prefab and runs
 * Instafind once per instance to bind child components by name. Initialize then wires the button
 * to NodeClicked. SetContent must run before Refresh, CheckForNewNotification, IsLocked or a
 * click, since each of them reads nodeDef. On a click the node either shows a closed popup or
 * records the visit and opens what the node type selects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PRIDALIN.DQ2
{
    public class CmpDashTownNode : TinyCmp
    {
        private const string CMP_NAME = "CmpDashTownNode";
        /// <summary>
        /// Shared by every instance and passed by ref to ObjFromPrefab, so that call can assign it
        /// once and later spawns reuse it.
        /// </summary>
        private static GameObject prefab;

        [System.NonSerialized]
        public bool instafound = false;
        [System.NonSerialized]
        public BoxCollider2D Image_BoxCollider2D;
        [System.NonSerialized]
        public TinyButton Image_TinyButton;
        [System.NonSerialized]
        public TinyUIAnim NewNotification_TinyUIAnim;
        [System.NonSerialized]
        public Transform CmpDashTownNode_T;
        [System.NonSerialized]
        public Transform Image_T;
        [System.NonSerialized]
        public Transform NewNotification_T;
        [System.NonSerialized]
        public UISprite Image_UISprite;
        [System.NonSerialized]
        public UISprite NewNotification_UISprite;
        [System.NonSerialized]
        public UITinyAnimator Image_UITinyAnimator;

        /// <summary>
        /// Set only through SetContent and null until then; Refresh re-applies whatever is stored
        /// here.
        /// </summary>
        public DashTownNodeDef nodeDef;

        private void Instafind()
        {
            Dictionary<string, UnityEngine.Component> dicAll;

            // Each SetField call below looks up its field's name in the dictionary built here, so
            // those strings must match the keys DicAll produces.
            InstaFinderUtils.DicAll(this.gameObject, out dicAll);

            instafound = true;
            Image_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(CMP_NAME, "Image_BoxCollider2D", dicAll);
            Image_TinyButton = InstaFinderUtils.SetField<TinyButton>(CMP_NAME, "Image_TinyButton", dicAll);
            NewNotification_TinyUIAnim = InstaFinderUtils.SetField<TinyUIAnim>(CMP_NAME, "NewNotification_TinyUIAnim", dicAll);
            CmpDashTownNode_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "CmpDashTownNode_T", dicAll);
            Image_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "Image_T", dicAll);
            NewNotification_T = InstaFinderUtils.SetField<Transform>(CMP_NAME, "NewNotification_T", dicAll);
            Image_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "Image_UISprite", dicAll);
            NewNotification_UISprite = InstaFinderUtils.SetField<UISprite>(CMP_NAME, "NewNotification_UISprite", dicAll);
            Image_UITinyAnimator = InstaFinderUtils.SetField<UITinyAnimator>(CMP_NAME, "Image_UITinyAnimator", dicAll);
        }

        public static CmpDashTownNode Spawn(Transform parent)
        {
            var cmp = UIComponents.ObjFromPrefab<CmpDashTownNode>(ref prefab, CMP_NAME, parent);

            if (!cmp.instafound)
            {
                cmp.Instafind();
            }

            // Runs on every spawn, not just the first, so the click callback is set again even on
            // an instance that was already found.
            cmp.Initialize();
            return cmp;
        }

        private void Initialize()
        {
            // Assigned with "=", not "+=", so it replaces any earlier callback rather than adding
            // a second one.
            Image_TinyButton.clickCallback = NodeClicked;
        }

        public override void Destroy()
        {
            base.Destroy();

            ObjectPooling.Despawn(this, CMP_NAME);
        }

        public void Refresh()
        {
            SetContent(nodeDef);
        }

        public void SetContent(DashTownNodeDef nodeDef)
        {
            this.nodeDef = nodeDef;

            // Click bounds and offset come from the def, so each node's hit area can differ from
            // its sprite.
            Image_BoxCollider2D.size = nodeDef.clickBounds;
            Image_BoxCollider2D.offset = nodeDef.clickOffset;

            // The def's y is negated: a position of (120, 40) puts the node at local (120, -40).
            this.transform.SetLocalXY(nodeDef.position.x, -nodeDef.position.y);
            // Clearing first leaves the animator with only this def's idle clip when one instance
            // is reused for another node.
            Image_UITinyAnimator.ClearClips();
            Image_UITinyAnimator.AddClip("idle", nodeDef.idleClip);

            UITinyAnimClip clip;
            Image_UITinyAnimator.PlayAnimationName("idle", out clip);
            // Called after the idle clip starts, so the sprite takes the size of the frame that is
            // now shown.
            Image_UISprite.MakePixelPerfect();

            NewNotification_T.localPosition = nodeDef.notificationPosition;

            // The badge is recomputed each time content is set, so Refresh also updates it.
            CheckForNewNotification();
        }

        /// <summary>
        /// Checks three sources in order: free blessing uses for Alchemy nodes, a new resident NPC,
        /// and active quests tied to this node's notifiers. The quest loop runs only when neither
        /// earlier check has set the flag, and it stops at the first match. The result both toggles
        /// the badge object and is returned.
        /// </summary>
        public bool CheckForNewNotification()
        {
            bool hasNewNotification = false;

            switch (nodeDef.type)
            {
                case DashTownNodeType.Alchemy:
                    var defs = DefManager.GetBlessingDefs();
                    // The lambda writes to the captured local, so a single def with a free use
                    // turns the badge on.
                    defs.RunFuncOnAll((BlessingDef def)=>
                        {
                            if (def.allowFreeUse)
                            {
                                var inst = PlayerManager.GetBlessingInst(def.id);
                                if(BlessingInst.HasFreeUse(inst, def))
                                {
                                    hasNewNotification = true;
                                }
                            }
                        });
                    break;
            }

            // A resident counts only when one is set and noResidents is false; either condition
            // alone suppresses the new-NPC check.
            if (nodeDef.resident != Character.None && !nodeDef.noResidents)
            {
                if (PlayerManager.npcStateData.IsNPCNew(nodeDef.resident))
                    hasNewNotification = true;
            }
            
            if(!hasNewNotification)
            {
                for(int i = 0; i < nodeDef.notifiersWithin.Length; i++)
                {
                    if(QuestManager.ActiveQuestWithNotifier(nodeDef.notifiersWithin[i]))
                    {
                        hasNewNotification = true;
                        break;
                    }
                }
            }            

            NewNotification_T.gameObject.SetActive(hasNewNotification);
            return hasNewNotification;
        }

        public bool IsLocked()
        {
            var locked = false;

            // The resident lock applies only when the node has a resident, noResidents is false
            // and that NPC's state is anything other than InTown.
            var npcState = PlayerManager.npcStateData.GetNPCState(nodeDef.resident);
            locked = npcState != NPCStateType.InTown && !nodeDef.noResidents && nodeDef.resident != Character.None;

            // When a key item is required, this check replaces the resident result rather than
            // combining with it: with the resident away and the key item owned, the node reports
            // unlocked.
            if(nodeDef.requiresKeyItem != KeyItemTypes.None)
            {
                var keyItemDef = DefManager.GetKeyItemDef((int)nodeDef.requiresKeyItem);
                locked = !PlayerManager.keyItems.HasKeyItem(keyItemDef.id);
            }

            return locked;
        }

        private void NodeClicked()
        {
            if (IsLocked())
            {
                UI.ShowLocationClosedPopup(nodeDef.id);
                return;
            }

            // The same fade duration is used by every transition case below.
            var fadeTime = 5;

            // The visit is recorded on every unlocked click before the switch, including node
            // types that then do nothing.
            PlayerManager.npcStateData.VisitedResident(nodeDef.resident);
            switch (nodeDef.type)
            {
                case DashTownNodeType.DebugStore:
                {
                    UI.ShowSubScreen(UISubType.SubScreenDebugShop);
                    break;
                }
                case DashTownNodeType.Merchant:
                {
                    UI.ShowMerchant(nodeDef.defId);
                    break;
                }
                case DashTownNodeType.Alchemy:
                {
                    // Each transition gets the node's world position, an action that opens the
                    // target, and a check that reports whether that target is now showing.
                    CmpTransition.Spawn(fadeTime, transform.position, () => UI.ShowSubScreen(UISubType.SubScreenAlchemy), () => UI.IsSubscreenActive(UISubType.SubScreenAlchemy));
                    break;
                }
                case DashTownNodeType.GotoNode:
                {
                    CmpTransition.Spawn(fadeTime, transform.position, ()=> 
                        {
                            // Music is switched inside the transition action, so it changes
                            // together with the town view rather than at the click.
                            Game.StartTownView(nodeDef.nodeId);
                            Audio.PlayMusic(MusicType.DashTown);
                        }, () => UI.IsScreenActive(UISubType.ScreenTownView));
                    break;
                }
                case DashTownNodeType.StartGameAtNode:
                {
                    // The predicate is passed as the method group UI.IsInHud; the new game starts
                    // at the def's nodeId with the DashTown entry point.
                    CmpTransition.Spawn(fadeTime, transform.position, () => Game.StartGame(new StartGameParams(null, nodeDef.nodeId, 0, StartGameEntryPoint.DashTown)), UI.IsInHud);
                    break;
                }
                case DashTownNodeType.Blacksmith:
                {
                    CmpTransition.Spawn(fadeTime, transform.position, () => UI.ShowBlacksmith(nodeDef.defId), () => UI.IsSubscreenActive(UISubType.SubScreenBlacksmith));
                    break;
                }
                // DebugStore and Merchant open directly without a transition; any other type does
                // nothing beyond recording the visit.
                default:
                    break;
            }
        }
    }
}
