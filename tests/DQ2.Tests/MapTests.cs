/*
 * Checks the map node with id 10 on the current map. The tests cover when its components turn
 * active after the game starts, how delays and active time advance under Tick, what Reset
 * restores, how the map section is cached and when it reloads, the link and player control
 * lookups, and the list walker that strips components and clones them. Every test reaches the node
 * through Node10 and judges activity with Active. Time advances either through Wait on the running
 * game or through direct Tick calls.
 */
using PRIDALIN.DQ2;
using Xunit;

namespace DQ2.Tests
{
    public class MapTests : GameTest
    {
        /// <summary>
        /// Reads through Map.CurrentMap on every access, so it returns whatever node 10 the current
        /// map holds at that moment, not a cached instance.
        /// </summary>
        private static MapNode Node10
        {
            get { return Map.CurrentMap.GetMapNode(10); }
        }

        /// <summary>
        /// Counts a component as active only when its state equals State.Active; every other state
        /// counts as inactive.
        /// </summary>
        private static bool Active(NodeComponent cmp)
        {
            return cmp.state == NodeComponent.State.Active;
        }

        [Fact]
        public void StartingTheGameAtANodeActivatesItsComponentsAfterTheirDelaysAndConditions()
        {
            MapNode node = Node10;
            Click("TownNode_StartGameAtNode/Image");
            WaitUntil(() => Game.state == GameState.Playing, "the game to start");
            Assert.Equal("The Wilds", Text("ScreenHud/Title"));
            Assert.Equal("EmberWoods", node.breakables[0].visualMapSection.name);
            // The waits add up: controls at 0.1 s; breakable off at 0.4 s and on at 0.6 s; spawner
            // off at 0.6 s and on at 1.1 s; pickup off at 1.1 s and on at 2.1 s; obstacle still
            // off at 2.1 s. Each component's delay falls between its two checks.
            Wait(0.1f);
            Assert.True(Active(node.playerControls[0]) && Active(node.playerControls[1]));
            Wait(0.3f);
            Assert.False(Active(node.breakables[0]));
            Wait(0.2f);
            Assert.True(Active(node.breakables[0]));
            // A positive activeTime shows the breakable's clock started once it turned active.
            Assert.True(node.breakables[0].activeTime > 0f);
            Assert.False(Active(node.spawners[0]));
            Wait(0.5f);
            Assert.True(Active(node.spawners[0]));
            Assert.False(Active(node.pickups[0]));
            Wait(1f);
            Assert.True(Active(node.pickups[0]));
            Assert.False(Active(node.obstacles[0]));

            // Outside Playing, neither the breakable's active time nor the obstacle's remaining
            // delay may change over the next 0.5 s of running.
            Game.state = GameState.TownView;
            float activeTime = node.breakables[0].activeTime;
            float obstacleDelay = node.obstacles[0].curActivationDelay;
            Wait(0.5f);
            Assert.Equal(activeTime, node.breakables[0].activeTime);
            Assert.Equal(obstacleDelay, node.obstacles[0].curActivationDelay);
        }

        [Fact]
        public void ActiveComponentsTickOnlyWhilePlayingAndResetStartsThemAfresh()
        {
            MapNode node = Node10;
            // The game is not Playing yet, so Tick(3) runs the pickup's delay out and activates
            // it, but activeTime stays 0. Only the later Tick(0.5) in Playing adds 0.5.
            node.Reset(node.GetMapSection());
            node.Tick(3f);
            Assert.True(Active(node.pickups[0]) && node.pickups[0].spawnedIntoWorldAtSomePoint);
            Assert.Equal(0f, node.pickups[0].activeTime);
            Game.state = GameState.Playing;
            node.Tick(0.5f);
            Assert.Equal(0.5f, node.pickups[0].activeTime);

            // Marking the condition met before Reset checks that Reset clears it to false again.
            // Reset must also deactivate the pickup, clear spawnedIntoWorldAtSomePoint and restore
            // its 2 s delay.
            node.conditionalNodes[0].conditions[0].met = true;
            node.Reset(node.GetMapSection());
            Assert.False(Active(node.pickups[0]) || node.pickups[0].spawnedIntoWorldAtSomePoint);
            Assert.Equal(2f, node.pickups[0].curActivationDelay);
            Assert.Equal(0f, node.pickups[0].activeTime);
            Assert.False(node.conditionalNodes[0].conditions[0].met);
            // With key item 3 removed, the pickup stays inactive after Tick(3) even though its 2 s
            // delay has run out, while the breakable still activates.
            PlayerManager.keyItems.keyItemDic.Remove(3);
            node.Tick(3f);
            Assert.False(Active(node.pickups[0]));
            Assert.True(Active(node.breakables[0]));
        }

        [Fact]
        public void TheMapSectionLoadsOnceAndAgainAfterSetDirty()
        {
            MapNode node = Node10;
            MapSection section = node.GetMapSection();
            // Changing mapSectionPath alone still returns the cached section. Only after SetDirty
            // does the next GetMapSection load from the new path.
            node.mapSectionPath = "MapSections/Saltmarsh";
            Assert.Same(section, node.GetMapSection());
            node.SetDirty();
            Assert.Equal("Saltmarsh", node.GetMapSection().name);
        }

        [Fact]
        public void LookupsFindTheLinkThePlayerControlAndTheNames()
        {
            MapNode node = Node10;
            Assert.Equal(11, node.GetLinkFromPath(MapPathType.Main).targetNodeId);
            Assert.Equal(12, node.GetLinkFromPath(MapPathType.Left).targetNodeId);
            // A path type with no link yields null rather than throwing.
            Assert.Null(node.GetLinkFromPath(MapPathType.Right));
            Assert.Same(node.playerControls[0], node.GetPlayerControlOfType(PlayerControlNC.PlayerControlType.Attack));
            Assert.Same(node.playerControls[1], node.GetPlayerControlOfType(PlayerControlNC.PlayerControlType.Jump));
            // A control type that no player control has yields null.
            Assert.Null(node.GetPlayerControlOfType(PlayerControlNC.PlayerControlType.Interact));
            Assert.Equal("Emberhold", Map.CurrentMap.GetMapNode(1).OutpostName);
            Assert.Equal("Node [10]", node.ToString());
        }

        [Fact]
        public void RunFuncOnListsVisitsEveryComponentRemovesMatchesAndClonesIntoTheCopy()
        {
            MapNode node = Node10;
            MapNode copy = new MapNode();
            PlayerControlNC jump = node.playerControls[1];
            int visited = 0;
            // The first delegate runs once per component across all lists: two controls, one
            // breakable, one spawner, one pickup and one obstacle make 6. The second delegate
            // removes player controls and obstacles from the node, and passing copy makes clones
            // go into it.
            node.RunFuncOnLists<NodeComponent>(cmp => visited++, cmp => cmp is PlayerControlNC || cmp is ObstacleNC, copy);
            Assert.Equal(6, visited);
            Assert.Empty(node.playerControls);
            Assert.Empty(node.obstacles);
            // The copy still receives both player controls although they were removed from the
            // node, so cloning covers removed components too.
            Assert.Equal(2, copy.playerControls.Count);
            Assert.Single(copy.spawners);
            // These NotSame checks show a deep clone: the component, its activation conditions and
            // its controlTypes are all new objects in the copy.
            Assert.NotSame(node.spawners[0], copy.spawners[0]);
            Assert.NotSame(node.spawners[0].activationConditions[0], copy.spawners[0].activationConditions[0]);
            Assert.NotSame(jump.controlTypes, copy.GetPlayerControlOfType(PlayerControlNC.PlayerControlType.Jump).controlTypes);
        }
    }
}
