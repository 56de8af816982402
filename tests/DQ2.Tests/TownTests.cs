/*
 * Checks the town view's nodes: where each sits, its idle animation, its New mark, and what
 * clicking it does. Some nodes open their place directly, some play a transition first, and locked
 * ones only explain why. Node and Npc fetch the node component and the NPC state the checks read,
 * and Opened reads a sub-screen's request value. CheckForNewNotification is called directly to
 * test each source of the New mark in turn.
 */
using PRIDALIN.DQ2;
using UnityEngine;
using Xunit;

namespace DQ2.Tests
{
    public class TownTests : GameTest
    {
        /// <summary>
        /// Finds the node by the name "TownNode_" plus its type, without the index used elsewhere
        /// to choose among several GotoNode entries.
        /// </summary>
        private CmpDashTownNode Node(string type)
        {
            return runner.Find("TownNode_" + type).GetComponent<CmpDashTownNode>();
        }

        private NPCState Npc(Character character)
        {
            // List.Find yields null when no NPC has that character, so reading a property from the
            // result would then throw.
            return PlayerManager.npcStateData.npcs.Find(n => n.character == character);
        }

        [Fact]
        public void TownShowsEachNodeAtItsPositionWithItsIdleClipAndNewMarks()
        {
            Assert.Equal(new Vector3(70, -40, 0), runner.Find("TownNode_Merchant").transform.localPosition);
            Assert.Equal("town_debugstore_0", Sprite("TownNode_DebugStore/Image"));
            Assert.Equal("town_cellar_0", runner.Find("TownNode_GotoNode/Image", 2).GetComponent<UISprite>().spriteName);
            Assert.True(IsShown("TownNode_Merchant/NewNotification"));
            Assert.True(IsShown("TownNode_Alchemy/NewNotification"));
            Assert.False(IsShown("TownNode_DebugStore/NewNotification"));
            Assert.False(IsShown("TownNode_Blacksmith/NewNotification"));
            Assert.False(IsShown("TownNode_StartGameAtNode/NewNotification"));
            // After 0.25 s the debug store's idle clip has moved from frame 0 to frame 1.
            Wait(0.25f);
            Assert.Equal("town_debugstore_1", Sprite("TownNode_DebugStore/Image"));
        }

        [Fact]
        public void NewMarkComesFromAFreeBlessingUseANewResidentInTownOrAnActiveQuestNotifier()
        {
            CmpDashTownNode alchemy = Node("Alchemy");
            // With the Alchemist visited, the free blessing use is the only source of the mark. A
            // use stamped with the current server time removes the mark and hides the shown one.
            // Moving that use back by 3600 s brings the mark back.
            Npc(Character.Alchemist).visited = true;
            Assert.True(alchemy.CheckForNewNotification());
            BlessingInst used = new BlessingInst { blessingDefId = 1, lastFreeUseUnixTime = ServerManager.GetServerUnixTime() };
            PlayerManager.data.blessings.Add(used);
            Assert.False(alchemy.CheckForNewNotification());
            Assert.False(IsShown("TownNode_Alchemy/NewNotification"));
            used.lastFreeUseUnixTime -= 3600;
            Assert.True(alchemy.CheckForNewNotification());

            CmpDashTownNode gate = Node("StartGameAtNode");
            // An unvisited Guide gives the gate a mark, but not while the Guide is Away.
            Npc(Character.Guide).visited = false;
            Assert.True(gate.CheckForNewNotification());
            Npc(Character.Guide).state = NPCStateType.Away;
            Assert.False(gate.CheckForNewNotification());

            // With no active quests the Merchant has no mark, and once quest 2 is active the
            // Blacksmith gets one.
            PlayerManager.data.activeQuestDefIds.Clear();
            Assert.False(Node("Merchant").CheckForNewNotification());
            PlayerManager.data.activeQuestDefIds.Add(2);
            Assert.True(Node("Blacksmith").CheckForNewNotification());
        }

        [Fact]
        public void ClickingANodeOpensItsPlaceDirectlyOrAfterATransition()
        {
            // The debug store and the Merchant open their sub-screens at once, with no transition.
            Click("TownNode_DebugStore/Image");
            Assert.Equal("Debug shop", Text("SubScreenDebugShop/Title"));
            Click("CloseButton");
            Click("TownNode_Merchant/Image");
            Assert.Equal(1, Opened("SubScreenMerchant"));
            Click("CloseButton");

            // Alchemy marks its NPC visited and plays a transition first. The sub-screen appears
            // after 0.2 s, and the transition is gone by 0.45 s.
            Click("TownNode_Alchemy/Image");
            Assert.True(Npc(Character.Alchemist).visited);
            Assert.False(IsShown("SubScreenAlchemy"));
            Assert.True(IsShown("CmpTransition"));
            Wait(0.2f);
            Assert.Equal("Alchemy", Text("SubScreenAlchemy/Title"));
            Wait(0.25f);
            Assert.False(IsShown("CmpTransition"));
            Click("CloseButton");

            Click("TownNode_Blacksmith/Image");
            Wait(0.45f);
            Assert.Equal("Blacksmith", Text("SubScreenBlacksmith/Title"));
            Assert.Equal(1, Opened("SubScreenBlacksmith"));
            Click("CloseButton");

            // The first GotoNode travels to node 2, retitling the town Saltmarsh while the second
            // audio source keeps the DashTown clip.
            Click("TownNode_GotoNode/Image");
            Wait(0.45f);
            Assert.Equal("Saltmarsh", Text("ScreenTownView/Title"));
            Assert.Equal(2, Game.currentNodeId);
            Assert.Equal("DashTown", runner.Find("Audio").GetComponentsInChildren<AudioSource>()[1].clip.name);

            // Starting at node 10 enters Playing and hides both the town view and the transition.
            Click("TownNode_StartGameAtNode/Image");
            Wait(0.45f);
            Assert.Equal(GameState.Playing, Game.state);
            Assert.Equal(10, Game.currentNodeId);
            Assert.Equal("The Wilds", Text("ScreenHud/Title"));
            Assert.False(IsShown("ScreenTownView"));
            Assert.False(IsShown("CmpTransition"));
        }

        [Fact]
        public void ALockedNodeShowsWhyItIsClosedAndDoesNothingElse()
        {
            // The ferry's resident, the ferryman (5), is away.
            Click("TownNode_GotoNode/Image", 3);
            // Clicking a locked node doesn't mark its NPC visited. It shows the reason, and after
            // OK no transition starts and the town stays Emberhold.
            Assert.False(Npc((Character)5).visited);
            Assert.Equal("The ferryman is away.", Text("PopupConfirmation/Body"));
            Click("OkButton");
            Wait(0.5f);
            Assert.False(IsShown("CmpTransition"));
            Assert.Equal("Emberhold", Text("ScreenTownView/Title"));

            // The cellar node is closed until key item 1 is held. Then the same click travels to
            // node 3 with no popup.
            Click("TownNode_GotoNode/Image", 2);
            Assert.Equal("You need the Cellar Key.", Text("PopupConfirmation/Body"));
            Click("OkButton");

            PlayerManager.keyItems.keyItemDic.Add(1, 1);
            Click("TownNode_GotoNode/Image", 2);
            Wait(0.45f);
            Assert.False(IsShown("PopupConfirmation"));
            Assert.Equal(3, Game.currentNodeId);
            Assert.Equal("The Wilds", Text("ScreenTownView/Title"));
        }

        /// <summary>
        /// Casts the sub-screen's request field to int so the tests can compare it.
        /// </summary>
        private int Opened(string subScreen)
        {
            return (int)runner.Find(subScreen).GetComponent<CmpSubScreen>().request;
        }
    }
}
