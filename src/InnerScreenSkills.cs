/*
 * Drives the skills screen for the player's current character class. Awake fills the widget fields
 * from the screen's components and wires the Buy and Reset buttons, so it must run before anything
 * else. Init then loads the class and its skill tree, builds the slot list and selects the first
 * slot; selection, upgrade and reset all read the class, tree and slot state it stores. An upgrade
 * or a reset sends a server request and holds a busy flag until the callback clears it. The
 * callback then applies the server's result to the class instance and redraws the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIDALIN.DQ2.Utils;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    public class InnerScreenSkills : UIInnerScreen
    {
        /// <summary>
        /// These references are not serialized by Unity. Awake fills them at runtime, so no
        /// inspector setup is needed, and a rename must match the names used in Awake.
        /// </summary>
        [NonSerialized] public BoxCollider2D ResetSkillPoints_BoxCollider2D;
        [NonSerialized] public BoxCollider2D ButtonBacking_BoxCollider2D;
        [NonSerialized] public BoxCollider2D SkillTree_BoxCollider2D;
        [NonSerialized] public BoxCollider2D SkillInfo_Buy_BoxCollider2D;
        [NonSerialized] public BoxCollider2D SkillInfo_BG_BoxCollider2D;
        [NonSerialized] public InnerScreenSkills InnerScreenSkills_InnerScreenSkills;
        [NonSerialized] public TinyButton ResetSkillPoints_TinyButton;
        [NonSerialized] public TinyButton ButtonBacking_TinyButton;
        [NonSerialized] public TinyButton SkillInfo_Buy_TinyButton;
        [NonSerialized] public TinyCenterOnChild SkillTree_TinyCenterOnChild;
        [NonSerialized] public TinyLabel ClassesName_TinyLabel;
        [NonSerialized] public TinyLabel SkillPoints_TinyLabel;
        [NonSerialized] public TinyLabel SP_TinyLabel;
        [NonSerialized] public TinyLabel SkillsLBL_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_Buy_LBL_TinyLabel;
        [NonSerialized] public TinyLabel ProgressVal_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_MaxLevel_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_Desc_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_Level_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_Name_TinyLabel;
        [NonSerialized] public TinyLabel SkillInfo_RequiresParent_TinyLabel;
        [NonSerialized] public Transform InnerScreenSkills_T;
        [NonSerialized] public Transform Main_T;
        [NonSerialized] public Transform TopBar_T;
        [NonSerialized] public Transform TitleBar_T;
        [NonSerialized] public Transform ClassesName_T;
        [NonSerialized] public Transform ClassesNameBG_T;
        [NonSerialized] public Transform SkillPoints_T;
        [NonSerialized] public Transform SkillIcon_T;
        [NonSerialized] public Transform ResetSkillPoints_T;
        [NonSerialized] public Transform ButtonBacking_T;
        [NonSerialized] public Transform SP_T;
        [NonSerialized] public Transform SkillsLBL_T;
        [NonSerialized] public Transform SkillScrollContainer_T;
        [NonSerialized] public Transform SkillScroll_T;
        [NonSerialized] public Transform SkillTree_T;
        [NonSerialized] public Transform SkillInfo_T;
        [NonSerialized] public Transform SkillInfo_Buy_T;
        [NonSerialized] public Transform SkillInfo_Buy_LBL_T;
        [NonSerialized] public Transform Icon_T;
        [NonSerialized] public Transform ProgressContainer_T;
        [NonSerialized] public Transform ProgressBG_T;
        [NonSerialized] public Transform ProgressFill_T;
        [NonSerialized] public Transform ProgressVal_T;
        [NonSerialized] public Transform SkillInfo_MaxLevel_T;
        [NonSerialized] public Transform SkillInfo_Desc_T;
        [NonSerialized] public Transform SkillInfo_Level_T;
        [NonSerialized] public Transform SkillInfo_Name_T;
        [NonSerialized] public Transform SkillInfo_BG_T;
        [NonSerialized] public Transform SkillInfo_RequiresParent_T;
        [NonSerialized] public UIDragScrollView SkillTree_UIDragScrollView;
        [NonSerialized] public UILabel ClassesName_UILabel;
        [NonSerialized] public UILabel SkillPoints_UILabel;
        [NonSerialized] public UILabel SP_UILabel;
        [NonSerialized] public UILabel SkillsLBL_UILabel;
        [NonSerialized] public UILabel SkillInfo_Buy_LBL_UILabel;
        [NonSerialized] public UILabel ProgressVal_UILabel;
        [NonSerialized] public UILabel SkillInfo_MaxLevel_UILabel;
        [NonSerialized] public UILabel SkillInfo_Desc_UILabel;
        [NonSerialized] public UILabel SkillInfo_Level_UILabel;
        [NonSerialized] public UILabel SkillInfo_Name_UILabel;
        [NonSerialized] public UILabel SkillInfo_RequiresParent_UILabel;
        [NonSerialized] public UIPanel TopBar_UIPanel;
        [NonSerialized] public UIPanel SkillScroll_UIPanel;
        [NonSerialized] public UIPanel SkillInfo_UIPanel;
        [NonSerialized] public UIScrollView SkillScroll_UIScrollView;
        [NonSerialized] public UISkillTree SkillTree_UISkillTree;
        [NonSerialized] public UISprite TitleBar_UISprite;
        [NonSerialized] public UISprite ClassesNameBG_UISprite;
        [NonSerialized] public UISprite SkillIcon_UISprite;
        [NonSerialized] public UISprite ResetSkillPoints_UISprite;
        [NonSerialized] public UISprite ButtonBacking_UISprite;
        [NonSerialized] public UISprite SkillInfo_Buy_UISprite;
        [NonSerialized] public UISprite Icon_UISprite;
        [NonSerialized] public UISprite ProgressBG_UISprite;
        [NonSerialized] public UISprite ProgressFill_UISprite;
        [NonSerialized] public UISprite SkillInfo_BG_UISprite;
        [NonSerialized] public UIWidget Main_UIWidget;
        [NonSerialized] public UIWidget SkillScrollContainer_UIWidget;

        /// <summary>
        /// This list is the slot list owned by SkillTree_UISkillTree and is reassigned on every
        /// Init. After Init, each slot's selectionIndex equals its position in the list, and
        /// HandleSkillSelection relies on that to mark the chosen slot.
        /// </summary>
        List<CmpSkillSlot> _currentSkills;
        
        /// <summary>
        /// This is the tree definition for the current class, taken from DefManager in Init.
        /// ResetSkillPoints and Init use it to find how many points the class holds by default,
        /// which are not refundable.
        /// </summary>
        SkillTreeDef _skillTreeDef;
        
        const string skillTreeDefPath = "SkillTrees/";
        
        /// <summary>
        /// This is the slot whose details are shown. HandleSkillSelection sets it, and
        /// TryUpgradeSkill and the upgrade callback read it. Init selects slot 0 whenever the tree
        /// has slots, so it is set before the Buy button can be used.
        /// </summary>
        CmpSkillSlot selectedSlot;
        
        /// <summary>
        /// This is the class instance taken from PlayerManager in Init. Upgrade costs are checked
        /// against its skillPoints, and the upgrade callback changes that value locally.
        /// </summary>
        CharacterClassInst _currentClassInst;
        
        /// <summary>
        /// This holds the skill being upgraded from the moment the request is sent until the end of
        /// UpgradeSkillRequestCallback. The callback clears it whether or not the server reported
        /// success.
        /// </summary>
        [NonSerialized] public SkillInst currentUpGradingSkillInst;

        /// <summary>
        /// This is set just before the upgrade request is sent and cleared when the reply arrives.
        /// While it is set, TryUpgradeSkill returns at once, so repeated Buy clicks cannot send a
        /// second request or deduct points twice.
        /// </summary>
        bool _upgradingSkill;

        /// <summary>
        /// This is set when a reset request is sent and cleared first thing in its callback. Both
        /// reset entry points return early while it is set, so only one reset request is pending at
        /// a time.
        /// </summary>
        bool _isResettingSkillPoints;
        
        /// <summary>
        /// This height is subtracted from UI.topY in Init to place the top bar. For example, with
        /// topY 500 and a zero offset, the bar sits at local Y 454.
        /// </summary>
        public const float TOP_BAR_HEIGHT = 46;
        /// <summary>
        /// This height is added to UI.botY in Init so the info panel sits above the bottom bar. For
        /// example, with botY -500 the panel sits at local Y -446.
        /// </summary>
        public const float BOT_BAR_HEIGHT = 54;

        /// <summary>
        /// DicAll gathers the components under this object into d. Each SetField call then fills
        /// one field from d, keyed by this class's name and the field's name, so the field names
        /// here are part of the lookup.
        /// </summary>
        public void Awake()
        {
            Dictionary<string, Component> d;
            InstaFinderUtils.DicAll(gameObject, out d);
            ResetSkillPoints_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(nameof(InnerScreenSkills), nameof(ResetSkillPoints_BoxCollider2D), d);
            ButtonBacking_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(nameof(InnerScreenSkills), nameof(ButtonBacking_BoxCollider2D), d);
            SkillTree_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(nameof(InnerScreenSkills), nameof(SkillTree_BoxCollider2D), d);
            SkillInfo_Buy_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_BoxCollider2D), d);
            SkillInfo_BG_BoxCollider2D = InstaFinderUtils.SetField<BoxCollider2D>(nameof(InnerScreenSkills), nameof(SkillInfo_BG_BoxCollider2D), d);
            InnerScreenSkills_InnerScreenSkills = InstaFinderUtils.SetField<InnerScreenSkills>(nameof(InnerScreenSkills), nameof(InnerScreenSkills_InnerScreenSkills), d);
            ResetSkillPoints_TinyButton = InstaFinderUtils.SetField<TinyButton>(nameof(InnerScreenSkills), nameof(ResetSkillPoints_TinyButton), d);
            ButtonBacking_TinyButton = InstaFinderUtils.SetField<TinyButton>(nameof(InnerScreenSkills), nameof(ButtonBacking_TinyButton), d);
            SkillInfo_Buy_TinyButton = InstaFinderUtils.SetField<TinyButton>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_TinyButton), d);
            SkillTree_TinyCenterOnChild = InstaFinderUtils.SetField<TinyCenterOnChild>(nameof(InnerScreenSkills), nameof(SkillTree_TinyCenterOnChild), d);
            ClassesName_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(ClassesName_TinyLabel), d);
            SkillPoints_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillPoints_TinyLabel), d);
            SP_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SP_TinyLabel), d);
            SkillsLBL_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillsLBL_TinyLabel), d);
            SkillInfo_Buy_LBL_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_LBL_TinyLabel), d);
            ProgressVal_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(ProgressVal_TinyLabel), d);
            SkillInfo_MaxLevel_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_MaxLevel_TinyLabel), d);
            SkillInfo_Desc_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Desc_TinyLabel), d);
            SkillInfo_Level_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Level_TinyLabel), d);
            SkillInfo_Name_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Name_TinyLabel), d);
            SkillInfo_RequiresParent_TinyLabel = InstaFinderUtils.SetField<TinyLabel>(nameof(InnerScreenSkills), nameof(SkillInfo_RequiresParent_TinyLabel), d);
            InnerScreenSkills_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(InnerScreenSkills_T), d);
            Main_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(Main_T), d);
            TopBar_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(TopBar_T), d);
            TitleBar_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(TitleBar_T), d);
            ClassesName_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ClassesName_T), d);
            ClassesNameBG_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ClassesNameBG_T), d);
            SkillPoints_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillPoints_T), d);
            SkillIcon_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillIcon_T), d);
            ResetSkillPoints_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ResetSkillPoints_T), d);
            ButtonBacking_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ButtonBacking_T), d);
            SP_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SP_T), d);
            SkillsLBL_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillsLBL_T), d);
            SkillScrollContainer_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillScrollContainer_T), d);
            SkillScroll_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillScroll_T), d);
            SkillTree_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillTree_T), d);
            SkillInfo_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_T), d);
            SkillInfo_Buy_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_T), d);
            SkillInfo_Buy_LBL_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_LBL_T), d);
            Icon_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(Icon_T), d);
            ProgressContainer_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ProgressContainer_T), d);
            ProgressBG_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ProgressBG_T), d);
            ProgressFill_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ProgressFill_T), d);
            ProgressVal_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(ProgressVal_T), d);
            SkillInfo_MaxLevel_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_MaxLevel_T), d);
            SkillInfo_Desc_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_Desc_T), d);
            SkillInfo_Level_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_Level_T), d);
            SkillInfo_Name_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_Name_T), d);
            SkillInfo_BG_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_BG_T), d);
            SkillInfo_RequiresParent_T = InstaFinderUtils.SetField<Transform>(nameof(InnerScreenSkills), nameof(SkillInfo_RequiresParent_T), d);
            SkillTree_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>(nameof(InnerScreenSkills), nameof(SkillTree_UIDragScrollView), d);
            ClassesName_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(ClassesName_UILabel), d);
            SkillPoints_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillPoints_UILabel), d);
            SP_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SP_UILabel), d);
            SkillsLBL_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillsLBL_UILabel), d);
            SkillInfo_Buy_LBL_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_LBL_UILabel), d);
            ProgressVal_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(ProgressVal_UILabel), d);
            SkillInfo_MaxLevel_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_MaxLevel_UILabel), d);
            SkillInfo_Desc_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Desc_UILabel), d);
            SkillInfo_Level_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Level_UILabel), d);
            SkillInfo_Name_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_Name_UILabel), d);
            SkillInfo_RequiresParent_UILabel = InstaFinderUtils.SetField<UILabel>(nameof(InnerScreenSkills), nameof(SkillInfo_RequiresParent_UILabel), d);
            TopBar_UIPanel = InstaFinderUtils.SetField<UIPanel>(nameof(InnerScreenSkills), nameof(TopBar_UIPanel), d);
            SkillScroll_UIPanel = InstaFinderUtils.SetField<UIPanel>(nameof(InnerScreenSkills), nameof(SkillScroll_UIPanel), d);
            SkillInfo_UIPanel = InstaFinderUtils.SetField<UIPanel>(nameof(InnerScreenSkills), nameof(SkillInfo_UIPanel), d);
            SkillScroll_UIScrollView = InstaFinderUtils.SetField<UIScrollView>(nameof(InnerScreenSkills), nameof(SkillScroll_UIScrollView), d);
            SkillTree_UISkillTree = InstaFinderUtils.SetField<UISkillTree>(nameof(InnerScreenSkills), nameof(SkillTree_UISkillTree), d);
            TitleBar_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(TitleBar_UISprite), d);
            ClassesNameBG_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(ClassesNameBG_UISprite), d);
            SkillIcon_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(SkillIcon_UISprite), d);
            ResetSkillPoints_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(ResetSkillPoints_UISprite), d);
            ButtonBacking_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(ButtonBacking_UISprite), d);
            SkillInfo_Buy_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(SkillInfo_Buy_UISprite), d);
            Icon_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(Icon_UISprite), d);
            ProgressBG_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(ProgressBG_UISprite), d);
            ProgressFill_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(ProgressFill_UISprite), d);
            SkillInfo_BG_UISprite = InstaFinderUtils.SetField<UISprite>(nameof(InnerScreenSkills), nameof(SkillInfo_BG_UISprite), d);
            Main_UIWidget = InstaFinderUtils.SetField<UIWidget>(nameof(InnerScreenSkills), nameof(Main_UIWidget), d);
            SkillScrollContainer_UIWidget = InstaFinderUtils.SetField<UIWidget>(nameof(InnerScreenSkills), nameof(SkillScrollContainer_UIWidget), d);
            // The base screen's main widget points at this screen's Main widget, so base-class
            // code acts on it.
            main = Main_UIWidget;
            // The Buy button upgrades the selected slot, and the Reset button opens the paid reset
            // confirmation.
            SkillInfo_Buy_TinyButton.clickCallback = TryUpgradeSkill;
            ResetSkillPoints_TinyButton.clickCallback = ResetSkillPoints;
            // This sprite name is given to the Reset button for its disabled state. Init and the
            // reset callback disable the button when there is nothing to refund.
            ResetSkillPoints_TinyButton.SetDisabledSprite("icon_reset_skill_disabled");
        }

        /// <summary>
        /// This works out the refundable points as all points minus the class default, never below
        /// zero, and asks for confirmation at a gold cost per point. For example, with 12 total and
        /// 3 default, 9 points are refunded at 9 times GoldResetCostPerSkillPoint. With 2 total and
        /// 3 default, the refund and the cost are both 0. Confirming calls PlayerResetSkills with
        /// the cost.
        /// </summary>
        void ResetSkillPoints()
        {
            var defaultSkillCount = _skillTreeDef.DefaultSkillPointCount(_currentClassInst);
            var refundablePoints = Mathf.Max(0, _currentClassInst.GetAllSkillPoints() - defaultSkillCount);
            UI.ShowConfirmation(new GoldPurchaseRequest
            {
                title = LocalizationManager.GetText("ui_reset_skills_confirm_title"),
                body = LocalizationManager.GetText("ui_reset_skills_confirm_body").Replace("{VALUE1}", refundablePoints.ToString()),
                purchaseCallBack = PlayerResetSkills,
                purchaseCost = refundablePoints * DefManager.GoldResetCostPerSkillPoint,
                noText = LocalizationManager.GetText("ui_common_cancel"),
            });
        }

        /// <summary>
        /// This is the confirmation callback. It ignores the click while a reset is pending and
        /// otherwise runs a normal, unforced reset for the confirmed cost.
        /// </summary>
        void PlayerResetSkills(int cost)
        {
            if (_isResettingSkillPoints)
            {
                return;
            }
            ConfirmedResetSkills(cost, false);
        }

        /// <summary>
        /// This sends the reset request. A forced call, used by Init with cost 0 when the class's
        /// skills are flagged invalid, skips the gold check and the achievement. The order is:
        /// check gold, set the busy flag, unequip learned items, then send.
        /// </summary>
        void ConfirmedResetSkills(int cost, bool forced)
        {
            if (_isResettingSkillPoints)
            {
                return;
            }
            // The gold check applies only to a paid, unforced reset. When gold is short, the
            // popup's first callback retries this method with the same cost and flag. The second
            // callback opens the gem screen.
            if (cost > 0 && forced == false && PlayerManager.Gold < cost)
            {
                UI.ShowNotEnoughGoldPopup(
                    cost,
                    () => ConfirmedResetSkills(cost, forced),
                    () => UI.ShowNotEnoughGems(true,
                        () =>
                        {
                        },
                        null
                    ));
                return;
            }
            // The flag is set only after the gold check passes, so a gold shortfall leaves reset
            // possible once more gold is available.
            _isResettingSkillPoints = true;
            // The achievement progress counts only resets the player paid for, not forced or free
            // ones.
            if (cost > 0 && forced == false)
            {
                PlayerManager.playerAchievements.ModProgress(Achieve.Indecisive, 1);
            }
            // un-equip currently equipped items and abilities which will be de-learned when we request for a skill reset
            InnerScreenChar.instance.UnequipExtraItemsandAbilities();
            ResetSkillPointsRequest request = new ResetSkillPointsRequest
            {
                function = "CharacterClassService.ResetSkillPoints",
                classDefId = (int) PlayerManager.CurrentCharacterClass,
                goldCost = cost,
                isForcedReset = forced
            };
            // The reply is handled in OnResetSkillPointsCallback. Until then,
            // _isResettingSkillPoints blocks further resets.
            ServerManager.SendRequest(request, OnResetSkillPointsCallback);
        }

        /// <summary>
        /// The busy flag is cleared before the reply is examined, so a failed reset can be retried.
        /// On failure, nothing else on the screen or in the class changes.
        /// </summary>
        void OnResetSkillPointsCallback(string jsonData)
        {
            _isResettingSkillPoints = false;
            ResetSkillPointsResponse response = JsonUtility.FromJson<ResetSkillPointsResponse>(jsonData);
            if (response.success)
            {

                // The class comes fresh from PlayerManager here. Clearing invalidSkillsFlag stops
                // the Init call below from starting another forced reset.
                var classInst = PlayerManager.CurrentClassInst;
                
                classInst.invalidSkillsFlag = false;

                // The server says how many points to return. They are added to the points the
                // class already has unspent.
                classInst.skillPoints += response.skillPointsToAdd;

                // A forced reset costs no gold, so the gold total is taken from the server only
                // for a paid reset.
                if (response.wasForced == false)
                {
                    PlayerManager.SetGoldFromServer(response.goldTotal);
                }
                // After a reset no points are spent, so the Reset button starts disabled. Init
                // below recomputes its state anyway.
                ResetSkillPoints_TinyButton.EnableButton(false);
                classInst.ResetSkills(response.skills);

                // Abilities granted by the reset skill state are initialized against the class,
                // flagged new and added to it.
                for (int index = 0; index < response.abilities.Length; index++)
                {
                    var ability = response.abilities[index];
                    ability.Initialize(classInst);
                    ability.isNew = true;
                    classInst.AddAbilityInst(ability);
                }

                MetricManager.Submit(MetricType.PlayerResetSkills);

                // The ability, item and gear tabs of the character screen are marked for rebuild,
                // since learned skills affect all three.
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Abilities] = true;
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Items] = true;
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Gear] = true;
                Game.player.RefreshAttributes();
                // Init rebuilds the whole tree from the updated class and selects the first slot
                // again.
                Init();
            }
        }

        /// <summary>
        /// This returns without a request if the slot is still locked (no SkillInst), if unspent
        /// points are below the cost, or if an upgrade is pending. For example, with 1 point and a
        /// cost of 2 per level, nothing happens.
        /// </summary>
        public void TryUpgradeSkill()
        {
            if (selectedSlot.SkillInst == null || _currentClassInst.skillPoints < selectedSlot.skillDef.costPerLevel || _upgradingSkill) return;

            currentUpGradingSkillInst = selectedSlot.SkillInst;

            // The sound plays before the server answers. When the current level is one below the
            // maximum, the upgrade will max the skill, so the maxed sound is used.
            if (currentUpGradingSkillInst.level == selectedSlot.treeNodeDef.MaxLevel - 1)
            {
                Audio.PlaySound(SoundFXType.UiSkillMaxed);
            }
            else
            {
                // Otherwise the second argument grows with the current level; at level 3 it is
                // 0.099.
                Audio.PlaySound(SoundFXType.UiSkillUpgrade, currentUpGradingSkillInst.level * 0.033f);
            }
            _upgradingSkill = true;
            UpgradeSkillClassRequest request = new UpgradeSkillClassRequest
            {
                function = "CharacterClassService.UpgradeSkill",
                classDefId = (int)_currentClassInst.classDefId,
                skillDefId = selectedSlot.skillDef.id
            };
            // The reply is handled by UpgradeSkillRequestCallback, which uses
            // currentUpGradingSkillInst and selectedSlot as they stand when it runs.
            ServerManager.SendRequest(request, UpgradeSkillRequestCallback);
        }

        /// <summary>
        /// The busy flag is cleared whatever the outcome. On success, the points, the level and the
        /// attribute modifiers are updated locally rather than reloaded from the server.
        /// </summary>
        void UpgradeSkillRequestCallback(string jsonData)
        {
            UpgradeSkillClassResponse response = JsonUtility.FromJson<UpgradeSkillClassResponse>(jsonData);
            _upgradingSkill = false;
            if (response.success)
            {
                // The cost is taken from the upgraded skill's own definition, matching the check
                // in TryUpgradeSkill. For example, 5 points with a cost of 2 leave 3.
                _currentClassInst.skillPoints -= currentUpGradingSkillInst.skillDef.costPerLevel;

                var skillInst = currentUpGradingSkillInst;
                skillInst.level++;
                skillInst.CreateAttributeModifiers();
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Abilities] = true;
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Items] = true;
                InnerScreenChar.instance.dirtyTabs[InvSlotsType.Gear] = true;

                // This flag records whether the upgrade unlocked new skills or abilities. Data is
                // saved to disk only in that case.
                var dirtyData = false;
                if (response.newSkills != null)
                {
                    foreach (var newSkill in response.newSkills)
                    {
                        // Newly unlocked skills are flagged new and added to the class.
                        newSkill.isNew = true;
                        _currentClassInst.AddSkillInstance(newSkill);
                        dirtyData = true;
                    }
                }

                if (response.newAbilities != null)
                {
                    foreach (var newAbility in response.newAbilities)
                    {
                        // New abilities are initialized against the class before they are added,
                        // like the abilities in the reset callback.
                        newAbility.isNew = true;
                        newAbility.Initialize(_currentClassInst);
                        _currentClassInst.AddAbilityInst(newAbility, true);
                        dirtyData = true;
                    }
                }

                // A skill that carries the UnlockedSuper attribute queues a popup about the
                // current class.
                if (currentUpGradingSkillInst.skillDef.HasAttribute(Attrib.UnlockedSuper))
                {
                    UI.QueueNewThingPopup(new PopupNewThingRequest(PlayerManager.CurrentCharacterClass));
                }

                if (dirtyData)
                {
                    Game.SaveLocalDataToDisk();
                }

                Game.player.RefreshAttributes();
                // A successful upgrade means at least one point is spent, so Reset becomes
                // available.
                ResetSkillPoints_TinyButton.EnableButton(true);
                // The slots are refreshed before SetInfo so that the tree and the details panel
                // show the new level. The upgrade effect and the two pops then animate the point
                // count and the level label.
                RefreshSkillSlots();
                SetInfo(selectedSlot);
                selectedSlot.ExecuteUpgradeEffect();
                Coroutines.Pop(SkillPoints_T, .1f, .1f);
                Coroutines.Pop(SkillInfo_Level_T, .1f, .1f);
                Refresh();
            }
            // This is cleared on both success and failure, so a later reply can never touch this
            // skill.
            currentUpGradingSkillInst = null;
        }

        /// <summary>
        /// Each slot re-reads its state. This is used after an upgrade, when another slot may have
        /// been unlocked.
        /// </summary>
        void RefreshSkillSlots()
        {
            foreach (var slot in _currentSkills)
            {
                slot.Refresh();
            }
        }

        
        public void OnDisable()
        {

        }

        /// <summary>
        /// After a language change, the class name, the points and the open skill details are
        /// redrawn. The details are skipped when no slot has been selected yet.
        /// </summary>
        public override void LocalizationChanged(LocalizedLanguage newLanguage)
        {
            base.LocalizationChanged(newLanguage);
            Refresh();
            if (selectedSlot != null)
            {
                SetInfo(selectedSlot);
            }
        }

        /// <summary>
        /// This loads the current class and its tree, builds and wires the slots, selects the first
        /// one, sets the Reset button, then positions the bars. A forced reset runs here when the
        /// class's skills are flagged invalid; its callback calls Init again on success.
        /// </summary>
        public override void Init()
        {
            // Both the main widget and the info panel are set to full opacity, so the screen is
            // visible after each Init.
            Main_UIWidget.alpha = 1;
            _currentClassInst = PlayerManager.CurrentClassInst;
            var characterClass = _currentClassInst.classDefId;
            _skillTreeDef = DefManager.GetSkillTree(characterClass);

            SkillTree_UISkillTree.SetContent(_skillTreeDef);
            _currentSkills = SkillTree_UISkillTree.currentSkills;

            var skillCount = _currentSkills.Count;
            for (int index = 0; index < skillCount; index++)
            {
                var skill = _currentSkills[index];
                skill.selectionIndex = index;
                // The lambda captures the loop-local skill, so each slot's button passes its own
                // slot. It reads selectionIndex when clicked, not when wired.
                skill.button.clickCallback = () => HandleSkillSelection(skill.selectionIndex, skill);
            }

            SkillInfo_UIPanel.alpha = 1;

            // The first slot is selected and centered in the scroll view. This also sets
            // selectedSlot before the Buy button can be used.
            if (_currentSkills.Count >= 1)
            {
                HandleSkillSelection(0, _currentSkills[0]);
                SkillTree_TinyCenterOnChild.CenterOn(_currentSkills[0].transform);
            }

            // This uses the same refundable-point rule as ResetSkillPoints: all points minus the
            // default, floored at 0.
            var defaultSkillCount = _skillTreeDef.DefaultSkillPointCount(_currentClassInst);
            var refundablePoints = Mathf.Max(0, _currentClassInst.GetAllSkillPoints() - defaultSkillCount);

            // The button is disabled when nothing was spent and enabled otherwise; an upgrade
            // that succeeds enables it too.
            if (refundablePoints == 0)
            {
                ResetSkillPoints_TinyButton.EnableButton(false);
            }
            else
            {
                ResetSkillPoints_TinyButton.EnableButton(true);
            }
            
            Refresh();

            // A flagged class is reset at no cost and without the gold check. On success, its
            // callback clears the flag and calls Init again, so this does not repeat.
            if (_currentClassInst.invalidSkillsFlag)
            {
                ConfirmedResetSkills(0, true);
            }
            
            base.Init();
            // The top bar sits below the top edge by its own height, adjusted by the UI offset.
            // The info panel sits above the bottom edge by the bottom bar's height.
            TopBar_T.SetLocalY(UI.topY - TOP_BAR_HEIGHT + UI.TOP_BAR_OFFSET);
            SkillInfo_T.SetLocalY(UI.botY + BOT_BAR_HEIGHT);
            initialized = true;
        }

        /// <summary>
        /// This shows the class name, and the unspent points once a class has been loaded by Init.
        /// </summary>
        void Refresh()
        {
            ClassesName_UILabel.text = PlayerManager.PlayerClassNameString;
            if (_currentClassInst != null)
            {
                SkillPoints_UILabel.text = _currentClassInst.skillPoints.ToString();
            }
        }

        /// <summary>
        /// Every slot is marked selected or not by comparing its selectionIndex with the given
        /// index, and then refreshed. A null slot only updates these marks and leaves selectedSlot
        /// and the details as they were.
        /// </summary>
        public void HandleSkillSelection(int selectionIndex, CmpSkillSlot slot)
        {
            var skillCount = _currentSkills.Count;
            for (int index = 0; index < skillCount; index++)
            {
                var skill = _currentSkills[index];
                skill.SetSelected(skill.selectionIndex == selectionIndex);
                skill.Refresh();
            }

            if (slot == null)
            {
                return;
            }

            if (slot.skillDef != null)
            {
                Debug.Log("[SubScreenSkills] --> User Clicked Skill of ID: " + slot.skillDef.LocalizedName);
            }

            var oldSkillSlot = selectedSlot; 
            selectedSlot = slot;
            if (slot != null || oldSkillSlot.skillDef.id != selectedSlot.skillDef.id)
            {
                // StopAllCoroutines cancels any earlier ShowInfoCR on this component before the
                // new slot's details are shown.
                StopAllCoroutines();
                ShowInfo(slot);
            }
        }

        void ShowInfo(CmpSkillSlot skillSlot)
        {
            StartCoroutine(ShowInfoCR(skillSlot));
        }

        /// <summary>
        /// While Escape is held and the screen is active, the character view is recentered on every
        /// tick.
        /// </summary>
        public override void Tick(float dt)
        {
            if (Input.GetKey(KeyCode.Escape) && gameObject.activeSelf)
            {
                ScreenGame.RecenterChar();
            }
            base.Tick(dt);
        }

        /// <summary>
        /// SetInfo runs in the coroutine's first step, which Unity executes as soon as
        /// StartCoroutine is called. The coroutine then waits one frame and ends.
        /// </summary>
        public IEnumerator ShowInfoCR(CmpSkillSlot skillSlot)
        {
            if (SkillInfo_UIPanel.alpha <= float.Epsilon)
            {
                SetInfo(skillSlot);
            }
            else
            {
                SetInfo(skillSlot);
            }

            yield return null;
        }

        /// <summary>
        /// Slots without a skill definition are ignored. A slot is locked when the class has no
        /// instance of its skill; a locked slot never counts as maxed.
        /// </summary>
        void SetInfo(CmpSkillSlot slot)
        {
            if (slot.skillDef == null)
            {
                return;
            }

            var skillInst = slot.SkillInst;
            var treeNode = slot.treeNodeDef;
            var locked = skillInst == null;
            var maxed = locked ? false : slot.Maxed;

            // Having enough points only changes the look of the Buy button. TryUpgradeSkill checks
            // the points again before sending anything.
            var enoughPoints = _currentClassInst.skillPoints >= slot.skillDef.costPerLevel;

            // The Buy button is enabled and shown only for a skill that is unlocked and not maxed.
            // The max-level marker is shown only when it is maxed.
            SkillInfo_Buy_TinyButton.EnableButton(!maxed && !locked);
            SkillInfo_Buy_T.gameObject.SetActive(!maxed && !locked);

            SkillInfo_MaxLevel_T.gameObject.SetActive(maxed);

            SkillInfo_Name_UILabel.text = slot.skillDef.LocalizedName;
            SkillInfo_Buy_LBL_UILabel.text = LocalizationManager.GetText("ui_common_skill_points").Replace("{VALUE}", slot.skillDef.costPerLevel.ToString());

            SkillInfo_Buy_LBL_TinyLabel.Color = enoughPoints ? UILabelColorType.Yellow : UILabelColorType.DisabledGrey;
            SkillInfo_Buy_LBL_TinyLabel.Stroke = enoughPoints ? UILabelStrokeType.DarkGrey : UILabelStrokeType.DisabledGrey;
            SkillInfo_Buy_UISprite.spriteName = enoughPoints ? "button_small_yellow" : "button_small_grey";

            // Locked skills hide their description and show the required character level in the
            // level label, in red.
            SkillInfo_Desc_UILabel.text = locked ? LocalizationManager.GetText("ui_common_mystery") : slot.skillDef.LocalizedDesc;
            if (locked)
            {
                SkillInfo_Level_UILabel.text = LocalizationManager.GetText("ui_common_reqlevel").Replace("{LEVEL}", treeNode.requiredLevel.ToString());
                SkillInfo_Level_TinyLabel.Color = UILabelColorType.Red;
            }
            else
            {
                // Level 0 shows no level text. A maxed skill's level is shown in gold, otherwise
                // in yellow.
                SkillInfo_Level_UILabel.text = skillInst.level == 0 ? string.Empty : LocalizationManager.GetText("ui_common_level").Replace("{LEVEL}", skillInst.level.ToString());
                SkillInfo_Level_TinyLabel.Color = maxed ? UILabelColorType.Gold : UILabelColorType.Yellow;
            }

            if (locked == false)
            {
                var level = skillInst.level;
                var maxLevel = treeNode.MaxLevel;
                // The fill is the level divided by the node's maximum; level 2 of 5 gives 0.4 and
                // the text "2/5". The bar is hidden once the skill is maxed.
                var fill = (float)level / (float)maxLevel;
                ProgressVal_UILabel.text = level + "/" + maxLevel;
                ProgressFill_UISprite.fillAmount = fill;
                ProgressContainer_T.gameObject.SetActive(!maxed);
            }
            else
            {
                ProgressContainer_T.gameObject.SetActive(false);
            }

            var requiredParentText = string.Empty;
            // A character level below the node's required level takes priority. Otherwise, when
            // both parent fields are set (not -1), the message names the parent skill if it is
            // unlearned or below the required level. For example, a parent required at level 3 but
            // held at level 2 shows the message.
            if (_currentClassInst.level < treeNode.requiredLevel)
            {
                requiredParentText = LocalizationManager.GetText("ui_common_reqlevel").Replace("{LEVEL}", slot.treeNodeDef.requiredLevel.ToString());
            }
            else if (treeNode.parentSkillDefId != -1 && treeNode.parentSkillRequiredLevel != -1)
            {
                var parentSkillDef = DefManager.GetSkillDef((Skill) treeNode.parentSkillDefId);
                var parentSkillInst = _currentClassInst.GetSkillInstance((Skill) parentSkillDef.id);
                if (parentSkillInst == null || parentSkillInst.level < treeNode.parentSkillRequiredLevel)
                {
                    requiredParentText = LocalizationManager.GetText("ui_skills_requies_parent");
                    requiredParentText = requiredParentText.Replace("{SKILL_NAME}", parentSkillDef.LocalizedName);
                    requiredParentText = requiredParentText.Replace("{LEVEL}", treeNode.parentSkillRequiredLevel.ToString());
                }
            }
            // An empty string clears the label when no requirement is unmet.
            SkillInfo_RequiresParent_UILabel.text = requiredParentText;

        }
    }
}
