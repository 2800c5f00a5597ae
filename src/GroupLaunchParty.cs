/*
 * Keeps the local model of a group launch party: four seats holding actor numbers, one of them the
 * leader, plus per-seat join intents that must be held for a set time and a bounded list of kicked
 * players. Callers start a party and then feed it join intents, ticks and add, remove or resize
 * requests. Adding, removing and resizing run OnPartyChanged, which pushes per-seat and overall
 * state to the registered listeners. The leader, seats and kick list go to and from a Photon
 * stream in a fixed order, while join intents stay on this client. The value -1 marks an empty
 * seat, no leader, or a seat that was not found.
 */
using Meldator.Core;
using Meldator.Core.RuntimeGlobals.RGXR;
using InspectorToolkit;
using Photon.Pun;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Meldator.GroupLaunchParty
{
    public class GroupLaunchParty
    {
        /// <summary>
        /// Used to indicate there is no one in that slot
        /// </summary>
        const int NO_PLAYER = -1;

        /// <summary>
        /// Used to ignore the players joining a game if there enough players on it.
        /// </summary>
        const int PARTY_SIZE_UPPER_LIMIT = 4;
        #region Variables
        /// <summary>
        /// Listeners are called synchronously in the order they were added; there is no way here to
        /// remove one.
        /// </summary>
        List<IGroupLaunchPartyListener> groupLaunchPartyListeners = new();
        IPlayerManager playerManager;
        IBlockManager blockManager;
        /// <summary>
        /// Number of usable seats. The arrays always keep four entries, and seats at or past this
        /// index reject intents and adds.
        /// </summary>
        int partyMaxSize = PARTY_SIZE_UPPER_LIMIT;
        /// <summary>
        /// Seconds a join intent must last, added to Time.realtimeSinceStartup when the intent is
        /// created.
        /// </summary>
        float joinConfirmHoldTime;
        /// <summary>
        /// Upper bound on kickedPlayers; once it is exceeded, the oldest entry is dropped.
        /// </summary>
        int maxKickListSize;

        [ShowInInspector]
        int partyLeaderActorNumber;
        /// <summary>
        /// Actor number per seat, or NO_PLAYER when empty; the leader also occupies one of these
        /// seats.
        /// </summary>
        int[] playersInParty;
        /// <summary>
        /// Pending join requests per seat, kept only on this client and never written to the
        /// network stream.
        /// </summary>
        PlayerJoinIntent[] playerJoinIntents;
        /// <summary>
        /// Actor numbers barred from intents and seats until the party resets, oldest first.
        /// </summary>
        List<int> kickedPlayers;

        [ShowInInspector]
        public bool DoesPartyExist => partyLeaderActorNumber != NO_PLAYER;

        public bool IsPartyLeaderLocalPlayer => partyLeaderActorNumber == playerManager.LocalPlayerActorNumber;

        [ShowInInspector]
        public int PlayersInPartyCount
        {
            get
            {
                // Counts every occupied seat, including any at or past partyMaxSize.
                int partyCount = 0;
                foreach (int playerActorNumber in playersInParty)
                {
                    if (playerActorNumber != NO_PLAYER)
                    {
                        partyCount++;
                    }
                }
                return partyCount;
            }
        }

        /// <summary>
        /// A pending request: who is holding to join a seat, from which device, and the realtime at
        /// which the hold completes.
        /// </summary>
        struct PlayerJoinIntent
        {
            public int playerActorNumber;

            public bool IsValid => playerActorNumber != NO_PLAYER;
            public bool isLocalPlayer;
            public RGXR_Device joinIntentDevice;

            public float joinConfirmTime;

            /// <summary>
            /// Template for a seat with no intent; the other fields keep their defaults.
            /// </summary>
            public static readonly PlayerJoinIntent INVALID = new PlayerJoinIntent { playerActorNumber = NO_PLAYER };
        }

        #endregion Variables
        public GroupLaunchParty(IPlayerManager playerManager, IBlockManager blockManager, float joinConfirmHoldTime, int maxKickListSize)
        {
            this.playerManager = playerManager;
            this.blockManager = blockManager;
            this.maxKickListSize = maxKickListSize;
            this.joinConfirmHoldTime = joinConfirmHoldTime;
            // Both arrays have four entries, matching PARTY_SIZE_UPPER_LIMIT, and every seat
            // starts empty.
            playerJoinIntents = new PlayerJoinIntent[] { PlayerJoinIntent.INVALID, PlayerJoinIntent.INVALID, PlayerJoinIntent.INVALID, PlayerJoinIntent.INVALID };
            playersInParty = new int[] { NO_PLAYER, NO_PLAYER, NO_PLAYER, NO_PLAYER };
            partyLeaderActorNumber = NO_PLAYER;
            kickedPlayers = new List<int>();
        }

        /// <summary>
        /// Returns the same instance so construction and reset can be chained.
        /// </summary>
        public GroupLaunchParty Start()
        {
            ResetParty();
            return this;
        }

        /// <summary>
        /// Do complex logic that needs to be ticked in this function and call it from GroupLaunchTable (monobheaviour) 
        /// </summary>
        public void Tick()
        {
            // Real time is used, so confirmation does not depend on Time.timeScale.
            float currentTime = Time.realtimeSinceStartup;

            // Checking join confirmation for all slots
            for (int slotIndex = 0, joinIntentsLength = playerJoinIntents.Length; slotIndex < joinIntentsLength; slotIndex++)
            {
                var playerJoinIntent = playerJoinIntents[slotIndex];
                // Only local intents are timed here; remote intents just occupy the seat until
                // they are removed.
                if (playerJoinIntent.IsValid && playerJoinIntent.isLocalPlayer)
                {
                    // Listeners get the absolute target time, not a fraction, on every tick until
                    // it is reached.
                    groupLaunchPartyListeners.ForEach(x => x.OnPlayerJoinRequestProgressUpdated(playerJoinIntent.joinConfirmTime, slotIndex));

                    if (playerJoinIntent.joinConfirmTime <= currentTime)
                    {
                        // The intent is cleared directly, not through RemoveSlotJoinIntent, so no
                        // cancel feedback or hide-visual event fires. Example: a hold time of 1.5
                        // created at 10.0 gives 11.5, and the first tick at or after 11.5 fires
                        // the ready event once.
                        playerJoinIntents[slotIndex] = PlayerJoinIntent.INVALID;
                        groupLaunchPartyListeners.ForEach(x => x.OnPlayerJoinRequestReady(playerJoinIntent.playerActorNumber, slotIndex));
                    }
                }
            }
        }

        public void SetPartyMaxSize(int newMaxSize)
        {
            // Without a party, only the stored size changes; no seats move and listeners are not
            // told.
            if (!DoesPartyExist)
            {
                partyMaxSize = newMaxSize;
                return;
            }

            // Refuses the resize and keeps the old size. Example: three seated players and a new
            // size of 2 log an error.
            if (PlayersInPartyCount > newMaxSize)
            {
                MeldatorLog.LogError("Cant set new party max size: there is more players already than it will be allowed", null);
                return;
            }

            // Because we are resizing the party we will clear all current join intents
            ClearAllJoinIntents();

            // Moving players up in the slots to ensure no one misses the train (no more available slots)
            for (int i = playersInParty.Length - 1; i >= newMaxSize; i--)
            {
                // Walks seats from the last one down to newMaxSize and moves each occupant into
                // the first empty seat below newMaxSize. Example: seats [5,-1,-1,9] with a new
                // size of 2 become [5,9,-1,-1].
                if (playersInParty[i] != NO_PLAYER)
                {
                    for (int x = 0; x < newMaxSize; x++)
                    {
                        // Finding an empty slot to move the player to
                        if (playersInParty[x] == NO_PLAYER)
                        {
                            playersInParty[x] = playersInParty[i];
                            playersInParty[i] = NO_PLAYER;
                            break;
                        }
                    }
                }                    
            }

            // Listeners receive fresh per-seat state, with canLocalPlayerJoinSlot false for seats
            // past the new size.
            partyMaxSize = newMaxSize;
            OnPartyChanged();
        }
        #region Start/End
        /// <summary>
        /// Trying to add the local player to the group.
        /// </summary>
        public void StartParty(int partyLeaderActorNumber, int partyLeaderSlotIndex)
        {
            // A second StartParty while a party exists is ignored with a warning.
            if (!DoesPartyExist)
            {
                // Clears seats, intents and the kick list before seating the leader. No seat
                // events fire here; RefreshPartyState or the next change sends them.
                ResetParty();
                this.partyLeaderActorNumber = partyLeaderActorNumber;
                // partyLeaderSlotIndex must be 0 to 3, or the array access throws.
                playersInParty[partyLeaderSlotIndex] = partyLeaderActorNumber;
            }
            else
            {
                Debug.LogWarning("[GroupLaunchTableParty] StartParty failed. Party already exists.");
            }
        }

        public void CancelParty()
        {
            // Listeners see only the intent-clearing events from the reset, not empty-seat events.
            ResetParty();
        }

        void ResetParty()
        {
            partyLeaderActorNumber = NO_PLAYER;
            RemoveAllPlayersFromParty();
            ClearAllJoinIntents();
            // Kicks last only for the life of one party.
            kickedPlayers.Clear();
        }
        #endregion Start/End

        #region Join Intents

        /// <summary>
        /// Just checking if the player already InputIntent to join this party (Not if they are on the party already)
        /// </summary>
        public bool DoesPlayerHaveActiveJoinIntent(int playerActorNumber)
        {
            // Matches by actor number across all four seats, including seats past partyMaxSize.
            return Array.Exists(playerJoinIntents, element => element.playerActorNumber == playerActorNumber);
        }

        void ClearAllJoinIntents()
        {
            for (int i = 0, length = playerJoinIntents.Length; i < length; i++)
            {
                // Raises cancel feedback for local holders and hides the join visuals of each
                // seat.
                RemoveSlotJoinIntent(i);
                groupLaunchPartyListeners.ForEach(x => x.OnDisplayJoinVisuals(false, i));
            }
        }

        /// <summary>
        /// Used locally only to check if any device has the requirements to interact with the UI
        /// </summary>
        public void AddPlayerJoinIntent(int slotIndex, int playerActorNumber, RGXR_Device device)
        {
            // Intents need an existing party and a seat below partyMaxSize; out-of-range indexes
            // are ignored rather than thrown.
            if (!DoesPartyExist || slotIndex < 0 || slotIndex >= partyMaxSize)
            {
                return;
            }

            var joinIntentAtSlot = playerJoinIntents[slotIndex];

            bool isSlotEmpty = !joinIntentAtSlot.IsValid;

            bool playerAlreadyInParty = IsPlayerInParty(playerActorNumber);
            bool playerHasActiveJoinIntent = DoesPlayerHaveActiveJoinIntent(playerActorNumber);
            bool playerKicked = kickedPlayers.Contains(playerActorNumber);

            // Checks whether the local player is blocked by the leader, whichever player the
            // intent belongs to.
            bool blocked = blockManager.IsLocalPlayerBlockedByPlayer(playerManager.GetPlayerId(partyLeaderActorNumber));

            // All five conditions must hold, or the call does nothing and reports nothing. A
            // player can hold at most one intent at a time across seats.
            if (isSlotEmpty && !playerAlreadyInParty && !playerHasActiveJoinIntent && !playerKicked && !blocked)
            {
                bool localPlayer = playerManager.IsLocalPlayer(playerActorNumber);

                // Remote intents are stored too, so the seat reads as taken on this client, but
                // only local ones are timed by Tick.
                playerJoinIntents[slotIndex] = new PlayerJoinIntent
                {
                    playerActorNumber = playerActorNumber,
                    joinConfirmTime = Time.realtimeSinceStartup + joinConfirmHoldTime,
                    joinIntentDevice = device,
                    isLocalPlayer = localPlayer,
                };

                // Feedback and visuals are raised only for the local player's own intent.
                if (localPlayer)
                {
                    groupLaunchPartyListeners.ForEach(x => x.OnLocalPlayerStartJoinIntent(device));
                    groupLaunchPartyListeners.ForEach(x => x.OnDisplayJoinVisuals(true, slotIndex));
                }
            }
        }

        /// <summary>
        /// Used locally only to check if any device has the requirements to interact with the UI
        /// </summary>
        public void RemovePlayerJoinIntent(int slotIndex, int playerActorNumber, RGXR_Device device)
        {
            // Unlike AddPlayerJoinIntent, this does not require a party to exist.
            if (slotIndex < 0 || slotIndex >= partyMaxSize)
            {
                return;
            }

            var playerJoinIntent = playerJoinIntents[slotIndex];
            bool samePlayer = playerJoinIntent.playerActorNumber == playerActorNumber;
            bool sameDevice = playerJoinIntent.joinIntentDevice == device;

            // Both must match, so a release from a different device or by another player leaves
            // the intent in place.
            if (samePlayer && sameDevice)
            {
                RemoveSlotJoinIntent(slotIndex);
            }
        }

        void RemoveSlotJoinIntent(int slotIndex, bool ifLocalTriggerFeedback = true)
        {
            // Read before overwriting, so the cancel event still gets the device that started the
            // intent.
            var playerJoinIntent = playerJoinIntents[slotIndex];

            if (ifLocalTriggerFeedback && playerJoinIntent.isLocalPlayer)
            {
                groupLaunchPartyListeners.ForEach(x => x.OnLocalPlayerCancelJoinIntent(playerJoinIntent.joinIntentDevice));
            }
            
            // Sent even when the seat had no intent.
            groupLaunchPartyListeners.ForEach(x => x.OnDisplayJoinVisuals(false, slotIndex));

            playerJoinIntents[slotIndex] = PlayerJoinIntent.INVALID;
        }

        public void RemovePlayerJoinIntents(int playerActorNumber)
        {
            for (int i = 0; i < playerJoinIntents.Length; i++)
            {
                if (playerJoinIntents[i].playerActorNumber == playerActorNumber)
                {
                    // Silent removal: no cancel feedback, though the seat's visuals are still
                    // hidden.
                    RemoveSlotJoinIntent(i, ifLocalTriggerFeedback: false);
                }
            }
        }
        #endregion Join Intents

        #region Add/Remove players
        /// <summary>
        /// Triggered by PartyMeldator after PartyJoinIntent confirm success
        /// </summary>
        /// <param name="playerActorNumber"></param>
        public bool TryAddPlayerToParty(int playerActorNumber, int slotIndex)
        {
            // Checks run in order: party and seat range, then the two block checks, then seat and
            // membership state. The first failure returns false.
            if (!DoesPartyExist || slotIndex < 0 || slotIndex >= partyMaxSize)
            {
                return false;
            }

            bool localPlayer = playerManager.IsLocalPlayer(playerActorNumber);

            bool alreadyInParty = IsPlayerInParty(playerActorNumber);
            bool isKicked = kickedPlayers.Contains(playerActorNumber);
            bool slotIsEmpty = playersInParty[slotIndex] == NO_PLAYER;
            bool playerIsConnected = playerManager.IsPlayerInRoom(playerActorNumber);

            // Block data concerns the local player, so this check only has effect on the joining
            // player's own client.
            if (localPlayer && blockManager.IsLocalPlayerBlockedByPlayer(playerManager.GetPlayerId(partyLeaderActorNumber)))
            {
                Debug.Log("[GroupLaunchTableParty] TryAddPlayerToParty failed. Local player tried to join but they are blocked by leader");
                return false;
            }

            // Only has effect on the leader's client.
            if (IsPartyLeaderLocalPlayer && blockManager.HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(playerActorNumber)))
            {
                Debug.Log("[GroupLaunchTableParty] TryAddPlayerToParty failed. Local player is blocking the joining player");
                return false;
            }

            // Example: player 7 into seat 2 succeeds only if 7 is not seated elsewhere, is not in
            // the kick list, seat 2 is empty and 7 is still in the room.
            if (!alreadyInParty && !isKicked && slotIsEmpty && playerIsConnected)
            {
                playersInParty[slotIndex] = playerActorNumber;
                OnPartyChanged();
                return true;
            }
            else
            {
                Debug.Log($"[GroupLaunchTableParty] TryAddPlayerToParty failed. (player:{playerActorNumber},slot:{slotIndex}) alreadyInParty:{alreadyInParty}, isKicked:{isKicked}, slotIsEmpty:{slotIsEmpty}, playerIsConnected:{playerIsConnected}");
            }

            return false;
        }

        public bool TryRemovePlayerFromParty(int playerActorNumber)
        {
            // The leader cannot be removed through this method.
            if (!DoesPartyExist || IsPlayerPartyLeader(playerActorNumber))
            {
                return false;
            }

            int slotIndex = GetPartySlotWithPlayerActorNumber(playerActorNumber);
            // The seat lookup returns -1 when the player is not seated, which equals NO_PLAYER.
            // Removal does not add to the kick list.
            if (slotIndex != NO_PLAYER)
            {
                playersInParty[slotIndex] = NO_PLAYER;
                OnPartyChanged();
                return true;
            }

            return false;
        }

        void RemoveAllPlayersFromParty()
        {
            for (int i = 0; i < playersInParty.Length; i++)
            {
                playersInParty[i] = NO_PLAYER;
            }
        }

        /// <summary>
        /// This should only be calles if the player was in the party, to add to the kick list
        /// </summary>
        public void AddPlayerToKickList(int playerActorNumber)
        {
            // Works as a bounded queue that keeps duplicates. Example: with a maximum of 2, adding
            // 4, 6 and 8 leaves [6, 8].
            kickedPlayers.Add(playerActorNumber);

            if (kickedPlayers.Count > maxKickListSize)
            {
                kickedPlayers.RemoveAt(0);
            }
        }
        #endregion Add/Remove players

        #region Getters
        public bool IsPlayerPartyLeader(int playerActorNumber)
        {
            return playerActorNumber == partyLeaderActorNumber;
        }

        public bool IsPlayerInParty(int playerActorNumber)
        {
            return GetPartySlotWithPlayerActorNumber(playerActorNumber) != NO_PLAYER;
        }

        public bool IsLocalPlayerInParty()
        {
            return GetPartySlotForLocalPlayer() != NO_PLAYER;
        }

        public int GetPlayerActorNumberInPartySlot(int slotIndex)
        {
            // No range check; an index outside 0 to 3 throws.
            return playersInParty[slotIndex];
        }

        public int GetPartySlotWithPlayerActorNumber(int playerActorNumber)
        {
            // Returns -1 when the player is absent, which callers compare against NO_PLAYER.
            return Array.IndexOf(playersInParty, playerActorNumber);
        }

        public int GetFirstEmptyPartyIndex()
        {
            for(int i = 0; i < playersInParty.Length; i++)
            {
                if (playersInParty[i] == NO_PLAYER)
                {
                    return i;
                }
            }
            // NO_PLAYER here means no empty seat; seats past partyMaxSize are still considered.
            return NO_PLAYER;
        }
        #endregion Getters
        void OnPartyChanged()
        {
            if (DoesPartyExist)
            {
                int localPlayerActorNumber = playerManager.LocalPlayerActorNumber;
                bool isLocalPlayerInParty = false;

                int newPartySize = 0;
                for (int i = 0; i < playersInParty.Length; i++)
                {
                    int playerActorNumber = playersInParty[i];
                    bool isSlotEmpty = playerActorNumber == NO_PLAYER;

                    // The kick and block flags concern the local player, so canLocalPlayerJoinSlot
                    // says whether this client may take the seat. Example: an empty seat 3 with
                    // partyMaxSize 3 gives false, because 3 is not below 3.
                    bool isKicked = kickedPlayers.Contains(localPlayerActorNumber);
                    bool isBlocked = blockManager.IsLocalPlayerBlockedByPlayer(playerManager.GetPlayerId(partyLeaderActorNumber));
                    bool isWithinSizeLimit = i < partyMaxSize;
                    bool canLocalPlayerJoinSlot = isSlotEmpty && !isKicked && !isBlocked && isWithinSizeLimit;

                    // One event per seat, in index order, for all four seats.
                    groupLaunchPartyListeners.ForEach(x => x.OnPartySlotChanged(i, isSlotEmpty, canLocalPlayerJoinSlot, playerActorNumber, partyLeaderActorNumber));

                    // Removing players from joining other slot (double checking in case we missed events)
                    if (!isSlotEmpty)
                    {
                        // Any intent held by a seated player, in any seat, is dropped without
                        // cancel feedback.
                        for (int joinIntentSlot = 0; joinIntentSlot < playerJoinIntents.Length; joinIntentSlot++)
                        {
                            if (playerJoinIntents[joinIntentSlot].playerActorNumber == playerActorNumber)
                            {
                                RemoveSlotJoinIntent(joinIntentSlot, false);
                            }
                        }
                    }

                    if (playerActorNumber == localPlayerActorNumber)
                    {
                        isLocalPlayerInParty = true;
                        
                    }

                    if (!isSlotEmpty)
                    {
                        newPartySize++;
                    }
                }

                // Making sure we dont have any join intent of the local player as they are now in the party
                for (int joinIntentSlot = 0, length = playerJoinIntents.Length; joinIntentSlot < length; joinIntentSlot++)
                {
                    // A local intent on a seat that is now occupied is dropped with cancel
                    // feedback.
                    if (playerJoinIntents[joinIntentSlot].isLocalPlayer && playersInParty[joinIntentSlot] != NO_PLAYER)
                    {
                        RemoveSlotJoinIntent(joinIntentSlot); 
                    }
                }

                // newPartySize counts all occupied seats.
                groupLaunchPartyListeners.ForEach(x => x.OnPartyStateUpdated(isLocalPlayerInParty, IsPartyLeaderLocalPlayer, newPartySize));
            }
            else
            {
                for (int i = 0; i < playersInParty.Length; i++)
                {
                    // With no party, every seat is reported empty, without a leader and not
                    // joinable.
                    groupLaunchPartyListeners.ForEach(x => x.OnPartySlotChanged(i, isSlotEmpty: true, false, NO_PLAYER, NO_PLAYER));
                }
            }
        }

        /// <summary>
        /// Triggers a refresh of the party info (Generally called by the GroupLaunchUI when the UI is refresh (loaded) and it needs to know the current state of the party)
        /// </summary>
        public void RefreshPartyState()
        {
            // StartParty, CancelParty and ReadNetworkData do not notify listeners themselves, so
            // this sends the current state after them.
            OnPartyChanged();
        }
        #region Network

        public void WriteNetworkData(PhotonStream stream)
        {
            // Field order is leader, four seats, kick count, then kicks, and ReadNetworkData
            // consumes the same order. Join intents and partyMaxSize are not sent.
            stream.SendNext(partyLeaderActorNumber);

            for (int slotIndex = 0; slotIndex < playersInParty.Length; slotIndex++)
            {
                stream.SendNext(playersInParty[slotIndex]);
            }

            stream.SendNext(kickedPlayers.Count);

            for (int i = 0; i < kickedPlayers.Count; i++)
            {
                stream.SendNext(kickedPlayers[i]);
            }
        }

        public void ReadNetworkData(PhotonStream stream, out bool partyChanged, out bool partyActive)
        {
            partyLeaderActorNumber = (int)stream.ReceiveNext();
            // playersInParty always has four entries, so this reduces to whether a leader is set.
            partyActive = partyLeaderActorNumber != NO_PLAYER && playersInParty.Length > 0;

            partyChanged = false;

            for (int slotIndex = 0; slotIndex < playersInParty.Length; slotIndex++)
            {
                var prev = playersInParty[slotIndex];
                playersInParty[slotIndex] = (int)stream.ReceiveNext();
                // partyChanged reflects seat changes only; a new leader or kick list alone leaves
                // it false.
                if (prev != playersInParty[slotIndex])
                {
                    partyChanged = true;
                }
            }

            // The local list is replaced, and AddPlayerToKickList trims it to this client's
            // maxKickListSize.
            kickedPlayers.Clear();
            int kickPlayersCount = (int)stream.ReceiveNext();
            for (int i = 0; i < kickPlayersCount; i++)
            {
                AddPlayerToKickList((int)stream.ReceiveNext());
            }
        }
        #endregion Network

        #region Player State Requesting 
        public string GetPlayerNameInPartySlot(int partySlotIndex)
        {
            // An empty seat passes NO_PLAYER on to GetPlayerName.
            return playerManager.GetPlayerName(GetPlayerActorNumberInPartySlot(partySlotIndex));
        }

        public int GetPartySlotForLocalPlayer()
        {
            return GetPartySlotWithPlayerActorNumber(playerManager.LocalPlayerActorNumber);
        }
        #endregion Player State Requesting 

        #region Listener Enrollment
        public void AddListener(IGroupLaunchPartyListener listener)
        {
            // Duplicate registrations are kept, and such a listener receives each event twice.
            groupLaunchPartyListeners.Add(listener);
        }
        #endregion Listener Enrollment
    }
}
