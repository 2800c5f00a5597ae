/*
 * Builds in code the one GameObject the table runs on, adding a PhotonView, an observable proxy,
 * the data, UI, debug menu and table components and setting their references. The proxy is put in
 * the view's observed components, and each UI field gets its own Text so Describe can read the
 * texts back. The table is added last, so SendMessage reaches it after the other components.
 */
using Meldator.Core;
using Meldator.Core.RuntimeGlobals;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Meldator.GroupLaunchParty.Example
{
    /// <summary>
    /// What the Unity scene would hold: the table's GameObject with its components, references set.
    /// </summary>
    public class Scene
    {
        public GameObject gameObject = new GameObject();
        public PhotonView photonView;
        public PhotonObservableProxy observableProxy;
        public GroupLaunchData data;
        public GroupLaunchUI ui;
        public DebugMenu debugMenu;
        public GroupLaunchTable table;

        /// <summary>
        /// Builds the scene; the host sends it Start, Update and OnDestroy.
        /// </summary>
        public Scene()
        {
            photonView = gameObject.AddComponent<PhotonView>();
            observableProxy = gameObject.AddComponent<PhotonObservableProxy>();
            photonView.ObservedComponents.Add(observableProxy);
            data = gameObject.AddComponent<GroupLaunchData>();
            data.photonView = photonView;
            data.observableProxy = observableProxy;
            ui = gameObject.AddComponent<GroupLaunchUI>();
            ui.titleText = NewText();
            ui.stateText = NewText();
            ui.timerText = NewText();
            ui.publicGameText = NewText();
            // Four slot texts; the UI indexes this array by slot, so slot indexes 0 to 3 fit.
            ui.slotTexts = new[] { NewText(), NewText(), NewText(), NewText() };
            ui.kickedText = NewText();
            debugMenu = gameObject.AddComponent<DebugMenu>();
            // Added after the components it refers to; its Start, run by SendMessage, needs data,
            // ui and debugMenu set.
            table = gameObject.AddComponent<GroupLaunchTable>();
            table.data = data;
            table.ui = ui;
            table.debugMenu = debugMenu;
        }

        private static Text NewText()
        {
            return new GameObject().AddComponent<Text>();
        }

        public string Slots()
        {
            // Joins the slot texts in slot order, for example "You (leader) | empty | empty |
            // empty".
            return string.Join(" | ", System.Array.ConvertAll(ui.slotTexts, slotText => slotText.text));
        }

        public string Describe()
        {
            return $"title: {ui.titleText.text}\nstate: {ui.stateText.text}\ntimer: {ui.timerText.text}\ngame: {ui.publicGameText.text}\nslots: {Slots()}\nkicked: {ui.kickedText.text}";
        }
    }
}
