/*
 * These tests open the classes screen before each test, then check the slots, the info panel,
 * selection by clicks and arrows, and class switching through `CharacterClassService.SwitchClass`.
 * After each switch they compare the client and the fake server record. `WaitForReply` waits until
 * the client has handled the reply, then requires that the server logged exactly one expected
 * line.
 */
using System.Linq;
using PRIDALIN.DQ2;
using UnityEngine;
using Xunit;

namespace DQ2.Tests
{
    /// <summary>
    /// The classes screen (K1 to K3): Adventurer (current, level 5), Warrior (owned, new), Mage (not
    /// owned), Rogue (needs the missing Rogue Sigil), then the empty slot; the emberprint is in Ember Woods.
    /// </summary>
    public class ClassesTests : GameTest
    {
        /// <summary>
        /// The constructor runs once per test, so every test starts with the classes screen open.
        /// </summary>
        public ClassesTests()
        {
            Click("ClassButton");
        }

        /// <summary>
        /// Waits until the client has handled the switch reply, then checks what the server answered.
        /// </summary>
        private void WaitForReply(string line)
        {
            // When `processingRequest` is false the reply has been handled. The assertion then
            // requires that exactly this one request line was logged.
            WaitUntil(() => !PlayerManager.processingRequest, line);
            Assert.Equal(new[] { line }, requests.ToArray());
        }

        private string Selected()
        {
            // The selection is read as the name of the slot that holds `selectedFrame`.
            return runner.Find("selectedFrame").transform.parent.name;
        }

        [Fact]
        public void OpeningShowsTheClassesWithTheCurrentOneSelected()
        {
            Assert.Equal("Level 5", Text("ClassSlot_0/level"));
            Assert.True(IsShown("ClassSlot_0/equiped"));
            Assert.True(IsShown("ClassSlot_1/new_Icon"));
            Assert.False(IsShown("ClassSlot_1/equiped"));
            Assert.True(IsShown("ClassSlot_2/lock") && IsShown("ClassSlot_2/dim") && IsShown("ClassSlot_3/lock"));
            Assert.False(IsShown("ClassSlot_2/level"));
            Assert.False(IsShown("ClassSlot_4/icon"));
            Assert.Equal("ClassSlot_0", Selected());
            Wait(0.3f);
            Assert.Equal("Adventurer", Text("ClassesName"));
            Assert.Equal("Ready for anything.", Text("ClassInfo_Desc"));
            Assert.Equal("hero_adventurer_FrontIdle", Sprite("DisplayPlayer/Body"));
            // 120 of 300 experience fills the bar to 120 / 300 = 0.4, compared to 3 decimals.
            Assert.Equal("120/300", Text("ClassLevelBar_LBL"));
            Assert.Equal("5", Text("ClassCurLevel_LBL"));
            Assert.Equal(0.4f, runner.Find("ClassLevelBarFill").GetComponent<UISprite>().fillAmount, 3);
            Assert.Equal("Heroic Surge", Text("ClassInfo_SpecialVal"));
            Assert.Equal("icon_super_adventurer", Sprite("ClassInfoSuperIcon"));
            // The current class offers no switch button and shows no requirement.
            Assert.False(IsShown("ClassInfo_Switch"));
            Assert.False(IsShown("ClassInfo_Requires"));

            // Escape returns to the character screen.
            runner.Key(KeyCode.Escape);
            Assert.True(IsShown("InnerScreenChar/IOARBar"));
            Assert.False(IsShown("InnerScreenClasses"));
        }

        [Fact]
        public void LockedClassesShowTheirRequirementAndAMaxLevelClassAFullBar()
        {
            Click("ClassSlot_3");
            Assert.Equal("Strikes from the shadows.", Text("ClassInfo_Desc"));
            Assert.Equal("Requires Rogue Sigil", Text("ClassInfo_Requires"));
            Assert.Equal("icon_key_rogue_sigil", Sprite("ClassInfoSuperIcon"));
            Assert.Equal("Shadow Dance", Text("ClassInfo_SpecialVal"));
            Assert.False(IsShown("ClassLevelBar"));
            Assert.False(IsShown("ClassInfo_Switch"));
            Assert.Equal("hero_rogue_FrontIdle", Sprite("DisplayPlayer/Body"));

            // Mage needs no key item: the requirement stays empty.
            Click("ClassSlot_2");
            Assert.Equal("", Text("ClassInfo_Requires"));
            Assert.Equal("", Sprite("ClassInfoSuperIcon"));

            // At `DefManager.MaxLevel` the bar is full, with no text and no next-level mark.
            PlayerManager.GetClassInstance(CharacterClass.Warrior).level = DefManager.MaxLevel;
            Click("ClassSlot_1");
            Assert.Equal("", Text("ClassLevelBar_LBL"));
            Assert.Equal("exp_bar", Sprite("ClassLevelBarFill"));
            Assert.Equal(1f, runner.Find("ClassLevelBarFill").GetComponent<UISprite>().fillAmount);
            Assert.False(IsShown("ClassLevelNext"));
            Assert.True(IsShown("ClassInfo_Switch"));
        }

        [Fact]
        public void ClickingAndArrowsMoveTheSelection()
        {
            Click("ClassSlot_2");
            Assert.Equal("ClassSlot_2", Selected());
            Assert.Equal("Bends the elements.", Text("ClassInfo_Desc"));
            // Selecting the Warrior clears its new mark.
            Click("LeftArrow");
            Assert.Equal("ClassSlot_1", Selected());
            Assert.Equal("Strikes hard, stands firm.", Text("ClassInfo_Desc"));
            Assert.False(PlayerManager.GetClassInstance(CharacterClass.Warrior).isNew);
            Assert.False(IsShown("ClassSlot_1/new_Icon"));
        }

        [Fact]
        public void ArrowsWrapAtBothEndsSkippingTheEmptySlot()
        {
            // Left from slot 0 wraps to slot 3, skipping the empty slot 4, and right from slot 3
            // wraps back to slot 0.
            Click("LeftArrow");
            Assert.Equal("ClassSlot_3", Selected());
            Click("RightArrow");
            Assert.Equal("ClassSlot_0", Selected());
            Assert.Equal("Ready for anything.", Text("ClassInfo_Desc"));
        }

        [Fact]
        public void SwitchingAsksAboutTheEmberprintThenSwitches()
        {
            // The emberprint sits in Ember Woods, so the switch asks for confirmation first. A
            // double-click opens the same confirmation as the switch button.
            DoubleClick("ClassSlot_1");
            Assert.Equal("Switching class loses your emberprint in Ember Woods.", Text("PopupConfirmation/Body"));
            Click("YesButton");
            WaitForReply("CharacterClassService.SwitchClass -> success");

            Assert.Equal(CharacterClass.Warrior, PlayerManager.CurrentCharacterClass);
            Assert.Equal(CharacterClass.Warrior, server.Record.currentClass);
            Assert.True(IsShown("ClassSlot_1/equiped"));
            Assert.False(IsShown("ClassSlot_0/equiped"));
            Assert.False(IsShown("ClassInfo_Switch"));
            // The class-change sprite plays first and returns to the Warrior's idle sprite within
            // 1.5 seconds.
            Assert.Equal("hero_warrior_class_change", Sprite("DisplayPlayer/Body"));
            Wait(1.5f);
            Assert.Equal("hero_warrior_FrontIdle", Sprite("DisplayPlayer/Body"));

            // The switch lost the emberprint: switching back does not ask.
            Assert.Null(PlayerManager.data.emberPrint);
            Assert.Null(server.Record.emberPrint);
            Click("ClassSlot_0");
            Click("ClassInfo_Switch");
            Assert.False(IsShown("PopupConfirmation"));
            WaitUntil(() => PlayerManager.CurrentCharacterClass == CharacterClass.Adventurer, "the switch back");
            Assert.Equal(CharacterClass.Adventurer, server.Record.currentClass);
        }

        [Fact]
        public void OnlyTwoClicksWithinTheDoubleClickTimeAskToSwitch()
        {
            Click("ClassSlot_1");
            // The two clicks are 0.1 seconds past the double-click time, so they ask nothing. The
            // third click pairs with the second.
            Wait(UI.CurrentSettings.doubleClickTime + 0.1f);
            Click("ClassSlot_1");
            Assert.False(IsShown("PopupConfirmation"));
            Click("ClassSlot_1");
            Assert.True(IsShown("PopupConfirmation"));
        }

        [Fact]
        public void NoKeepsTheClassAndAnEmberprintElsewhereSwitchesWithoutAsking()
        {
            Click("ClassSlot_1");
            Click("ClassInfo_Switch");
            // No sends no request and leaves the class unchanged.
            Click("NoButton");
            Wait(0.2f);
            Assert.Empty(requests);
            Assert.Equal(CharacterClass.Adventurer, PlayerManager.CurrentCharacterClass);

            // With the emberprint's starting node changed, the switch goes ahead without the
            // popup.
            PlayerManager.emberPrint.startingNodeId = 999;
            Click("ClassInfo_Switch");
            Assert.False(IsShown("PopupConfirmation"));
            WaitForReply("CharacterClassService.SwitchClass -> success");
            Assert.Equal(CharacterClass.Warrior, PlayerManager.CurrentCharacterClass);
        }

        [Fact]
        public void LockedAndCurrentClassesAreNotSwitchedAndARefusalChangesNothing()
        {
            // Clearing the emberprint keeps the popup out of the way, so double-clicks on the
            // locked Rogue and Mage and on the current Adventurer must send no request at all.
            PlayerManager.emberPrint = null;
            DoubleClick("ClassSlot_3");
            DoubleClick("ClassSlot_2");
            DoubleClick("ClassSlot_0");
            Wait(0.2f);
            Assert.Empty(requests);

            // The server record already shows the Warrior, so it refuses the switch. The client
            // keeps the Adventurer and still offers the switch button.
            server.Record.currentClass = CharacterClass.Warrior;
            Click("ClassSlot_1");
            Click("ClassInfo_Switch");
            WaitForReply("CharacterClassService.SwitchClass -> refused");
            Assert.Equal(CharacterClass.Adventurer, PlayerManager.CurrentCharacterClass);
            Assert.True(IsShown("ClassSlot_0/equiped"));
            Assert.True(IsShown("ClassInfo_Switch"));
        }
    }
}
