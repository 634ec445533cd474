/*
 * Owns the LineRenderer stroke objects used by freehand annotation: at most one current stroke
 * being edited and a list of finished ones. Finishing a stroke sizes its "Collider" child to the
 * line bounds and copies the line onto a disabled LineRenderer there. Strokes can be rebuilt from
 * nested point lists or flat float lists and read back as point arrays, which is how the tool and
 * the network preview exchange them. The object hides itself while the local user is in the
 * welcome room.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class FreeHandAnnotatorController : MonoBehaviour
    {
        /// <summary>
        /// Public and mutable; the tool and the network preview read its Count to decide when to
        /// group or sync.
        /// </summary>
        public List<GameObject> FinishedStrokes = new List<GameObject>();

        [SerializeField]
        private GameObject _strokePrefab;

        private GameObject _currentStroke;

        [Header("Hover and selection style"), SerializeField]
        private Material _selectionMaterial;
        [SerializeField]
        private Material _hoverMaterial;

        void Start()
        {
            // Toggles only when InWelcomeRoom changes, and the subscription ends when this
            // component is destroyed.
            Observable.EveryUpdate().Where(x => User.LocalInstance != null).Select(x => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().Subscribe(x => gameObject.SetActive(!x)).AddTo(this);
        }

        /// <summary>
        /// An existing current stroke is either finished or destroyed before a new instance of the
        /// prefab is created under this transform at the origin.
        /// </summary>
        public void NewStroke(bool finishCurrent = false)
        {
            if(_currentStroke != null)
            {
                if(finishCurrent)
                {
                    FinishCurrentStroke();
                }
                else
                {
                    Destroy(_currentStroke);
                }
            }

            _currentStroke = Instantiate(_strokePrefab, Vector3.zero, Quaternion.identity, transform);
        }

        public void UpdateCurrentStroke(Vector3[] points)
        {
            if(_currentStroke != null)
            {
                SetPosForLineRenderer(_currentStroke, points);
            }
            else
            {
                Debug.LogWarning("[VRC UGC Freehand Annotation] Current stroke does not exist");
            }
        }

        /// <summary>
        /// Requires the stroke prefab to have a child named "Collider". The collider is placed at
        /// the line bounds' center and scaled to their size.
        /// </summary>
        public void FinishCurrentStroke()
        {
            if (_currentStroke == null)
                return;

            FinishedStrokes.Add(_currentStroke);

            //Get reference to line render
            var currentLineRenderer = _currentStroke.GetComponent<LineRenderer>();

            //Generate a collider for annotation
            var collider = _currentStroke.transform.Find("Collider");
            collider.localPosition = currentLineRenderer.bounds.center;
            collider.transform.localScale = currentLineRenderer.bounds.size;
            collider.gameObject.SetActive(true);

            //Generate a dummy line renderer for collider so we can use pivot
            var pivotLR = collider.gameObject.AddComponent<LineRenderer>();
            pivotLR.positionCount = currentLineRenderer.positionCount;
            Vector3[] points = new Vector3[currentLineRenderer.positionCount];
            currentLineRenderer.GetPositions(points);
            pivotLR.SetPositions(points);
            pivotLR.widthMultiplier = currentLineRenderer.widthMultiplier;
            pivotLR.enabled = false;

            // Clearing this ends editing; later UpdateCurrentStroke calls only log a warning until
            // NewStroke runs.
            _currentStroke = null;
        }

        public void ResetAll()
        {
            DiscardCurrentStroke();

            foreach(var stroke in FinishedStrokes)
            {
                Destroy(stroke);
            }

            FinishedStrokes.Clear();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, and the field is not cleared here.
        /// </summary>
        public void DiscardCurrentStroke()
        {
            if(_currentStroke != null)
            {
                Destroy(_currentStroke);
            }
        }

        /// <summary>
        /// Replaces every stroke: each point list becomes one finished stroke, in order.
        /// </summary>
        public void SetAllStrokes(List<List<Vector3>> allStrokePoints)
        {
            ResetAll();

            foreach (var strokePoints in allStrokePoints)
            {
                NewStroke();
                UpdateCurrentStroke(strokePoints.ToArray());
                FinishCurrentStroke();
            }
        }

        public List<List<Vector3>> GetFinishedStrokesData()
        {
            var allStrokePoints = new List<List<Vector3>>();

            foreach (var strokeObject in FinishedStrokes)
            {
                allStrokePoints.Add(new List<Vector3>(GetStrokeData(strokeObject)));
            }


            return allStrokePoints;
        }

        /// <summary>
        /// Returns an empty array and logs an error when no stroke has finished yet.
        /// </summary>
        public Vector3[] GetLastestStrokeData()
        {
            int totalFinish = FinishedStrokes.Count;
            Vector3[] allPoints = new Vector3[0];

            if (totalFinish == 0)
            {
                Debug.LogError("[VRC UGC Freehand Annotation] No stroke finished yet for free hand annotator");
                return allPoints;
            }

            GameObject lastStroke = FinishedStrokes[totalFinish-1];
            return GetStrokeData(lastStroke);

        }

        private Vector3[] GetStrokeData(GameObject stroke)
        {
            if (stroke == null)
            {
                Debug.LogError("[VRC UGC Freehand Annotation] Stroke is null");
                return new Vector3[0];
            }

            var lineRenderer = stroke.GetComponent<LineRenderer>();
            var points = new Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(points);
            return points;
        }

        /// <summary>
        /// Every three floats become one Vector3. Integer division drops any trailing one or two
        /// values, so 7 floats give 2 points. This reverses the flattening done when an annotation
        /// is grouped.
        /// </summary>
        public void InitLocal(List<List<float>> coords)
        {
            var allStrokePoints = new List<List<Vector3>>();
            for (int i = 0; i < coords.Count; i++)
            {
                var vectorList = coords[i];
                var vectorArray = new Vector3[vectorList.Count / 3];
                for (int j = 0; j < vectorArray.Length; j++)
                {
                    vectorArray[j] = new Vector3(vectorList[j * 3], vectorList[j * 3 + 1], vectorList[j * 3 + 2]);
                }
                allStrokePoints.Add(new List<Vector3>(vectorArray));
            }

            SetAllStrokes(allStrokePoints);
        }

        #region Helper Functions
        /// <summary>
        /// Replaces all positions of the current stroke's LineRenderer with the given points.
        /// </summary>
        private void SetPosForLineRenderer(GameObject go, Vector3[] points)
        {
            LineRenderer lineRenderer = _currentStroke.GetComponent<LineRenderer>();
            lineRenderer.positionCount = points.Length;
            lineRenderer.SetPositions(points);
        }
        #endregion
    }


}
