/*
 * Drives the group launch table from a console, one line per frame. It starts a room for the local
 * player, builds a Scene and sends it Start. Each input line is split into a command word and the
 * rest. Run then maps the command to a UI button, a call on the table's launch or block manager, a
 * debug menu button, a room change or an RPC. One Update follows each command and every UI text is
 * printed. End of input sends OnDestroy; a command that throws is reported and the loop goes on.
 */
using Meldator.Core;
using Meldator.Core.RuntimeGlobals.RGXR;
using Photon.Pun;
using System;
using System.Diagnostics;
using System.Threading;

namespace Meldator.GroupLaunchParty.Example
{
    /// <summary>
    /// Plays the host: what Unity, Photon's server, the platform and the game's other parts would do.
    /// Reads one command a line from standard input and prints the UI's texts after each.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Sleep between frames in the wait command: a 1 second wait runs about 50 Updates.
        /// </summary>
        private const int FRAME_MS = 20;

        public static void Main()
        {
            // This must come before the Scene is built, because it clears the callback targets and
            // replaces the room. PhotonView's constructor, called through AddComponent, takes the
            // new room's master client as controller.
            PhotonNetwork.StartLocalRoom("You");
            Scene scene = new Scene();
            // Start builds the launch that Run reads from scene.table.Launch, so no command can
            // work before this.
            scene.gameObject.SendMessage("Start");
            Console.WriteLine($"You are actor {PhotonNetwork.LocalPlayer.ActorNumber}");
            Console.WriteLine(scene.Describe());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A count of 2 splits off the command word only, and the rest keeps its inner
                // spaces: "title My Game" gives "title" and "My Game".
                string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                // Blank or all-space lines are skipped with no Update and no printout.
                if (words.Length == 0)
                {
                    continue;
                }

                try
                {
                    Run(scene, words[0], words.Length > 1 ? words[1] : "");
                }
                catch (Exception exception)
                {
                    // As Unity does, the exception is logged and the next frame runs.
                    Console.WriteLine($"Cannot do '{line}': {exception.Message}");
                }

                // Runs even after a failed command, so each line ticks the launch once before the
                // texts are printed.
                scene.gameObject.SendMessage("Update");
                Console.WriteLine(scene.Describe());
            }

            scene.gameObject.SendMessage("OnDestroy");
            Console.WriteLine("Table destroyed");
        }

        private static void Run(Scene scene, string command, string rest)
        {
            // Argument throws on a missing or non-numeric entry, and Main reports that as a failed
            // command.
            string[] arguments = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int Argument(int index) => int.Parse(arguments[index]);
            // Always reads the second argument, so hold and release take a slot and then a device
            // name such as "lefthand", matched without case.
            RGXR_Device Device() => Enum.Parse<RGXR_Device>(arguments[1], ignoreCase: true);
            IGroupLaunch launch = scene.table.Launch;
            int localPlayer = PhotonNetwork.LocalPlayer.ActorNumber;

            switch (command)
            {
                case "select": launch.TrySelectingGameLevel(Argument(0), Argument(1)); break;
                case "title": launch.SetSelectedGameTitle(rest); break;
                case "hold": launch.StartJoining(Argument(0), localPlayer, Device()); break;
                case "release": launch.StopJoining(Argument(0), localPlayer, Device()); break;
                case "join": scene.ui.OnJoinButton(Argument(0)); break;
                case "remove": scene.ui.OnRemoveButton(Argument(0)); break;
                case "kick": scene.ui.OnKickButton(Argument(0)); break;
                case "public": scene.ui.OnPublicGameButton(); break;
                case "start": scene.ui.OnStartButton(); break;
                case "cancel": scene.ui.OnCancelButton(); break;
                // With no text, debug lists the menu: a separator as dashes, a text box as its
                // plain label and a button in brackets.
                case "debug" when rest == "":
                    foreach (DebugMenu.Item item in scene.debugMenu.items)
                    {
                        Console.WriteLine(item.label == null ? "-----" : item.onPressed == null ? item.label : $"[{item.label}]");
                    }
                    break;
                case "debug":
                    // Takes the first button whose label matches without case; text boxes with
                    // that label are passed over because they have no action.
                    DebugMenu.Item button = scene.debugMenu.items.Find(item => item.onPressed != null && string.Equals(item.label, rest, StringComparison.OrdinalIgnoreCase));
                    if (button == null)
                    {
                        throw new ArgumentException("no such button");
                    }
                    button.onPressed();
                    break;
                case "enter": Console.WriteLine($"{rest} entered as actor {PhotonNetwork.CurrentRoom.AddPlayer(rest).ActorNumber}"); break;
                case "leave": PhotonNetwork.CurrentRoom.RemovePlayer(Argument(0)); break;
                // The actor comes first on the line but is sent last: "remote-select 2 5 7" sends
                // 5, 7 and 2.
                case "remote-select": scene.photonView.RPC("SelectLevelRPC", RpcTarget.MasterClient, Argument(1), Argument(2), Argument(0)); break;
                case "remote-join": scene.photonView.RPC("MeldatorGroupLaunchJoinRequest", RpcTarget.MasterClient, Argument(0), Argument(1)); break;
                case "block": scene.table.BlockManager.SetPlayerBlockedByLocalPlayer(Argument(0), true); break;
                case "blockedby": scene.table.BlockManager.SetLocalPlayerBlockedByPlayer(Argument(0), true); break;
                case "wait":
                    Stopwatch waited = Stopwatch.StartNew();
                    // Keeps ticking frame by frame until the given seconds pass, so timers in the
                    // launch can run down; rest is parsed again on each check.
                    while (waited.Elapsed.TotalSeconds < double.Parse(rest))
                    {
                        Thread.Sleep(FRAME_MS);
                        scene.gameObject.SendMessage("Update");
                    }
                    break;
                default: throw new ArgumentException("unknown command");
            }
        }
    }
}
