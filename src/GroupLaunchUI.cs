/*
 * Shows the launch's state in plain Text fields and turns button presses into calls on the
 * listener given to SetListener. The launch pushes the title, timer, state, public option, slots
 * and kick feedback in. The button methods, taking a slot index where needed, push the player's
 * choices back out. Remove and kick share one listener call and differ by a flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meldator.GroupLaunchParty
{
    public class GroupLaunchUI : MonoBehaviour, IGroupLaunchUI
    {
        [Header("References")]
        public Text titleText;
        public Text stateText;
        public Text timerText;
        public Text publicGameText;
        public Text[] slotTexts;
        public Text kickedText;

        /// <summary>
        /// Buttons call through this without a null check, so SetListener must run before any
        /// button is pressed.
        /// </summary>
        private IGroupLaunchUIEvents listener;

        public void SetListener(IGroupLaunchUIEvents groupLaunchUIEventsListener)
        {
            listener = groupLaunchUIEventsListener;
        }

        public void ResetUI()
        {
            // Only the kick message is cleared here.
            kickedText.text = "";
        }

        public void UpdateTimer(float secondsLeft)
        {
            // Rounds up, so 2.1 seconds shows "3s left" and "0s left" appears only when no time
            // remains.
            timerText.text = $"{System.Math.Ceiling(secondsLeft)}s left";
        }

        public void SetSelectedGameTitle(string uiTitle)
        {
            titleText.text = uiTitle;
        }

        public void ShowLocalPlayerKickedFeedback()
        {
            kickedText.text = "You were kicked from the party";
        }

        public void OnNewGroupLaunchState(GroupLaunch.GroupLaunchState state, bool isPartyLeader)
        {
            // The leader sees the state with "(you lead)" added; others see the state name alone.
            stateText.text = isPartyLeader ? $"{state} (you lead)" : state.ToString();

            // The party's reset reports no slots, so they are cleared here.
            if (state == GroupLaunch.GroupLaunchState.WaitingForGameLevelSelection)
            {
                foreach (Text slotText in slotTexts)
                {
                    slotText.text = "empty";
                }
            }
        }

        public void OnPartySlotChanged(int slotIndex, bool isSlotEmpty, int playerActorNumber, string playerName, int partyLeaderActorNumber, int localPlayerActorNumber, bool isLocalPlayerInParty)
        {
            string leaderMark = playerActorNumber == partyLeaderActorNumber ? " (leader)" : "";
            // slotIndex must lie inside slotTexts, or this throws; an empty slot shows "empty"
            // whatever player is passed.
            slotTexts[slotIndex].text = isSlotEmpty ? "empty" : playerName + leaderMark;
        }

        public void UpdatePublicGameOption(bool publicGame, bool isPartyLeader)
        {
            publicGameText.text = publicGame ? "Public" : "Private";
        }

        #region Buttons
        public void OnJoinButton(int slotIndex)
        {
            listener.AddLocalPlayer(slotIndex);
        }

        public void OnRemoveButton(int slotIndex)
        {
            listener.RemovePlayer(slotIndex, false);
        }

        public void OnKickButton(int slotIndex)
        {
            listener.RemovePlayer(slotIndex, true);
        }

        public void OnPublicGameButton()
        {
            listener.TogglePublicGameOption();
        }

        public void OnStartButton()
        {
            listener.StartGroupLaunch();
        }

        public void OnCancelButton()
        {
            listener.CancelGroupLaunch();
        }
        #endregion
    }
}
