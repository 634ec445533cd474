using System.Collections.Generic;
using System.IO;
using Battlehub.UIControls;
using Newtonsoft.Json;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// The video panel: the list of the project's video paths (treeView) and the path being edited (videoPathUI);
    /// saves the paths to videos.json in the project's videos folder, as PanelContent_Viewport saves its viewports.
    /// </summary>
    public class PanelContent_Video : PanelContentBase
    {
        public static PanelContent_Video Instance;

        public PanelContent_VideoPath videoPathUI;

        public TreeView treeView;

        /// <summary>The icon codes of the play button while paused (play) and while playing (pause).</summary>
        public string playIconCode = "e037";
        public string pauseIconCode = "e034";

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public static string ProjectVideosDir
        {
            get
            {
                string dir = VeldeVoCallback.Instance != null ? VeldeVoCallback.Instance.bridgeVeldeVo.ProjectVideosDirPath : CommandLineArgs.ProjectVideosDirPath;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Adds a node at the camera's pose to the end of the path being edited (which then saves the paths).</summary>
        public void Capture()
        {
            videoPathUI.AddLast();
        }

        public void SerializeDatas()
        {
            File.WriteAllText(Path.Combine(ProjectVideosDir, "videos.json"), JsonConvert.SerializeObject(treeView.Items, Formatting.Indented,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }
    }
}
