/*
 * Keeps a persisted list of saved camera viewpoints in a tree view, each holding a screenshot
 * thumbnail and a camera transform. On start it reads a JSON list and each entry's jpg from the
 * viewports directory, then binds every item to a node presenter whose remove and refresh events
 * it handles. Adding, removing and refreshing an entry each rewrite the whole JSON file. Selecting
 * an entry moves the camera to its stored pose, and export opens a separate window that receives a
 * copy of the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Battlehub.RTEditor;
using Battlehub.UIControls;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Battlehub.RTCommon;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_Viewport : PanelContentBase
    {
        /// <summary>
        /// Set in Start, so it stays null until this panel has started, and the last panel to start
        /// replaces any earlier one.
        /// </summary>
        public static PanelContent_Viewport Instance;

        public PanelContent_ExportViewports exportViewPortsPrefab;
        public Button addButton;
        public Button exportButton;
        
        public TreeView treeView;
        
        /// <summary>
        /// Runs each time the tree binds an item to a presenter. Handlers are removed before being
        /// added, so a presenter that is bound more than once keeps a single subscription per
        /// event.
        /// </summary>
        private void DataBinding(object sender, TreeViewItemDataBindingArgs e)
        {
            ViewportData viewportData = e.Item as ViewportData ;
            if (viewportData == null)
            {
                return;
            }
            e.CanDrag = false;
            e.CanEdit = false;
            e.CanChangeParent = false;
            e.CanBeParent = false;
            e.CanSelect = true;
            TreeViewItem_ViewportNode treeViewItem_ViewportNode = e.ItemPresenter.GetComponent<TreeViewItem_ViewportNode>();
            TextureExtensions.SetRawImageTexture(treeViewItem_ViewportNode.GetComponentInChildren<RawImage>(), viewportData.screenshot);
            treeViewItem_ViewportNode.ViewportRemoved -= OnClickedRemove;
            treeViewItem_ViewportNode.ViewportRefreshed -= OnClickedChangeScreenshot;
            treeViewItem_ViewportNode.ViewportRemoved += OnClickedRemove;
            treeViewItem_ViewportNode.ViewportRefreshed += OnClickedChangeScreenshot;
        }

        /// <summary>
        /// Read afresh on each capture, so screenshots follow the current screen resolution.
        /// </summary>
        static Vector2Int ScreenshotSize => new Vector2Int(Screen.width, Screen.height);

        protected override void Start()
        {
            Instance = this;
            addButton.onClick.AddListener(OnClickedAdd1);
            exportButton.onClick.AddListener(OnClickedExport1);

            treeView.ItemDataBinding += DataBinding;
            treeView.SelectionChanged += OnSelectionChanged1;
            try
            {
                // If the file is missing, malformed or deserializes to null, the exception falls
                // to the outer catch and the panel starts with an empty list.
                var viewportList = JsonConvert.DeserializeObject<List<ViewportData>>(File.ReadAllText(Path.Combine(ViewportsDirectory, "viewports.json")));
                foreach(var data in viewportList)
                {
                    // A missing or unreadable jpg only skips that entry's texture; the entry is
                    // still listed, without a loaded screenshot.
                    try
                    {
                        // The 1x1 size is temporary, because LoadImage resizes the texture to the
                        // decoded image's dimensions.
                        Texture2D texture = new Texture2D(1, 1);
                        Byte[] FileData = File.ReadAllBytes(Path.Combine(ViewportsDirectory, data.name + ".jpg"));
                        ImageConversion.LoadImage(texture, FileData);
                        texture.Apply();
                        data.screenshot = texture;
                    }
                    catch
                    {
                    }
                }
                treeView.Items = viewportList;
                // The panel starts with nothing selected; OnSelectionChanged1 returns early on a
                // null item.
                treeView.SelectedItem = null;
            }
            catch
            {
                treeView.Items  = new List<ViewportData>();
            }
            base.Start();
        }

        public void SerializeDatas()
        {
            // Rewrites the full list on every call. ReferenceLoopHandling.Ignore skips references
            // that loop back to an object already being written, instead of throwing.
            File.WriteAllText(Path.Combine(ViewportsDirectory, "viewports.json"), JsonConvert.SerializeObject(treeView.Items, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }
        
        public static string ViewportsDirectory
        {
            get 
            {
                // The bridge's project path is used when a bridge instance exists; otherwise the
                // path comes from the command-line arguments.
                if(VeldeVoCallback.Instance != null) return VeldeVoCallback.Instance.bridgeVeldeVo.ProjectViewportsDirPath;
                else return CommandLineArgs.ProjectViewportsDirPath;
            }
        }

        void OnClickedRemove(object sender, ViewportEventArgs e)
        {
            // The entry's own export cleanup runs first, then it leaves the tree, then the saved
            // list is rewritten without it.
            e.Viewport.ClearJpgExport();
            treeView.Remove(e.Viewport);
            SerializeDatas();
        }
        
        private void OnClickedAdd1()
        {
            // Clicks made while a capture is still running are ignored.
            if (ScreenshotUtility.Instance.isWorking) return;

            var waiter = ScreenshotUtility.Instance.QuickShot(ScreenshotSize).GetAwaiter();
            waiter.OnCompleted( () =>
            {
                // The camera pose is read when the capture finishes, not at click time.
                TransformValue transformValues = new TransformValue(VolumeManager.Instance.mainCamera.transform);
                var node = new  ViewportData(waiter.GetResult(), transformValues);

                treeView.Add(node);
                SerializeDatas();
            });
        }
        
        private void OnClickedExport1()
        {
            Sim_WindowManager windowManager = (Editor as Sim_RuntimeEditor).WindowManager;
            WindowDescriptor windowDescriptor;
            Transform window = windowManager.CreateWindow("viewportsexport", out windowDescriptor);
            var content = window.GetComponentInChildren<PanelContent_ExportViewports>();

            windowManager.CreateLayoutInfo(window, windowDescriptor, ToolbarSection.Massage, null, content.Close);

            windowManager.ActivateWindow("viewportsexport");

            // The export window gets its own list, so later adds or removes in the tree don't
            // change it, though the entries themselves are shared.
            List<ViewportData> items = new List<ViewportData>();
            foreach(ViewportData item in treeView.Items)
            {
                items.Add(item);
            }
            content.Init(items);
        }
        
        private void OnSelectionChanged1(object sender, Battlehub.UIControls.SelectionChangedArgs e)
        {
            // A deselection yields null, and then the camera is left where it is.
            ViewportData node = e.NewItem as ViewportData;
            if(node == null) return;
            var simSceneComponent = IOC.Resolve<Sim_SceneComponent>();
            simSceneComponent.ForceSetTargetPositionAndRotation(node.cameraTransformValues.position, node.cameraTransformValues.rotation , 0.3f);            
        }

        private void OnClickedChangeScreenshot(object sender, ViewportEventArgs e)
        {
            // The entry's screenshot and stored pose are both replaced. The sender's presenter
            // shows the new thumbnail, and the list is saved again.
            var waiter = ScreenshotUtility.Instance.QuickShot(ScreenshotSize).GetAwaiter();
            waiter.OnCompleted( () =>
            {
                e.Viewport.SaveThumbnail(waiter.GetResult(), new TransformValue(VolumeManager.Instance.mainCamera.transform));
                TextureExtensions.SetRawImageTexture((sender as TreeViewItem_ViewportNode).GetComponentInChildren<RawImage>(), e.Viewport.screenshot);
                SerializeDatas();
            });
        }
    }
}
