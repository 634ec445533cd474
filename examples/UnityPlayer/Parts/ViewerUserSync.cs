using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The users' movements in a multi-user session (--do=...): the local user's desktop camera moves through the app's
    /// User (SetKBCameraPos, as a teleport or an issue's viewpoint moves it); the user prefab's NetworkTransform sends
    /// where the camera stands, and each other player's copy of that User follows. In the welcome room, where a session
    /// starts, the desktop camera keeps to the room (DesktopCameraController.ClampToRoom: within 2.45 of its middle and
    /// 0.35 above its floor), so a place outside it drifts back in:
    ///   move-user:X/Y/Z   moves the local user's desktop camera to X/Y/Z
    ///   wait-moved:X/Y/Z  waits until another player's User stands at X/Y/Z, then prints it with its name
    /// </summary>
    public partial class ViewerPart
    {
        private static async Task DoUserSync(string[] action)
        {
            var point = Point(action[1]);
            if (action[0] == "move-user")
            {
                User.LocalInstance.SetKBCameraPos(point, false);
                Console.WriteLine("[session] local user '{0}' moved to {1}", User.LocalInstance.RxUserName.Value, User.LocalInstance.KBCam.transform.position);
                return;
            }
            User moved;
            while ((moved = Users().FirstOrDefault(u => u != User.LocalInstance && Vector3.Distance(u.RxKBCamPos.Value, point) < 0.01f)) == null) await Task.Delay(10);
            Console.WriteLine("[session] user '{0}' moved to {1}", moved.RxUserName.Value, moved.RxKBCamPos.Value);
        }
    }
}
