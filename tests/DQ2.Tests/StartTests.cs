/*
 * Checks the state right after the game starts: the Emberhold town view with the character screen
 * open on its gear tab. It also checks that switching the language rewrites labels on screens that
 * are already open.
 */
using PRIDALIN.DQ2;
using Xunit;

namespace DQ2.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartShowsTheTownWithTheCharacterScreenOnTheGearTab()
        {
            Assert.Equal("Emberhold", Text("ScreenTownView/Title"));
            Assert.True(IsShown("TownNode_Merchant/Image"));
            Assert.Equal("tab_selected", Sprite("IOARTab_Inv"));
            Assert.Equal("11/30", Text("IOARPageCount"));
            Assert.Equal("icon_gear_dragon_blade", Sprite("Slot_0/Icon"));
            Assert.Equal("icon_gear_dragon_blade", Sprite("WeaponSlot0/Icon"));
            Assert.Equal("Adventurer", Text("CmpCharacterStats/ClassName"));
        }

        [Fact]
        public void ChangingTheLanguageReappliesTheTextsOfTheLiveScreens()
        {
            Click("IOARTab_Skills");
            ScreenGame.RecenterChar();
            Click("ClassButton");
            // The class screen, skills screen and character screen are all live here. SetLanguage
            // must update their labels at once, including labels read straight from UILabel
            // fields, without reopening anything.
            LocalizationManager.SetLanguage(LocalizedLanguage.Spanish);
            Assert.Equal("Listo para todo.", Text("ClassInfo_Desc"));
            Assert.Equal("Nivel 5", Text("ClassSlot_0/level"));
            Assert.Equal("Determinación", ScreenGame.instance.skillsScreen.SkillInfo_Name_UILabel.text);
            Assert.Equal("Reciclar", InnerScreenChar.instance.Lbl_Recycle_UILabel.text);
            Assert.Equal("Aventurero", InnerScreenChar.instance.characterStats.ClassName_UILabel.text);
        }
    }
}
