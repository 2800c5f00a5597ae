/*
 * Callbacks GroupLaunch raises to its owner; the first three must be implemented, while the rest
 * have default bodies. The extension class gives the shared test for a selected level.
 */
using Photon.Realtime;

namespace Meldator.GroupLaunchParty
{
    public interface IGroupLaunchListener
    {
        void OnStartGroupLaunchCallback(int player1, int player2, int player3, int player4, string groupId, int levelId, bool publicGame);
        void OnNewState(GroupLaunch.GroupLaunchState oldState, GroupLaunch.GroupLaunchState newState);
        void OnGroupLaunchHostSet();

        /// <summary>
        /// The default bodies do nothing, and ConfirmSelectingLevel's default lets every level be
        /// selected.
        /// </summary>
        public void OnSelectedLevelChangedFromNetwork(bool isPartyLeaderLocalPlayer, int selectedGameLevelId) { }
        public void OnJoinRequestCallback(int slotIndex) { }
        public void OnSelectLevelCallback(int gameLevelId, bool isPartyLeaderLocalPlayer) { }
        public bool ConfirmSelectingLevel(int gameLevelId) => true;
    }

    public static class Extensions
    {
        /// <summary>
        /// True for WaitingForMorePlayers and ReadyToLaunch, false for
        /// WaitingForGameLevelSelection.
        /// </summary>
        public static bool IsGameLevelSelected(this GroupLaunch.GroupLaunchState state)
        {
            return state == GroupLaunch.GroupLaunchState.WaitingForMorePlayers || state == GroupLaunch.GroupLaunchState.ReadyToLaunch;
        }
    }
}
