/*
 * Scene component holding references, tuning values and the Photon RPC entry points for a group
 * launch. Each RPC method forwards its arguments to a delegate that GroupLaunch assigns in Start,
 * and does nothing while that delegate is null. Clear stops the observable proxy, empties the
 * view's observed components and nulls every delegate, so RPCs arriving afterwards are dropped.
 */
using Meldator;
using Meldator.Core.RuntimeGlobals;
using Photon.Pun;
using System;
using UnityEngine;

namespace Meldator.GroupLaunchParty
{
    public class GroupLaunchData : MonoBehaviour,
        IDataLifecycle
    {
        /// <summary>
        /// When true, group ids are 36 random digits instead of a GUID string.
        /// </summary>
        public bool forceGroupIdNumeric = default;
        [Header("References")]
        public PhotonView photonView;
        public PhotonObservableProxy observableProxy;
        public Transform triggerTransform;
        [Header("Settings")]
        [Tooltip("Time in seconds before the session is reset")]
        public int recruitmentTime = 120;
        public int kickListMaxSize = 8;
        public float joinConfirmHoldTime = 2f;
        /// <summary>
        /// Each delegate matches the argument list of the RPC method that invokes it.
        /// </summary>
        public Action<int, int, int> onSelectLevelRPC = null;
        public Action<int, int, int, int, string, int, bool> onStartGroupLaunchRPC = null;
        public Action<int> onCancelGroupLaunchRPC = null;
        public Action<int, int> onGroupLaunchJoinRequestRPC = null;
        public Action<int, bool> onGroupLaunchRemovePlayerRPC = null;

        /// <summary>
        /// The method names must match the strings passed to photonView.RPC, since Photon finds RPC
        /// targets by name.
        /// </summary>
        [PunRPC]
        public void SelectLevelRPC(int levelId, int slotIndex, int playerActorNumber)
        {
            onSelectLevelRPC?.Invoke(levelId, slotIndex, playerActorNumber);
        }

        [PunRPC]
        public void MeldatorStartGroupLaunchRPC(int player1, int player2, int player3, int player4, string groupId, int levelId, bool publicGame)
        {
            onStartGroupLaunchRPC?.Invoke(player1, player2, player3, player4, groupId, levelId, publicGame);
        }

        [PunRPC]
        public void MeldatorCancelGroupLaunchRPC(int levelId)
        {
            onCancelGroupLaunchRPC?.Invoke(levelId);
        }

        [PunRPC]
        public void MeldatorGroupLaunchJoinRequest(int playerActorNumber, int slotIndex)
        {
            onGroupLaunchJoinRequestRPC?.Invoke(playerActorNumber, slotIndex);
        }

        [PunRPC]
        public void MeldatorGroupLaunchRemovePlayerRPC(int slotIndex, bool includeInKickList)
        {
            onGroupLaunchRemovePlayerRPC?.Invoke(slotIndex, includeInKickList);
        }

        public void Clear()
        {
            observableProxy.Stop();
            photonView.ObservedComponents.Clear();
            onSelectLevelRPC = null;
            onStartGroupLaunchRPC = null;
            onCancelGroupLaunchRPC = null;
            onGroupLaunchJoinRequestRPC = null;
            onGroupLaunchRemovePlayerRPC = null;
        }
    }
}
