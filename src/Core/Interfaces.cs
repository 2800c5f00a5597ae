/*
 * Declares contracts for logic started and ended once, for player lookups by actor number, and for
 * block checks by player id.
 */
namespace Meldator.Core
{
    public interface ILogicLifecycle<T>
    {
        T Start();
        void End();
    }

    public interface IPlayerManager
    {
        int LocalPlayerActorNumber { get; }
        string GetPlayerId(int playerActorNumber);
        string GetPlayerName(int playerActorNumber);
        bool IsLocalPlayer(int playerActorNumber);
        bool IsPlayerInRoom(int playerActorNumber);
    }

    public interface IBlockManager
    {
        bool IsLocalPlayerBlockedByPlayer(string playerId);
        bool HasLocalPlayerBlockedPlayer(string playerId);
    }
}
