/*
 * Looks players up by actor number in the current room, then among fake players made for
 * debugging, and reports their ids and names. It registers for room callbacks when constructed and
 * turns a player leaving into an OnRemotePlayerLeftRoom event carrying the actor number.
 */
using Meldator.Core;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;

namespace Meldator.IO
{
    public class PlayerManager : IPlayerManager, IInRoomCallbacks
    {
        public event Action<int> OnRemotePlayerLeftRoom;

        /// <summary>
        /// Fake players get actor numbers below -1, which the room never gives.
        /// </summary>
        private readonly Dictionary<int, Player> fakePlayers = new Dictionary<int, Player>();
        /// <summary>
        /// Counts down from -1, so the first fake player gets -2 and the next -3.
        /// </summary>
        private int lastFakePlayerActorNumber = -1;

        public int LocalPlayerActorNumber => PhotonNetwork.LocalPlayer.ActorNumber;

        public PlayerManager()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        /// <summary>
        /// Null when the player is neither in the room nor a fake player.
        /// </summary>
        private Player GetPlayer(int playerActorNumber)
        {
            // Room players win; a number found in neither place gives null.
            return PhotonNetwork.CurrentRoom.GetPlayer(playerActorNumber) ?? fakePlayers.GetValueOrDefault(playerActorNumber);
        }

        public string GetPlayerId(int playerActorNumber)
        {
            return GetPlayer(playerActorNumber)?.UserId;
        }

        public string GetPlayerName(int playerActorNumber)
        {
            return GetPlayer(playerActorNumber)?.NickName;
        }

        public bool IsLocalPlayer(int playerActorNumber)
        {
            return playerActorNumber == LocalPlayerActorNumber;
        }

        public bool IsPlayerInRoom(int playerActorNumber)
        {
            return GetPlayer(playerActorNumber) != null;
        }

        public int DebugAddNewFakePlayer()
        {
            int actorNumber = --lastFakePlayerActorNumber;
            // Names count from 1: actor -2 becomes "Fake Player 1" with id "fake-player-1".
            fakePlayers.Add(actorNumber, new Player(actorNumber, $"Fake Player {-actorNumber - 1}", $"fake-player-{-actorNumber - 1}"));
            return actorNumber;
        }

        void IInRoomCallbacks.OnPlayerLeftRoom(Player otherPlayer)
        {
            // Fake players are not in the room and cannot leave it, so they never raise this.
            OnRemotePlayerLeftRoom?.Invoke(otherPlayer.ActorNumber);
        }
    }
}
