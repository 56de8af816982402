/*
 * Builds the UI under one root object and opens screens, subscreens and popups from prefabs in
 * Resources. `Init` must run first: it creates the root with its camera and clears the per-type
 * screen cache and the popup queue. `OpenScreen` creates each screen once per `UISubType` and
 * later only activates or hides it, so a screen keeps its state between opens. Every popup goes
 * through `ShowPopup` onto a single lazily made `CmpPopup`. While that popup is visible, further
 * popups wait as closures, and `CmpPopup.Close` calls `PopupClosed` to run the next one.
 * `ScreenGame` swaps between its three inner screens and receives `Tick` and language changes;
 * several popups send server requests and update `PlayerManager` only when the server reports
 * success.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.DQ2.Utils;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Opens the screens, subscreens and popups from their prefabs and knows which are shown. One
    /// popup is shown at a time; the others wait in a queue.
    /// </summary>
    public static class UI
    {
        public const float TOP_BAR_OFFSET = 4f;

        /// <summary>
        /// Half the UI height, above and below the centre; `Init` sets both. For example, a Height
        /// of 640 gives topY 320 and botY -320.
        /// </summary>
        public static float topY;
        public static float botY;

        private static UISettings _settings;
        private static Camera _camera;
        private static Transform _root;
        /// <summary>
        /// One instance per screen or subscreen type. An entry can point at a destroyed object;
        /// Unity's bool test on it is then false, so `OpenScreen` builds a new one.
        /// </summary>
        private static readonly Dictionary<UISubType, GameObject> _screens = new Dictionary<UISubType, GameObject>();
        private static CmpPopup _popup;
        /// <summary>
        /// Popups waiting while another is visible, run in arrival order.
        /// </summary>
        private static readonly Queue<Action> _popupQueue = new Queue<Action>();

        public static Camera Camera
        {
            get { return _camera; }
        }

        public static UISettings CurrentSettings
        {
            get { return _settings; }
        }

        public static void Init(UISettings settings)
        {
            // Calling `Init` again forgets the earlier screens and popup without destroying them.
            // They are rebuilt under the new root the next time they are opened.
            _settings = settings;
            _screens.Clear();
            _popupQueue.Clear();
            _popup = null;
            GameObject root = new GameObject("UI");
            _camera = root.AddComponent<Camera>();
            _root = root.transform;
            topY = settings.Height / 2f;
            botY = -settings.Height / 2f;
        }

        /// <summary>
        /// Only the main menu is ticked, and only while its object is active.
        /// </summary>
        public static void Tick(float dt)
        {
            if (IsScreenActive(UISubType.ScreenGame))
            {
                ScreenGame.instance.Tick(dt);
            }
        }

        /// <summary>
        /// Re-applies every token label, then lets the screens rebuild their own texts.
        /// </summary>
        public static void LocalizationChanged(LocalizedLanguage newLanguage)
        {
            // Before `Init` there is no root, so there are no labels to relabel.
            if (!_root)
            {
                return;
            }
            TinyLabel.ApplyTokens(_root.gameObject);
            // `instance` stays null until the main menu has been opened once.
            if (ScreenGame.instance)
            {
                ScreenGame.instance.LocalizationChanged(newLanguage);
            }
        }

        /// <summary>
        /// Creates the screen on first use, names it after its type and caches it. Every call
        /// activates it and returns it, so callers can set its content right away.
        /// </summary>
        private static GameObject OpenScreen(UISubType type, string prefabPath)
        {
            GameObject screen;
            if (!_screens.TryGetValue(type, out screen) || !screen)
            {
                screen = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath), _root);
                screen.name = type.ToString();
                _screens[type] = screen;
            }
            screen.SetActive(true);
            return screen;
        }

        /// <summary>
        /// Only hides the screen. Nothing happens for a type that was never opened.
        /// </summary>
        private static void CloseScreen(UISubType type)
        {
            GameObject screen;
            if (_screens.TryGetValue(type, out screen) && screen)
            {
                screen.SetActive(false);
            }
        }

        public static bool IsScreenActive(UISubType type)
        {
            GameObject screen;
            // This reads `activeSelf`, the object's own flag. A screen under an inactive parent
            // still counts as active.
            return _screens.TryGetValue(type, out screen) && screen && screen.activeSelf;
        }

        public static bool IsSubscreenActive(UISubType type)
        {
            // Subscreens live in the same cache, keyed by their type, so the same test applies.
            return IsScreenActive(type);
        }

        public static bool IsInHud()
        {
            return IsScreenActive(UISubType.ScreenHud);
        }

        public static void ShowTownView(int nodeId)
        {
            // The HUD is hidden, but the main menu is left as it is.
            CloseScreen(UISubType.ScreenHud);
            OpenScreen(UISubType.ScreenTownView, "Screens/ScreenTownView").GetComponent<ScreenTownView>().SetContent(nodeId);
        }

        /// <summary>
        /// The main menu: ScreenGame on its character screen.
        /// </summary>
        public static void ShowScreenGame()
        {
            // `OpenScreen` activates the object before returning, so `ScreenGame.Awake` has
            // already set `instance` when `RecenterChar` uses it.
            OpenScreen(UISubType.ScreenGame, "Screens/ScreenGame");
            ScreenGame.RecenterChar();
        }

        public static void ShowHud(MapNode node)
        {
            CloseScreen(UISubType.ScreenTownView);
            CloseScreen(UISubType.ScreenGame);
            OpenScreen(UISubType.ScreenHud, "Screens/ScreenHud").GetComponent<ScreenHud>().SetContent(node);
        }

        public static void ShowSubScreen(UISubType type)
        {
            // The title token is built from the enum name. For example,
            // `UISubType.SubScreenMerchant` looks up "ui_subscreen_SubScreenMerchant".
            OpenSubScreen(type, LocalizationManager.GetText("ui_subscreen_" + type), null);
        }

        public static void ShowMerchant(int defId)
        {
            // The merchant def id is boxed into the subscreen's request object.
            OpenSubScreen(UISubType.SubScreenMerchant, LocalizationManager.GetText("ui_subscreen_" + UISubType.SubScreenMerchant), defId);
        }

        public static void ShowBlacksmith(int defId)
        {
            OpenSubScreen(UISubType.SubScreenBlacksmith, LocalizationManager.GetText("ui_subscreen_" + UISubType.SubScreenBlacksmith), defId);
        }

        public static void ShowUpgradeSubscreen(UpgradeSubScreenRequest request)
        {
            OpenSubScreen(UISubType.SubScreenUpgrade, LocalizationManager.GetText("ui_subscreen_upgrade").Replace("{NAME}", request.Name), request);
        }

        private static void OpenSubScreen(UISubType type, string title, object request)
        {
            // All subscreen types share one prefab, but each type gets its own instance in the
            // cache.
            OpenScreen(type, "Screens/SubScreen").GetComponent<CmpSubScreen>().SetContent(title, request);
        }

        public static void ShowConfirmation(OkRequest request)
        {
            // There is no no-text, so this shows a single OK button.
            ShowPopup(request.title, request.body, LocalizationManager.GetText("ui_common_ok"), request.confirmCallBack, null, null);
        }

        public static void ShowConfirmation(ConfirmRequest request)
        {
            // Choosing no only closes the popup; it has no callback.
            ShowPopup(request.title, request.body, LocalizationManager.GetText("ui_common_yes"), request.confirmCallBack, LocalizationManager.GetText("ui_common_no"), null);
        }

        public static void ShowConfirmation(GoldPurchaseRequest request)
        {
            string yesText = LocalizationManager.GetText("ui_common_gold_price").Replace("{VALUE}", request.purchaseCost.ToString());
            // The closure passes the shown cost to the callback. If the request's `noText` is
            // null, only the price button appears.
            ShowPopup(request.title, request.body, yesText, () => request.purchaseCallBack(request.purchaseCost), request.noText, null);
        }

        /// <summary>
        /// With offerGems the player may go for gems or close; either way the matching callback
        /// runs.
        /// </summary>
        public static void ShowNotEnoughGems(bool offerGems = false, Action onBuyGems = null, Action onClose = null)
        {
            string title = LocalizationManager.GetText("ui_not_enough_gems_title");
            string body = LocalizationManager.GetText("ui_not_enough_gems_body");
            if (offerGems)
            {
                ShowPopup(title, body, LocalizationManager.GetText("ui_common_buy_gems"), onBuyGems, LocalizationManager.GetText("ui_common_cancel"), onClose);
            }
            else
            {
                ShowPopup(title, body, LocalizationManager.GetText("ui_common_ok"), onClose, null, null);
            }
        }

        /// <summary>
        /// Offers the missing gold for gems. With the gems the server sells it and the purchase is
        /// retried; without them onBuyGems runs.
        /// </summary>
        public static void ShowNotEnoughGoldPopup(int goldCost, Action onGoldPurchased, Action onBuyGems)
        {
            // Works out the shortfall and rounds the gem price up. For example, a goldCost of 125
            // with 100 gold and goldPerGem 10 leaves missingGold 25, so gemCost is (25 + 9) / 10 =
            // 3. These numbers are fixed when the popup opens.
            long missingGold = goldCost - PlayerManager.Gold;
            long gemCost = (missingGold + Game.def.goldPerGem - 1) / Game.def.goldPerGem;
            string body = LocalizationManager.GetText("ui_not_enough_gold_body").Replace("{GOLD}", missingGold.ToString()).Replace("{GEMS}", gemCost.ToString());
            ShowPopup(LocalizationManager.GetText("ui_not_enough_gold_title"), body, LocalizationManager.GetText("ui_common_buy"), () =>
            {
                // Gems are checked when the button is pressed, not when the popup opened.
                if (PlayerManager.Gems < gemCost)
                {
                    onBuyGems.SafeInvoke();
                    return;
                }
                PurchaseMissingGoldRequest request = new PurchaseMissingGoldRequest
                {
                    function = "PlayerService.PurchaseMissingGold",
                    goldAmount = missingGold
                };
                ServerManager.SendRequest(request, jsonData =>
                {
                    PurchaseMissingGoldResponse response = JsonUtility.FromJson<PurchaseMissingGoldResponse>(jsonData);
                    // On failure nothing runs and no callback is called.
                    if (response.success)
                    {
                        // The balances returned by the server overwrite the local gold and gems.
                        PlayerManager.SetGoldAndGemsFromServer(response.serverGoldBalance, response.serverGemBalance, true);
                        onGoldPurchased.SafeInvoke();
                    }
                });
            }, LocalizationManager.GetText("ui_common_cancel"), null);
        }

        /// <summary>
        /// Tells why the node is closed: the key item it needs, or its resident being away.
        /// </summary>
        public static void ShowLocationClosedPopup(int nodeDefId)
        {
            // Uses the first def with the matching id.
            DashTownNodeDef nodeDef = Game.def.dashTownNodeDefs.Find(d => d.id == nodeDefId);
            string body;
            // A missing key item takes precedence. Only when the item is owned, or none is needed,
            // is the absent resident blamed.
            if (nodeDef.requiresKeyItem != KeyItemTypes.None && !PlayerManager.keyItems.HasKeyItem((int)nodeDef.requiresKeyItem))
            {
                body = LocalizationManager.GetText("ui_location_closed_keyitem").Replace("{KEYITEM}", DefManager.GetKeyItemDef((int)nodeDef.requiresKeyItem).Name);
            }
            else
            {
                // The NPC token uses the resident's numeric value. For example, a value of 3 looks
                // up "ui_npc_name_3".
                body = LocalizationManager.GetText("ui_location_closed_resident").Replace("{NPC}", LocalizationManager.GetText("ui_npc_name_" + (int)nodeDef.resident));
            }
            ShowPopup(LocalizationManager.GetText("ui_location_closed_title"), body, LocalizationManager.GetText("ui_common_ok"), null, null, null);
        }

        /// <summary>
        /// On yes the gear goes up in a poof and is removed, then onRecycled runs.
        /// </summary>
        public static void ShowRecycleGearPopup(GearInstance gear, Action onRecycled)
        {
            string body = LocalizationManager.GetText("ui_recycle_body").Replace("{NAME}", gear.GearDef.LocalizedName);
            ShowPopup(LocalizationManager.GetText("ui_recycle_title"), body, LocalizationManager.GetText("ui_common_yes"), () =>
            {
                // The gear is removed and `onRecycled` runs only after the delete animation's
                // callback fires.
                InnerScreenChar.instance.DeletedSelectedItem(() =>
                {
                    PlayerManager.RemoveGear(gear);
                    onRecycled.SafeInvoke();
                });
            }, LocalizationManager.GetText("ui_common_no"), null);
        }

        public static void ShowGearDetailsPopup(GearInstance gear, CharacterClassInst classInst, bool fromInventory)
        {
            ShowDetails(gear.GearDef.LocalizedName, gear.GearDef.LocalizedDescription, gear.rarity);
        }

        public static void ShowItemDetailsPopup(CharacterClassInst classInst, ItemInst item, bool canDelete, bool fromInventory, object p5, string p6, CurrencyType p7, string p8)
        {
            // Item details always use the Common rarity colour.
            ShowDetails(item.Def.LocalizedName, item.Def.LocalizedDescription, Rarity.Common);
        }

        public static void ShowChestDetailsPopup(ChestInst chest, bool fromInventory, object p3, string p4, CurrencyType p5)
        {
            // The chest's unlock time in seconds becomes a TimeSpan for the condensed text. For
            // example, 3600 seconds is one hour.
            string body = LocalizationManager.GetText("ui_chest_details_body").Replace("{TIME}", RenlaVan.TimeSpanExtensions.ToCondensedHMSLeftString(TimeSpan.FromSeconds(chest.UnlockTimeSeconds)));
            ShowDetails(chest.ChestDef.LocalizedName, body, chest.GetRarity());
        }

        private static void ShowDetails(string name, string body, Rarity rarity)
        {
            // A single OK button, with the title coloured by rarity.
            ShowPopup(name, body, LocalizationManager.GetText("ui_common_ok"), null, null, null, rarity);
        }

        public static void ShowRewardsPopup(RewardData rewards, Rarity rarity)
        {
            List<string> lines = new List<string>();
            // Gold and gems appear only when positive. Gear, then items, follow with one name per
            // line, so an empty reward gives an empty body.
            if (rewards.gold > 0)
            {
                lines.Add(LocalizationManager.GetText("ui_rewards_gold").Replace("{VALUE}", rewards.gold.ToString()));
            }
            if (rewards.gems > 0)
            {
                lines.Add(LocalizationManager.GetText("ui_rewards_gems").Replace("{VALUE}", rewards.gems.ToString()));
            }
            rewards.gear.ForEach(g => lines.Add(g.GearDef.LocalizedName));
            rewards.items.ForEach(i => lines.Add(i.Def.LocalizedName));
            ShowPopup(LocalizationManager.GetText("ui_rewards_title"), string.Join("\n", lines.ToArray()), LocalizationManager.GetText("ui_common_ok"), null, null, null, rarity);
        }

        public static void QueueNewThingPopup(PopupNewThingRequest request)
        {
            // Despite the name, this queues only when another popup is already visible, like any
            // call to `ShowPopup`.
            string superName = LocalizationManager.GetText(BattleSuperAbility.GetNameToken(request.unlockedSuperFor));
            ShowPopup(LocalizationManager.GetText("ui_new_super_title"), LocalizationManager.GetText("ui_new_super_body").Replace("{NAME}", superName), LocalizationManager.GetText("ui_common_ok"), null, null, null);
        }

        /// <summary>
        /// Shows the popup now, or after the ones already waiting. Without noText it has a single
        /// button.
        /// </summary>
        public static void ShowPopup(string title, string body, string yesText, Action onYes, string noText, Action onNo, Rarity rarity = Rarity.Common)
        {
            // The closure captures every argument, so a queued popup shows exactly what was asked
            // for when it is finally run.
            Action show = () => Popup.Show(title, body, yesText, onYes, noText, onNo, rarity);
            // The `Popup` property creates the popup inactive on first use, so the first call
            // always shows at once.
            if (Popup.gameObject.activeSelf)
            {
                _popupQueue.Enqueue(show);
            }
            else
            {
                show();
            }
        }

        public static void PopupClosed()
        {
            // `CmpPopup.Close` hides the popup and runs its callback before calling this. A popup
            // opened from that callback is shown at once, ahead of the queue, and the waiting ones
            // follow after it closes.
            if (_popupQueue.Count > 0 && !Popup.gameObject.activeSelf)
            {
                _popupQueue.Dequeue()();
            }
        }

        private static CmpPopup Popup
        {
            // Created once under the UI root and started hidden, so `ShowPopup`'s visibility check
            // reads it as free.
            get
            {
                if (!_popup)
                {
                    _popup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Popups/PopupConfirmation"), _root).GetComponent<CmpPopup>();
                    _popup.gameObject.SetActive(false);
                }
                return _popup;
            }
        }

        /// <summary>
        /// Plays a one-shot animation at a world position; it removes itself when done.
        /// </summary>
        public static void ShowAnimationAt(Transform parent, Vector3 position, UIAnimationType anim, int depth)
        {
            // `SetParent` without keeping world space is followed by setting the world position,
            // so `position` is in world coordinates. The `UISprite` depth decides the draw order.
            GameObject go = new GameObject("Anim_" + anim);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.AddComponent<UISprite>().depth = depth;
            TinyUIAnim uiAnim = go.AddComponent<TinyUIAnim>();
            uiAnim.onAnimationFinished = () => UnityEngine.Object.Destroy(go);
            uiAnim.PlayAnimation(anim);
        }

        public static void AddTweenFromTo(GameObject go, Vector3 from, Vector3 to, AnimationCurve curve, out TweenPosition tween)
        {
            // Added disabled, so it does not move the icon until `SetTabSelected` enables it.
            tween = go.AddComponent<TweenPosition>();
            tween.from = from;
            tween.to = to;
            tween.animationCurve = curve;
            tween.enabled = false;
        }

        /// <summary>
        /// A selected tab gets the selected frame and a bobbing icon.
        /// </summary>
        public static void SetTabSelected(bool selected, UISprite tab, UISprite icon, TweenPosition iconTween)
        {
            tab.spriteName = selected ? "tab_selected" : "tab_unselected";
            iconTween.enabled = selected;
            if (!selected)
            {
                // On deselect the icon snaps back to the tween's start, so it never stops mid-bob.
                icon.transform.localPosition = iconTween.from;
            }
        }

        public static int GetSlotPageIndex(int slotIndex, int rowsPerPage, int slotsPerRow)
        {
            // Integer division by the slots per page gives a zero-based page. For example, with 3
            // rows of 4 slots, slot 13 is on page 13 / 12 = 1.
            return slotIndex / (rowsPerPage * slotsPerRow);
        }

        /// <summary>
        /// Returns the pages (with their rows and slots) and the page dots to the pool.
        /// </summary>
        public static void ResetPagesAndMiniSelections(List<CmpPage<CmpInventoryRow>> pages, List<CmpMiniSelection> miniSelections, List<CmpInventorySlot> slots)
        {
            UIComponents.CleanupTinyCmpList(pages);
            UIComponents.CleanupTinyCmpList(miniSelections);
            // The slot list is only emptied here; it holds references into the rows.
            slots.Clear();
        }

        public static void SetPagesCallBacks(List<CmpInventorySlot> slots, Action<int, bool, bool> onSelect, Action onDetails)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                // The index is copied into a local so each closure keeps its own slot's index.
                // Each click calls `onSelect(index, false, true)`.
                int index = slots[i].index;
                slots[i].button.clickCallback = () => onSelect(index, false, true);
            }
        }
    }

    /// <summary>
    /// The main menu: the character, classes and skills screens, one shown at a time, and the
    /// hero preview.
    /// </summary>
    public class ScreenGame : MonoBehaviour
    {
        /// <summary>
        /// Set in `Awake`, so it points at the last main menu created.
        /// </summary>
        public static ScreenGame instance;

        public InnerScreenChar charScreen;
        public InnerScreenClasses classesScreen;
        public InnerScreenSkills skillsScreen;

        private UIInnerScreen _current;

        /// <summary>
        /// Spawns the three inner screens as children and hides the classes and skills screens.
        /// `_current` stays null until `Show`, so `Tick` does nothing until then.
        /// </summary>
        private void Awake()
        {
            instance = this;
            charScreen = Spawn<InnerScreenChar>("Screens/InnerScreenChar");
            classesScreen = Spawn<InnerScreenClasses>("Screens/InnerScreenClasses");
            skillsScreen = Spawn<InnerScreenSkills>("Screens/InnerScreenSkills");
            classesScreen.gameObject.SetActive(false);
            skillsScreen.gameObject.SetActive(false);
        }

        private T Spawn<T>(string prefabPath) where T : UIInnerScreen
        {
            return Instantiate(Resources.Load<GameObject>(prefabPath), transform).GetComponent<T>();
        }

        public static void ShowSkills()
        {
            instance.Show(instance.skillsScreen);
        }

        public static void ShowClasses()
        {
            instance.Show(instance.classesScreen);
        }

        public static void RecenterChar()
        {
            instance.Show(instance.charScreen);
        }

        private void Show(UIInnerScreen screen)
        {
            // Exactly one inner screen ends up active. `Init` runs every time a screen is shown,
            // not only the first time.
            UIInnerScreen[] screens = { charScreen, classesScreen, skillsScreen };
            for (int i = 0; i < screens.Length; i++)
            {
                screens[i].gameObject.SetActive(screens[i] == screen);
            }
            _current = screen;
            screen.Init();
        }

        public void CheckForNewNotifications()
        {
            charScreen.CheckForNewNotifications();
        }

        public void Tick(float dt)
        {
            if (_current != null)
            {
                _current.Tick(dt);
            }
        }

        public void LocalizationChanged(LocalizedLanguage newLanguage)
        {
            // Screens that are not yet initialized are skipped.
            UIInnerScreen[] screens = { charScreen, classesScreen, skillsScreen };
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i].initialized)
                {
                    screens[i].LocalizationChanged(newLanguage);
                }
            }
        }
    }

    /// <summary>
    /// The hero preview: its Body sprite shows the class's sprites by animation name.
    /// </summary>
    public class DisplayPlayer : MonoBehaviour
    {
        /// <summary>
        /// Passed to the animator as the play time of each animation.
        /// </summary>
        public const float ONE_SHOT_TIME = 1.2f;

        [NonSerialized]
        public TinyAnimator Body_TinyAnimator;
        [NonSerialized]
        public UISprite Body_UISprite;
        [NonSerialized]
        public TinySprite Body_TinySprite;

        private PlayerDisplayData _data;

        private void Awake()
        {
            // Registers itself in `Game.displayPlayer`, then fills the Body fields by looking up
            // components by name in its hierarchy.
            Game.displayPlayer = this;
            Dictionary<string, Component> dic;
            InstaFinderUtils.DicAll(gameObject, out dic);
            Body_TinyAnimator = InstaFinderUtils.SetField<TinyAnimator>("DisplayPlayer", "Body_TinyAnimator", dic);
            Body_UISprite = InstaFinderUtils.SetField<UISprite>("DisplayPlayer", "Body_UISprite", dic);
            Body_TinySprite = InstaFinderUtils.SetField<TinySprite>("DisplayPlayer", "Body_TinySprite", dic);
        }

        public void SetDisplayData(PlayerDisplayData data, string animName, float p3 = 1f, bool p4 = false, bool p5 = true)
        {
            // The data must be stored before playing, because `PlayAnimation` reads its
            // `spritePrefix`.
            _data = data;
            PlayAnimation(animName);
        }

        /// <summary>
        /// Idle animations loop; the others end after ONE_SHOT_TIME with the animator's onFinished.
        /// </summary>
        public void PlayAnimation(string animName)
        {
            // The animation name is prefix plus "_" plus name. For example, prefix "hero" and
            // "Idle" give "hero_Idle", which loops because the name ends in "Idle"; "Attack" plays
            // once.
            Body_TinyAnimator.Play(_data.spritePrefix + "_" + animName, ONE_SHOT_TIME, animName.EndsWith("Idle"));
        }

        public void PlayFullPaletteAnim(AnimPaletteDef anim, float time)
        {
            // Only the palette's colour and the given time are used for the highlight.
            Body_TinySprite.PlayHighlight(new TinySprite.HighlightArgs { time = time, color = anim.color });
        }

        public void PlayHighlight(TinySprite.HighlightArgs args)
        {
            Body_TinySprite.PlayHighlight(args);
        }
    }

    /// <summary>
    /// The town: one node per town node def, under the title of the town node shown.
    /// </summary>
    public class ScreenTownView : MonoBehaviour
    {
        [NonSerialized]
        public UILabel Title_UILabel;
        [NonSerialized]
        public Transform Nodes_T;

        private readonly List<CmpDashTownNode> _nodes = new List<CmpDashTownNode>();

        private void Awake()
        {
            Dictionary<string, Component> dic;
            InstaFinderUtils.DicAll(gameObject, out dic);
            Title_UILabel = InstaFinderUtils.SetField<UILabel>("ScreenTownView", "Title_UILabel", dic);
            Nodes_T = InstaFinderUtils.SetField<Transform>("ScreenTownView", "Nodes_T", dic);
        }

        /// <summary>
        /// Titles the view with the node's outpost name, or empty if the current map has no such
        /// node. It clears the old town nodes first so repeated calls do not stack, then spawns one
        /// per def in list order.
        /// </summary>
        public void SetContent(int nodeId)
        {
            MapNode node = Map.CurrentMap.GetMapNode(nodeId);
            Title_UILabel.text = node != null ? node.OutpostName : string.Empty;
            UIComponents.CleanupTinyCmpList(_nodes);
            List<DashTownNodeDef> defs = Game.def.dashTownNodeDefs;
            for (int i = 0; i < defs.Count; i++)
            {
                CmpDashTownNode townNode = CmpDashTownNode.Spawn(Nodes_T);
                townNode.transform.name = "TownNode_" + defs[i].type;
                townNode.SetContent(defs[i]);
                _nodes.Add(townNode);
            }
        }
    }

    /// <summary>
    /// The HUD while playing: the node's outpost name.
    /// </summary>
    public class ScreenHud : MonoBehaviour
    {
        public void SetContent(MapNode node)
        {
            // Looks up the "Title" child on every call.
            transform.Find("Title").GetComponent<UILabel>().text = node.OutpostName;
        }
    }

    /// <summary>
    /// The plain view of a subscreen that is not in this code base: its title and a close button.
    /// </summary>
    public class CmpSubScreen : MonoBehaviour
    {
        /// <summary>
        /// What the subscreen was opened for, e.g. the UpgradeSubScreenRequest or the merchant def id.
        /// </summary>
        public object request;

        private void Awake()
        {
            // Closing only hides the subscreen, so `OpenScreen` reuses this instance next time.
            transform.Find("CloseButton").GetComponent<TinyButton>().clickCallback = () => gameObject.SetActive(false);
        }

        public void SetContent(string title, object request)
        {
            this.request = request;
            transform.Find("Title").GetComponent<UILabel>().text = title;
        }
    }

    /// <summary>
    /// The one popup: title, body, and yes/no or a single button.
    /// </summary>
    public class CmpPopup : MonoBehaviour
    {
        [NonSerialized] public TinyLabel Title_TinyLabel;
        [NonSerialized] public UILabel Title_UILabel;
        [NonSerialized] public UILabel Body_UILabel;
        [NonSerialized] public UILabel YesLabel_UILabel;
        [NonSerialized] public UILabel NoLabel_UILabel;
        [NonSerialized] public UILabel OkLabel_UILabel;
        [NonSerialized] public TinyButton YesButton_TinyButton;
        [NonSerialized] public TinyButton NoButton_TinyButton;
        [NonSerialized] public TinyButton OkButton_TinyButton;

        private void Awake()
        {
            Dictionary<string, Component> dic;
            InstaFinderUtils.DicAll(gameObject, out dic);
            Title_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("CmpPopup", "Title_TinyLabel", dic);
            Title_UILabel = InstaFinderUtils.SetField<UILabel>("CmpPopup", "Title_UILabel", dic);
            Body_UILabel = InstaFinderUtils.SetField<UILabel>("CmpPopup", "Body_UILabel", dic);
            YesLabel_UILabel = InstaFinderUtils.SetField<UILabel>("CmpPopup", "YesLabel_UILabel", dic);
            NoLabel_UILabel = InstaFinderUtils.SetField<UILabel>("CmpPopup", "NoLabel_UILabel", dic);
            OkLabel_UILabel = InstaFinderUtils.SetField<UILabel>("CmpPopup", "OkLabel_UILabel", dic);
            YesButton_TinyButton = InstaFinderUtils.SetField<TinyButton>("CmpPopup", "YesButton_TinyButton", dic);
            NoButton_TinyButton = InstaFinderUtils.SetField<TinyButton>("CmpPopup", "NoButton_TinyButton", dic);
            OkButton_TinyButton = InstaFinderUtils.SetField<TinyButton>("CmpPopup", "OkButton_TinyButton", dic);
        }

        public void Show(string title, string body, string yesText, Action onYes, string noText, Action onNo, Rarity rarity)
        {
            // Activated first, so `ShowPopup` sees the popup as busy from here until `Close`.
            gameObject.SetActive(true);
            Title_UILabel.text = title;
            Title_TinyLabel.Color = rarity.GetRarityColorType();
            Body_UILabel.text = body;
            // A null `noText` selects the single OK button instead of the yes/no pair.
            bool single = noText == null;
            YesButton_TinyButton.gameObject.SetActive(!single);
            NoButton_TinyButton.gameObject.SetActive(!single);
            OkButton_TinyButton.gameObject.SetActive(single);
            YesLabel_UILabel.text = yesText;
            // Both the Yes and the OK label get `yesText`, since only one of those buttons is
            // visible.
            OkLabel_UILabel.text = yesText;
            NoLabel_UILabel.text = noText;
            // All three callbacks are reassigned on every show, so a previous popup's actions
            // never carry over.
            YesButton_TinyButton.clickCallback = () => Close(onYes);
            OkButton_TinyButton.clickCallback = () => Close(onYes);
            NoButton_TinyButton.clickCallback = () => Close(onNo);
        }

        private void Close(Action then)
        {
            // Hidden before the callback runs, so a popup shown by the callback is not queued
            // behind this one.
            gameObject.SetActive(false);
            then.SafeInvoke();
            UI.PopupClosed();
        }
    }

    public class PopupRequest
    {
        public string title;
        public string body;
    }

    public class OkRequest : PopupRequest
    {
        public Action confirmCallBack;
    }

    public class ConfirmRequest : PopupRequest
    {
        public Action confirmCallBack;
    }

    public class GoldPurchaseRequest : PopupRequest
    {
        /// <summary>
        /// A null value leaves the gold popup with only the price button.
        /// </summary>
        public string noText;
        public int purchaseCost;
        /// <summary>
        /// Receives the `purchaseCost` shown on the button.
        /// </summary>
        public Action<int> purchaseCallBack;
    }

    /// <summary>
    /// What the upgrade subscreen is opened for: an ability of the class, or a tool.
    /// </summary>
    public class UpgradeSubScreenRequest
    {
        /// <summary>
        /// One constructor fills the ability pair and the other the tool pair; the unused pair
        /// stays null.
        /// </summary>
        public AbilityInventoryItem ability;
        public AbilityInst abilityInst;
        public ToolDef toolDef;
        public ToolInst toolInst;

        public UpgradeSubScreenRequest(AbilityInventoryItem ability, AbilityInst abilityInst)
        {
            this.ability = ability;
            this.abilityInst = abilityInst;
        }

        public UpgradeSubScreenRequest(ToolDef toolDef, ToolInst toolInst)
        {
            this.toolDef = toolDef;
            this.toolInst = toolInst;
        }

        public string Name
        {
            // The ability wins when set; otherwise the tool def's name is used.
            get { return ability != null ? ability.def.LocalizedName : toolDef.LocalizedName; }
        }
    }

    public class PopupNewThingRequest
    {
        public CharacterClass unlockedSuperFor;

        public PopupNewThingRequest(CharacterClass unlockedSuperFor)
        {
            this.unlockedSuperFor = unlockedSuperFor;
        }
    }

    public static class PopupItemDetails
    {
        /// <summary>
        /// On yes the server deletes the item; on its success the item goes up in a poof and is
        /// removed.
        /// </summary>
        public static void ShowDeleteItemPopup(ItemInst item, object p2, object p3)
        {
            string body = LocalizationManager.GetText("ui_delete_item_body").Replace("{NAME}", item.Def.LocalizedName);
            UI.ShowPopup(LocalizationManager.GetText("ui_delete_item_title"), body, LocalizationManager.GetText("ui_common_yes"), () =>
            {
                // The request names the item by its def id, not by an instance.
                DeleteItemRequest request = new DeleteItemRequest
                {
                    function = "ItemService.DeleteItem",
                    itemDefId = item.defId
                };
                ServerManager.SendRequest(request, jsonData =>
                {
                    DeleteItemResponse response = JsonUtility.FromJson<DeleteItemResponse>(jsonData);
                    if (response.success)
                    {
                        // The item is removed only after the server confirms the delete and the
                        // delete animation finishes.
                        InnerScreenChar.instance.DeletedSelectedItem(() => PlayerManager.RemoveItem(item));
                    }
                });
            }, LocalizationManager.GetText("ui_common_no"), null);
        }
    }
}
