// Stand-in for Photon PUN and Photon Realtime: one room in this process, whose master client is the
// local player. The host lets other players enter and leave it; RPCs sent to the master client run
// here, on the components of the view's GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; }
        public string UserId { get; }

        public Player(int actorNumber, string nickName, string userId)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            UserId = userId;
        }
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerLeftRoom(Player otherPlayer);
    }

    public class Room
    {
        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        private int lastActorNumber;

        public Player LocalPlayer { get; }

        public Room(string localPlayerNickName)
        {
            LocalPlayer = AddPlayer(localPlayerNickName);
        }

        /// <summary>
        /// Null when no player with that actor number is in the room.
        /// </summary>
        public Player GetPlayer(int actorNumber)
        {
            return players.GetValueOrDefault(actorNumber);
        }

        /// <summary>
        /// Host: another player enters the room.
        /// </summary>
        public Player AddPlayer(string nickName)
        {
            Player player = new Player(++lastActorNumber, nickName, Guid.NewGuid().ToString());
            players.Add(player.ActorNumber, player);
            return player;
        }

        /// <summary>
        /// Host: a player leaves the room, and the callback targets are told.
        /// </summary>
        public void RemovePlayer(int actorNumber)
        {
            if (players.Remove(actorNumber, out Player player))
            {
                Pun.PhotonNetwork.OnPlayerLeftRoom(player);
            }
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        MasterClient
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public struct PhotonMessageInfo
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IOnPhotonViewControllerChange
    {
        void OnControllerChange(Player newController, Player previousController);
    }

    /// <summary>
    /// What one client writes, for another client to read in the same order.
    /// </summary>
    public class PhotonStream
    {
        private readonly Queue<object> data;

        public bool IsWriting { get; }

        public PhotonStream(bool isWriting, IEnumerable<object> received = null)
        {
            IsWriting = isWriting;
            data = new Queue<object>(received ?? Array.Empty<object>());
        }

        public void SendNext(object value)
        {
            data.Enqueue(value);
        }

        public object ReceiveNext()
        {
            return data.Dequeue();
        }

        public object[] ToArray()
        {
            return data.ToArray();
        }
    }

    public static class PhotonNetwork
    {
        private static readonly List<object> callbackTargets = new List<object>();

        public static Room CurrentRoom { get; private set; } = new Room("Player");

        public static Player LocalPlayer => CurrentRoom.LocalPlayer;

        public static Player MasterClient => CurrentRoom.LocalPlayer;

        public static bool IsConnectedAndReady => true;

        public static int ServerTimestamp => Environment.TickCount;

        /// <summary>
        /// Host: leaves the current room, and its callback targets, for a new one.
        /// </summary>
        public static void StartLocalRoom(string localPlayerNickName)
        {
            callbackTargets.Clear();
            CurrentRoom = new Room(localPlayerNickName);
        }

        public static void AddCallbackTarget(object target)
        {
            callbackTargets.Add(target);
        }

        internal static void OnPlayerLeftRoom(Player player)
        {
            foreach (object target in callbackTargets.ToArray())
            {
                (target as IInRoomCallbacks)?.OnPlayerLeftRoom(player);
            }
        }
    }

    /// <summary>
    /// The controller is the owner while the owner is in the room, else the master client.
    /// </summary>
    public class PhotonView : MonoBehaviour, IInRoomCallbacks
    {
        private readonly List<object> callbackTargets = new List<object>();
        private Player controller;

        public List<Component> ObservedComponents = new List<Component>();

        public int OwnerActorNr { get; private set; }

        public bool IsMine => controller == PhotonNetwork.LocalPlayer;

        public PhotonView()
        {
            controller = PhotonNetwork.MasterClient;
            PhotonNetwork.AddCallbackTarget(this);
        }

        public void AddCallbackTarget(object target)
        {
            callbackTargets.Add(target);
        }

        public void RemoveCallbackTarget(object target)
        {
            callbackTargets.Remove(target);
        }

        public void TransferOwnership(int newOwnerActorNumber)
        {
            OwnerActorNr = newOwnerActorNumber;
            UpdateController();
        }

        void IInRoomCallbacks.OnPlayerLeftRoom(Player otherPlayer)
        {
            UpdateController();
        }

        private void UpdateController()
        {
            Player previousController = controller;
            controller = PhotonNetwork.CurrentRoom.GetPlayer(OwnerActorNr) ?? PhotonNetwork.MasterClient;

            if (controller != previousController)
            {
                foreach (object target in callbackTargets.ToArray())
                {
                    (target as IOnPhotonViewControllerChange)?.OnControllerChange(controller, previousController);
                }
            }
        }

        /// <summary>
        /// The master client is this process, so the [PunRPC] methods of that name run here.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour component in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = component.GetType().GetMethod(methodName);
                if (method != null && method.GetCustomAttribute<PunRPC>() != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, parameters, null);
                }
            }
        }
    }
}
