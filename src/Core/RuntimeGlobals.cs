/*
 * Declares a clearable data contract, a component that hands its PhotonView's serialize call to
 * plain registered objects, and the device enum for head and hands.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Meldator.Core.RuntimeGlobals
{
    public interface IDataLifecycle
    {
        void Clear();
    }

    /// <summary>
    /// Lets plain classes be serialized by the PhotonView that observes this component.
    /// </summary>
    public class PhotonObservableProxy : MonoBehaviour, IPunObservable
    {
        private readonly List<IPunObservable> targets = new List<IPunObservable>();

        public void AddTarget(IPunObservable target)
        {
            targets.Add(target);
        }

        public void Stop()
        {
            targets.Clear();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Targets share one stream in the order added, so each client must add them in the
            // same order for values to reach the right reader.
            foreach (IPunObservable target in targets)
            {
                target.OnPhotonSerializeView(stream, info);
            }
        }
    }
}

namespace Meldator.Core.RuntimeGlobals.RGXR
{
    public enum RGXR_Device
    {
        HMD,
        LeftHand,
        RightHand
    }
}
