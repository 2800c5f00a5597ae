/*
 * Checks the party rules of GroupLaunchParty without the UI or launch. Each test gets a fresh room
 * holding the local player and two others, one PlayerManager and BlockManager, and a party started
 * with a chosen leader. The tests cover shrinking the party, join intents by player and device,
 * the bounded kick list and a leader who stays seated. Slot arrays use -1 for an empty slot.
 */
using Meldator.Core.RuntimeGlobals.RGXR;
using Meldator.GroupLaunchParty;
using Meldator.IO;
using Photon.Pun;
using System;
using System.IO;
using Xunit;

// The stand-ins keep static state (the room, the callback targets), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Meldator.GroupLaunchParty.Tests
{
    public class PartyRulesTests
    {
        private readonly PlayerManager playerManager;
        private readonly BlockManager blockManager;
        private readonly int local;
        private readonly int other;
        private readonly int third;

        public PartyRulesTests()
        {
            // A new room per test drops the callback targets left by earlier tests.
            PhotonNetwork.StartLocalRoom("Local");
            playerManager = new PlayerManager();
            blockManager = new BlockManager(playerManager);
            local = playerManager.LocalPlayerActorNumber;
            other = PhotonNetwork.CurrentRoom.AddPlayer("Other").ActorNumber;
            third = PhotonNetwork.CurrentRoom.AddPlayer("Third").ActorNumber;
        }

        private GroupLaunchParty StartParty(int leader, int kickListMaxSize = 8)
        {
            // 10f is the join hold time and the last argument bounds the kick list, in the order
            // GroupLaunchTable passes them.
            GroupLaunchParty party = new GroupLaunchParty(playerManager, blockManager, 10f, kickListMaxSize).Start();
            party.StartParty(leader, 0);
            return party;
        }

        [Fact]
        public void SetPartyMaxSize_MovesPlayersDownAndRefusesWhenTooManyAreSeated()
        {
            GroupLaunchParty party = StartParty(local);
            // Seating players in slots 3 and 2 leaves slot 1 free.
            Assert.True(party.TryAddPlayerToParty(other, 3));
            Assert.True(party.TryAddPlayerToParty(third, 2));

            // Shrinking to three seats expects the player in slot 3 to move down into free slot 1,
            // with third staying in slot 2.
            party.SetPartyMaxSize(3);
            Assert.Equal(new[] { local, other, third, -1 }, Slots(party));
            // All three seats are taken, so a new fake player is expected to be refused.
            Assert.False(party.TryAddPlayerToParty(playerManager.DebugAddNewFakePlayer(), 3));

            // The refusal is only logged, so standard output is captured and restored in finally
            // even if the call throws.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                party.SetPartyMaxSize(2);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Debug.LogError writes "Error: " before the message.
            Assert.Contains("Error: Cant set new party max size", log.ToString());
            // A refused shrink leaves the seating as it was.
            Assert.Equal(new[] { local, other, third, -1 }, Slots(party));
        }

        [Fact]
        public void JoinIntent_OnePerPlayerAndNoneForSeatedKickedOrBlockedPlayers()
        {
            GroupLaunchParty party = StartParty(other);
            // Only one intent per player is expected to count: once the slot-1 intent is let go
            // below, none remains, so the slot-2 one never took hold.
            party.AddPlayerJoinIntent(1, local, RGXR_Device.LeftHand);
            party.AddPlayerJoinIntent(2, local, RGXR_Device.RightHand);
            // other leads the party and is seated, so its intent is not expected to count.
            party.AddPlayerJoinIntent(3, other, RGXR_Device.LeftHand);
            Assert.True(party.DoesPlayerHaveActiveJoinIntent(local));
            Assert.False(party.DoesPlayerHaveActiveJoinIntent(other));

            // A kicked player is expected to get no intent.
            party.AddPlayerToKickList(third);
            party.AddPlayerJoinIntent(2, third, RGXR_Device.LeftHand);
            Assert.False(party.DoesPlayerHaveActiveJoinIntent(third));

            party.RemovePlayerJoinIntent(1, local, RGXR_Device.LeftHand);
            Assert.False(party.DoesPlayerHaveActiveJoinIntent(local));
            // other, the leader, now blocks the local player, so both an intent and a seat are
            // expected to be refused.
            blockManager.SetLocalPlayerBlockedByPlayer(other, true);
            party.AddPlayerJoinIntent(1, local, RGXR_Device.LeftHand);
            Assert.False(party.DoesPlayerHaveActiveJoinIntent(local));
            Assert.False(party.TryAddPlayerToParty(local, 1));
        }

        [Fact]
        public void JoinIntent_OnlyTheSamePlayerAndDeviceLetGo()
        {
            GroupLaunchParty party = StartParty(other);
            party.AddPlayerJoinIntent(1, local, RGXR_Device.LeftHand);

            // A release with the wrong device or by another player is expected to leave the intent
            // in place.
            party.RemovePlayerJoinIntent(1, local, RGXR_Device.RightHand);
            party.RemovePlayerJoinIntent(1, third, RGXR_Device.LeftHand);
            Assert.True(party.DoesPlayerHaveActiveJoinIntent(local));

            party.RemovePlayerJoinIntent(1, local, RGXR_Device.LeftHand);
            Assert.False(party.DoesPlayerHaveActiveJoinIntent(local));
        }

        [Fact]
        public void KickList_DropsTheOldestKickFirst()
        {
            // A kick list of one entry.
            GroupLaunchParty party = StartParty(local, kickListMaxSize: 1);
            party.AddPlayerToKickList(other);
            party.AddPlayerToKickList(third);

            // Kicking third pushed out the older kick of other, so third is refused and other can
            // be seated again.
            Assert.False(party.TryAddPlayerToParty(third, 1));
            Assert.True(party.TryAddPlayerToParty(other, 1));
        }

        [Fact]
        public void LeaderIsNeverRemoved_OtherMembersAre()
        {
            GroupLaunchParty party = StartParty(local);
            party.TryAddPlayerToParty(other, 1);

            // The leader is not removed, while another seated member is.
            Assert.False(party.TryRemovePlayerFromParty(local));
            Assert.True(party.TryRemovePlayerFromParty(other));
            Assert.Equal(new[] { local, -1, -1, -1 }, Slots(party));
        }

        private static int[] Slots(GroupLaunchParty party)
        {
            // Reads slots 0 to 3 in order, matching the four seats the tests expect.
            return new[] { party.GetPlayerActorNumberInPartySlot(0), party.GetPlayerActorNumberInPartySlot(1), party.GetPlayerActorNumberInPartySlot(2), party.GetPlayerActorNumberInPartySlot(3) };
        }
    }
}
