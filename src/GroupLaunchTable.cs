/*
 * Builds the launch logic when Unity starts this component. One PlayerManager is shared by a
 * BlockManager, a GroupLaunchParty and a GroupLaunch. The party is configured with the data's hold
 * time and kick list size. The launch also gets the UI, the data and this table, whose callbacks
 * only log what the launch reports. Update ticks the launch every frame and OnDestroy ends it.
 */
using Meldator.Core;
using Meldator.IO;
using UnityEngine;

namespace Meldator.GroupLaunchParty
{
    /// <summary>
    /// Starts the group launch module, ticks it every frame and reports what it does.
    /// </summary>
    public class GroupLaunchTable : MonoBehaviour, IGroupLaunchListener
    {
        [Header("References")]
        public GroupLaunchData data;
        public GroupLaunchUI ui;
        public DebugMenu debugMenu;

        /// <summary>
        /// Reached by the level picker and the hand triggers.
        /// </summary>
        public IGroupLaunch Launch { get; private set; }

        /// <summary>
        /// Reached by the platform's block list.
        /// </summary>
        public BlockManager BlockManager { get; private set; }

        private void Start()
        {
            PlayerManager playerManager = new PlayerManager();
            BlockManager = new BlockManager(playerManager);
            // The party is started before the launch is built around it.
            GroupLaunchParty party = new GroupLaunchParty(playerManager, BlockManager, data.joinConfirmHoldTime, data.kickListMaxSize).Start();
            Launch = new GroupLaunch(ui, party, data, playerManager, BlockManager, this).Start();
            Launch.AddDebugging(nameof(GroupLaunchTable), debugMenu);
        }

        private void Update()
        {
            // Launch is set only in Start, so this expects Start to have run first.
            Launch.Tick();
        }

        private void OnDestroy()
        {
            Launch.End();
        }

        public void OnStartGroupLaunchCallback(int player1, int player2, int player3, int player4, string groupId, int levelId, bool publicGame)
        {
            MeldatorLog.Log($"[GroupLaunchTable] Launching level {levelId}, group {groupId}, players {player1}, {player2}, {player3}, {player4}, public game: {publicGame}");
        }

        public void OnNewState(GroupLaunch.GroupLaunchState oldState, GroupLaunch.GroupLaunchState newState)
        {
            MeldatorLog.Log($"[GroupLaunchTable] State {oldState} -> {newState}");
        }

        public void OnGroupLaunchHostSet()
        {
            MeldatorLog.Log("[GroupLaunchTable] Group launch host set");
        }
    }
}
