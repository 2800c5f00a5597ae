/*
 * Callbacks from the party to its owner; every member has an empty default, so implementers
 * override only what they need, as GroupLaunch does with explicit implementations.
 */
using Meldator.Core.RuntimeGlobals.RGXR;

namespace Meldator.GroupLaunchParty
{
    public interface IGroupLaunchPartyListener
    {
        public void OnPlayerJoinRequestProgressUpdated(float joinConfirmTime, int slotIndex) { }
        public void OnPlayerJoinRequestReady(int playerActorNumber, int slotIndex) { }
        public void OnLocalPlayerStartJoinIntent(RGXR_Device device) { }
        public void OnLocalPlayerCancelJoinIntent(RGXR_Device device) { }
        public void OnDisplayJoinVisuals(bool isVisible, int slotIndex) { }
        public void OnPartySlotChanged(int slotIndex, bool isSlotEmpty, bool isSlotJoinable, int playerActorNumber, int partyLeaderActorNumber) { }
        public void OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader, int newPartySize) { }
    }
}
