/*
 * Runs a networked group launch: one player picks a game level, others join up to four party slots
 * within a recruitment window, and the host then sends the launch with a group id. Requests go as
 * Photon RPCs to the master client through GroupLaunchData, whose delegates Start points at the
 * private handlers here. The view owner applies changes, and other clients receive state, start
 * time, level id, public flag and party data through OnPhotonSerializeView. SetState and
 * OnNewState move the three states, update UI and listener, and cancel the party on return to
 * level selection.
 */
using Meldator;
using Meldator.Core;
using Meldator.Core.RuntimeGlobals;
using Meldator.Core.RuntimeGlobals.RGXR;
using Meldator.IO;
using Photon.Pun;
using Photon.Realtime;
using System.Text;
using UnityEngine;

namespace Meldator.GroupLaunchParty
{
    /// <summary>
    /// The view owner is the authority: most handlers check photonView.IsMine before changing
    /// state, and non-owners only mirror what the serializer sends.
    /// </summary>
    public class GroupLaunch : IGroupLaunch, IPunObservable, IGroupLaunchUIEvents, IGroupLaunchPartyListener, IOnPhotonViewControllerChange
    {
        /// <summary>
        /// The last two values both count as "level selected" for IsGameLevelSelected, so checks
        /// using it cover waiting and ready alike.
        /// </summary>
        public enum GroupLaunchState
        {
            WaitingForGameLevelSelection,
            WaitingForMorePlayers,
            ReadyToLaunch
        }

        /// <summary>
        /// Marks no selected level; it is also compared against slot lookups to mean an empty party
        /// slot.
        /// </summary>
        private const int EMPTY = -1;

        private GroupLaunchState state;
        /// <summary>
        /// Photon server time in milliseconds when the level was chosen; it is replicated so every
        /// client's countdown in Tick starts from the same instant.
        /// </summary>
        private int serverTimeStampAtStart;
        private int selectedGameLevelId = EMPTY;
        private bool publicGame;
        /// <summary>
        /// Reused by GenerateRandomNumberString, which clears it before each use.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder();

        private GroupLaunchData data;

        private GroupLaunchParty party;

        private PlayerManager playerManager;

        private IGroupLaunchUI groupLaunchUI;

        private BlockManager blockManager;

        private IGroupLaunchListener listener;

        public GroupLaunch(IGroupLaunchUI groupLaunchUI, GroupLaunchParty party, GroupLaunchData data,
            PlayerManager playerManager, BlockManager blockManager, IGroupLaunchListener listener)
        {
            this.data = data;
            this.party = party;
            this.listener = listener;
            this.playerManager = playerManager;
            this.blockManager = blockManager;
            this.groupLaunchUI = groupLaunchUI;
        }

        /// <summary>
        /// Wires every RPC delegate and event before setting the first state, so the initial
        /// OnNewState can already reach UI and party; returns itself for chaining.
        /// </summary>
        public IGroupLaunch Start()
        {
            data.onSelectLevelRPC = OnSelectGameLevelRPC;
            data.onStartGroupLaunchRPC = OnStartGroupLaunchRPC;
            data.onCancelGroupLaunchRPC = OnCancelGroupLaunchRPC;
            data.onGroupLaunchJoinRequestRPC = OnJoinRequestRPC;
            data.onGroupLaunchRemovePlayerRPC = OnGroupLaunchRemovePlayerRPC;

            blockManager.OnLocalPlayerBlockedByChanged += OnLocalPlayerBlockedByChanged;
            blockManager.OnPlayerBlockedByLocalPlayerUpdate += OnPlayerBlockedByLocalPlayerUpdate;
            playerManager.OnRemotePlayerLeftRoom += OnRemotePlayerLeftRoom;
            data.observableProxy.AddTarget(this);
            groupLaunchUI.SetListener(this);
            party.AddListener(this);
            data.photonView.AddCallbackTarget(this);

            // The field is set directly, so OnNewState sees old and new as equal: the UI refreshes
            // and the party is cancelled, but listener.OnNewState is not raised.
            state = GroupLaunchState.WaitingForGameLevelSelection;
            OnNewState(GroupLaunchState.WaitingForGameLevelSelection);

            groupLaunchUI.UpdatePublicGameOption(publicGame, party.IsPartyLeaderLocalPlayer);

            return this;
        }

        /// <summary>
        /// Removes the callback target, clears the data delegates so later RPCs do nothing, and
        /// detaches the manager events added in Start.
        /// </summary>
        public void End()
        {
            data.photonView.RemoveCallbackTarget(this);
            data.Clear();

            blockManager.OnLocalPlayerBlockedByChanged -= OnLocalPlayerBlockedByChanged;
            blockManager.OnPlayerBlockedByLocalPlayerUpdate -= OnPlayerBlockedByLocalPlayerUpdate;
            playerManager.OnRemotePlayerLeftRoom -= OnRemotePlayerLeftRoom;
        }

        /// <summary>
        /// Example: recruitmentTime 120 gives 120000 ms; 30000 ms after the start, remaining is
        /// 90000 and the UI shows 90.0; past the deadline the display clamps to 0.
        /// </summary>
        public void Tick()
        {
            if (state.IsGameLevelSelected())
            {
                int timer = PhotonNetwork.ServerTimestamp - serverTimeStampAtStart;
                int remainingTime = (data.recruitmentTime * 1000) - timer;
                float timerInSeconds = remainingTime / 1000.0f;
                if (timerInSeconds < 0)
                {
                    timerInSeconds = 0;
                }

                groupLaunchUI.UpdateTimer(timerInSeconds);

                // Only the owner cancels on expiry; other clients see the return to level
                // selection through serialization.
                if (data.photonView.IsMine && remainingTime <= 0)
                {
                    CancelSelectedLevel();
                }
            }

            // Runs party.Tick only while connected, and cancels once the party is gone or has no
            // players.
            if (state.IsGameLevelSelected() && PhotonNetwork.IsConnectedAndReady)
            {
                party.Tick();

                if (!party.DoesPartyExist || party.PlayersInPartyCount <= 0)
                {
                    CancelSelectedLevel();
                }
            }
        }

        public void SetSelectedGameTitle(string uiTitle)
        {
            groupLaunchUI.SetSelectedGameTitle(uiTitle);
        }

        /// <summary>
        /// Ignored unless idle; the local actor number travels with the request so the master knows
        /// who asked.
        /// </summary>
        public void TrySelectingGameLevel(int gameLevelId, int slotIndex)
        {
            if (state == GroupLaunchState.WaitingForGameLevelSelection)
            {
                data.photonView.RPC("SelectLevelRPC", RpcTarget.MasterClient, gameLevelId, slotIndex, PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }

        /// <summary>
        /// Runs on the master client, where the listener can veto the level; selection itself
        /// happens only if this client also owns the view.
        /// </summary>
        private void OnSelectGameLevelRPC(int gameLevelId, int slotIndex, int playerActorNumber)
        {
            if (listener.ConfirmSelectingLevel(gameLevelId))
            {
                if (data.photonView.IsMine)
                {
                    SelectGameLevel(gameLevelId, slotIndex, playerActorNumber);

                    listener.OnGroupLaunchHostSet();
                }

                // Each accepted selection starts private, and the UI is reset on the receiving
                // client whether or not it owns the view.
                publicGame = false;

                // Reset UI
                groupLaunchUI.ResetUI();

                groupLaunchUI.UpdatePublicGameOption(publicGame, party.IsPartyLeaderLocalPlayer);

                party.RefreshPartyState();
            }
        }

        /// <summary>
        /// The timestamp is taken after the state change, then ownership moves to the leader so the
        /// leader's client becomes the serializer and passes later IsMine checks.
        /// </summary>
        private void SelectGameLevel(int gameLevelId, int leaderSlotIndex, int leaderActorNumber)
        {
            party.StartParty(leaderActorNumber, leaderSlotIndex);

            selectedGameLevelId = gameLevelId;
            SetState(GroupLaunchState.WaitingForMorePlayers);

            serverTimeStampAtStart = PhotonNetwork.ServerTimestamp;

            if (data.photonView.OwnerActorNr != leaderActorNumber)
            {
                data.photonView.TransferOwnership(leaderActorNumber);
            }

            listener.OnSelectLevelCallback(gameLevelId, party.IsPartyLeaderLocalPlayer);
        }

        /// <summary>
        /// Clears the level before SetState; the party is cancelled here and again by OnNewState on
        /// entering level selection.
        /// </summary>
        private void CancelSelectedLevel()
        {
            selectedGameLevelId = EMPTY;

            party.CancelParty();

            SetState(GroupLaunchState.WaitingForGameLevelSelection);
        }

        public void StartJoining(int playerSlotIndex, int playerActorNumber, RGXR_Device device)
        {
            party.AddPlayerJoinIntent(playerSlotIndex, playerActorNumber, device);
        }

        public void StopJoining(int slotIndex, int playerActorNumber, RGXR_Device device)
        {
            party.RemovePlayerJoinIntent(slotIndex, playerActorNumber, device);
        }

        /// <summary>
        /// Only the first successful add moves waiting to ready; later adds leave ReadyToLaunch as
        /// it is.
        /// </summary>
        private void AddPlayerToParty(int playerActorNumber, int slotIndex)
        {
            if (party.TryAddPlayerToParty(playerActorNumber, slotIndex))
            {
                if (state == GroupLaunchState.WaitingForMorePlayers)
                {
                    SetState(GroupLaunchState.ReadyToLaunch);
                }
            }
        }

        /// <summary>
        /// The block check uses the owner's own block list; the listener callback fires whether the
        /// request was accepted or not.
        /// </summary>
        private void OnJoinRequestRPC(int playerActorNumber, int slotIndex)
        {
            bool localPlayerHasBlockedSender = blockManager.HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(playerActorNumber));

            if (state.IsGameLevelSelected() && data.photonView.IsMine && !localPlayerHasBlockedSender)
            {
                AddPlayerToParty(playerActorNumber, slotIndex);
            }

            listener.OnJoinRequestCallback(slotIndex);
        }

        /// <summary>
        /// Both forms give 36 characters: either 36 random digits or a GUID in its default
        /// hyphenated format. Actor numbers for all four slots are sent in slot order.
        /// </summary>
        public void StartGroupLaunch()
        {
            string groupId;

            if (data.forceGroupIdNumeric)
            {
                groupId = GenerateRandomNumberString(36);
            }
            else
            {
                groupId = System.Guid.NewGuid().ToString();
            }

            data.photonView.RPC("MeldatorStartGroupLaunchRPC", RpcTarget.MasterClient,
                                    party.GetPlayerActorNumberInPartySlot(0),
                                    party.GetPlayerActorNumberInPartySlot(1),
                                    party.GetPlayerActorNumberInPartySlot(2),
                                    party.GetPlayerActorNumberInPartySlot(3),
                                    groupId, selectedGameLevelId, publicGame);
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so each appended digit is 0 to 9;
        /// size 3 could give "507".
        /// </summary>
        private string GenerateRandomNumberString(int size)
        {
            stringBuilder.Clear();
            for (int i = 0; i < size; i++)
            {
                stringBuilder.Append(Random.Range(0, 10));
            }
            return stringBuilder.ToString();
        }

        public void CancelGroupLaunch()
        {
            data.photonView.RPC("MeldatorCancelGroupLaunchRPC", RpcTarget.MasterClient, selectedGameLevelId);
        }

        public void RemovePlayer(int slotIndex, bool includeInKickList)
        {
            data.photonView.RPC("MeldatorGroupLaunchRemovePlayerRPC", RpcTarget.MasterClient, slotIndex, includeInKickList);
        }

        public GroupLaunchState GetState()
        {
            return state;
        }

        private void OnStartGroupLaunchRPC(int player1, int player2, int player3, int player4, string groupId, int selectedLevelId, bool publicGame)
        {
            listener.OnStartGroupLaunchCallback(player1, player2, player3, player4, groupId, selectedLevelId, publicGame);
        }

        /// <summary>
        /// The level id is ignored; only the owner cancels, and others follow through
        /// serialization.
        /// </summary>
        private void OnCancelGroupLaunchRPC(int levelId)
        {
            if (data.photonView.IsMine)
            {
                CancelSelectedLevel();
            }
        }

        private void OnGroupLaunchAddPlayerRPC(int slotIndex, int actorNumber)
        {
            AddPlayerToParty(actorNumber, slotIndex);
        }

        /// <summary>
        /// Join intents are dropped even for the leader, but the leader is never removed; when only
        /// one player is left, the state falls back from ready to waiting.
        /// </summary>
        private void OnGroupLaunchRemovePlayerRPC(int slotIndex, bool includeInKickList)
        {
            if (state.IsGameLevelSelected())
            {
                int playerActorNumberToRemove = party.GetPlayerActorNumberInPartySlot(slotIndex);

                // Kick feedback depends only on the slot holding the local player, not on
                // ownership.
                if (playerActorNumberToRemove == playerManager.LocalPlayerActorNumber && includeInKickList)
                {
                    groupLaunchUI.ShowLocalPlayerKickedFeedback();
                }

                if (data.photonView.IsMine)
                {
                    // Returns before touching intents when the slot has no player.
                    if (playerActorNumberToRemove == EMPTY)
                    {
                        return;
                    }

                    party.RemovePlayerJoinIntents(playerActorNumberToRemove);

                    // Don't Remove Party Leader
                    if (!party.IsPlayerPartyLeader(playerActorNumberToRemove))
                    {
                        party.TryRemovePlayerFromParty(playerActorNumberToRemove);

                        if (includeInKickList)
                        {
                            party.AddPlayerToKickList(playerActorNumberToRemove);
                        }

                        if (state == GroupLaunchState.ReadyToLaunch && party.PlayersInPartyCount == 1)
                        {
                            SetState(GroupLaunchState.WaitingForMorePlayers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every client drops the leaver's join intents; only the owner cancels when the leader
        /// left, or frees the leaver's slot without adding a kick-list entry.
        /// </summary>
        private void OnRemotePlayerLeftRoom(int actorNumber)
        {
            party.RemovePlayerJoinIntents(actorNumber);

            if (data.photonView.IsMine && state.IsGameLevelSelected())
            {
                // Cancel Selected Game Level if player was party leader left the room
                if (party.IsPlayerPartyLeader(actorNumber))
                {
                    CancelSelectedLevel();
                }
                else
                {
                    int playerSlotIndexToRemove = party.GetPartySlotWithPlayerActorNumber(actorNumber);

                    // A negative slot means the leaver was not in the party.
                    if (playerSlotIndexToRemove >= 0)
                    {
                        OnGroupLaunchRemovePlayerRPC(playerSlotIndexToRemove, false);
                    }
                }
            }
        }

        private void OnLocalPlayerBlockedByChanged()
        {
            if (state.IsGameLevelSelected())
            {
                party.RefreshPartyState();
            }
        }

        /// <summary>
        /// Acts only on a new block, not an unblock, and only when this client leads the party.
        /// </summary>
        private void OnPlayerBlockedByLocalPlayerUpdate(int targetPlayerActorNumber, bool blocked)
        {
            // Only remove the target from the party if local player is the party leader, blocked target is in party and the local player has blocked the target
            if (state.IsGameLevelSelected() && party.IsPartyLeaderLocalPlayer && party.IsPlayerInParty(targetPlayerActorNumber) && blocked)
            {
                party.TryRemovePlayerFromParty(targetPlayerActorNumber);
            }
        }

        #region RGX/Photon
        /// <summary>
        /// Reads must match the write order exactly: state as int, start timestamp, level id,
        /// public flag, then the party's own data.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext((int)state);
                stream.SendNext(serverTimeStampAtStart);
                stream.SendNext(selectedGameLevelId);
                stream.SendNext(publicGame);
                party.WriteNetworkData(stream);
            }
            else
            {
                // Old values are kept so callbacks below fire only on real changes.
                GroupLaunchState oldState = state;
                int oldGameLevelId = selectedGameLevelId;
                bool oldPublicGame = publicGame;
                state = (GroupLaunchState)(int)stream.ReceiveNext();
                serverTimeStampAtStart = (int)stream.ReceiveNext();
                selectedGameLevelId = (int)stream.ReceiveNext();
                publicGame = (bool)stream.ReceiveNext();

                party.ReadNetworkData(stream, out bool partyChanged, out bool partyActive);

                if (oldGameLevelId != selectedGameLevelId)
                {
                    listener.OnSelectedLevelChangedFromNetwork(party.IsPartyLeaderLocalPlayer, selectedGameLevelId);
                }

                bool hasStateChanged = (oldState != state);
                if (hasStateChanged)
                {
                    OnNewState(oldState);
                }

                // When party or state changed, an active party re-announces the host and public
                // option before the party state refreshes.
                if (partyChanged || hasStateChanged)
                {
                    if (partyActive)
                    {
                        listener.OnGroupLaunchHostSet();
                        groupLaunchUI.UpdatePublicGameOption(publicGame, party.IsPartyLeaderLocalPlayer);
                    }

                    party.RefreshPartyState();
                }

                // If the received state says a level is selected but the party data is inactive,
                // this client cancels locally.
                if (state.IsGameLevelSelected() && !partyActive)
                {
                    CancelSelectedLevel();
                }

                if (oldPublicGame != publicGame)
                {
                    groupLaunchUI.UpdatePublicGameOption(publicGame, party.IsPartyLeaderLocalPlayer);
                }
            }
        }
        #endregion

        /// <summary>
        /// Passes the previous state to OnNewState so the listener can see the transition.
        /// </summary>
        private void SetState(GroupLaunchState newState)
        {
            GroupLaunchState oldState = state;
            state = newState;

            OnNewState(oldState);
        }

        /// <summary>
        /// The UI is updated on every call, even without a change; the listener only hears about
        /// real transitions.
        /// </summary>
        private void OnNewState(GroupLaunchState oldState)
        {
            bool isPartyLeader = party.IsPartyLeaderLocalPlayer;
            groupLaunchUI.OnNewGroupLaunchState(state, isPartyLeader);

            if (state == GroupLaunchState.WaitingForGameLevelSelection)
            {
                party.CancelParty();
            }

            if (oldState != state)
            {
                listener.OnNewState(oldState, state);
            }
        }

        #region IGroupLaunchPartyListener Implementation
        /// <summary>
        /// Resolves the player's name and whether the local player is in the party before handing
        /// the slot to the UI.
        /// </summary>
        void IGroupLaunchPartyListener.OnPartySlotChanged(int slotIndex, bool isSlotEmpty, bool canLocalPlayerJoinSlot, int playerActorNumber, int partyLeaderActorNumber)
        {
            int localPlayerActorNumber = playerManager.LocalPlayerActorNumber;
            bool isLocalPlayerInParty = party.IsPlayerInParty(localPlayerActorNumber);
            groupLaunchUI.OnPartySlotChanged(slotIndex, isSlotEmpty, playerActorNumber, playerManager.GetPlayerName(playerActorNumber), partyLeaderActorNumber, localPlayerActorNumber, isLocalPlayerInParty);
        }

        void IGroupLaunchPartyListener.OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader, int newPartySize)
        {
            groupLaunchUI.OnPartyStateUpdated(isLocalPlayerInParty, isLocalPlayerPartyLeader);
        }

        /// <summary>
        /// A completed join intent becomes the same join request the master applies in
        /// OnJoinRequestRPC.
        /// </summary>
        void IGroupLaunchPartyListener.OnPlayerJoinRequestReady(int playerActorNumber, int slotIndex)
        {
            data.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, playerActorNumber, slotIndex);
        }

        void IGroupLaunchPartyListener.OnLocalPlayerStartJoinIntent(RGXR_Device device)
        {
        }

        void IGroupLaunchPartyListener.OnLocalPlayerCancelJoinIntent(RGXR_Device device)
        {
        }

        void IGroupLaunchPartyListener.OnDisplayJoinVisuals(bool isVisible, int slotIndex)
        {
        }

        void IGroupLaunchPartyListener.OnPlayerJoinRequestProgressUpdated(float joinConfirmTime, int slotIndex)
        {
        }
        #endregion

        #region IGroupLaunchUIEvents Implementation
        /// <summary>
        /// Sends a join request for the local player straight away, with no join intent first.
        /// </summary>
        void IGroupLaunchUIEvents.AddLocalPlayer(int slotIndex)
        {
            data.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, playerManager.LocalPlayerActorNumber, slotIndex);
        }

        /// <summary>
        /// Flips the flag only on this client; the serializer's value is what other clients
        /// receive, and readers overwrite theirs on the next update.
        /// </summary>
        void IGroupLaunchUIEvents.TogglePublicGameOption()
        {
            publicGame = !publicGame;
            groupLaunchUI.UpdatePublicGameOption(publicGame, party.IsPartyLeaderLocalPlayer);
        }
        #endregion

        #region Debugging
        public void AddDebugging(string creatorId, DebugMenu debugMenu)
        {
            debugMenu.AddSeparator("Group launch", creatorId);
            debugMenu.AddTextBox("Group launch", "Group Launch", creatorId);
            debugMenu.AddButton("Group launch", "Select Level 0", () =>
            {
                // Requests level 0 for slot 0 through the normal RPC path.
                int firstEmptyPartyIndex = 0;
                data.photonView.RPC("SelectLevelRPC", RpcTarget.MasterClient, 0, firstEmptyPartyIndex, PhotonNetwork.LocalPlayer.ActorNumber);
            }, creatorId);

            debugMenu.AddButton("Group launch", "Test Group Launch", () =>
            {
                StartGroupLaunch();
            }, creatorId);

            debugMenu.AddButton("Group launch", "Start join process", () =>
            {
                if (state == GroupLaunchState.WaitingForMorePlayers)
                {
                    int firstEmptyPartyIndex = party.GetFirstEmptyPartyIndex();
                    if (firstEmptyPartyIndex != EMPTY)
                    {
                        party.AddPlayerJoinIntent(firstEmptyPartyIndex, playerManager.LocalPlayerActorNumber, RGXR_Device.HMD);
                    }
                }
            }, creatorId);

            debugMenu.AddButton("Group launch", "Test Group Launch Join Request", () =>
            {
                // Asks the master to put the local player in slot 2.
                data.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber, 2);
            }, creatorId);

            debugMenu.AddButton("Group launch", "Add Fake Player as Party Leader", () =>
            {
                if (party.DoesPartyExist)
                {
                    Debug.LogWarning("Party already exists, cannot create new one");
                    return;
                }

                // Calls SelectGameLevel directly, bypassing the RPC and ConfirmSelectingLevel, and
                // makes the fake player leader of slot 0.
                int fakePlayerActorNumber = playerManager.DebugAddNewFakePlayer();
                SelectGameLevel(0, 0, fakePlayerActorNumber);
            }, creatorId);

            debugMenu.AddButton("Group launch", "Add Fake Player to Party", () =>
            {
                int firstEmptyPartyIndex = party.GetFirstEmptyPartyIndex();

                // Restricts the fake player to slots 0 to 3; EMPTY or any index outside that range
                // is logged instead.
                if (firstEmptyPartyIndex >= 0 && firstEmptyPartyIndex < 4)
                {
                    int fakePlayerActorNumber = playerManager.DebugAddNewFakePlayer();
                    AddPlayerToParty(fakePlayerActorNumber, firstEmptyPartyIndex);
                }
                else
                {
                    MeldatorLog.Log($"[GroupLaunch] AddFakePlayer failed. FirstEmptyIndex = {firstEmptyPartyIndex}");
                }
            }, creatorId);

            debugMenu.AddButton("Group launch", "Cancel", () =>
            {
                if (data.photonView.IsMine && state.IsGameLevelSelected())
                {
                    CancelSelectedLevel();
                }
            }, creatorId);

            debugMenu.AddButton("Group launch", "Kick Player", () =>
            {
                if (data.photonView.IsMine && state.IsGameLevelSelected())
                {
                    // Kicks the first occupied slot not held by the leader, adding that player to
                    // the kick list.
                    for (int i = 0; i < 4; i++)
                    {
                        int playerActorNumberInSlot = party.GetPlayerActorNumberInPartySlot(i);
                        if (playerActorNumberInSlot != EMPTY && !party.IsPlayerPartyLeader(playerActorNumberInSlot))
                        {
                            RemovePlayer(i, true);
                            break;
                        }
                    }
                }
            }, creatorId);
        }
        #endregion

        /// <summary>
        /// If this client now owns the view while a level is selected but does not lead the party,
        /// it cancels; party state refreshes on every change.
        /// </summary>
        public void OnControllerChange(Photon.Realtime.Player newOwner, Photon.Realtime.Player previousOwner)
        {
            if (data.photonView.IsMine && state.IsGameLevelSelected() && !party.IsPartyLeaderLocalPlayer)
            {
                CancelSelectedLevel();
            }

            party.RefreshPartyState();
        }
    }
}
