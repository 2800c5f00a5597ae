/*
 * Declares the contracts between the group launch UI, its logic and its trigger handlers. The UI
 * reports player actions through IGroupLaunchUIEvents and receives state through IGroupLaunchUI,
 * while IGroupLaunch exposes the ticked logic, level selection and join requests. Members with
 * empty bodies are default interface methods, so implementers override only the ones they need.
 */
using Meldator.Core;
using Meldator.Core.RuntimeGlobals.RGXR;
using UnityEngine;

namespace Meldator.GroupLaunchParty
{
    public interface IGroupLaunchUIEvents
    {
        /// <summary>
        /// Default no-op body; an implementer that does not declare it inherits the empty body.
        /// </summary>
        public void AddLocalPlayer(int partySlotIndex) { }

        void RemovePlayer(int partySlotIndex, bool includeInKickList);
        public void TogglePublicGameOption() { }
        void StartGroupLaunch();
        void CancelGroupLaunch();
    }

    public interface IGroupLaunchUI
    {
        void SetListener(IGroupLaunchUIEvents groupLaunchUIEventsListener);
        public void ResetUI() { }
        public void UpdateTimer(float secondsLeft) { }
        public void SetSelectedGameTitle(string uiTitle) { }
        public void ShowLocalPlayerKickedFeedback() { }
        public void OnNewGroupLaunchState(GroupLaunch.GroupLaunchState state, bool isPartyLeader) { }
        public void OnPartySlotChanged(int slotIndex, bool isSlotEmpty, int playerActorNumber, string playerName, int partyLeaderActorNumber, int localPlayerActorNumber, bool isLocalPlayerInParty) { }
        public void OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader) { }
        public void UpdatePublicGameOption(bool publicGame, bool isPartyLeader) { }
    }

    public interface IGroupLaunch : ILogicLifecycle<IGroupLaunch>
    {
        void Tick();
        void TrySelectingGameLevel(int levelId, int slotIndex);
        void CancelGroupLaunch();
        /// <summary>
        /// Takes the same seat, actor and device arguments as GroupLaunchParty.AddPlayerJoinIntent
        /// and RemovePlayerJoinIntent.
        /// </summary>
        void StartJoining(int slotIndex, int ownerActorNumber, RGXR_Device device);
        void StopJoining(int slotIndex, int ownerActorNumber, RGXR_Device device);
        void SetSelectedGameTitle(string localizedString);
        void AddDebugging(string creatorId, DebugMenu debugMenu);

        GroupLaunch.GroupLaunchState GetState();
    }

    public interface IGroupLaunchTriggerHandler
    {
        void OnGroupLaunchCanceled(Transform cameraTransform);
        void OnGroupLaunchLevelSelected(Transform transform);
        void OnGroupLaunchPlayerAddedToParty(Vector3 position);
    }
}
