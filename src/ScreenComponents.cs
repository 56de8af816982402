/*
 * Builds skill and inventory UI pieces from pooled prefabs. CmpGrid makes pages of slots,
 * CmpSkillSlot shows one skill of the current class, UISkillTree places those slots, and
 * CmpTransition fades the screen around a change. Each TinyCmp here is obtained through
 * UIComponents.ObjFromPrefab with its CMP_NAME and handed back to ObjectPooling under the same
 * name in Destroy. A spawned object may therefore be a reused one, and its caller must set it up
 * completely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIDALIN.DQ2.Utils;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// A grid page of slots, count to a line.
    /// </summary>
    public class CmpGrid : TinyCmp
    {
        private const string CMP_NAME = "CmpGrid";
        /// <summary>
        /// Shared by every spawn; ObjFromPrefab takes it by ref.
        /// </summary>
        private static GameObject prefab;

        public UIGrid grid;

        public static CmpGrid Spawn(Transform parent, string name, int count, int cellWidth, int cellHeight)
        {
            CmpGrid cmp = UIComponents.ObjFromPrefab<CmpGrid>(ref prefab, CMP_NAME, parent);
            cmp.name = name;
            cmp.grid = cmp.GetComponent<UIGrid>();
            // count sets the number of cells per line, so ten slots with a count of 5 fill two
            // lines.
            cmp.grid.maxPerLine = count;
            cmp.grid.cellWidth = cellWidth;
            cmp.grid.cellHeight = cellHeight;
            return cmp;
        }

        /// <summary>
        /// Puts a frame sprite behind the page's slots, at the given depth.
        /// </summary>
        public void AddBackgroundFrame(int depth)
        {
            // Reuses a sprite already on the object, such as one added to a pooled page earlier.
            UISprite frame = GetComponent<UISprite>();
            if (frame == null)
            {
                frame = gameObject.AddComponent<UISprite>();
            }
            frame.spriteName = "page_frame";
            frame.depth = depth;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Base cleanup runs first, then the object goes back to the pool under the name it was
            // spawned with.
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// A skill of the tree: locked while the class has no instance of it, "level/max" once it
    /// has, and maxed at the node's max level.
    /// </summary>
    public class CmpSkillSlot : TinyCmp
    {
        private const string CMP_NAME = "CmpSkillSlot";
        private static GameObject prefab;

        public int selectionIndex;
        public TinyButton button;
        public SkillDef skillDef;
        public SkillTreeNodeDef treeNodeDef;

        private UISprite _frame;
        private UISprite _icon;
        private UILabel _level;
        private UISprite _lock;
        private UISprite _selected;
        private UISprite _new;
        private TinyUIAnim _upgradeEffect;

        public SkillInst SkillInst
        {
            // Read from the current class on every access, so the slot follows a class switch;
            // null while the class has no instance of this skill.
            get { return skillDef != null ? PlayerManager.CurrentClassInst.GetSkillInstance((Skill)skillDef.id) : null; }
        }

        public bool Maxed
        {
            get
            {
                SkillInst inst = SkillInst;
                // A skill at level 5 on a node whose MaxLevel is 5 counts as maxed; a locked skill
                // never does.
                return inst != null && inst.level >= treeNodeDef.MaxLevel;
            }
        }

        public static CmpSkillSlot Spawn(Transform parent)
        {
            CmpSkillSlot cmp = UIComponents.ObjFromPrefab<CmpSkillSlot>(ref prefab, CMP_NAME, parent);
            // A pooled slot keeps its component references, so the child lookups run only the
            // first time a slot object is spawned.
            if (cmp.button == null)
            {
                cmp.button = cmp.GetComponent<TinyButton>();
                cmp._frame = cmp.GetComponent<UISprite>();
                cmp._icon = cmp.transform.Find("Icon").GetComponent<UISprite>();
                cmp._level = cmp.transform.Find("Level").GetComponent<UILabel>();
                cmp._lock = cmp.transform.Find("Lock").GetComponent<UISprite>();
                cmp._selected = cmp.transform.Find("Selected").GetComponent<UISprite>();
                cmp._new = cmp.transform.Find("New").GetComponent<UISprite>();
                cmp._upgradeEffect = cmp.transform.Find("UpgradeEffect").GetComponent<TinyUIAnim>();
                // The effect object hides itself when its animation ends.
                cmp._upgradeEffect.onAnimationFinished = () => cmp._upgradeEffect.gameObject.SetActive(false);
            }
            return cmp;
        }

        public void SetContent(SkillTreeNodeDef node)
        {
            treeNodeDef = node;
            // skillDefId is cast to Skill for the def lookup; SkillInst uses the def's id the same
            // way.
            skillDef = DefManager.GetSkillDef((Skill)node.skillDefId);
            name = "Skill_" + node.skillDefId;
            // A reused slot could still show a selection, so it is cleared before the refresh.
            SetSelected(false);
            Refresh();
        }

        public void Refresh()
        {
            SkillInst inst = SkillInst;
            bool locked = inst == null;
            _icon.spriteName = skillDef.icon;
            _icon.color = locked ? Colors.BIGTIME_DISABLED_COLOR : Colors.NORMAL_COLOR;
            _lock.gameObject.SetActive(locked);
            // Shows level over max, such as 2/5 for level 2 of 5, and nothing while locked.
            _level.text = locked ? string.Empty : inst.level + "/" + treeNodeDef.MaxLevel;
            _frame.spriteName = Maxed ? "slot_skill_maxed" : "slot_skill";
            // The new marker needs an unlocked skill whose instance is still flagged new.
            _new.gameObject.SetActive(!locked && inst.isNew);
        }

        /// <summary>
        /// A selected skill counts as seen.
        /// </summary>
        public void SetSelected(bool selected)
        {
            _selected.gameObject.SetActive(selected);
            SkillInst inst = SkillInst;
            // Clearing isNew on the instance itself keeps the marker off in later refreshes too.
            if (selected && inst != null && inst.isNew)
            {
                inst.isNew = false;
                _new.gameObject.SetActive(false);
            }
        }

        public void ExecuteUpgradeEffect()
        {
            _upgradeEffect.PlayAnimation(UIAnimationType.SkillUpgrade);
        }

        public override void Destroy()
        {
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }

    /// <summary>
    /// Lays a class's skill tree out: one row per depth, parents before their children.
    /// </summary>
    public class UISkillTree : MonoBehaviour
    {
        public const float CELL_SIZE = 32f;

        [NonSerialized]
        public List<CmpSkillSlot> currentSkills = new List<CmpSkillSlot>();

        public void SetContent(SkillTreeDef skillTree)
        {
            // Old slots are cleaned up and a new list is started before any new slot spawns.
            UIComponents.CleanupTinyCmpList(currentSkills);
            currentSkills = new List<CmpSkillSlot>();
            // Holds, for each depth, how many slots that row already has, which sets the next
            // slot's x.
            List<int> rowCounts = new List<int>();
            AddSlots(skillTree.nodes, 0, rowCounts);
        }

        private void AddSlots(List<SkillTreeNodeDef> nodes, int depth, List<int> rowCounts)
        {
            // Depths are reached one level at a time, so adding a single entry is enough.
            if (rowCounts.Count <= depth)
            {
                rowCounts.Add(0);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                CmpSkillSlot slot = CmpSkillSlot.Spawn(transform);
                // Depth-first walk: for roots A and D, where A has children B and C, A lands at
                // (0,0), B at (0,-32), C at (32,-32) and D at (32,0).
                slot.transform.localPosition = new Vector3(rowCounts[depth] * CELL_SIZE, -depth * CELL_SIZE);
                rowCounts[depth]++;
                slot.SetContent(nodes[i]);
                currentSkills.Add(slot);
                AddSlots(nodes[i].childSkills, depth + 1, rowCounts);
            }
        }
    }

    /// <summary>
    /// A full-screen fade: in, then the action, then it waits for the target screen, then out,
    /// and it is gone.
    /// </summary>
    public class CmpTransition : TinyCmp
    {
        private const string CMP_NAME = "CmpTransition";
        private static GameObject prefab;

        /// <summary>
        /// fadeSpeed is the alpha gained or lost per second.
        /// </summary>
        public static void Spawn(float fadeSpeed, Vector3 position, Action onFadedIn, Func<bool> isTargetReady)
        {
            // Spawned with no parent; the position is set in world space.
            CmpTransition cmp = UIComponents.ObjFromPrefab<CmpTransition>(ref prefab, CMP_NAME, null);
            cmp.transform.position = position;
            Game.StartCR(cmp.Run(fadeSpeed, onFadedIn, isTargetReady));
        }

        private IEnumerator Run(float fadeSpeed, Action onFadedIn, Func<bool> isTargetReady)
        {
            UISprite fade = GetComponent<UISprite>();
            // Each fade takes 1/fadeSpeed seconds, so a fadeSpeed of 2 takes half a second in and
            // half a second out.
            yield return Coroutines.Fade(fade, 0f, 1f, 1f / fadeSpeed);
            onFadedIn.SafeInvoke();
            // Polled once a frame; while it returns false the screen stays covered.
            while (!isTargetReady())
            {
                yield return null;
            }
            yield return Coroutines.Fade(fade, 1f, 0f, 1f / fadeSpeed);
            // The component goes back to the pool only after the fade out ends.
            Destroy();
        }

        public override void Destroy()
        {
            base.Destroy();
            ObjectPooling.Despawn(this, CMP_NAME);
        }
    }
}
