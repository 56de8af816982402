/*
 * Runs a class-selection screen. Init builds one page of class slots, each mapped by its index to
 * a CharacterClass, and then selects the player's current class. The arrow buttons go through
 * MoveSelected and slot clicks go straight to OnClassClick; both update selectedSlot and redraw
 * the info panel, podium animation and display player through SetInfo. Two quick clicks on the
 * same slot, or the switch button, go through SwitchToSelected to SendInSwitchRequest, which asks
 * PlayerManager to change class. When PlayerManager raises OnClassSwitch, the screen refreshes
 * every slot and plays the change effects for the selected class. Init relies on the component
 * references that Awake resolves.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using PRIDALIN;
using PRIDALIN.DQ2.Utils;

namespace PRIDALIN.DQ2
{
  public class InnerScreenClasses : UIInnerScreen
  {
    /// <summary>
    /// Sets how many class slots Init creates on each page. MoveSelected also uses it, through
    /// slotsPerPageCount, to detect when a move crosses a page boundary.
    /// </summary>
    public const int NUM_CLASS_SLOTS_PER_PAGE = 5;
    /// <summary>
    /// Duration passed to the full-palette animations that OnClassSwitch plays on the display
    /// player.
    /// </summary>
    public const float ANIM_TIME = 1.2f;

    /// <summary>
    /// Init rebuilds these three lists on every call. pageMiniSelections is filled only when there
    /// is more than one page, which is why OnPageCenter checks the page count before indexing it.
    /// </summary>
    [System.NonSerialized] public List<CmpMiniSelection> pageMiniSelections = new List<CmpMiniSelection>();
    [System.NonSerialized] public List<CmpGrid> pages = new List<CmpGrid>();
    /// <summary>
    /// Holds every slot across all pages in spawn order. A slot's position here equals its
    /// selectionIndex, and that index is also cast to CharacterClass.
    /// </summary>
    [System.NonSerialized] public List<CmpClassSlot> totalSlots = new List<CmpClassSlot>();

    /// <summary>
    /// These component references are resolved by name in Awake and are not serialized by Unity.
    /// </summary>
    [System.NonSerialized] public InnerScreenClasses InnerScreenClasses_InnerScreenClasses;
    [System.NonSerialized] public TinyButton RightArrow_TinyButton;
    [System.NonSerialized] public TinyButton LeftArrow_TinyButton;
    [System.NonSerialized] public TinyButton ClassInfo_Switch_TinyButton;
    [System.NonSerialized] public TinyLabel ClassesName_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassLevelBar_LBL_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassLevelNext_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassCurLevel_LBL_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassInfo_Switch_LBL_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassInfo_Desc_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassInfo_SpecialVal_TinyLabel;
    [System.NonSerialized] public TinyLabel ClassInfo_Requires_TinyLabel;
    [System.NonSerialized] public Transform InnerScreenClasses_T;
    [System.NonSerialized] public Transform Main_T;
    [System.NonSerialized] public Transform HeroIcon_T;
    [System.NonSerialized] public Transform TopBar_T;
    [System.NonSerialized] public Transform ClassesName_T;
    [System.NonSerialized] public Transform AnimatedSwitchContainer_T;
    [System.NonSerialized] public Transform AnimatedSwitchEffect_T;
    [System.NonSerialized] public Transform AnimatedCharFrameParent_T;
    [System.NonSerialized] public Transform AnimatedCharFrame_T;
    [System.NonSerialized] public Transform AnimatedCharFrameFlash_T;
    [System.NonSerialized] public Transform ClassLevelBar_T;
    [System.NonSerialized] public Transform ClassLevelBarFill_T;
    [System.NonSerialized] public Transform ClassLevelBarBG_T;
    [System.NonSerialized] public Transform ClassLevelBar_LBL_T;
    [System.NonSerialized] public Transform ClassLevelNext_T;
    [System.NonSerialized] public Transform ClassCurLevelBG_T;
    [System.NonSerialized] public Transform ClassCurLevel_LBL_T;
    [System.NonSerialized] public Transform RightArrow_T;
    [System.NonSerialized] public Transform LeftArrow_T;
    [System.NonSerialized] public Transform ClassInfoBar_T;
    [System.NonSerialized] public Transform ClassInfoSuperFrame_T;
    [System.NonSerialized] public Transform ClassInfoSuperIcon_T;
    [System.NonSerialized] public Transform ClassInfo_Switch_T;
    [System.NonSerialized] public Transform ClassInfo_Switch_LBL_T;
    [System.NonSerialized] public Transform ClassInfo_Desc_T;
    [System.NonSerialized] public Transform ClassInfo_SpecialVal_T;
    [System.NonSerialized] public Transform ClassInfo_BG_T;
    [System.NonSerialized] public Transform ClassInfo_Requires_T;
    [System.NonSerialized] public Transform ClassBar_T;
    [System.NonSerialized] public Transform ClassMiniSelectionGrid_T;
    [System.NonSerialized] public Transform ClassScroll_T;
    [System.NonSerialized] public Transform ClassPageGrid_T;
    [System.NonSerialized] public Transform DividerPanel_T;
    [System.NonSerialized] public Transform Divider_T;
    [System.NonSerialized] public UICenterOnChild ClassPageGrid_UICenterOnChild;
    [System.NonSerialized] public UIDragScrollView ClassPageGrid_UIDragScrollView;
    [System.NonSerialized] public UIGrid ClassMiniSelectionGrid_UIGrid;
    [System.NonSerialized] public UIGrid ClassPageGrid_UIGrid;
    [System.NonSerialized] public UILabel ClassesName_UILabel;
    [System.NonSerialized] public UILabel ClassLevelBar_LBL_UILabel;
    [System.NonSerialized] public UILabel ClassLevelNext_UILabel;
    [System.NonSerialized] public UILabel ClassCurLevel_LBL_UILabel;
    [System.NonSerialized] public UILabel ClassInfo_Switch_LBL_UILabel;
    [System.NonSerialized] public UILabel ClassInfo_Desc_UILabel;
    [System.NonSerialized] public UILabel ClassInfo_SpecialVal_UILabel;
    [System.NonSerialized] public UILabel ClassInfo_Requires_UILabel;
    [System.NonSerialized] public UIPanel ClassScroll_UIPanel;
    [System.NonSerialized] public UIPanel DividerPanel_UIPanel;
    [System.NonSerialized] public UIScrollView ClassScroll_UIScrollView;
    [System.NonSerialized] public UISprite AnimatedSwitchEffect_UISprite;
    [System.NonSerialized] public UISprite AnimatedCharFrame_UISprite;
    [System.NonSerialized] public UISprite AnimatedCharFrameFlash_UISprite;
    [System.NonSerialized] public UISprite ClassLevelBarFill_UISprite;
    [System.NonSerialized] public UISprite ClassLevelBarBG_UISprite;
    [System.NonSerialized] public UISprite ClassCurLevelBG_UISprite;
    [System.NonSerialized] public UISprite RightArrow_UISprite;
    [System.NonSerialized] public UISprite LeftArrow_UISprite;
    [System.NonSerialized] public UISprite ClassInfoSuperFrame_UISprite;
    [System.NonSerialized] public UISprite ClassInfoSuperIcon_UISprite;
    [System.NonSerialized] public UISprite ClassInfo_Switch_UISprite;
    [System.NonSerialized] public UISprite ClassInfo_BG_UISprite;
    [System.NonSerialized] public UISprite Divider_UISprite;
    [System.NonSerialized] public UITexture HeroIcon_UITexture;
    [System.NonSerialized] public UITinyAnimator AnimatedSwitchEffect_UITinyAnimator;
    [System.NonSerialized] public UITinyAnimator AnimatedCharFrame_UITinyAnimator;
    [System.NonSerialized] public UITinyAnimator AnimatedCharFrameFlash_UITinyAnimator;
    [System.NonSerialized] public UIWidget Main_UIWidget;
    [System.NonSerialized] public UIWidget ClassLevelBar_UIWidget;
    [System.NonSerialized] public UIWidget ClassInfoBar_UIWidget;


    /// <summary>
    /// Page last requested through CenterToPage. MoveSelected adds its direction to this value when
    /// it steps onto a neighbouring page.
    /// </summary>
    [System.NonSerialized] public int selectedPageIndex;
    [System.NonSerialized] public int pageCount;
    [System.NonSerialized] public int slotsPerPageCount;
    /// <summary>
    /// Time of the most recent slot click of any slot. OnClassClick compares the next click against
    /// it to detect a double-click.
    /// </summary>
    [System.NonSerialized] public float lastSameSlotClick;
    /// <summary>
    /// Slot currently shown in the info panel. MoveSelected, OnClassSwitch and SendInSwitchRequest
    /// dereference it, so they need Init to have run first.
    /// </summary>
    [System.NonSerialized] public CmpClassSlot selectedSlot;

    /// <summary>
    /// Looped on the character frame in SetInfo. Indexed by the selected class through
    /// ClampedElement.
    /// </summary>
    public UITinyAnimClip[] podiumAnimations;
    /// <summary>
    /// One-shot effect played by OnClassSwitch. Indexed by the selected class the same way as
    /// podiumAnimations.
    /// </summary>
    public UITinyAnimClip[] classChangeAnimations;
    public TinySprite.HighlightArgs onSelectHighlight;
    /// <summary>
    /// Kept false during Init so that selecting the starting class does not trigger the highlight
    /// and flash in SetInfo; Init sets it to true once setup is done.
    /// </summary>
    public bool canFlashDisplayPlayer;

    /// <summary>
    /// Builds a name-to-component dictionary for this object's hierarchy, then assigns each
    /// reference field from it by name. After that it wires the button and centering callbacks.
    /// </summary>
    public void Awake()
    {
      Dictionary<string, Component> _d;
      InstaFinderUtils.DicAll(gameObject, out _d);

      InnerScreenClasses_InnerScreenClasses = InstaFinderUtils.SetField<InnerScreenClasses>("InnerScreenClasses", "InnerScreenClasses_InnerScreenClasses", _d);
      RightArrow_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenClasses", "RightArrow_TinyButton", _d);
      LeftArrow_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenClasses", "LeftArrow_TinyButton", _d);
      ClassInfo_Switch_TinyButton = InstaFinderUtils.SetField<TinyButton>("InnerScreenClasses", "ClassInfo_Switch_TinyButton", _d);
      ClassesName_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassesName_TinyLabel", _d);
      ClassLevelBar_LBL_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassLevelBar_LBL_TinyLabel", _d);
      ClassLevelNext_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassLevelNext_TinyLabel", _d);
      ClassCurLevel_LBL_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassCurLevel_LBL_TinyLabel", _d);
      ClassInfo_Switch_LBL_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassInfo_Switch_LBL_TinyLabel", _d);
      ClassInfo_Desc_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassInfo_Desc_TinyLabel", _d);
      ClassInfo_SpecialVal_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassInfo_SpecialVal_TinyLabel", _d);
      ClassInfo_Requires_TinyLabel = InstaFinderUtils.SetField<TinyLabel>("InnerScreenClasses", "ClassInfo_Requires_TinyLabel", _d);
      InnerScreenClasses_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "InnerScreenClasses_T", _d);
      Main_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "Main_T", _d);
      HeroIcon_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "HeroIcon_T", _d);
      TopBar_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "TopBar_T", _d);
      ClassesName_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassesName_T", _d);
      AnimatedSwitchContainer_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "AnimatedSwitchContainer_T", _d);
      AnimatedSwitchEffect_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "AnimatedSwitchEffect_T", _d);
      AnimatedCharFrameParent_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "AnimatedCharFrameParent_T", _d);
      AnimatedCharFrame_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "AnimatedCharFrame_T", _d);
      AnimatedCharFrameFlash_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "AnimatedCharFrameFlash_T", _d);
      ClassLevelBar_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassLevelBar_T", _d);
      ClassLevelBarFill_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassLevelBarFill_T", _d);
      ClassLevelBarBG_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassLevelBarBG_T", _d);
      ClassLevelBar_LBL_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassLevelBar_LBL_T", _d);
      ClassLevelNext_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassLevelNext_T", _d);
      ClassCurLevelBG_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassCurLevelBG_T", _d);
      ClassCurLevel_LBL_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassCurLevel_LBL_T", _d);
      RightArrow_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "RightArrow_T", _d);
      LeftArrow_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "LeftArrow_T", _d);
      ClassInfoBar_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfoBar_T", _d);
      ClassInfoSuperFrame_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfoSuperFrame_T", _d);
      ClassInfoSuperIcon_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfoSuperIcon_T", _d);
      ClassInfo_Switch_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_Switch_T", _d);
      ClassInfo_Switch_LBL_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_Switch_LBL_T", _d);
      ClassInfo_Desc_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_Desc_T", _d);
      ClassInfo_SpecialVal_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_SpecialVal_T", _d);
      ClassInfo_BG_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_BG_T", _d);
      ClassInfo_Requires_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassInfo_Requires_T", _d);
      ClassBar_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassBar_T", _d);
      ClassMiniSelectionGrid_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassMiniSelectionGrid_T", _d);
      ClassScroll_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassScroll_T", _d);
      ClassPageGrid_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "ClassPageGrid_T", _d);
      DividerPanel_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "DividerPanel_T", _d);
      Divider_T = InstaFinderUtils.SetField<Transform>("InnerScreenClasses", "Divider_T", _d);
      ClassPageGrid_UICenterOnChild = InstaFinderUtils.SetField<UICenterOnChild>("InnerScreenClasses", "ClassPageGrid_UICenterOnChild", _d);
      ClassPageGrid_UIDragScrollView = InstaFinderUtils.SetField<UIDragScrollView>("InnerScreenClasses", "ClassPageGrid_UIDragScrollView", _d);
      ClassMiniSelectionGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenClasses", "ClassMiniSelectionGrid_UIGrid", _d);
      ClassPageGrid_UIGrid = InstaFinderUtils.SetField<UIGrid>("InnerScreenClasses", "ClassPageGrid_UIGrid", _d);
      ClassesName_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassesName_UILabel", _d);
      ClassLevelBar_LBL_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassLevelBar_LBL_UILabel", _d);
      ClassLevelNext_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassLevelNext_UILabel", _d);
      ClassCurLevel_LBL_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassCurLevel_LBL_UILabel", _d);
      ClassInfo_Switch_LBL_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassInfo_Switch_LBL_UILabel", _d);
      ClassInfo_Desc_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassInfo_Desc_UILabel", _d);
      ClassInfo_SpecialVal_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassInfo_SpecialVal_UILabel", _d);
      ClassInfo_Requires_UILabel = InstaFinderUtils.SetField<UILabel>("InnerScreenClasses", "ClassInfo_Requires_UILabel", _d);
      ClassScroll_UIPanel = InstaFinderUtils.SetField<UIPanel>("InnerScreenClasses", "ClassScroll_UIPanel", _d);
      DividerPanel_UIPanel = InstaFinderUtils.SetField<UIPanel>("InnerScreenClasses", "DividerPanel_UIPanel", _d);
      ClassScroll_UIScrollView = InstaFinderUtils.SetField<UIScrollView>("InnerScreenClasses", "ClassScroll_UIScrollView", _d);
      AnimatedSwitchEffect_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "AnimatedSwitchEffect_UISprite", _d);
      AnimatedCharFrame_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "AnimatedCharFrame_UISprite", _d);
      AnimatedCharFrameFlash_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "AnimatedCharFrameFlash_UISprite", _d);
      ClassLevelBarFill_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassLevelBarFill_UISprite", _d);
      ClassLevelBarBG_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassLevelBarBG_UISprite", _d);
      ClassCurLevelBG_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassCurLevelBG_UISprite", _d);
      RightArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "RightArrow_UISprite", _d);
      LeftArrow_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "LeftArrow_UISprite", _d);
      ClassInfoSuperFrame_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassInfoSuperFrame_UISprite", _d);
      ClassInfoSuperIcon_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassInfoSuperIcon_UISprite", _d);
      ClassInfo_Switch_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassInfo_Switch_UISprite", _d);
      ClassInfo_BG_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "ClassInfo_BG_UISprite", _d);
      Divider_UISprite = InstaFinderUtils.SetField<UISprite>("InnerScreenClasses", "Divider_UISprite", _d);
      HeroIcon_UITexture = InstaFinderUtils.SetField<UITexture>("InnerScreenClasses", "HeroIcon_UITexture", _d);
      AnimatedSwitchEffect_UITinyAnimator = InstaFinderUtils.SetField<UITinyAnimator>("InnerScreenClasses", "AnimatedSwitchEffect_UITinyAnimator", _d);
      AnimatedCharFrame_UITinyAnimator = InstaFinderUtils.SetField<UITinyAnimator>("InnerScreenClasses", "AnimatedCharFrame_UITinyAnimator", _d);
      AnimatedCharFrameFlash_UITinyAnimator = InstaFinderUtils.SetField<UITinyAnimator>("InnerScreenClasses", "AnimatedCharFrameFlash_UITinyAnimator", _d);
      Main_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenClasses", "Main_UIWidget", _d);
      ClassLevelBar_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenClasses", "ClassLevelBar_UIWidget", _d);
      ClassInfoBar_UIWidget = InstaFinderUtils.SetField<UIWidget>("InnerScreenClasses", "ClassInfoBar_UIWidget", _d);

      // Clears the switch-effect sprite so that nothing shows until OnClassSwitch plays a
      // class-change animation on it.
      AnimatedSwitchEffect_UISprite.spriteName = string.Empty;
      RightArrow_TinyButton.clickCallback = () => MoveSelected(1);
      LeftArrow_TinyButton.clickCallback = () => MoveSelected(-1);
      ClassPageGrid_UICenterOnChild.onCenter = OnPageCenter;
      ClassInfo_Switch_TinyButton.clickCallback = SwitchToSelected;

      // Hands Main_UIWidget to the base class's main field.
      main = Main_UIWidget;
    }

    /// <summary>
    /// Removes the class-switch handler that Init added, so a disabled screen does not react to
    /// class changes.
    /// </summary>
    public void OnDisable()
    {
      PlayerManager.OnClassSwitch -= OnClassSwitch;
    }

    /// <summary>
    /// Redraws the selected slot's info panel and each slot's own text in the new language.
    /// </summary>
    public override void LocalizationChanged(LocalizedLanguage newLanguage)
    {
      base.LocalizationChanged(newLanguage);

      if (selectedSlot != null)
        SetInfo(selectedSlot);

      for (int a = 0; a < totalSlots.Count; a += 1)
      {
        CmpClassSlot slot = totalSlots[a];
        slot.LocalizationChanged(newLanguage);
      }
    }

    /// <summary>
    /// Rebuilds all pages and slots from scratch and selects the current class. Init can be called
    /// more than once; the initialized flag keeps the page background frame from being added again
    /// on later calls.
    /// </summary>
    public override void Init()
    {
      canFlashDisplayPlayer = false;

      AnimatedCharFrameFlash_UISprite.alpha = 0f;
      Main_UIWidget.alpha = 1f;

      // Unsubscribing first keeps repeated Init calls from attaching the handler twice.
      PlayerManager.OnClassSwitch -= OnClassSwitch;
      PlayerManager.OnClassSwitch += OnClassSwitch;
      UIComponents.CleanupTinyCmpList(pageMiniSelections);
      UIComponents.CleanupTinyCmpList(pages);
      UIComponents.CleanupTinyCmpList(totalSlots);

      // The page count is fixed at 1, so the mini-selection indicators below are never populated
      // and a single page of five slots is built.
      pageCount = 1;
      slotsPerPageCount = NUM_CLASS_SLOTS_PER_PAGE;

      if (pageCount > 1)
        CmpMiniSelection.Populate(pageMiniSelections, ClassMiniSelectionGrid_UIGrid, pageCount);

      int totalClassIndex = 0;
      for (int pageIndex = 0; pageIndex < pageCount; pageIndex += 1)
      {
        // The page name and column count come from its index and slotsPerPageCount; for example
        // page 0 becomes "ClassesPage_0" with 5 cells.
        CmpGrid page = CmpGrid.Spawn(ClassPageGrid_T, "ClassesPage_" + pageIndex, slotsPerPageCount, 32, 32);
        pages.Add(page);

        for (int slotIndex = 0; slotIndex < slotsPerPageCount; slotIndex += 1)
        {
          CmpClassSlot classSlot = CmpClassSlot.Spawn(page.transform, "ClassSlot_" + slotIndex);
          // Copies the running index into a local so that each click lambda captures its own value
          // rather than the shared counter.
          int classClickIndex = totalClassIndex;
          classSlot.selectionIndex = classClickIndex;

          CharacterClass playerClass = (CharacterClass)classClickIndex;
          // A slot only gets a def, an instance and a click handler when its index maps to an
          // enabled class other than CharacterClass.Count. Other slots are spawned empty, so they
          // do not respond to clicks, and their hasDef is what MoveSelected checks.
          if (!DefManager.IsCharacterClassDisabled(playerClass) && playerClass != CharacterClass.Count)
          {
            classSlot.SetContent(DefManager.GetCharacterDefForClass(playerClass), PlayerManager.GetClassInstance(playerClass));
            classSlot.button.clickCallback = () => OnClassClick(classClickIndex);
          }
          else
          {
            classSlot.SetContent(null, null);
          }

          totalSlots.Add(classSlot);
          totalClassIndex += 1;
        }

        page.grid.Reposition();

        if (!initialized)
          page.AddBackgroundFrame(1);
      }

      // The onInit flag forces SetInfo to run even if the stale selectedSlot has the same index as
      // the current class.
      CenterToPage(0);
      OnClassClick((int)PlayerManager.CurrentCharacterClass, true);

      base.Init();
      canFlashDisplayPlayer = true;
      initialized = true;
    }

    /// <summary>
    /// Handles PlayerManager.OnClassSwitch. It re-applies each slot's existing def and instance to
    /// refresh its appearance, then plays the effects for selectedSlot's class.
    /// </summary>
    private void OnClassSwitch()
    {
      for (int a = 0; a < totalSlots.Count; a += 1)
      {
        CmpClassSlot slot = totalSlots[a];
        slot.SetContent(slot.def, slot.inst);
      }

      UITinyAnimClip anim = classChangeAnimations.ClampedElement((int)selectedSlot.slotClass);
      AnimatedSwitchEffect_UITinyAnimator.PlayOneShotAnim(anim);

      PlayerManager.SetDisplayDataFromClass(selectedSlot.slotClass);
      // Shows the new look with the "class_change" animation. The onFinished handler below returns
      // the display player to "FrontIdle" once that animation ends.
      Game.displayPlayer.SetDisplayData(PlayerManager.displayData, "class_change");

      //Play FX during swtiching
      // Wait until class swtich animation has been played
      Game.displayPlayer.Body_TinyAnimator.onFinished = delegate
      {
        // Clears itself first so that it runs only once and later animations on the same animator
        // do not trigger it.
        Game.displayPlayer.Body_TinyAnimator.onFinished = null;
        Game.displayPlayer.PlayAnimation("FrontIdle");
      };

      // A colour flash is played only for the four listed classes; any other class gets no palette
      // animation.
      switch (selectedSlot.slotClass)
      {
        case CharacterClass.Adventurer: Game.displayPlayer.PlayFullPaletteAnim(Game.Def.animPaletteDefs.yellowAnim, ANIM_TIME); break;
        case CharacterClass.Warrior: Game.displayPlayer.PlayFullPaletteAnim(Game.Def.animPaletteDefs.redYellowAnim, ANIM_TIME); break;
        case CharacterClass.Mage: Game.displayPlayer.PlayFullPaletteAnim(Game.Def.animPaletteDefs.lightPurpleAnim, ANIM_TIME); break;
        case CharacterClass.Rogue: Game.displayPlayer.PlayFullPaletteAnim(Game.Def.animPaletteDefs.purpleAnim, ANIM_TIME); break;
      }

      // Hides the switch button because the selected class is now the current one.
      ClassInfo_Switch_TinyButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the selection by dir, which the arrow buttons set to +1 or -1, and wraps at either end
    /// of the slot list. For example, with five slots, moving right from index 4 gives 5, which is
    /// out of range, so the selection wraps to 0 and page 0 is centered.
    /// </summary>
    private void MoveSelected(int dir)
    {
      int nextSelectionIndex = selectedSlot.selectionIndex + dir;

      // Moving right onto an existing slot that has no def also wraps to 0, so empty trailing
      // slots are skipped going forward.
      if (dir > 0 && totalSlots.IndexInRange(nextSelectionIndex) && !totalSlots[nextSelectionIndex].hasDef)
      {
        nextSelectionIndex = 0;
        CenterToPage(nextSelectionIndex);
        OnClassClick(nextSelectionIndex);
      }
      else if (nextSelectionIndex < totalSlots.Count && nextSelectionIndex >= 0)
      {
        if (nextSelectionIndex != 0)
        {
          // Detects a crossing of a page boundary. Moving right onto index 5 gives 5 % 5 = 0, and
          // moving left onto index 4 gives (4 + 1) % 5 = 0; either result moves the page by dir,
          // clamped to the valid pages.
          int localIndex = (dir == 1 ? nextSelectionIndex : nextSelectionIndex + 1) % slotsPerPageCount;
          if (localIndex == 0)
            CenterToPage(Mathf.Clamp(selectedPageIndex + dir, 0, pages.Count - 1));
        }

        OnClassClick(nextSelectionIndex);
      }
      else if (nextSelectionIndex < 0)
      {
        // Wrapping left selects the last slot, and steps back one more if that slot is empty; only
        // one empty slot is skipped this way.
        nextSelectionIndex = totalSlots.Count - 1;
        if (!totalSlots[nextSelectionIndex].hasDef)
          nextSelectionIndex -= 1;
        CenterToPage(pages.Count - 1);
        OnClassClick(nextSelectionIndex);
      }
      else if (nextSelectionIndex >= totalSlots.Count)
      {
        nextSelectionIndex = 0;
        CenterToPage(nextSelectionIndex);
        OnClassClick(nextSelectionIndex);
      }
    }

    /// <summary>
    /// Selects a slot and detects a double-click. The panel is only redrawn when the selection
    /// changes or onInit is true. A second click on the same slot within doubleClickTime triggers a
    /// switch, provided the slot has an instance and is not disabled. For example, with a
    /// doubleClickTime of 0.3, clicks at 10.0 and 10.2 are 0.2 apart and switch class.
    /// </summary>
    public void OnClassClick(int selectionIndex, bool onInit = false)
    {
      CmpClassSlot origSelectedSlot = selectedSlot;
      bool sameSlotClicked = selectedSlot != null && origSelectedSlot.selectionIndex == selectionIndex;

      if (selectedSlot == null || !sameSlotClicked || onInit)
      {
        selectedSlot = CmpClassSlot.SetSelected(totalSlots, selectionIndex);

        SetInfo(selectedSlot);
      }

      float curTime = Time.time;

      if (sameSlotClicked && (curTime - lastSameSlotClick) < UI.CurrentSettings.doubleClickTime && selectedSlot.inst != null && !selectedSlot.disabled)
        SwitchToSelected();

      // Updated on every click, so the double-click window is measured from the previous click on
      // any slot.
      lastSameSlotClick = curTime;
    }

    /// <summary>
    /// Asks for confirmation before switching if the player has an emberPrint whose starting node
    /// exists on the current map; the dialog names that node's area. If there is no emberPrint, or
    /// its node is not found, the request is sent straight away. If the dialog is cancelled,
    /// nothing is sent.
    /// </summary>
    private void SwitchToSelected()
    {
      if (PlayerManager.emberPrint == null)
      {
        SendInSwitchRequest();
        return;
      }

      MapNode emberPrintNode = Map.CurrentMap.GetMapNode(PlayerManager.emberPrint.startingNodeId);

      if (emberPrintNode != null)
      {
        MapArea area = Map.CurrentMap.GetMapArea(emberPrintNode.areaId);

        UI.ShowConfirmation(new ConfirmRequest()
        {
          title = LocalizationManager.GetText("ui_common_class_lose_emberprint_title"),
          body = LocalizationManager.GetText("ui_common_class_lose_emberprint_body").Replace("{AREA}", area.Name),
          confirmCallBack = () =>
          {
            SendInSwitchRequest();
          }
        });
      }
      else
      {
        SendInSwitchRequest();
      }
    }

    /// <summary>
    /// Sends a switch request only when none is already being processed, the selected class differs
    /// from the current one, and the slot is enabled. The sound plays only when the request is
    /// actually sent.
    /// </summary>
    private void SendInSwitchRequest()
    {
      CharacterClass selectedClass = selectedSlot.def.id;
      if (!PlayerManager.processingRequest && selectedClass != PlayerManager.CurrentCharacterClass && !selectedSlot.disabled)
      {
        Audio.PlaySound(SoundFXType.UiClassChanged);
        PlayerManager.TrySwitchCharacter(selectedClass);
      }
    }

    /// <summary>
    /// Redraws the whole info panel for a slot: name, description, display player, podium
    /// animation, level bar, switch button, and the super-ability or required-item row. Several
    /// widgets are first shown by one condition and then overridden by a later one, so the order of
    /// these SetActive calls matters.
    /// </summary>
    private void SetInfo(CmpClassSlot slot)
    {
      bool isCurrentClass = PlayerManager.CurrentCharacterClass == slot.slotClass;

      if (slot.hasDef)
      {
        // Unity cannot start coroutines on an inactive object, so the animated name change is
        // skipped while the screen is hidden.
        if (gameObject.activeInHierarchy)
          StartCoroutine(ScrollOutCR(slot.def.Name, isCurrentClass));

        ClassInfo_Desc_TinyLabel.Token = slot.def.Desc;
      }
      else
      {
        // An empty slot clears the description label's text directly rather than through a token.
        ClassInfo_Desc_UILabel.text = string.Empty;
      }

      PlayerManager.SetDisplayDataFromClass(slot.slotClass);
      Game.displayPlayer.SetDisplayData(PlayerManager.displayData, "FrontIdle");

      UITinyAnimClip anim = podiumAnimations.ClampedElement((int)slot.slotClass);
      AnimatedCharFrame_UITinyAnimator.PlayLoopAnim(anim);
      AnimatedCharFrameFlash_UITinyAnimator.PlayLoopAnim(anim);

      HeroIcon_UITexture.color = slot.disabled ? Colors.BIGTIME_DISABLED_COLOR : Color.white;
      AnimatedCharFrame_UISprite.color = slot.disabled ? Colors.BIGTIME_DISABLED_COLOR : Color.white;
      if (!slot.disabled && canFlashDisplayPlayer)
      {
        Game.displayPlayer.PlayHighlight(onSelectHighlight);
        if (gameObject.activeInHierarchy)
          StartCoroutine(Coroutines.Fade(AnimatedCharFrameFlash_UISprite, 0f, 1f, onSelectHighlight.time, onSelectHighlight.curve));
      }

      // The level widgets are shown only when the slot has a class instance; ClassCurLevelBG_T is
      // set again further down by the disabled state, and that later call wins.
      ClassLevelBarBG_T.gameObject.SetActive(slot.hasClass);
      ClassCurLevel_LBL_UILabel.gameObject.SetActive(slot.hasClass);
      ClassLevelBarFill_UISprite.gameObject.SetActive(slot.hasClass);
      ClassLevelBar_LBL_UILabel.gameObject.SetActive(slot.hasClass);
      ClassCurLevelBG_T.gameObject.SetActive(slot.hasClass);

      if (slot.hasClass)
      {
        string levelProgress = slot.inst.XpToNextLevelString;
        float barProgress = slot.inst.XpProgress;

        string spriteName = "exp_bar_fill_class";
        ClassLevelNext_T.SetActive(slot.inst.level != DefManager.MaxLevel);

        // At max level the bar is drawn full with the "exp_bar" sprite and no progress text, and
        // the next-level label stays hidden.
        if (slot.inst.level == DefManager.MaxLevel)
        {
          levelProgress = string.Empty;
          barProgress = 1f;
          spriteName = "exp_bar";
        }

        ClassCurLevel_LBL_UILabel.text = slot.inst.level.ToString();
        ClassLevelBarFill_UISprite.fillAmount = barProgress;
        ClassLevelBar_LBL_UILabel.text = levelProgress;
        ClassLevelBarFill_UISprite.spriteName = spriteName;
      }

      // A disabled slot hides the whole level bar and the level background, whatever the hasClass
      // checks above set.
      ClassLevelBar_T.gameObject.SetActive(!slot.disabled);
      ClassCurLevelBG_T.gameObject.SetActive(!slot.disabled);

      ClassInfo_Switch_TinyButton.gameObject.SetActive(!slot.disabled && !isCurrentClass);
      // The requirement row is hidden by default and shown again below only for a disabled slot
      // with a def.
      ClassInfo_Requires_T.gameObject.SetActive(false);

      if (slot.hasDef)
      {
        string superToken = BattleSuperAbility.GetNameToken(slot.slotClass);
        ClassInfo_SpecialVal_UILabel.text = LocalizationManager.GetText(superToken);

        if (slot.disabled && slot.hasDef)
        {
          // A requiredKeyItemDefId of -1 means no key item is required; in that case the icon and
          // the requirement text are left empty.
          KeyItemDef requiredKeyItemDef = slot.def.requiredKeyItemDefId != -1 ? DefManager.GetKeyItemDef(slot.def.requiredKeyItemDefId) : null;
          ClassInfoSuperIcon_UISprite.atlas = Game.def.miscAtlas;
          ClassInfoSuperIcon_UISprite.spriteName = requiredKeyItemDef != null ? requiredKeyItemDef.Icon : string.Empty;
          ClassInfo_Requires_UILabel.text = requiredKeyItemDef != null ? LocalizationManager.GetText("ui_common_keyItem_required").Replace("{KEYITEM}", requiredKeyItemDef.Name) : string.Empty;
          ClassInfo_Requires_T.gameObject.SetActive(true);
        }
        else if (!slot.disabled && slot.hasClass)
        {
          // An enabled slot with a class shows its super-ability icon from the UI atlas; the
          // disabled branch above uses the misc atlas for item icons instead.
          ClassInfoSuperIcon_UISprite.atlas = Game.def.uiAtlas;
          ClassInfoSuperIcon_UISprite.spriteName = BattleSuperAbility.GetIconName(slot.slotClass);
        }
        else
        {
          // Only the sprite name is cleared here; the atlas keeps whatever it was last set to.
          ClassInfoSuperIcon_UISprite.spriteName = string.Empty;
        }
      }
      else
      {
        ClassInfo_SpecialVal_UILabel.text = string.Empty;
      }
    }

    /// <summary>
    /// pageIndex must be a valid index into pages. The value is stored so that MoveSelected can
    /// step from it.
    /// </summary>
    private void CenterToPage(int pageIndex)
    {
      selectedPageIndex = pageIndex;
      ClassPageGrid_UICenterOnChild.CenterOn(pages[pageIndex].transform);
    }

    /// <summary>
    /// Callback from UICenterOnChild. It highlights the mini-selection indicator whose page matches
    /// the centered page object. It does nothing with a single page, because no indicators exist
    /// then.
    /// </summary>
    private void OnPageCenter(GameObject centeredPage)
    {
      if (pages.Count > 1)
      {
        for (int pageIndex = 0; pageIndex < pages.Count; pageIndex += 1)
        {
          CmpGrid page = pages[pageIndex];
          CmpMiniSelection miniSelection = pageMiniSelections[pageIndex];

          bool isCenteredPage = page.gameObject == centeredPage;
          miniSelection.SetSelected(isCenteredPage);
        }

        ClassMiniSelectionGrid_UIGrid.Reposition();
      }
    }

    public override void Tick(float dt)
    {
      base.Tick(dt);

      // GetKey stays true every frame while Escape is held, so the character is recentred on each
      // tick for as long as the key is down.
      if (Input.GetKey(KeyCode.Escape) && gameObject.activeSelf)
        ScreenGame.RecenterChar();
    }

    /// <summary>
    /// Swaps the name label text between two short fades. The fade-out's result is not yielded, so
    /// the text is replaced without waiting for it; only the fade-in is awaited.
    /// </summary>
    public IEnumerator ScrollOutCR(string newName, bool currentClass)
    {
      ClassesName_TinyLabel.Fade(1f, 0f, 0.1f);
      ClassesName_UILabel.text = newName;
      yield return ClassesName_TinyLabel.Fade(0f, 1f, 0.1f);
    }
  }
}
