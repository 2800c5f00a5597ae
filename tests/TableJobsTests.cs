/*
 * Tests drive the example table inside a local Photon room holding the local player plus the
 * remote players Bob and Cat. They act through the launch interface, the UI buttons, the debug
 * menu entries and RPCs sent to the master client. Then they check the slot and state texts and
 * the console log that the table writes to. xUnit builds a new instance for each test, so each
 * test starts with a fresh scene, room and log. The console is redirected in the constructor and
 * put back in Dispose. The state-sync test serializes one scene and feeds the result into a second
 * scene.
 */
using Meldator.Core.RuntimeGlobals.RGXR;
using Meldator.GroupLaunchParty.Example;
using Photon.Pun;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Meldator.GroupLaunchParty.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, through the table as the example builds it. The table reports
    /// through the log, which these tests read from the console.
    /// </summary>
    public class TableJobsTests : IDisposable
    {
        /// <summary>
        /// The join hold is shortened to 0.05 s, and UpdateAfterTheHold sleeps three times that
        /// (0.05 × 3000 = 150 ms), so a hold that is still pressed has clearly run out by the next
        /// Update.
        /// </summary>
        private const float HOLD_SECONDS = 0.05f;
        /// <summary>
        /// Keeps the real console writer so Dispose can restore it after the test.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// Collects everything written to the console during one test; assertions search its text
        /// and some tests clear it to isolate later output.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private readonly Scene scene;
        /// <summary>
        /// Actor numbers of the three room players, passed as arguments to RPCs and join calls.
        /// </summary>
        private readonly int local;
        private readonly int bob;
        private readonly int cat;

        public TableJobsTests()
        {
            // The console is redirected before the room and the scene exist, so messages from room
            // setup and from Start also land in the log.
            Console.SetOut(log);
            PhotonNetwork.StartLocalRoom("Local");
            local = PhotonNetwork.LocalPlayer.ActorNumber;
            bob = PhotonNetwork.CurrentRoom.AddPlayer("Bob").ActorNumber;
            cat = PhotonNetwork.CurrentRoom.AddPlayer("Cat").ActorNumber;
            scene = new Scene();
            // Set on the data before Start is sent, so the hold timing the tests rely on is in
            // place from the first Update.
            scene.data.joinConfirmHoldTime = HOLD_SECONDS;
            // Messages stand in for the engine's lifecycle calls; Start wires the table to the
            // module, as the first test checks.
            scene.gameObject.SendMessage("Start");
        }

        public void Dispose()
        {
            // Without this, later output in the process would keep going to this test's
            // StringWriter.
            Console.SetOut(console);
        }

        private IGroupLaunch Launch => scene.table.Launch;

        private string Slots => scene.Slots();

        private void Update()
        {
            // No frame loop runs here, so timers, holds and countdowns only advance when a test
            // calls this.
            scene.gameObject.SendMessage("Update");
        }

        private void RemoteJoin(int actorNumber, int slotIndex)
        {
            // Simulates a request from another player: the actor number comes first, then the slot
            // index, and the request goes to the master client.
            scene.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, actorNumber, slotIndex);
        }

        private void PressDebugButton(string label)
        {
            // Single throws if no item or several items carry the label, so a renamed or
            // duplicated button fails the test.
            scene.debugMenu.items.Single(item => item.label == label).onPressed();
        }

        private void UpdateAfterTheHold()
        {
            Thread.Sleep((int)(HOLD_SECONDS * 3000));
            Update();
        }

        private object[] Serialize()
        {
            // A writing stream; each observed component appends its state, and the resulting array
            // is what a reading client would receive.
            PhotonStream stream = new PhotonStream(true);
            foreach (IPunObservable observed in scene.photonView.ObservedComponents)
            {
                observed.OnPhotonSerializeView(stream, default);
            }
            return stream.ToArray();
        }

        [Fact]
        public void Start_WiresTheModuleAndShowsTheFirstState()
        {
            Assert.NotNull(scene.data.onSelectLevelRPC);
            Assert.NotNull(scene.data.onStartGroupLaunchRPC);
            Assert.NotNull(scene.data.onCancelGroupLaunchRPC);
            Assert.NotNull(scene.data.onGroupLaunchJoinRequestRPC);
            Assert.NotNull(scene.data.onGroupLaunchRemovePlayerRPC);
            // The observed components write ten values in total for the initial state.
            Assert.Equal(10, Serialize().Length);
            Assert.Equal(8, scene.debugMenu.items.Count(item => item.onPressed != null));
            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);
            Assert.Equal("Private", scene.ui.publicGameText.text);
            scene.ui.OnPublicGameButton();
            Assert.Equal("Public", scene.ui.publicGameText.text);
        }

        [Fact]
        public void SelectLevel_LeadsThePartyInTheSlot()
        {
            // The second argument is the slot, so slot 2 puts the local leader third in the slot
            // text.
            Launch.TrySelectingGameLevel(4, 2);

            Assert.Equal("WaitingForMorePlayers (you lead)", scene.ui.stateText.text);
            Assert.Equal("empty | empty | Local (leader) | empty", Slots);
            Assert.Contains("State WaitingForGameLevelSelection -> WaitingForMorePlayers", log.ToString());
            Assert.Contains("Group launch host set", log.ToString());
        }

        [Fact]
        public void SetSelectedGameTitle_ShowsTheTitle()
        {
            Launch.SetSelectedGameTitle("Sky Arena");

            Assert.Equal("Sky Arena", scene.ui.titleText.text);
        }

        [Fact]
        public void Hold_SeatsThePlayerAfterTheHoldTime_NobodyWhenLetGoEarly()
        {
            // The fake leader takes the first slot, so the local player joins another leader's
            // party.
            PressDebugButton("Add Fake Player as Party Leader");
            Launch.StartJoining(1, local, RGXR_Device.LeftHand);
            // Letting go before the hold elapses must seat nobody, even after the wait and Update.
            Launch.StopJoining(1, local, RGXR_Device.LeftHand);
            UpdateAfterTheHold();
            Assert.Equal("WaitingForMorePlayers", scene.ui.stateText.text);

            // A new hold that is never released seats the local player once Update runs past the
            // hold time.
            Launch.StartJoining(1, local, RGXR_Device.RightHand);
            UpdateAfterTheHold();

            Assert.Equal("Fake Player 1 (leader) | Local | empty | empty", Slots);
            Assert.Equal("ReadyToLaunch", scene.ui.stateText.text);
        }

        [Fact]
        public void JoinButton_SeatsTheLocalPlayer_NotWhenBlockedByTheLeader()
        {
            PressDebugButton("Add Fake Player as Party Leader");
            scene.ui.OnJoinButton(2);
            Assert.Equal("Fake Player 1 (leader) | empty | Local | empty", Slots);

            scene.ui.OnRemoveButton(2);
            // Marks the local player as blocked by actor -2, which the test treats as the fake
            // leader, so the next join button press is refused.
            scene.table.BlockManager.SetLocalPlayerBlockedByPlayer(-2, true);
            scene.ui.OnJoinButton(2);
            Assert.Equal("Fake Player 1 (leader) | empty | empty | empty", Slots);
        }

        [Fact]
        public void RemoveAndKick_TakeMembersOut_KickedCannotRejoin_LeaderStays()
        {
            Launch.TrySelectingGameLevel(1, 0);
            RemoteJoin(bob, 1);
            RemoteJoin(cat, 2);

            // Removing slot 0 is a no-op because it holds the leader; slot 1 frees Bob and slot 2
            // kicks Cat.
            scene.ui.OnRemoveButton(0);
            scene.ui.OnRemoveButton(1);
            scene.ui.OnKickButton(2);
            Assert.Equal("Local (leader) | empty | empty | empty", Slots);
            Assert.Equal("WaitingForMorePlayers (you lead)", scene.ui.stateText.text);
            // The kicked message stays empty because the kick hit Cat, not the local player.
            Assert.Equal("", scene.ui.kickedText.text);

            // Bob was only removed, so he can rejoin; Cat was kicked, so her request is refused.
            RemoteJoin(bob, 1);
            RemoteJoin(cat, 2);
            Assert.Equal("Local (leader) | Bob | empty | empty", Slots);
        }

        [Fact]
        public void Kick_TheKickedLocalPlayerSeesTheMessage()
        {
            PressDebugButton("Add Fake Player as Party Leader");
            scene.ui.OnJoinButton(1);

            scene.ui.OnKickButton(1);

            Assert.Equal("You were kicked from the party", scene.ui.kickedText.text);
        }

        [Fact]
        public void TogglePublicGame_TheLaunchCarriesTheFlag()
        {
            Launch.TrySelectingGameLevel(1, 0);
            scene.ui.OnPublicGameButton();
            Assert.Equal("Public", scene.ui.publicGameText.text);

            // The public flag set before starting appears in the launch log line.
            scene.ui.OnStartButton();
            Assert.Contains("public game: True", log.ToString());
        }

        [Fact]
        public void StartGroupLaunch_ReportsTheSlotsGroupIdAndLevel()
        {
            Launch.TrySelectingGameLevel(7, 1);
            RemoteJoin(bob, 3);
            scene.ui.OnStartButton();
            // The first start logs a Guid group id; after this flag, the second start logs a
            // 36-digit numeric one.
            scene.data.forceGroupIdNumeric = true;
            scene.ui.OnStartButton();

            // Launch lines are kept in log order, so index 0 is the Guid launch and index 1 the
            // numeric one.
            string[] launches = log.ToString().Split('\n').Where(line => line.Contains("Launching")).ToArray();
            // Players are listed by slot with -1 for empty seats: slot 1 holds the local player
            // and slot 3 holds Bob.
            Assert.Matches($"Launching level 7, group [0-9a-f-]{{36}}, players -1, {local}, -1, {bob}, public game: False", launches[0]);
            // Takes the group token, drops its trailing comma, and checks that it parses as a
            // Guid.
            Assert.True(Guid.TryParse(launches[0].Split(' ')[5].TrimEnd(','), out _));
            Assert.Matches("group [0-9]{36},", launches[1]);
        }

        [Fact]
        public void Cancel_GoesBackToLevelSelectionAndClearsTheSlots()
        {
            Launch.TrySelectingGameLevel(1, 0);
            RemoteJoin(bob, 1);

            scene.ui.OnCancelButton();

            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);
            Assert.Equal("empty | empty | empty | empty", Slots);
            // After a cancel the table accepts a fresh selection, here in the last slot.
            Launch.TrySelectingGameLevel(2, 3);
            Assert.Equal("empty | empty | empty | Local (leader)", Slots);
        }

        [Fact]
        public void RecruitmentTimer_CountsDownAndCancelsAtZero()
        {
            Launch.TrySelectingGameLevel(1, 0);
            // The first Update shows the full 120 s; setting the recruitment time to zero then
            // ends recruitment and cancels.
            Update();
            Assert.Equal("120s left", scene.ui.timerText.text);

            scene.data.recruitmentTime = 0;
            Update();

            Assert.Equal("0s left", scene.ui.timerText.text);
            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);
        }

        [Fact]
        public void RemotePlayerLeaves_MemberIsTakenOut_LeaderCancels()
        {
            Launch.TrySelectingGameLevel(1, 0);
            RemoteJoin(bob, 1);
            // A remote member leaving the room frees their slot, while the party keeps its leader.
            PhotonNetwork.CurrentRoom.RemovePlayer(bob);
            Assert.Equal("Local (leader) | empty | empty | empty", Slots);
            Assert.Equal("WaitingForMorePlayers (you lead)", scene.ui.stateText.text);

            Launch.CancelGroupLaunch();
            // Starts a party led by Cat; her leaving the room then cancels the whole launch.
            scene.photonView.RPC("SelectLevelRPC", RpcTarget.MasterClient, 1, 0, cat);
            PhotonNetwork.CurrentRoom.RemovePlayer(cat);
            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);
        }

        [Fact]
        public void Blocking_RemovesAndRefusesBlockedPlayers_BlockedByChangeRefreshes()
        {
            Launch.TrySelectingGameLevel(1, 0);
            RemoteJoin(bob, 1);
            // Blocking a member takes them out at once and refuses their later requests.
            scene.table.BlockManager.SetPlayerBlockedByLocalPlayer(bob, true);
            Assert.Equal("Local (leader) | empty | empty | empty", Slots);
            RemoteJoin(bob, 1);
            Assert.Equal("Local (leader) | empty | empty | empty", Slots);

            // The stale text proves that the blocked-by change itself redraws the slots.
            scene.ui.slotTexts[0].text = "stale";
            scene.table.BlockManager.SetLocalPlayerBlockedByPlayer(cat, true);
            Assert.Equal("Local (leader)", scene.ui.slotTexts[0].text);
        }

        [Fact]
        public void StateSync_TheReaderGetsTheStateAndTellsItsListenerAndUI()
        {
            Launch.TrySelectingGameLevel(6, 0);
            RemoteJoin(bob, 1);
            RemoteJoin(cat, 2);
            scene.ui.OnKickButton(2);
            scene.ui.OnPublicGameButton();
            // Written state: level 6, the local leader in slot 0, Bob in slot 1, Cat kicked,
            // public game on.
            object[] written = Serialize();

            // The reader is a second, separate scene that has the same room but never had its own
            // selection.
            Scene reader = new Scene();
            reader.gameObject.SendMessage("Start");
            // Clearing the log means the state and host messages below can only come from the
            // reader.
            log.GetStringBuilder().Clear();
            reader.observableProxy.OnPhotonSerializeView(new PhotonStream(false, written), default);
            reader.gameObject.SendMessage("Update");

            Assert.Equal("ReadyToLaunch (you lead)", reader.ui.stateText.text);
            Assert.Equal("Local (leader) | Bob | empty | empty", reader.Slots());
            Assert.Equal("Public", reader.ui.publicGameText.text);
            Assert.Equal("120s left", reader.ui.timerText.text);
            Assert.Contains("State WaitingForGameLevelSelection -> ReadyToLaunch", log.ToString());
            Assert.Contains("Group launch host set", log.ToString());
            // Cat's request is refused by the reader too, so the kicked list travels with the
            // synced state.
            reader.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, cat, 2);
            Assert.Equal("empty", reader.ui.slotTexts[2].text);
            reader.ui.OnStartButton();
            Assert.Contains("Launching level 6", log.ToString());
        }

        [Fact]
        public void ControllerChange_CancelsWhenThisClientControlsAPartyItDoesNotLead()
        {
            // Bob leads here, so this client sees the party without leading it.
            scene.photonView.RPC("SelectLevelRPC", RpcTarget.MasterClient, 1, 0, bob);
            Assert.Equal("WaitingForMorePlayers", scene.ui.stateText.text);
            Assert.Equal("Bob (leader) | empty | empty | empty", Slots);

            // Taking control of a party this client does not lead makes the table cancel and clear
            // the slots.
            scene.photonView.TransferOwnership(local);

            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);
            Assert.Equal("empty | empty | empty | empty", Slots);
        }

        [Fact]
        public void DebugMenu_EachButtonDoesWhatItsCodeSays()
        {
            PressDebugButton("Select Level 0");
            PressDebugButton("Add Fake Player to Party");
            Assert.Equal("Local (leader) | Fake Player 1 | empty | empty", Slots);
            PressDebugButton("Kick Player");
            Assert.Equal("Local (leader) | empty | empty | empty", Slots);
            PressDebugButton("Test Group Launch");
            Assert.Contains($"Launching level 0, group ", log.ToString());
            PressDebugButton("Cancel");
            Assert.Equal("WaitingForGameLevelSelection", scene.ui.stateText.text);

            PressDebugButton("Add Fake Player as Party Leader");
            PressDebugButton("Test Group Launch Join Request");
            // Fake player numbering continues from the earlier fake player, and the join request
            // puts the local player in slot 2.
            Assert.Equal("Fake Player 2 (leader) | empty | Local | empty", Slots);
            scene.ui.OnRemoveButton(2);
            // The join process needs the hold to elapse and an Update before it seats the local
            // player in slot 1.
            PressDebugButton("Start join process");
            UpdateAfterTheHold();
            Assert.Equal("Fake Player 2 (leader) | Local | empty | empty", Slots);
        }

        [Fact]
        public void End_UnhooksTheModuleAndClearsTheData()
        {
            Launch.TrySelectingGameLevel(1, 0);
            RemoteJoin(bob, 1);

            // After OnDestroy the callbacks are cleared, nothing is observed, the proxy writes
            // nothing, and room or block changes no longer touch the slot text.
            scene.gameObject.SendMessage("OnDestroy");

            Assert.Null(scene.data.onSelectLevelRPC);
            Assert.Null(scene.data.onGroupLaunchJoinRequestRPC);
            Assert.Empty(scene.photonView.ObservedComponents);
            PhotonStream stream = new PhotonStream(true);
            scene.observableProxy.OnPhotonSerializeView(stream, default);
            Assert.Empty(stream.ToArray());
            PhotonNetwork.CurrentRoom.RemovePlayer(bob);
            scene.table.BlockManager.SetLocalPlayerBlockedByPlayer(cat, true);
            Assert.Equal("Local (leader) | Bob | empty | empty", Slots);
        }
    }
}
