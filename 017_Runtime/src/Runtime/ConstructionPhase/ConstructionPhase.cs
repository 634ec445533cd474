/*
 * Base component that encodes each object's construction start and end dates into a shared global
 * texture for shaders. Every instance gets a sequential id at Awake, and that id picks its pixel
 * in a point-sampled RGBAHalf texture. Changing a date or animation type rewrites that pixel.
 * Growing the texture re-encodes every registered instance and notifies each through OnUVChanged.
 * SetGlobalDate pushes the current date to shaders and notifies subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public abstract class ConstructionPhase : MonoBehaviour
    {
        /// <summary>
        /// Starts at the system's current date, so a SetGlobalDate call with today's date is a
        /// no-op until the date changes.
        /// </summary>
        static private Date _globalDate = new Date(System.DateTime.Now);

        static readonly HashSet<ConstructionPhase> ConstructionPhases =
            new HashSet<ConstructionPhase>();

        static readonly int ConstructionPhaseTime =
            Shader.PropertyToID("_ConstructionPhaseTime");
        static readonly int ConstructionPhaseTimeTex =
            Shader.PropertyToID("_ConstructionPhaseTimeTex");
        /// <summary>
        /// Only ever increases; ids freed by OnDestroy are not reused, so the texture is sized by
        /// the total ever created.
        /// </summary>
        private static int _objectIdCounter = 0;
        private static Texture2D _timeTexture;
        [SerializeField]
        private Texture2D timeTexture;
        [SerializeField]
        private Date endDate = new Date(1970, 1, 2);
        [SerializeField]
        private Date startDate = new Date(1970, 1, 1);

        [SerializeField]
        private AnimationType animationType;

        public AnimationType AnimationType
        {
            get => animationType;
            set
            {
                animationType = value;
                EncodeTimeToTexture(true);
            }
        }

        public Date EndDate
        {
            get => endDate;
            set
            {
                endDate = value;
                EncodeTimeToTexture(true);
            }
        }

        public Date StartDate
        {
            get => startDate;
            set
            {
                startDate = value;
                EncodeTimeToTexture(true);
            }
        }

        protected int ObjectTimeId
        {
            get;
            private set;
        }

        /// <summary>
        /// The id is split by texture width. For example, with width 512, id 1030 gives x = 2 and y
        /// = 6.
        /// </summary>
        protected Vector2Int ObjectTimeUVInt
        {
            get
            {
                int x = ObjectTimeId / _timeTexture.width;
                int y = ObjectTimeId - x * _timeTexture.width;
                return new Vector2Int(x, y);
            }
        }

        protected Vector2 ObjectTimeUV => new Vector2(
            (float)ObjectTimeUVInt.x / _timeTexture.width,
            (float)ObjectTimeUVInt.y / _timeTexture.height);

        protected virtual void Awake()
        {
            // The id is assigned here, so ObjectTimeUVInt and encoding must not be used before
            // Awake.
            ObjectTimeId = _objectIdCounter++;
            ConstructionPhases.Add(this);
        }

        protected virtual void OnDestroy()
        {
            ConstructionPhases.Remove(this);
        }

        /// <summary>
        /// If the texture was just created or grown, everything is re-encoded instead of one pixel.
        /// The pixel stores start days, end days and two bounds values in RGBA. Without applyNow
        /// the change is not uploaded until ApplyTimeTexture.
        /// </summary>
        public void EncodeTimeToTexture(bool applyNow)
        {
            if (ResizeTextureIfNeed())
            {
                EncodeAllTimeToTexture(applyNow);
            }
            else
            {
                Vector2 bounds = CalculateBounds();
                _timeTexture.SetPixel(
                    ObjectTimeUVInt.x,
                    ObjectTimeUVInt.y,
                    new Color(StartDate.Timestamps,
                        EndDate.Timestamps,
                        bounds.x,
                        bounds.y));
                timeTexture = _timeTexture;
                if (applyNow)
                {
                    ApplyTimeTexture();
                }
            }
        }

        protected virtual Vector2 CalculateBounds() => Vector2.zero;

        /// <summary>
        /// Resizing first means the per-object EncodeTimeToTexture calls find a big enough texture
        /// and only write their own pixels. This holds because the new area is at least 2 ×
        /// counter, which exceeds 1.2 × counter.
        /// </summary>
        public static void EncodeAllTimeToTexture(bool applyNow)
        {
            ResizeTextureIfNeed();

            foreach (ConstructionPhase c in ConstructionPhases)
            {
                c.OnUVChanged();
                c.EncodeTimeToTexture(false);
            }

            if (applyNow)
            {
                ApplyTimeTexture();
            }
        }

        private static bool ResizeTextureIfNeed()
        {
            // The texture grows once fewer than 1.2 pixels remain per assigned id.
            if (_timeTexture == null ||
                _timeTexture.width * _timeTexture.height <
                _objectIdCounter * 1.2f)
            {
                if (_timeTexture != null)
                {
                    DestroyImmediate(_timeTexture);
                }

                // The side is the next power of two of sqrt(2 × counter), with at least 512. For
                // example, 300,000 ids give sqrt(600,000) ≈ 775, then 1024. 100 ids give 16, which
                // is raised to 512.
                int size = 1 << Mathf.CeilToInt(Mathf.Log(
                   Mathf.Sqrt((_objectIdCounter) * 2),
                   2));
                size = Mathf.Max(size, 512);
                _timeTexture = new Texture2D(size, size, TextureFormat.RGBAHalf,
                    false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Point
                };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads pending SetPixel changes and rebinds the texture globally. A new texture after a
        /// resize is bound only here.
        /// </summary>
        public static void ApplyTimeTexture()
        {
            if (_timeTexture == null)
            {
                return;
            }

            _timeTexture.Apply();
            Shader.SetGlobalTexture(ConstructionPhaseTimeTex, _timeTexture);
        }

        protected virtual void OnUVChanged()
        {
        }

        protected virtual void OnGlobalDateChanged(Date globalDate)
        {
        }

        /// <summary>
        /// The equality check compares year, month and day. The shader receives the date as whole
        /// days since 1970-01-01.
        /// </summary>
        public static void SetGlobalDate(Date globalDate)
        {
            if (_globalDate == globalDate)
            {
                return;
            }

            _globalDate = globalDate;
            Shader.SetGlobalInt(ConstructionPhaseTime, globalDate.Timestamps);

            foreach (ConstructionPhase c in ConstructionPhases)
            {
                c.OnGlobalDateChanged(globalDate);
            }
        }

        /// <summary>
        /// With applyNow, each setter re-encodes and applies, so that is three pixel writes and
        /// uploads. Otherwise only the fields change, and a later EncodeTimeToTexture or
        /// EncodeAllTimeToTexture is needed before shaders see the new values.
        /// </summary>
        public void SetAnimationTypeAndDate(
            AnimationType t,
            Date s,
            Date e,
            bool applyNow)
        {
            if (applyNow)
            {
                AnimationType = t;
                StartDate = s;
                EndDate = e;
            }
            else
            {
                animationType = t;
                startDate = s;
                endDate = e;
            }
        }
    }
}
