/*
 * Keeps two sets of player ids: those the local player blocks and those blocking the local player.
 * Lookups answer by id. Each setter takes an actor number and turns it into an id through the
 * player manager. It then updates the matching set and raises its event, so listeners read the new
 * state.
 */
using Meldator.Core;
using System;
using System.Collections.Generic;

namespace Meldator.IO
{
    /// <summary>
    /// Keeps the platform's two block lists by player id. The platform reports each change through
    /// SetPlayerBlockedByLocalPlayer or SetLocalPlayerBlockedByPlayer.
    /// </summary>
    public class BlockManager : IBlockManager
    {
        public event Action OnLocalPlayerBlockedByChanged;
        public event Action<int, bool> OnPlayerBlockedByLocalPlayerUpdate;

        private readonly IPlayerManager playerManager;
        private readonly HashSet<string> playersBlockedByLocalPlayer = new HashSet<string>();
        private readonly HashSet<string> playersBlockingLocalPlayer = new HashSet<string>();

        public BlockManager(IPlayerManager playerManager)
        {
            this.playerManager = playerManager;
        }

        public bool IsLocalPlayerBlockedByPlayer(string playerId)
        {
            return playersBlockingLocalPlayer.Contains(playerId);
        }

        public bool HasLocalPlayerBlockedPlayer(string playerId)
        {
            return playersBlockedByLocalPlayer.Contains(playerId);
        }

        public void SetPlayerBlockedByLocalPlayer(int playerActorNumber, bool blocked)
        {
            // Fires after the set changes, with the actor number and new value, even when the
            // value did not change.
            SetBlocked(playersBlockedByLocalPlayer, playerActorNumber, blocked);
            OnPlayerBlockedByLocalPlayerUpdate?.Invoke(playerActorNumber, blocked);
        }

        public void SetLocalPlayerBlockedByPlayer(int playerActorNumber, bool blocked)
        {
            SetBlocked(playersBlockingLocalPlayer, playerActorNumber, blocked);
            // Carries no data; listeners ask again through IsLocalPlayerBlockedByPlayer.
            OnLocalPlayerBlockedByChanged?.Invoke();
        }

        private void SetBlocked(HashSet<string> blockList, int playerActorNumber, bool blocked)
        {
            // A player who cannot be found gives a null id, which the HashSet stores as one more
            // entry.
            string playerId = playerManager.GetPlayerId(playerActorNumber);
            if (blocked)
            {
                blockList.Add(playerId);
            }
            else
            {
                // Removing an id that is not in the set does nothing.
                blockList.Remove(playerId);
            }
        }
    }
}
