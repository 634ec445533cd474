/*
 * Builds the owner's navigation panel, which shows the building level and grid intersection
 * nearest the user's camera and lets the user jump to a picked level or intersection. Start does
 * all the work once: it fills the level drop-down with one item per level and the grid drop-down
 * with two columns of grid line names, wires each item to move the user, and starts per-frame
 * observers that refresh the two labels. Moves go through XR teleport or the keyboard camera, as
 * chosen by _isXR. Opening a drop-down registers it with VRUIDropdownManager, which is given
 * CloseDrop as its close callback. A grid move needs one name from each column; reopening the grid
 * drop-down resets both picks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.BIM;
using TMPro;
using System.Linq;
using UniRx;
using System;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// BIMManager's levels, grid lines and intersections are read only in Start, so entries added
    /// later never appear in the drop-downs.
    /// </summary>
    public class UIGridLevelNavigation : MonoBehaviour
    {
        /// <summary>
        /// Used to display the closest grid intersection name.
        /// </summary>
        [SerializeField] private TextMeshProUGUI Grid;

        /// <summary>
        /// Used to open the drop down of Grid: Number Letter combination
        /// </summary>
        [SerializeField] private Button GridButton;

        /// <summary>
        /// Used to display the closest level name.
        /// </summary>
        [SerializeField] private TextMeshProUGUI Level;

        /// <summary>
        /// Used to open the drop down of Level
        /// </summary>
        [SerializeField] private Button LevelButton;

        /// <summary>
        /// The Level drop down.
        /// </summary>
        [SerializeField] private GameObject LevelDropDown;

        /// <summary>
        /// Selection Item for Level drop down.
        /// </summary>
        [SerializeField] private GameObject LevelSelectionItem;

        /// <summary>
        /// The Grid drop down.
        /// </summary>
        [SerializeField] private GameObject GridDropDown;

        /// <summary>
        /// Selection Item for Grid drop down.
        /// </summary>
        [SerializeField] private GameObject GridSelectionItem;

        /// <summary>
        /// Recording the selected grid line name for the numbers
        /// </summary>
        [SerializeField] private string LineSelectionA;

        /// <summary>
        /// Recording the selected grid line name for the letters
        /// </summary>
        [SerializeField] private string LineSelectionB;

        /// <summary>
        /// Only used off XR, where it picks NewStackKBLayerObj over NewKBLayerObj when a drop-down
        /// opens; XR always uses NewVRLayerObj.
        /// </summary>
        [SerializeField] private bool isNewDropDown;





        /// <summary>
        /// Hidden in Start when the model has neither grid lines nor levels, together with blanking
        /// both labels.
        /// </summary>
        [SerializeField] private GameObject GridLevelNavHolder;

        /// <summary>
        /// Set once in Start and never refreshed; it picks the movement path (TeleportXRTo or
        /// SetKBCameraPos), the drop-down manager calls and the dialogue instance.
        /// </summary>
        private bool _isXR;
        /// <summary>
        /// Taken from the parent hierarchy; every move handler goes through it, so the component
        /// must sit under a User.
        /// </summary>
        private User _user;




        /// <summary>
        /// All wiring happens here; each subscription is bound with AddTo(this), so it is disposed
        /// along with this component.
        /// </summary>
        void Start()
        {

            // Copies of the UI not owned by the local user skip everything, so they make no items,
            // no subscriptions and no label updates.
            if (!UserUIRoot.IsMine(transform))
            {
                return;
            }

            _isXR = UserUIRoot.IsXR(transform);
            _user = GetComponentInParent<User>();

            // Both lists start closed; the observers below then set each Canvas overrideSorting to
            // false on the first frame.
            GridDropDown.SetActive(false);
            LevelDropDown.SetActive(false);


            // Mirrors the open state into the drop-down's own Canvas overrideSorting, so an open
            // list uses its own sort order. DistinctUntilChanged writes only when the state flips.
            // A Canvas must be on the drop-down root, or GetComponent returns null here.
            Observable.EveryUpdate()
                .Select(_ => GridDropDown.activeSelf)
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    GridDropDown.GetComponent<Canvas>().overrideSorting = a;
                }).AddTo(this);

            Observable.EveryUpdate()
                .Select(_ => LevelDropDown.activeSelf)
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    LevelDropDown.GetComponent<Canvas>().overrideSorting = a;
                }).AddTo(this);



            // A button can be used only when the model has entries of its kind; an empty list
            // leaves that drop-down unbuilt below.
            GridButton.interactable = BIMManager.Instance.GridLines.Count != 0;
            LevelButton.interactable = BIMManager.Instance.Levels.Count != 0;

            // With neither kind of data the whole panel is hidden and Start ends, so no tracking
            // observers are made.
            if (!GridButton.interactable && !LevelButton.interactable)
            {
                Grid.text = "";
                Level.text = "";
                GridLevelNavHolder.SetActive(false);
                return;
            }


            if (BIMManager.Instance.Levels.Count != 0)
            {
                // get the transform of the level drop down's content.
                ContentSizeFitter content = LevelDropDown.GetComponentInChildren<UnityEngine.UI.ContentSizeFitter>();


                // setting the level drop down.
                foreach (Level level in BIMManager.Instance.Levels)
                {
                    // Made at the origin, then parented with worldPositionStays false, so the
                    // layout group under the ContentSizeFitter places it.
                    GameObject go = Instantiate(LevelSelectionItem, Vector3.zero, Quaternion.identity);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = level.GivenName;
                    go.transform.SetParent(content.transform, false);

                    // Each handler captures its own level, so the target elevation is worked out
                    // at click time from the current Levels list.
                    go.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                        {
                            float currLevelElevation = BIMManager.Instance.SourceElevationToUnitySpace(
                                (float)level.Elevation);

                            // The next entry in Levels is taken as the level above. For the last
                            // entry nextLevelIndex equals Count, so the upper bound is infinity.
                            int nextLevelIndex =
                                BIMManager.Instance.Levels.IndexOf(level) + 1;

                            // Target height is min(midpoint, current + eye height). With levels at
                            // 0 and 4 and an eye height of 1.7: min(2, 1.7) = 1.7. With levels at
                            // 0 and 3: min(1.5, 1.7) = 1.5. On the top level the midpoint is
                            // infinite, so current + eye height wins.
                            float nextLevelElevation = nextLevelIndex >= BIMManager.Instance.Levels.Count
                                ? Mathf.Infinity
                                : BIMManager.Instance.SourceElevationToUnitySpace(
                                    (float)BIMManager.Instance.Levels[nextLevelIndex].Elevation);

                            if (_isXR)
                            {
                                // The target is a head position: x and z stay at the current eye
                                // position, and GetPosFromHeadPos turns it into the rig position
                                // the teleport needs.
                                _user.TeleportXRTo(_user.XRRig.GetPosFromHeadPos(new Vector3
                                (_user.XRRig.Eye.position.x
                                , Mathf.Min((currLevelElevation + nextLevelElevation) / 2, currLevelElevation + _user.XRRig.HeadLocalPos().y)
                                , _user.XRRig.Eye.position.z)));
                            }
                            else
                            {
                                // Keyboard mode uses the global KBUI UserHeight value as eye
                                // height in place of the XR head's local height; x and z stay as
                                // they are.
                                _user.SetKBCameraPos(new Vector3(_user.KBCam.transform.position.x,
                                    Mathf.Min((currLevelElevation + nextLevelElevation) / 2, currLevelElevation + ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight")),
                                    _user.KBCam.transform.position.z), true);
                            }



                            // Picking a level closes the list.
                            LevelDropDown.SetActive(false);

                        }).AddTo(this);
                }

                // Refreshes the content's layout so its size matches the items just added.
                content.GetComponent<RectTransform>().ForceUpdateRectTransforms();

                // setting the level drop down button.
                LevelButton.OnClickAsObservable().Subscribe(_ =>
                {
                    // Opening registers the drop-down as a new layer with CloseDrop as its close
                    // callback and adds the button to that layer. It then shows the level list and
                    // hides the grid list, so only one is open at a time.
                    if (!LevelDropDown.activeSelf)
                    {
                        if (_isXR)
                        {
                            VRUIDropdownManager.NewVRLayerObj(LevelDropDown, CloseDrop);
                            VRUIDropdownManager.AddVRLayerObj(LevelButton.gameObject, null);
                        }
                        else
                        {
                            if (isNewDropDown)
                            {
                                VRUIDropdownManager.NewStackKBLayerObj(LevelDropDown, CloseDrop);
                                VRUIDropdownManager.AddKBLayerObj(LevelButton.gameObject, null);
                            }
                            else
                            {
                                VRUIDropdownManager.NewKBLayerObj(LevelDropDown, CloseDrop);
                                VRUIDropdownManager.AddKBLayerObj(LevelButton.gameObject, null);
                            }
                        }

                        LevelDropDown.SetActive(true);
                        GridDropDown.SetActive(false);
                    }
                    else
                    {

                        // Closing pops the top layer from the manager that fits the mode, then
                        // hides both lists.
                        if (_isXR)
                        {
                            VRUIDropdownManager.ClearTopVRDropDownInfo();
                        }
                        else
                        {
                            VRUIDropdownManager.ClearTopKBDropDownInfo();
                        }

                        GridDropDown.SetActive(false);
                        LevelDropDown.SetActive(false);
                    }

                });

                // Each item is given 30 units plus 20 of padding. For 3 levels the need is 3 * 30
                // + 20 = 110. A taller panel is shrunk to 110 and vertical scrolling is turned
                // off, since everything fits. A shorter panel keeps its size and scrolls.
                if (LevelDropDown.GetComponent<RectTransform>().sizeDelta.y > content.transform.childCount * 30 + 20)
                {
                    LevelDropDown.GetComponent<RectTransform>().sizeDelta = new Vector2(LevelDropDown.GetComponent<RectTransform>().sizeDelta.x,
                        (content.transform.childCount * 30 + 20));
                    LevelDropDown.GetComponentInChildren<ScrollRect>().vertical = false;
                }


                // track the values
                Observable.EveryUpdate()
                    .Where(_ => gameObject.activeSelf)
                    .Subscribe(_ =>
                    {
                        // Refreshes every frame while this object is active, from the camera found
                        // under this UI's root.
                        Level.text = BIMManager.Instance.GetNearestLevel(UserUIRoot.GetCamera(transform).transform.position).GivenName;
                    }).AddTo(this);



            }





            if (BIMManager.Instance.GridLines.Count > 0)
            {
                // The two column lists; entries are sorted by which lines cross which, not by the
                // form of their names.
                List<string> numbers = new List<string>();
                List<string> letters = new List<string>();

                ContentSizeFitter[] contents = GridDropDown.GetComponentsInChildren<ContentSizeFitter>();

                foreach (GridLine gl in BIMManager.Instance.GridLines)
                {
                    if (!numbers.Contains(gl.GivenName) && !letters.Contains(gl.GivenName))
                    {
                        numbers.Add(gl.GivenName);

                        // Keeps intersection entries where gl is either line of the pair and
                        // yields the other line of that pair.
                        foreach (GridLine gridLine in BIMManager.Instance.Intersections
                                .Where(x => x.Value.Key == gl || x.Value.Value == gl)
                                .Select(x => x.Value.Key != gl ? x.Value.Key : x.Value.Value))
                        {
                            if (!numbers.Contains(gridLine.GivenName) && !letters.Contains(gridLine.GivenName))
                            {
                                letters.Add(gridLine.GivenName);
                            }
                        }
                    }
                }

                // contents[0] holds the first column and contents[1] the second, in hierarchy
                // order; the grid drop-down needs at least two ContentSizeFitters.
                foreach (string item in numbers)
                {
                    GameObject go = Instantiate(GridSelectionItem, Vector3.zero, Quaternion.identity);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = item;
                    go.transform.SetParent(contents[0].transform, false);

                    go.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                    {
                        // Records this column's pick, clears every label in the column back to
                        // white and highlights only this one.
                        LineSelectionA = item;

                        foreach (TextMeshProUGUI TMPGO in contents[0].GetComponentsInChildren<TextMeshProUGUI>())
                        {
                            TMPGO.color = Color.white;
                        }
                        go.GetComponentInChildren<TextMeshProUGUI>().color = VRCStyle.DEFAULT_COLOR_CODE["IconSelected"];
                        // The move fires as soon as both columns have a pick, so the second click,
                        // in either column, triggers it.
                        if (LineSelectionA != null && LineSelectionB != null)
                            MoveToGrid();
                    }).AddTo(this);

                    Navigation nav = UnityEngine.UI.Navigation.defaultNavigation;
                    nav.mode = Navigation.Mode.Vertical;
                    go.GetComponentInChildren<Button>().navigation = UnityEngine.UI.Navigation.defaultNavigation;
                }

                foreach (string item in letters)
                {
                    GameObject go = Instantiate(GridSelectionItem, Vector3.zero, Quaternion.identity);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = item;
                    go.transform.SetParent(contents[1].transform, false);

                    go.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                    {
                        LineSelectionB = item;

                        foreach (TextMeshProUGUI TMPGO in contents[1].GetComponentsInChildren<TextMeshProUGUI>())
                        {
                            TMPGO.color = Color.white;
                        }
                        go.GetComponentInChildren<TextMeshProUGUI>().color = VRCStyle.DEFAULT_COLOR_CODE["IconSelected"];
                        if (LineSelectionA != null && LineSelectionB != null)
                            MoveToGrid();
                    }).AddTo(this);

                    Navigation nav = UnityEngine.UI.Navigation.defaultNavigation;
                    nav.mode = Navigation.Mode.Vertical;
                    go.GetComponentInChildren<Button>().navigation = UnityEngine.UI.Navigation.defaultNavigation;
                }

                // dealing with drop ownList
                GridButton.OnClickAsObservable().Subscribe(_ =>
                {
                    if (!GridDropDown.activeSelf)
                    {
                        if (_isXR)
                        {
                            VRUIDropdownManager.NewVRLayerObj(GridDropDown, CloseDrop);
                            VRUIDropdownManager.AddVRLayerObj(GridButton.gameObject, null);
                        }
                        else
                        {
                            if (isNewDropDown)
                            {
                                VRUIDropdownManager.NewStackKBLayerObj(GridDropDown, CloseDrop);
                                VRUIDropdownManager.AddKBLayerObj(GridButton.gameObject, null);
                            }
                            else
                            {
                                VRUIDropdownManager.NewKBLayerObj(GridDropDown, CloseDrop);
                                VRUIDropdownManager.AddKBLayerObj(GridButton.gameObject, null);
                            }
                        }

                        GridDropDown.SetActive(true);
                        LevelDropDown.SetActive(false);

                        foreach (TextMeshProUGUI go in contents[0].GetComponentsInChildren<TextMeshProUGUI>())
                        {
                            go.color = Color.white;
                        }

                        foreach (TextMeshProUGUI go in contents[1].GetComponentsInChildren<TextMeshProUGUI>())
                        {
                            go.color = Color.white;
                        }

                        LineSelectionA = null;
                        LineSelectionB = null;
                    }
                    else
                    {
                        if (_isXR)
                        {
                            VRUIDropdownManager.ClearTopVRDropDownInfo();
                        }
                        else
                        {
                            VRUIDropdownManager.ClearTopKBDropDownInfo();
                        }


                        GridDropDown.SetActive(false);
                        LevelDropDown.SetActive(false);
                    }

                }).AddTo(this);


                // Same 30-per-row plus 20 sizing, based on the longer column. When shrunk,
                // scrolling is turned off on every ScrollRect in the drop-down.
                if (GridDropDown.GetComponent<RectTransform>().sizeDelta.y > Mathf.Max(contents[0].transform.childCount,
                    contents[1].transform.childCount) * 30 + 20)
                {

                    GridDropDown.GetComponent<RectTransform>().sizeDelta = new Vector2(
                        GridDropDown.GetComponent<RectTransform>().sizeDelta.x,
                        (Mathf.Max(contents[0].transform.childCount,
                    contents[1].transform.childCount) * 30 + 20));
                    foreach (ScrollRect sr in GridDropDown.GetComponentsInChildren<ScrollRect>())
                    {
                        sr.vertical = false;
                    }

                }


                // track the values
                Observable.EveryUpdate()
                    .Where(_ => gameObject.activeSelf)
                    .Select(_ =>
                    {
                        // Shows "Key : Value" for the nearest intersection, or a single space when
                        // either line is missing. DistinctUntilChanged sets the text only when the
                        // string changes.
                        var gridIntersection = BIMManager.Instance.GetNearestIntersection(UserUIRoot.GetCamera(transform).transform.position).Value;
                        return gridIntersection.Key == null || gridIntersection.Value == null ? " " : gridIntersection.Key.GivenName + " : "
                            + gridIntersection.Value.GivenName;
                    })
                    .DistinctUntilChanged()
                    .Subscribe(a =>
                    {
                        Grid.text = a;
                    }).AddTo(this);

            }

        }

        /// <summary>
        /// Callback given to VRUIDropdownManager for each opened drop-down; it hides both lists,
        /// whichever one was registered.
        /// </summary>
        private void CloseDrop()
        {
            GridDropDown.SetActive(false);
            LevelDropDown.SetActive(false);
        }

        /// <summary>
        /// Looks up the intersection of the two picked names in source coordinates and converts it
        /// to Unity space. On failure it shows a dialogue in place of moving. The grid list is
        /// closed either way; the level list is left alone.
        /// </summary>
        private void MoveToGrid()
        {
            Vector3 rp;
            if (BIMManager.Instance.FindGridIntersectionByGridLineName(LineSelectionA, LineSelectionB, out rp))
            {
                rp = BIMManager.Instance.SourceToUnityPoint(rp);

                if (_isXR)
                {
                    // Keeps the current eye height and steps one unit back along the view
                    // direction flattened onto the ground, so the intersection ends up just ahead.
                    // If the view is straight down, the flattened vector is zero and the user
                    // lands on the point itself.
                    _user.TeleportXRTo(_user.XRRig.GetPosFromHeadPos(new Vector3(rp.x, _user.XRRig.Eye.position.y, rp.z) -
                    Vector3.ProjectOnPlane(_user.XRCam.transform.forward, Vector3.up).normalized));
                }
                else
                {
                    // Keyboard counterpart: the same one-unit offset, using the keyboard camera's
                    // height and forward vector.
                    _user.SetKBCameraPos(new Vector3(rp.x, _user.KBCam.transform.position.y, rp.z) -
                    Vector3.ProjectOnPlane(_user.KBCam.transform.forward, Vector3.up).normalized, true);
                }
            }
            else
            {
                if (_isXR)
                {
                    DialogueController.LocalVRInstance.CallDialogue("The selected grid lines does not have intersection", 1f);
                }
                else
                {
                    DialogueController.KBInstance.CallDialogue("The selected grid lines does not have intersection", 1f);
                }

            }

            GridDropDown.SetActive(false);
        }

    }

}
