/*
 * Drives the skills screen through clicks and checks both the shown labels and sprites and the
 * server's record of the class. Each service call is logged in requests as "Service.Method ->
 * outcome", and waits key off that log. Buy is the shared step for one upgrade. The tests cover
 * opening and selection, buying and its effects, locked skills, refunds for gold (with gems
 * covering a shortfall), the forced free refund for invalid skills, and refused replies. Each test
 * starts from the Adventurer tree described below unless it switches the class.
 */
using System.IO;
using System.Linq;
using PRIDALIN.DQ2;
using UnityEngine;
using Xunit;

namespace DQ2.Tests
{
    /// <summary>
    /// The skills screen (S2 to S5) on the Adventurer's tree: Resolve 2/5 (root), Quick Hands 1/3 (its
    /// child Arcane Insight needs it at 2), Tinkerer 1/3, Heroic Spark 0/1 (cost 2, the super), Scout's
    /// Eye 0/1 (teaches ability 14), Veteran (class level 8); 3 points, 100 gold a refunded point.
    /// </summary>
    public class SkillsTests : GameTest
    {
        /// <summary>
        /// The request count is taken before clicking, so the wait matches only the new reply, not
        /// an earlier one. Clearing currentUpGradingSkillInst marks the reply as handled. A click
        /// that sends nothing would leave this waiting, so such clicks are made directly instead.
        /// </summary>
        private void Buy(string skill)
        {
            int sent = requests.Count;
            Click(skill);
            Click("SkillInfo_Buy");
            WaitUntil(() => requests.Count > sent && ScreenGame.instance.skillsScreen.currentUpGradingSkillInst == null, "the upgrade reply");
        }

        [Fact]
        public void OpeningShowsTheTreeWithTheFirstSkillSelected()
        {
            // Opening the tab selects the root skill, 101, by default.
            Click("IOARTab_Skills");
            Assert.Equal("Adventurer", Text("InnerScreenSkills/Main/TopBar/ClassesName"));
            Assert.True(IsShown("Skill_101/Selected"));
            Assert.Equal("Resolve", Text("SkillInfo_Name"));
            Assert.Equal("Abilities cost 1 AP less per level.", Text("SkillInfo_Desc"));
            Assert.Equal("Level 2", Text("SkillInfo_Level"));
            Assert.Equal("2/5", Text("ProgressVal"));
            Assert.Equal("1 SP", Text("SkillInfo_Buy_LBL"));
            Assert.Equal("button_small_yellow", Sprite("SkillInfo_Buy"));
            // The root has no parent, so its requirement text is empty.
            Assert.Equal("", Text("SkillInfo_RequiresParent"));
            Assert.Equal("3", Text("SkillPoints"));
            Assert.Equal("icon_reset_skill", Sprite("ResetSkillPoints"));
            Assert.Equal("0/1", Text("Skill_104/Level"));
            // 105 is locked because Quick Hands is at 1 and it needs 2; 107 is locked by the class
            // level.
            Assert.True(IsShown("Skill_105/Lock") && IsShown("Skill_107/Lock"));
            Assert.True(IsShown("Skill_106/New"));

            // Escape closes the skills screen and returns to the character screen's tab bar.
            runner.Key(KeyCode.Escape);
            Assert.False(IsShown("InnerScreenSkills"));
            Assert.True(IsShown("InnerScreenChar/IOARBar"));
        }

        [Fact]
        public void SelectingAnotherSkillShowsItsInfo()
        {
            Click("IOARTab_Skills");
            Click("Skill_103");
            Assert.True(IsShown("Skill_103/Selected"));
            Assert.False(IsShown("Skill_101/Selected"));
            Assert.Equal("Tinkerer", Text("SkillInfo_Name"));
            Assert.Equal("Level 1", Text("SkillInfo_Level"));
            Assert.Equal("1/3", Text("ProgressVal"));

            // A skill at level 0 shows no level text but still shows progress 0/1, and selecting
            // it clears its New mark.
            Click("Skill_106");
            Assert.Equal("", Text("SkillInfo_Level"));
            Assert.Equal("0/1", Text("ProgressVal"));
            Assert.False(IsShown("Skill_106/New"));
        }

        [Fact]
        public void BuyingUpgradesTheSkillAddsItsNewSkillsAndAnnouncesTheSuper()
        {
            Click("IOARTab_Skills");
            // Raising Quick Hands to 2 spends one point (3 to 2) and meets Arcane Insight's
            // requirement, so 105 appears unlocked at 0/3 with a New mark. The server record shows
            // the same change, and player.json is written to persistent data.
            Buy("Skill_102");
            Assert.Equal("2", Text("SkillPoints"));
            Assert.Equal("Level 2", Text("SkillInfo_Level"));
            Assert.Equal("2/3", Text("ProgressVal"));
            Assert.Equal("2/3", Text("Skill_102/Level"));
            Assert.Equal("0/3", Text("Skill_105/Level"));
            Assert.True(IsShown("Skill_105/New"));
            Assert.False(IsShown("Skill_105/Lock"));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "player.json")));
            CharacterClassInst record = server.Record.GetClass(CharacterClass.Adventurer);
            Assert.Equal(2, record.GetSkillInstance((Skill)102).level);
            Assert.NotNull(record.GetSkillInstance((Skill)105));

            // Heroic Spark costs 2, taking the last 2 points to 0 and maxing its single level.
            // That raises the super popup and replaces the buy button with the max level mark.
            Buy("Skill_104");
            Assert.Equal("Super unlocked!", Text("PopupConfirmation/Title"));
            Assert.Equal("Heroic Surge is ready.", Text("PopupConfirmation/Body"));
            Assert.Equal("0", Text("SkillPoints"));
            Assert.Equal("slot_skill_maxed", Sprite("Skill_104"));
            Assert.True(IsShown("SkillInfo_MaxLevel"));
            Assert.False(IsShown("SkillInfo_Buy"));
            Assert.Equal(0, record.skillPoints);
            // After 0.6 s the slot's upgrade effect is no longer shown.
            Wait(0.6f);
            Assert.False(IsShown("Skill_104/UpgradeEffect"));
        }

        [Fact]
        public void ATaughtAbilityIsAddedNewTheSentSkillIsUpgradedAndTooFewPointsSendNothing()
        {
            Click("IOARTab_Skills");
            // Buying Scout's Eye adds ability 14 marked new on the client and records it on the
            // server.
            Buy("Skill_106");
            Assert.True(PlayerManager.CurrentClassInst.GetAbilityInstance(14).isNew);
            Assert.NotNull(server.Record.GetClass(CharacterClass.Adventurer).GetAbilityInstance(14));

            // The server holds the reply while another skill is selected.
            Click("Skill_103");
            // While the lock is held, the buy for 103 goes out and 104 gets selected. The reply
            // that arrives afterwards must upgrade 103, the skill that was sent, and leave 104
            // untouched.
            lock (server.Record)
            {
                Click("SkillInfo_Buy");
                Click("Skill_104");
            }
            // Two requests: the Scout's Eye buy and this Tinkerer buy.
            WaitUntil(() => requests.Count == 2 && ScreenGame.instance.skillsScreen.currentUpGradingSkillInst == null, "the upgrade reply");
            Assert.Equal("2/3", Text("Skill_103/Level"));
            Assert.Equal("0/1", Text("Skill_104/Level"));
            // Points go 3 to 2 for Scout's Eye, then to 1 for Tinkerer.
            Assert.Equal("1", Text("SkillPoints"));

            // With 1 point and a cost of 2, the button is grey. Clicking it starts no upgrade and
            // sends nothing, so the count stays at 2.
            Assert.Equal("button_small_grey", Sprite("SkillInfo_Buy"));
            Click("SkillInfo_Buy");
            Wait(0.2f);
            Assert.Null(ScreenGame.instance.skillsScreen.currentUpGradingSkillInst);
            Assert.Equal(2, requests.Count);
            Assert.Equal("0/1", Text("Skill_104/Level"));
        }

        [Fact]
        public void LockedSkillsShowAMysteryAndWhatTheyNeed()
        {
            Click("IOARTab_Skills");
            // A locked skill hides its description, buy button and progress, and states the parent
            // level it needs.
            Click("Skill_105");
            Assert.Equal("???", Text("SkillInfo_Desc"));
            Assert.Equal("Requires Quick Hands level 2", Text("SkillInfo_RequiresParent"));
            Assert.False(IsShown("SkillInfo_Buy"));
            Assert.False(IsShown("ProgressContainer"));

            // A skill gated by class level names the level instead of a parent.
            Click("Skill_107");
            Assert.Equal("???", Text("SkillInfo_Desc"));
            Assert.Equal("Requires level 8", Text("SkillInfo_RequiresParent"));

            // Heroic Spark has no parent requirement, so it can be bought.
            Click("Skill_104");
            Assert.Equal("", Text("SkillInfo_RequiresParent"));
            Assert.True(IsShown("SkillInfo_Buy"));
        }

        [Fact]
        public void ResetRefundsTheSpentPointsForGold()
        {
            Click("IOARTab_Skills");
            // The 3 spent points at 100 gold each make the 300 gold price.
            Click("ResetSkillPoints");
            Assert.Equal("Get back 3 skill points.", Text("PopupConfirmation/Body"));
            Assert.Equal("300 gold", Text("YesLabel"));
            Click("YesButton");
            // Six points are the 3 unspent plus 3 refunded: Resolve 2 to 1, Quick Hands 1 to 0 and
            // Tinkerer 1 to 0. The root keeps level 1. Gold goes 500 to 200.
            WaitUntil(() => PlayerManager.CurrentClassInst.skillPoints == 6, "the reset reply");

            Assert.Equal(200, PlayerManager.Gold);
            Assert.Equal(200, server.Record.gold);
            Assert.Equal("6", Text("SkillPoints"));
            Assert.Equal("1/5", Text("Skill_101/Level"));
            Assert.Equal("0/3", Text("Skill_102/Level"));
            Assert.True(IsShown("Skill_104/Lock"));
            Assert.Equal("icon_reset_skill_disabled", Sprite("ResetSkillPoints"));
            CharacterClassInst cls = PlayerManager.CurrentClassInst;
            CharacterClassInst record = server.Record.GetClass(CharacterClass.Adventurer);
            // The client and the server must list the same skill ids in the same order after the
            // reset.
            Assert.Equal(record.skills.Select(s => s.skillDefId), cls.skills.Select(s => s.skillDefId));
            // The reset rebuilds the abilities to 11, 12 and 13, all marked new.
            Assert.Equal(new[] { 11, 12, 13 }, cls.abilities.Select(a => a.abilityDefId));
            Assert.True(cls.abilities.All(a => a.isNew));
            Assert.Equal(1, PlayerManager.playerAchievements.progress.Find(p => p.achievement == Achieve.Indecisive).progress);

            // Reopened for a class with spent points, the reset is enabled again.
            runner.Key(KeyCode.Escape);
            // Client and server both switch to Warrior, so the reopened screen shows that class
            // and its own spent points.
            PlayerManager.data.currentClass = server.Record.currentClass = CharacterClass.Warrior;
            Click("IOARTab_Skills");
            Assert.Equal("Warrior", Text("InnerScreenSkills/Main/TopBar/ClassesName"));
            Assert.Equal("icon_reset_skill", Sprite("ResetSkillPoints"));
        }

        [Fact]
        public void TooLittleGoldBuysTheMissingGoldWithGemsThenResets()
        {
            // With 250 gold against a 300 price, 50 is missing. A second confirmation offers to
            // buy it for 1 gem, then the gold purchase and the reset go out in that order. Gold
            // ends at 250 + 50 - 300 = 0, and gems drop by one to 29.
            PlayerManager.data.gold = server.Record.gold = 250;
            Click("IOARTab_Skills");
            Click("ResetSkillPoints");
            Click("YesButton");
            Assert.Equal("Buy the missing 50 gold for 1 gems?", Text("PopupConfirmation/Body"));
            Click("YesButton");
            WaitUntil(() => PlayerManager.CurrentClassInst.skillPoints == 6, "the reset reply");

            Assert.Equal(new[] { "PlayerService.PurchaseMissingGold -> success", "CharacterClassService.ResetSkillPoints -> success" }, requests.ToArray());
            Assert.Equal(0, PlayerManager.Gold);
            Assert.Equal(29, PlayerManager.Gems);
            Assert.Equal(0, server.Record.gold);
            Assert.Equal(29, server.Record.gems);
        }

        [Fact]
        public void InvalidSkillsAreResetForFreeOnOpening()
        {
            // A Warrior flagged with invalid skills is reset on opening, with no confirmation and
            // no gold cost (gold stays 500). Only the reset call is sent, and the flag is cleared
            // once it returns.
            PlayerManager.data.currentClass = server.Record.currentClass = CharacterClass.Warrior;
            PlayerManager.CurrentClassInst.invalidSkillsFlag = true;
            Click("IOARTab_Skills");
            WaitUntil(() => !PlayerManager.CurrentClassInst.invalidSkillsFlag, "the forced reset");

            Assert.Equal(new[] { "CharacterClassService.ResetSkillPoints -> success" }, requests.ToArray());
            Assert.Equal("1", Text("SkillPoints"));
            Assert.True(IsShown("Skill_202/Lock"));
            Assert.Equal(500, PlayerManager.Gold);
            Assert.Equal(500, server.Record.gold);
            // The reset also removes skill 202 from the server record.
            Assert.Null(server.Record.GetClass(CharacterClass.Warrior).GetSkillInstance((Skill)202));
        }

        [Fact]
        public void RefusedRepliesChangeNothingAndAllowAnotherTry()
        {
            Click("IOARTab_Skills");
            CharacterClassInst record = server.Record.GetClass(CharacterClass.Adventurer);
            // The server has 0 points while the client still shows 3, so the upgrade is refused.
            // Buy still returns because the refused reply is logged. The screen must keep 3 points
            // and 2/5.
            record.skillPoints = 0;
            Buy("Skill_101");
            Assert.Equal("CharacterClassService.UpgradeSkill -> refused", requests.Last());
            Assert.Equal("3", Text("SkillPoints"));
            Assert.Equal("2/5", Text("ProgressVal"));

            // With points restored, the same buy succeeds, moving Resolve from 2/5 to 3/5.
            record.skillPoints = 3;
            Buy("Skill_101");
            Assert.Equal("3/5", Text("ProgressVal"));

            // The server has 0 gold while the client shows 500, so the reset is refused.
            server.Record.gold = 0;
            Click("ResetSkillPoints");
            Click("YesButton");
            // Another try goes out only once the refusal has been handled.
            WaitUntil(() =>
            {
                // While the popup is up, the loop only waits. Once it is gone, the loop opens the
                // reset and confirms again. The fourth request is then the second refused reset,
                // after the refused buy, the good buy and the first refused reset.
                if (!IsShown("PopupConfirmation"))
                {
                    Click("ResetSkillPoints");
                    Click("YesButton");
                }
                return requests.Count == 4;
            }, "a second reset after the refusal");
            Assert.Equal("CharacterClassService.ResetSkillPoints -> refused", requests.Last());
            // The refusals leave the 2 points left after the good buy, the 500 gold and Resolve at
            // 3/5.
            Assert.Equal("2", Text("SkillPoints"));
            Assert.Equal(500, PlayerManager.Gold);
            Assert.Equal("3/5", Text("Skill_101/Level"));
        }
    }
}
