/*
 * Shows and hides measuring rulers for the element the local user has selected. The object stays
 * active only while a local User exists and the app is not standalone. On enable it watches the
 * user's selected element id and the global MeasureBox setting, and either asks the User to
 * generate measuring boxes or hides every ruler. UpdateRuler places one of six rulers, three axes
 * each for keyboard and XR, from a Measurement.
 */
using UniRx;
using UnityEngine;
using WelmeTor.UGC;

namespace WelmeTor.UnityApp
{
    public class RulerSelection : MonoBehaviour
    {
        public Ruler rulerX;
        public Ruler rulerY;
        public Ruler rulerZ;
        public Ruler rulerXXR;
        public Ruler rulerYXR;
        public Ruler rulerZXR;

        private User _user;

        private UserToolManager _toolManagerKB;
        private UserToolManager _toolManagerVR;

        /// <summary>
        /// Holds the subscriptions made in OnEnable. OnDisable clears them so that each enable
        /// starts fresh, and OnDestroy disposes of the container.
        /// </summary>
        private readonly CompositeDisposable _enableDisposables = new CompositeDisposable();

        public static RulerSelection Instance;
        
        private void Awake()
        {
            if (GlobalData.Options.IsStandalone)
            {
                DestroyImmediate(gameObject);
                return;
            }
            // This per-frame stream is tied to the component's lifetime, not to whether it is
            // enabled. It keeps running while the object is inactive and turns the object on once
            // User.LocalInstance exists. The SetActive(false) that follows keeps the object off
            // until that check passes.
            Observable.EveryUpdate().Select(_ => User.LocalInstance != null).Where(_ => !GlobalData.Options.IsStandalone)
                .Subscribe(a => { gameObject.SetActive(a); }).AddTo(this);
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            Instance = this;

            _user = User.LocalInstance;
            _toolManagerKB = _user.KBToolManager;
            _toolManagerVR = _user.XRToolManager;
            // Deselection, shown by the id -1, hides every ruler.
            _user.RxSelectedElementId.DistinctUntilChanged().Where(a => a == -1)
                .Where(_ => !GlobalData.Options.IsStandalone).Subscribe(_ => { DisableRuler(); }).AddTo(_enableDisposables);
            // A new selection builds measuring boxes only when three things hold: either tool
            // manager has the Inspector tool, MeasureBox is on, and none of the three axis
            // dictionaries maps the id to content that UGCManager can still find. An XR box is
            // also built when an XR user is present.
            _user.RxSelectedElementId.DistinctUntilChanged().Where(_ => !GlobalData.Options.IsStandalone)
                .Where(_ =>
                    (_toolManagerKB.CurrentTool == UserToolType.Inspector ||
                     _toolManagerVR.CurrentTool == UserToolType.Inspector) &&
                    ReactiveStruct.GetGlobalValue<bool>("Settings", "MeasureBox"))
                .Where(a => a != -1).Where(a =>
                    (!_user.rulerDicX.ContainsKey(a) || !UGCManager.Instance.TryGetUserGenerateContent(_user.rulerDicX[a], out var x)) &&
                    (!_user.rulerDicY.ContainsKey(a) || !UGCManager.Instance.TryGetUserGenerateContent(_user.rulerDicY[a], out var y)) &&
                    (!_user.rulerDicZ.ContainsKey(a) || !UGCManager.Instance.TryGetUserGenerateContent(_user.rulerDicZ[a], out var z)))
                .Subscribe(a =>
                {
                    _user.GenerateMeasuringBox(a);
                    if (_user.IsXRUserPresent())
                    {
                        _user.GenerateMeasuringBox(a, true);
                    }
                }).AddTo(_enableDisposables);

            // Reads the setting every frame. Turning it on builds a box for the current selection,
            // if there is one; turning it off hides all rulers.
            Observable.EveryUpdate().Select(_ => ReactiveStruct.GetGlobalValue<bool>("Settings", "MeasureBox")).DistinctUntilChanged().Subscribe(a =>
            {
                if (a)
                {
                    if (_user.RxSelectedElementId.Value != -1)
                    {
                        _user.GenerateMeasuringBox(_user.RxSelectedElementId.Value);
                    }
                }
                else
                {
                    DisableRuler();
                }
            }).AddTo(_enableDisposables);
        }

        private void OnDisable()
        {
            _enableDisposables.Clear();
        }

        private void OnDestroy()
        {
            _enableDisposables.Dispose();
        }

        public void UpdateRuler(int num, Measurement info, bool isXR = false)
        {
            // num chooses the axis: 0 is X, 1 is Y, and any other value falls through to Z. isXR
            // chooses the XR set, so num 2 with isXR true gives rulerZXR.
            Ruler ruler = isXR switch
            {
                false => num switch
                {
                    0 => rulerX,
                    1 => rulerY,
                    _ => rulerZ
                },
                true => num switch
                {
                    0 => rulerXXR,
                    1 => rulerYXR,
                    _ => rulerZXR
                }
            };
            ruler.SetActive(true);
            // Measurement coordinates are moved into scene space by subtracting
            // BIMManager.SceneOffSet. For example, a point at (10, 0, 5) with an offset of (10, 0,
            // 0) becomes (0, 0, 5).
            ruler.SetupRuler(new Vector3(info.x1, info.y1, info.z1) - BIMManager.SceneOffSet,
                new Vector3(info.x2, info.y2, info.z2) - BIMManager.SceneOffSet);
            ruler.AddSnapPoints();
        }

        public void DisableRuler()
        {
            rulerX.SetActive(false);
            rulerY.SetActive(false);
            rulerZ.SetActive(false);
            rulerXXR.SetActive(false);
            rulerYXR.SetActive(false);
            rulerZXR.SetActive(false);
        }
        
    }
}
