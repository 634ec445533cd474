/*
 * Edits and previews a camera path built from a linked list of captured nodes, each holding a
 * screenshot and a camera pose. Tree view rows mirror CurrentData.Nodes, and the add, re-capture
 * and delete requests from those rows take an async screenshot, change the list, rebuild the paths
 * and serialize the data. Two positions are kept in step: sliderProgress gives every segment an
 * equal share, while playbackProgress follows each node's startPlayingProgress. Setting either one
 * runs UpdateProgress, which computes the other and moves the camera along CameraPath and
 * TargetPath. DataBinding sets CurrentData and must run before playback or scrubbing.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.RTEditor.Views;
using Battlehub.UIControls;
using Battlehub.Utils;
using Cysharp.Threading.Tasks;
using FluffyUnderware.Curvy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace WelmeTor.UnityApp.Simulation
{

    public class PanelContent_VideoPath : View
    {

        public TreeView treeView;

        public FloatEditor durationEditor;

        public RangeEditorQuick progressEditor;

        public Button addAfter;

        public Button togglePlayButton;

        public Button closeButton;

        public Button captureButton;

        public TextMeshProUGUI currentTime;

        /// <summary>
        /// Position where each of the Count-1 segments gets an equal share, so node i sits at
        /// i/(Count-1).
        /// </summary>
        float sliderProgress;

        /// <summary>
        /// True while the range editor is being dragged, so that Update stops advancing playback
        /// under the user's hand.
        /// </summary>
        bool isDraggingProgress;

        bool isPlaying;

        /// <summary>
        /// The path being edited; null until DataBinding supplies one.
        /// </summary>
        public VideoPathData CurrentData;

        /// <summary>
        /// Mirrors the flag last passed to UserCameraControl, so UpdateProgress only pushes a
        /// change to the scene input when control is still on.
        /// </summary>
        bool cameraControlEnabled = true;

        /// <summary>
        /// Time-based position in 0..1, interpolated between the nodes' startPlayingProgress values
        /// and advanced by Update.
        /// </summary>
        float playbackProgress;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Activates the VideoMode object even when it is inactive (the true argument), and
            // OnDisable deactivates it again.
            FindObjectOfType<VideoMode>(true).gameObject.SetActive(true);
            sceneInput = IOC.Resolve<Sim_SceneComponentInput>();
            mainCamera = VolumeManager.Instance.mainCamera.GetComponent<Camera>();

            treeView.ItemDataBinding += OnItemDataBinding;
            treeView.SelectionChanged += OnSelectionChanged;
            addAfter.onClick.AddListener(AddLast);
            togglePlayButton.onClick.AddListener(TogglePlay);
            closeButton.onClick.AddListener(Close);
            captureButton.onClick.AddListener(OnCaptureClicked);

            // Binds the range editor to NodeProgress rather than SliderProgress, so the editor
            // shows the remapped value, and hooks the drag callbacks that pause automatic advance.
            progressEditor.Init(this, this, Strong.PropertyInfo<PanelContent_VideoPath, float>(x => x.NodeProgress),
                null, "", OnProgressDragBegin, null, OnProgressDragEnd, false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Pause runs first so the user gets camera control back before the handlers are
            // removed.
            Pause();

            treeView.ItemDataBinding -= OnItemDataBinding;
            treeView.SelectionChanged -= OnSelectionChanged;
            closeButton.onClick.RemoveAllListeners();
            captureButton.onClick.RemoveAllListeners();
            addAfter.onClick.RemoveAllListeners();
            togglePlayButton.onClick.RemoveAllListeners();

            // Row handlers are attached in OnItemDataBinding, so they are detached here from every
            // container still present.
            foreach (object item in treeView.Items)
            {
                TreeViewItem_VideoNode container = treeView.GetItemContainer(item) as TreeViewItem_VideoNode;
                if (container != null)
                {
                    container.AddAfterRequested -= Rec_NodeAddAfter;
                    container.AddBeforeRequested -= Rec_NodeAddBefore;
                    container.RemoveRequested -= Rec_NodeDelete;
                    container.Refreshed -= Rec_NodeSetScreenshot;
                }
            }

            FindObjectOfType<VideoMode>(true).gameObject.SetActive(false);
        }

        void Update()
        {
            // The time label truncates to whole seconds, so Duration 10 at progress 0.55 shows 5
            // seconds.
            currentTime.text = TimeConversion((int)(Duration * playbackProgress));
            if (!isPlaying || isDraggingProgress) return;
            // With Duration 20 and a 0.02 s frame, progress grows by 0.001 per frame; the setter
            // moves the camera each step.
            PlaybackProgress += Time.deltaTime / Duration;
            // The setter stores the unclamped value, so reaching or passing 1 here stops playback
            // at the path end.
            if (PlaybackProgress >= 1)
                Pause();
        }

        #region private functions

        void OnItemDataBinding(object sender, TreeViewItemDataBindingArgs e)
        {
            VideoNodeData nodeData = e.Item as VideoNodeData;
            if (nodeData == null)
                return;

            // Rows can only be selected; their order comes from the linked list, not from dragging
            // or reparenting.
            e.CanDrag = false;
            e.CanEdit = false;
            e.CanChangeParent = false;
            e.CanBeParent = false;
            e.CanSelect = true;

            TreeViewItem_VideoNode item = e.ItemPresenter.GetComponent<TreeViewItem_VideoNode>();
            RawImage image = item.GetComponentInChildren<RawImage>();
            TextureExtensions.SetRawImageTexture(image, nodeData.screenshot);

            // Removing each handler before adding it leaves exactly one subscription even when a
            // row container is bound again.
            item.AddAfterRequested -= Rec_NodeAddAfter;
            item.AddBeforeRequested -= Rec_NodeAddBefore;
            item.RemoveRequested -= Rec_NodeDelete;
            item.Refreshed -= Rec_NodeSetScreenshot;
            item.AddAfterRequested += Rec_NodeAddAfter;
            item.AddBeforeRequested += Rec_NodeAddBefore;
            item.RemoveRequested += Rec_NodeDelete;
            item.Refreshed += Rec_NodeSetScreenshot;
        }

        /// <summary>
        /// Every node insertion goes through here. It does nothing while a screenshot is in
        /// progress, and the list, tree and data are only changed once the capture completes.
        /// </summary>
        void Rec_NodeAddAsync(InsertPosition position, VideoNodeEventArgs e)
        {
            if (ScreenshotUtility.Instance.isWorking) return;

            UniTask<Texture2D>.Awaiter ret = ScreenshotUtility.Instance.QuickShot(ScreenSize).GetAwaiter();
            ret.OnCompleted(() =>
            {
                // The new node records the finished screenshot and the main camera's current
                // transform.
                VideoNodeData nodeData = new VideoNodeData(ret.GetResult(), mainCamera.transform);
                // With no event args there is no anchor node, which the After case treats as
                // appending to the end.
                LinkedListNode<VideoNodeData> node = e != null ?
                    CurrentData.Nodes.Find(e.VideoNode) : null;
                switch (position)
                {
                    case InsertPosition.Before:
                        CurrentData.Nodes.AddBefore(node, nodeData);
                        // treeView.Add appends the row, and the sibling call then moves it next to
                        // its anchor so the tree order matches the linked list.
                        treeView.Add(nodeData);
                        if (e != null)
                            treeView.SetPrevSibling(e.VideoNode, nodeData);
                        break;

                    case InsertPosition.After:
                        if (node != null) CurrentData.Nodes.AddAfter(node, nodeData);
                        else CurrentData.Nodes.AddLast(nodeData);
                        treeView.Add(nodeData);
                        if (e != null)
                            treeView.SetNextSibling(e.VideoNode, nodeData);
                        break;

                    case InsertPosition.First:
                        CurrentData.Nodes.AddFirst(nodeData);
                        treeView.Add(nodeData);
                        // The new row is moved to index 0 to match AddFirst.
                        treeView.SetIndex(nodeData, 0);
                        break;

                    case InsertPosition.Last: // add as last node
                        CurrentData.Nodes.AddLast(nodeData);
                        treeView.Add(nodeData);
                        break;
                }

                // Paths are rebuilt after every list change so the splines and start values match
                // the new node count.
                CurrentData.RebuildPathsMike();

                // Selecting the new node runs OnSelectionChanged, which moves the slider to that
                // node.
                treeView.SelectedItem = nodeData;
                UserCameraControl(true);
                PanelContent_Video.Instance.SerializeDatas();
            });
        }

        /// <summary>
        /// Re-captures an existing node: it takes a new screenshot, stores it with the camera's
        /// current transform, rebuilds the paths and refreshes that row's thumbnail.
        /// </summary>
        void Rec_NodeSetScreenshot(object sender, VideoNodeEventArgs e)
        {
            VideoNodeData nodeData = e.VideoNode;
            UniTask<Texture2D>.Awaiter ret = ScreenshotUtility.Instance.QuickShot(ScreenSize).GetAwaiter();
            ret.OnCompleted(() =>
            {
                Texture2D captureImg = ret.GetResult();
                nodeData.SaveJpgSnapshot(captureImg, mainCamera.transform);
                CurrentData.RebuildPathsMike();
                // The sender is expected to be the row that raised Refreshed, whose RawImage
                // receives the new texture.
                RawImage image = ((TreeViewItem_VideoNode)sender).GetComponentInChildren<RawImage>();
                TextureExtensions.SetRawImageTexture(image, nodeData.screenshot);
                PanelContent_Video.Instance.SerializeDatas();
            });
        }

        void Rec_NodeDelete(object sender, VideoNodeEventArgs e)
        {
            VideoNodeData nodeData = e.VideoNode;
            // The node's saved snapshot file is deleted before the node leaves the list.
            nodeData.DeleteJpgFileSnapshot();

            CurrentData.Nodes.Remove(nodeData);
            treeView.Remove(nodeData);

            CurrentData.RebuildPathsMike();

            PanelContent_Video.Instance.SerializeDatas();
        }

        void OnProgressDragBegin()
        {
            isDraggingProgress = true;
        }

        void OnProgressDragEnd()
        {
            // After a scrub the user gets the camera back unless playback is running and still
            // driving it.
            if (!isPlaying) UserCameraControl(true);
            isDraggingProgress = false;
        }

        void OnCaptureClicked()
        {
            PanelContent_Video.Instance.Capture();
        }

        void Rec_NodeAddBefore(object sender, VideoNodeEventArgs e)
        {
            Rec_NodeAddAsync(InsertPosition.Before, e);
        }
        void Rec_NodeAddAfter(object sender, VideoNodeEventArgs e)
        {
            Rec_NodeAddAsync(InsertPosition.After, e);
        }

        void TogglePlay()
        {
            if (isPlaying)
            {
                Pause();
                return;
            }
            Play();
        }

        public void Play()
        {
            // The button label is an icon glyph stored as a hex code on the video panel; Play
            // shows the pause glyph and Pause shows the play glyph.
            togglePlayButton.GetComponent<TextMeshProUGUI>().text = HexCodec.HexToString(PanelContent_Video.Instance.pauseIconCode);

            // Playback restarts from 0 when either position is already past 0.999.
            if (IsAtEnd) PlaybackProgress = 0;
            UserCameraControl(false);
            isPlaying = true;
            // Clearing the selection stops a selected row from holding the camera at its node.
            treeView.SelectedItem = null;
        }

        void Pause()
        {
            togglePlayButton.GetComponent<TextMeshProUGUI>().text = HexCodec.HexToString(PanelContent_Video.Instance.playIconCode);
            UserCameraControl(true);
            isPlaying = false;
        }

        public void Close()
        {
            // Clears the selection in the video panel's own tree view; nothing in this panel is
            // reset here.
            PanelContent_Video.Instance.treeView.SelectedItem = null;
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Path length in seconds; Update divides by it to advance playback each frame.
        /// </summary>
        public float Duration {
            get => CurrentData != null ? CurrentData.Duration : 0;
            set
            {
                if (CurrentData == null) return;
                // Values below 1 are raised to 1, so 0.4 becomes 1 second.
                CurrentData.Duration = value < 1 ? 1 : value;

                PanelContent_Video.Instance.SerializeDatas();
            }
        }

        public float SliderProgress {
            set {
                sliderProgress = value;
                // The false argument takes the index-based search, which derives playbackProgress
                // from this value.
                UpdateProgress(sliderProgress, false);
            }
            get {
                return sliderProgress;
            }
        }

        public float PlaybackProgress {
            set {
                playbackProgress = value;
                // The default argument takes the start-based search, which derives sliderProgress
                // from this value.
                UpdateProgress(playbackProgress);
            }
            get {
                return playbackProgress;
            }
        }

        /// <summary>
        /// Value shown by the range editor: the first and last segments each span 1.5 sectors of
        /// width 1/Count, and each middle segment spans one. With 2 or fewer nodes it equals
        /// SliderProgress.
        /// </summary>
        public float NodeProgress {
            get {
                if (CurrentData == null || CurrentData.Nodes == null || CurrentData.Nodes.Count <= 2)
                {
                    return SliderProgress;
                }
                // Capping at 0.999 keeps i inside the last segment; with 4 nodes, slider 0.5 gives
                // ftemp 1.5, i 1 and percentage 0.5.
                float ftemp = (SliderProgress >= 1.0f ? 0.999f :
                    SliderProgress) * (CurrentData.Nodes.Count - 1);
                int i = (int)ftemp;
                float percentage = ftemp - i;
                float sectorSize = 1 / (float)CurrentData.Nodes.Count;
                // With 4 nodes, slider 0.2 gives ftemp 0.6 and a result of 0.25*1.5*0.6 = 0.225.
                if (i == 0)
                {
                    return sectorSize * 1.5f * percentage;
                }
                else if (i >= CurrentData.Nodes.Count - 2)
                {
                    // With 4 nodes, slider 0.9 gives i 2, and 0.375*0.7 + 2.5/4 = 0.8875.
                    return sectorSize * 1.5f * percentage + (CurrentData.Nodes.Count -1.5f) / CurrentData.Nodes.Count;
                }else
                return sectorSize * percentage + (1f/CurrentData.Nodes.Count)*(i + 0.5f);
            }

            // Inverse of the getter: editing here pauses playback and clears the selection before
            // moving the slider.
            set
            {
                Pause();
                treeView.SelectedItem = null;
                if (CurrentData.Nodes == null || CurrentData.Nodes.Count <= 2)
                {
                    SliderProgress = value;
                    return;
                }

                float sectorSize = 1 / (float)CurrentData.Nodes.Count;
                float x;
                // With 4 nodes, 0.225 is below 0.375, so x = 0.6 and the slider becomes 0.6/3 =
                // 0.2.
                if (value < 1.5f * sectorSize)
                {
                    x = value / (1.5f * sectorSize);
                }

                else if (value >= 1.0f - 1.5f * sectorSize)
                {
                    // With 4 nodes, 0.8875 gives x = 2 + (1 - 0.1125/0.375) = 2.7, and the slider
                    // becomes 0.9.
                    x = (CurrentData.Nodes.Count - 2) + (1.0f - (1.0f - value) / (1.5f * sectorSize));
                }

                else
                {
                    x = value / sectorSize - 0.5f;
                }
                SliderProgress = (x) / (CurrentData.Nodes.Count - 1);
            }
        }

        /// <summary>
        /// The 0.999 threshold matches the end cases in the segment searches.
        /// </summary>
        public bool IsAtEnd {
            get { return PlaybackProgress > 0.999f || SliderProgress > 0.999f; }
        }
        #endregion
        /// <summary>
        /// Moves the camera to a position in 0..1 and fills in the other progress field. It returns
        /// without effect when there is no camera path or no node. NaN becomes 0 and other values
        /// are clamped to 0..1.
        /// </summary>
        public void UpdateProgress(float progress, bool useComplicatedSearch = true)
        {
            if (CurrentData.CameraPath == null || 
                !CurrentData.Nodes.Any())
            {
                return;
            }

            // if the progress is NaN
            if (float.IsNaN(progress)) progress = 0;
            else progress = Mathf.Clamp(progress, 0, 1);

            // Driving the camera from progress takes control away from the user; Pause, selection
            // or the end of a drag gives it back.
            if (cameraControlEnabled) UserCameraControl(false);

            // A single node has no segment to search, so both fields take the clamped value and
            // the camera pose comes from that node alone.
            if (CurrentData.Nodes.Count == 1)
            {
                sliderProgress = progress;
                playbackProgress = progress;
                VideoNodeData data = CurrentData.Nodes.First.Value;
                VideoNodeData.RestoreCameraPose(sceneInput.SceneComponent, data.cameraTransformValues, data, data, progress);
                return;
            }

            LinkedListNode<VideoNodeData> node;
            int nodeIndex, segmentIndex;
            
            CurvySplineSegment segment;
            float localF;
            // Each search writes directly into the field of the other progress kind, which keeps
            // both positions in step.
            if (useComplicatedSearch) FindSegmentByStartProgress(progress, out node, out nodeIndex, out segment, out segmentIndex, out localF, out sliderProgress);
            else FindSegmentByIndex(progress, out node, out segmentIndex, out segment, out nodeIndex, out localF, out playbackProgress);

            // localF is the fraction within one segment, and LocalFToTF turns it into the whole
            // spline's parameter for interpolation.
            float tf = segment.LocalFToTF(localF);
            // At the last node there is no Next, so the blend runs from that node to itself.
            VideoNodeData fromNode = node.Value,
                toNode = node.Next?.Value ?? node.Value;

            Vector3 camPos = CurrentData.CameraPath.Interpolate(tf, Space.Self);
            Vector3 targPos = CurrentData.TargetPath.Interpolate(tf, Space.Self);
            // Camera and target positions come from two parallel splines sharing one parameter,
            // and node settings are blended by the segment fraction.
            VideoNodeData.BlendTargetEnvironment(sceneInput.SceneComponent, camPos, targPos, fromNode, toNode, localF);

        }

        public void DataBinding(VideoPathData pathData)
        {
            // Stops playback before switching data so Update does not advance the old path.
            Pause();
            CurrentData = pathData;
            treeView.Items = CurrentData != null ? (IEnumerable)CurrentData.Nodes : new List<VideoNodeData>();
            treeView.SelectedItem = null;
            playbackProgress = sliderProgress = 0;
            if (CurrentData != null)
            {
                durationEditor.Init(this, this, Strong.PropertyInfo<PanelContent_VideoPath, float>(x => x.Duration),
                    null, LocalizationExtensions.Localize("Duration", null));

                // An empty path immediately gets a first node captured from the current view,
                // which is added asynchronously.
                if (CurrentData.Nodes.Count == 0) AddLast();
                else
                {
                    CurrentData.RebuildPathsMike();
                    // Selecting the first node runs OnSelectionChanged, which puts the slider at 0
                    // and restores the user's camera control.
                    treeView.SelectedItem = CurrentData.Nodes.First.Value;
                }
            }

        }

        public void UserCameraControl(bool enabled)
        {
            cameraControlEnabled = enabled;
            sceneInput.isCameraControl = enabled;
        }

        void OnSelectionChanged(object sender, SelectionChangedArgs e)
        {
            VideoNodeData nodeData = e.NewItem as VideoNodeData;
            if (nodeData == null)
                return;

            // The slider is set to the node's even-share position (node i at i/(Count-1)), which
            // moves the camera there before control returns to the user.
            Pause();
            SliderProgress = GetNodeProgress(nodeData);
            UserCameraControl(true);
        }

        Sim_SceneComponentInput sceneInput;

        Camera mainCamera;

        /// <summary>
        /// Screenshots are taken at the current screen size in pixels.
        /// </summary>
        private Vector2Int ScreenSize {
            get {
                return new Vector2Int(Screen.width, Screen.height);
            }
        }

        public void OnAddAfterPressed()
        {
            Rec_NodeAddAsync(InsertPosition.After, null);
        }

        public void AddLast()
        {
            Rec_NodeAddAsync(InsertPosition.Last, null);
        }

        #region TimeLine control

        #region Timeline utility functions

        /// <summary>
        /// Finds the node whose [start, next start) interval contains playProgress; localF is the
        /// fraction inside it. With starts 0 and 0.4 on the first two of three nodes, 0.1 gives
        /// localF 0.25 and progress 0.25/2 = 0.125. When no interval matches, node ends at the last
        /// entry with localF and progress left at 0.
        /// </summary>
        void FindSegmentByStartProgress(float playProgress, out LinkedListNode<VideoNodeData> node, out int nodeIndex, out CurvySplineSegment segment, out int segmentIndex, out float localF, out float progress)
        {
            // handle the end first by lifting the loop
            if (playProgress >= 1.0f)
            {
                // At the end the position is pinned to the last segment's end, with segmentIndex
                // Count-2.
                node = CurrentData.Nodes.Last;
                nodeIndex = CurrentData.Nodes.Count - 1;
                segment = CurrentData.CameraPath.LastSegment;
                segmentIndex = CurrentData.Nodes.Count - 1 - 1;
                localF = 1.0f;
                progress = 1.0f;
                return;
            }

            // renew count
            nodeIndex = 0;
            segment = CurrentData.CameraPath.FirstSegment;
            segmentIndex = 0;
            localF = 0.0f;
            progress = 0f;

            // get a start region
            node = CurrentData.Nodes.First;
            while (node != null && node != CurrentData.Nodes.Last)
            {
                if (node.Next != null && playProgress >= node.Value.startPlayingProgress && playProgress < node.Next.Value.startPlayingProgress)
                {
                    localF = (PlaybackProgress - node.Value.startPlayingProgress)
                        / (node.Next.Value.startPlayingProgress - node.Value.startPlayingProgress);

                    progress = (segmentIndex + localF) / (CurrentData.Nodes.Count - 1);
                    return;
                }

                // Segments advance in step with nodes, so segment i runs from node i to node i+1.
                segment = CurrentData.CameraPath.GetNextSegment(segment);
                nodeIndex++;
                segmentIndex++;
                node = node.Next;
            }
        }

        /// <summary>
        /// Maps an even-share progress to a segment and interpolates that segment's start values.
        /// With 3 nodes, 0.75 gives ftemp 1.5, segment 1 and localF 0.5, so playProgress lies
        /// halfway between the start values of node 1 and node 2.
        /// </summary>
        void FindSegmentByIndex(float progress, out LinkedListNode<VideoNodeData> node, out int nodeIndex, out CurvySplineSegment segment, out int segmentIndex, out float localF, out float playProgress)
        {
            playProgress = 0.0f;

            // handle the end first by lifting the loop
            if (progress > 0.999f)
            {
                node = CurrentData.Nodes.Last;
                nodeIndex = CurrentData.Nodes.Count - 1;
                segment = CurrentData.CameraPath.LastSegment;
                segmentIndex = CurrentData.Nodes.Count - 1 - 1;
                localF = 1.0f;
                playProgress = 1.0f;
                return;
            }

            // Each of the Count-1 segments covers an equal range of progress.
            float ftemp = progress * (CurrentData.Nodes.Count - 1);
            segmentIndex = (int)ftemp;
            localF = ftemp - segmentIndex;
            segment = CurrentData.CameraPath.FirstSegment;
            nodeIndex = 0;

            node = CurrentData.Nodes.First;
            while (node != null && node != CurrentData.Nodes.Last)
            {
                if (nodeIndex == segmentIndex)
                {
                    if (node.Next != null)
                    {
                        playProgress = localF * (node.Next.Value.startPlayingProgress -
                            node.Value.startPlayingProgress)
                            + node.Value.startPlayingProgress;
                        return;
                    }
                    break;
                }

                segment = CurrentData.CameraPath.GetNextSegment(segment);
                nodeIndex++;
                node = node.Next;
            }
        }


        /// <summary>
        /// Splits whole seconds into hours, minutes and seconds: 3725 gives 1, 2 and 5 and the text
        /// 01'02'05.
        /// </summary>
        public static string TimeConversion(int seconds)
        {
            var HH = (int)seconds / 3600;
            var MM = (int)(seconds - HH * 3600) / 60;
            var SS = seconds - HH * 3600 - MM * 60;
            return $"{HH:00}'{MM:00}'{SS:00}";
        }
        #endregion
        #endregion


        #region Tweak for preview

        /// <summary>
        /// Returns the node's even-share position i/(Count-1); a single node gives 0, so this never
        /// divides by zero.
        /// </summary>
        float GetNodeProgress(VideoNodeData nodeData)
        {
            if (CurrentData.Nodes.Count == 1) return 0;
            int i = 0;
            for (LinkedListNode<VideoNodeData> node = CurrentData.Nodes.First; node != null; node = node.Next)
            {
                if (node.Value == nodeData)
                    break;
                i++;
            }
            return (float)i / (float)(CurrentData.Nodes.Count - 1);
        }

        #endregion
    }
}
