/*
 * Shows short text messages to the local user, either as a fading 2D UI label with a background or
 * as 3D text on a plate for the VR rig. Callers go through CallDialogue, which writes
 * DialogueText. A subscription made in Awake throttles that value and hands it to UpdateText,
 * which starts the fade-in. The 2D label fades out through an invoked Hide, while the spatial text
 * is faded frame by frame in Update using _counter. Both paths clear DialogueText when they
 * finish, so the same message can be shown again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;


namespace WelmeTor.UnityApp
{

    public class DialogueController : MonoBehaviour
    {
        [SerializeField]
        private Text UIText;

        [SerializeField]
        private Image Background;

        [SerializeField]
        private TextMeshPro SpatialText;

        [SerializeField]
        private MeshRenderer Plate;

        private float _counter = 0;
        private float _upTime = 0;
        public float upTime = 2.5f;
        public StringReactiveProperty DialogueText = new StringReactiveProperty();
        public static DialogueController LocalVRInstance;
        public static DialogueController KBInstance;

        void Awake()
        {
            // A dialogue under another user's VR rig is destroyed at once. One under the local rig
            // becomes LocalVRInstance, and one with no rig becomes KBInstance.
            if (GetComponentInParent<XRUserRigController>() && !GetComponentInParent<XRUserRigController>().IsMine())
            {
                DestroyImmediate(gameObject);
                return;
            }

            if (GetComponentInParent<XRUserRigController>())
            {
                LocalVRInstance = this;
            }
            else
            {
                KBInstance = this;
            }

            if (UIText)
            {
                Hide();
            }

            if (SpatialText)
            {
                // The spatial text and the plate start fully transparent.
                SpatialText.color = new Color(SpatialText.color.r, SpatialText.color.g, SpatialText.color.b, 0f);
                Plate.material.color = new Color(Plate.material.color.r, Plate.material.color.g, Plate.material.color.b, 0f);
            }

            // Empty values are dropped, and Throttle shows only the last message once 0.25 seconds
            // pass without a new one.
            DialogueText.DistinctUntilChanged(a => a).Where(a => a != "").Throttle(TimeSpan.FromSeconds(0.25f)).Subscribe(a => UpdateText(a, upTime)).AddTo(this);

        }

        void Start()
        {
            if (HttpClientHub.Instance.RXFailedToConnect.Value)
            {
                CallDialogue("You are unauthorized to connect to".Localize() + HttpClientHub.Instance.BackEndID, 10f);
            }

            // The rendering mode is stored as a float, so it is cast to int before the enum
            // switch. Modes not listed show no message.
            ReactiveStruct.GetGlobalDict("Session").GetValueAsObservable<float>("RenderingMode").ToReactiveProperty().DistinctUntilChanged().Subscribe(a =>
            {
                switch ((WelmeTorRenderControl.RenderingMode)(int)a)
                {
                    case WelmeTorRenderControl.RenderingMode.Normal:
                        CallDialogue("Graphic changed to Normal mode");
                        break;
                    case WelmeTorRenderControl.RenderingMode.SketchMode:
                        CallDialogue("Graphic changed to Sketch mode");
                        break;
                    case WelmeTorRenderControl.RenderingMode.XRay:
                        CallDialogue("Graphic changed to XRay mode");
                        break;
                    case WelmeTorRenderControl.RenderingMode.HighQuality:
                        CallDialogue("Graphic changed to High Quality mode");
                        break;
                    case WelmeTorRenderControl.RenderingMode.NormalFast:
                        CallDialogue("Graphic changed to Fastest");
                        break;
                    default:
                        break;
                }
            }
        ).AddTo(this);

        }

        /// <summary>
        /// With an uptime of 2.5, the 2D label fades in over 0.25 s, and Hide starts after 1.25 s
        /// and fades out over another 1.25 s. The spatial version sets _counter to 2.75 for Update
        /// to count down.
        /// </summary>
        void UpdateText(string text, float Uptime)
        {
            print($"Update text ");
            // 2D UI version
            if (UIText != null)
            {
                UIText.text = text;
                UIText.CrossFadeAlpha(1.0f, 0.25f, true);
                Background.CrossFadeAlpha(1.0f, 0.25f, true);
                _upTime = Uptime;
                Invoke("Hide", Uptime / 2);
                print($"Update text KB {text}");
            }

            // Spatial UI version
            if (SpatialText)
            {
                print($"Update text XR {text}");
                SpatialText.text = text;
                _upTime = Uptime;
                _counter = Uptime + 0.25f;
            }
        }

        public void Hide()
        {
            if (UIText)
            {
                UIText.CrossFadeAlpha(0, _upTime / 2, true);
                Background.CrossFadeAlpha(0, _upTime / 2, true);
                DialogueText.Value = "";
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (GetComponentInParent<XRUserRigController>() && !GetComponentInParent<XRUserRigController>().IsMine())
            {
                return;
            }

            // Spatial UI version
            if (SpatialText == null)
            {
                return;
            }

            // Zero means no spatial message is showing.
            if (_counter == 0)
            {
                return;
            }

            Plate.gameObject.SetActive(true);

            // With _upTime 2.5 and _counter starting at 2.75: above 2.5, alpha rises from 0 to 1
            // over 0.25 s; between 2.5 and 1.25 it stays at 1; below 1.25 it falls as _counter /
            // 1.25.
            float alpha = 1;
            if (_counter > _upTime)
            {
                alpha = (0.25f - (_counter - _upTime)) / 0.25f;
            }
            else if (_counter < _upTime / 2)
            {
                alpha = _counter / (_upTime / 2);
            }
            SpatialText.color = new Color(SpatialText.color.r, SpatialText.color.g, SpatialText.color.b, alpha);
            Plate.material.color = new Color(Plate.material.color.r, Plate.material.color.g, Plate.material.color.b, alpha * 0.75f);

            _counter -= Time.deltaTime;
            // Stops once less than one frame remains, then hides the plate and clears
            // DialogueText.
            if (_counter < Time.deltaTime)
            {
                _counter = 0;
                SpatialText.color = new Color(SpatialText.color.r, SpatialText.color.g, SpatialText.color.b, 0);
                Plate.material.color = new Color(Plate.material.color.r, Plate.material.color.g, Plate.material.color.b, 0);
                Plate.gameObject.SetActive(false);
                DialogueText.Value = "";
            }
        }

        /// <summary>
        /// Repeating the message currently held clears DialogueText instead of sending it again. A
        /// later call with the same text then shows it again.
        /// </summary>
        public void CallDialogue(string displayMsg, float upT = 2.5f)
        {
            this.upTime = upT;
            displayMsg = displayMsg.Localize();
            if (DialogueText.Value != displayMsg)
            {
                DialogueText.Value = displayMsg;
            }
            else
            {
                DialogueText.Value = "";
            }
        }
    }
}
