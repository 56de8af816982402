using System;
using System.IO;
using System.Threading;
using PRIDALIN.DQ2;
using Xunit;

namespace DQ2.Tests
{
    /// <summary>
    /// The chest panel and the chest slots of the Items tab. Starting chests: 1 Wooden (30 s, open
    /// now 10 gems), 2 Silver (60 s, 40 gems), both locked; 3 Gold, unlocked; 30 gems, 500 gold.
    /// </summary>
    public class ChestTests : GameTest
    {
        private readonly ManualResetEventSlim _replies = new ManualResetEventSlim(true);

        public ChestTests()
        {
            // The server logs each request just before it replies: holding that keeps it pending.
            server.Log = line => { requests.Enqueue(line); _replies.Wait(); };
        }

        private static long Now { get { return ServerManager.GetServerUnixTime(); } }

        private static ChestInst Chest(int id)
        {
            return PlayerManager.data.chests.Find(c => c.id == id);
        }

        /// <summary>
        /// Sets when the chest unlocks (0: locked) on the client and on the server's record.
        /// </summary>
        private void SetOpenedAfter(int id, long unixTime)
        {
            Chest(id).openedAfterUnixTime = unixTime;
            server.Record.chests.Find(c => c.id == id).openedAfterUnixTime = unixTime;
        }

        private string Requests()
        {
            return string.Join(";", requests.ToArray());
        }

        /// <summary>
        /// Runs frames until the chest's reply is handled; returns what was logged meanwhile (the metrics).
        /// </summary>
        private string Reply(int id)
        {
            StringWriter log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            try
            {
                WaitUntil(() => Chest(id) == null || !Chest(id).hasPendingRequest, "the reply for chest " + id);
                Wait(runner.FrameTime);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return log.ToString();
        }

        [Fact]
        public void UnlockShowsTheSpinnerThenTheCountdownAndTheSpeedUpCost()
        {
            Click("IOARTab_Items");
            Click("Slot_0");
            Assert.Equal("Wooden Chest", Text("CmpChestPanel/Name"));
            Assert.Equal("Found in Ember Woods", Text("CmpChestPanel/FoundIn"));
            Assert.Equal("30s", Text("UnlockButtonLabel"));
            Click("UnlockButton");
            Assert.True(IsShown("Spinner"));
            Assert.False(IsShown("UnlockButton"));
            Assert.Contains("[Analytics] ChestStarted {ChestId=41}", Reply(1));
            Assert.Equal(ChestState.Unlocking, Chest(1).CurrentState);
            Assert.Equal(server.Record.chests[0].openedAfterUnixTime, Chest(1).openedAfterUnixTime);
            Assert.Matches("^Ready in 00:00:(29|30)$", Text("TimeRemaining"));
            Assert.Equal("10", Text("SpeedUpUnlockingButtonLabel"));
            Assert.False(IsShown("Spinner"));
        }

        [Fact]
        public void LockedChestOffersOpenNowOnlyWhileAnotherUnlocks()
        {
            SetOpenedAfter(1, Now + 29);
            Click("IOARTab_Items");
            Click("Slot_1");
            Assert.Equal("40", Text("OpenImmediatelyButtonLabel"));
            Assert.False(IsShown("UnlockButton"));
            // An unlocked chest is not unlocking: the unlock is offered again.
            SetOpenedAfter(1, Now - 1);
            Click("Slot_1");
            Assert.Equal("1m", Text("UnlockButtonLabel"));
            Assert.False(IsShown("OpenImmediatelyButton"));
        }

        [Fact]
        public void UnlockingChestCountsDownAndTurnsUnlockedByItself()
        {
            Chest(1).openedAfterUnixTime = Now + 29;
            Click("IOARTab_Items");
            Assert.Matches("^Ready in 00:00:(28|29)$", Text("TimeRemaining"));
            Assert.Equal("10", Text("SpeedUpUnlockingButtonLabel"));
            Chest(1).openedAfterUnixTime = Now + 5;
            Wait(0.1f);
            Assert.Matches("^Ready in 00:00:0(4|5)$", Text("TimeRemaining"));
            Assert.Equal("2", Text("SpeedUpUnlockingButtonLabel"));
            Chest(1).openedAfterUnixTime = Now;
            Wait(0.1f);
            Assert.True(IsShown("OpenButton"));
            Assert.False(IsShown("UnlockingStateContainer"));
            Assert.Equal("Ready", Text("Slot_0/Timer"));
        }

        [Fact]
        public void SpeedUpIsChargedByTheServerAndTooFewGemsShowTheGemsPopup()
        {
            SetOpenedAfter(1, Now + 29);
            Click("IOARTab_Items");
            Click("SpeedUpUnlockingButton");
            Assert.True(IsShown("Spinner"));
            Assert.Contains("[Analytics] GemsChestFinish", Reply(1));
            Assert.Equal(20, server.Record.gems);
            Assert.Equal(20, PlayerManager.Gems);
            Assert.Equal("20", Text("Currency/Gems"));
            Assert.Equal(ChestState.Unlocked, Chest(1).CurrentState);
            Assert.True(IsShown("OpenButton"));
            // Silver with all its 60 s left costs 40 gems: no request, the popup.
            SetOpenedAfter(2, Now + 60);
            Click("Slot_1");
            Assert.Equal("40", Text("SpeedUpUnlockingButtonLabel"));
            Click("SpeedUpUnlockingButton");
            Assert.Equal("Not enough gems", Text("PopupConfirmation/Title"));
            Wait(0.5f);
            Assert.Equal("ChestService.SpeedUpUnlocking -> success", Requests());
            Assert.Equal(ChestState.Unlocking, Chest(2).CurrentState);
            Assert.Equal(20, PlayerManager.Gems);
        }

        [Fact]
        public void UnlockedChestOpensFromItsButtonOrItsSlotAndGivesItsRewards()
        {
            SetOpenedAfter(1, Now - 1);
            int gear = PlayerManager.data.gear.Count;
            Click("IOARTab_Items");
            Click("OpenButton");
            Assert.True(IsShown("Spinner"));
            Reply(1);
            Assert.True(IsShown("Anim_TrashPoof"));
            Wait(0.7f);
            Assert.Null(Chest(1));
            Assert.Null(server.Record.chests.Find(c => c.id == 1));
            Assert.Equal("icon_chest_silver", Sprite("Slot_0/Icon"));
            Assert.Equal(550, PlayerManager.Gold);
            Assert.Equal(550, server.Record.gold);
            Assert.Equal(gear + 1, PlayerManager.data.gear.Count);
            Assert.Equal("Rewards", Text("PopupConfirmation/Title"));
            Assert.Equal("50 gold\nIron Sword", Text("PopupConfirmation/Body"));
            Click("OkButton");
            // A real click on an unlocked chest's slot opens it, also when an empty slot is
            // selected before the reply comes.
            _replies.Reset();
            Click("Slot_1");
            Click("Slot_12");
            _replies.Set();
            Reply(3);
            Wait(0.7f);
            Assert.Null(Chest(3));
            Assert.DoesNotContain("icon_chest_gold", Show("IOARPagesGrid"));
            Assert.Equal("300 gold\n10 gems\nRuby Ring\nMana Potion", Text("PopupConfirmation/Body"));
            Assert.Equal(40, PlayerManager.Gems);
            Assert.Equal(850, server.Record.gold);
            // The Mana Potion joins the owned stack of two, on the client and the server.
            Assert.Single(PlayerManager.data.items, i => i.defId == 33 && i.count == 3 && i.isNew);
            Assert.Single(server.Record.items, i => i.defId == 33 && i.count == 3);
        }

        [Fact]
        public void OpenNowChargesGemsAndOpensAndTooFewGemsShowTheGemsPopup()
        {
            SetOpenedAfter(1, Now + 29);
            Click("IOARTab_Items");
            Click("Slot_1");
            Click("OpenImmediatelyButton");
            Assert.Equal("Not enough gems", Text("PopupConfirmation/Title"));
            Click("OkButton");
            Assert.Equal(string.Empty, Requests());
            // Silver unlocking instead: the wooden chest opens now for 10 gems.
            SetOpenedAfter(1, 0);
            SetOpenedAfter(2, Now + 59);
            Click("Slot_0");
            Assert.Equal("10", Text("OpenImmediatelyButtonLabel"));
            Click("OpenImmediatelyButton");
            Reply(1);
            Wait(0.7f);
            Assert.Equal("ChestService.OpenChest -> success", Requests());
            Assert.Null(Chest(1));
            Assert.Equal(20, PlayerManager.Gems);
            Assert.Equal(20, server.Record.gems);
            Assert.Equal("50 gold\nIron Sword", Text("PopupConfirmation/Body"));
        }

        [Fact]
        public void PendingRequestShowsOnlyTheSpinnerAndIsNotSentTwice()
        {
            _replies.Reset();
            Click("IOARTab_Items");
            Click("UnlockButton");
            Click("Slot_1");
            Assert.True(IsShown("UnlockButton"));
            Click("Slot_0");
            Assert.True(IsShown("Spinner"));
            Assert.False(IsShown("UnlockButton"));
            Assert.False(IsShown("LockedStateContainer"));
            // The unlocked gold chest opens once however often its slot is clicked while it waits.
            Click("Slot_2");
            Click("Slot_2");
            Assert.True(IsShown("Spinner"));
            _replies.Set();
            Reply(1);
            Reply(3);
            Wait(0.7f);
            Thread.Sleep(200);
            Assert.Equal(2, requests.Count);
            Assert.Null(Chest(3));
            Assert.Equal(ChestState.Unlocking, Chest(1).CurrentState);
        }

        [Fact]
        public void RefusedRepliesChangeNothing()
        {
            // The server has the wooden chest unlocking already and no gems.
            server.Record.chests[0].openedAfterUnixTime = Now + 29;
            server.Record.gems = 0;
            Click("IOARTab_Items");
            _replies.Reset();
            Click("UnlockButton");
            // The panel shows the silver chest when the refusal comes, and shows it again after.
            Click("Slot_1");
            _replies.Set();
            Assert.DoesNotContain("ChestStarted", Reply(1));
            Assert.Equal(ChestState.Locked, Chest(1).CurrentState);
            Assert.False(IsShown("Spinner"));
            Assert.False(IsShown("UnlockingStateContainer"));
            Assert.Equal("1m", Text("UnlockButtonLabel"));
            // Open now, which the client believes it can pay.
            Chest(2).openedAfterUnixTime = Now + 59;
            Click("Slot_0");
            Click("OpenImmediatelyButton");
            Reply(1);
            Wait(0.7f);
            // Open, for a chest the server still has locked.
            Chest(2).openedAfterUnixTime = Now - 1;
            server.Record.gems = 40;
            Click("Slot_1");
            Reply(2);
            Wait(0.7f);
            Assert.Equal("ChestService.UnlockChest -> refused;ChestService.OpenChest -> refused;ChestService.OpenChest -> refused", Requests());
            Assert.NotNull(Chest(1));
            Assert.NotNull(Chest(2));
            Assert.Equal(40, server.Record.gems);
            Assert.True(IsShown("OpenButton"));
            Assert.Equal(30, PlayerManager.Gems);
            Assert.Equal(500, PlayerManager.Gold);
            Assert.False(IsShown("PopupConfirmation"));
        }
    }
}
