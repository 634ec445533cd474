/*
 * Keeps the freehand strokes shown on remote clients in step with the owner's
 * FreeHandAnnotatorController. The authority watches the finished-stroke count each frame and
 * sends either the newest stroke or an empty full list. Remote copies rebuild strokes from what
 * they receive, and late joiners get every finished stroke through the init data.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class FreeHandAnnotationPreview : Network.VRCNetBehaviour
    {
        private static readonly string KEY_STROKE_POINTS = "Points";
        private static readonly string KEY_ALL_STROKE = "AllStroke";
        [SerializeField]
        private FreeHandAnnotatorController _freehandAnno;



        /// <summary>
        /// A single-stroke payload is appended as one finished stroke. A full-list payload replaces
        /// everything, and since it is handled second it overrides a stroke delivered in the same
        /// update.
        /// </summary>
        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);
            
            if (receivedData.TryGetValue(KEY_STROKE_POINTS, out byte[] data1))
            {
                Vector3[] strokesPoints = Deserialize<Vector3[]>(data1);
                _freehandAnno.NewStroke();
                _freehandAnno.UpdateCurrentStroke(strokesPoints);
                _freehandAnno.FinishCurrentStroke();
            }

            if(receivedData.TryGetValue(KEY_ALL_STROKE, out byte[] data2))
            {
                var allStrokesPoints = Deserialize<List<List<Vector3>>>(data2);
                _freehandAnno.SetAllStrokes(allStrokesPoints);
            }
        }

        public override Dictionary<string, byte[]> GetNetInitData()
        {
            var dataDict = new Dictionary<string, byte[]>();
            dataDict.Add(KEY_ALL_STROKE, Serialize(_freehandAnno.GetFinishedStrokesData()));
            return dataDict;
        }

        /// <summary>
        /// DistinctUntilChanged makes this fire only when the count changes. A count of 0 sends an
        /// empty full list so remotes clear. Any other count sends only the last finished stroke,
        /// which is appended on the remote side.
        /// </summary>
        public override void OnStartAuthority()
        {
            base.OnStartAuthority();

            AddSub(Observable.EveryUpdate().Where(_ => gameObject != null && gameObject.activeSelf && _freehandAnno != null)
                .Select(_ => _freehandAnno.FinishedStrokes.Count)
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    if(a == 0)
                    {
                        SyncValue<List<List<Vector3>>>(KEY_ALL_STROKE, new List<List<Vector3>>());
                        return;
                    }

                    Vector3[] currentPoints = _freehandAnno.GetLastestStrokeData();
                    SyncValue<Vector3[]>(KEY_STROKE_POINTS, currentPoints);

                }).AddTo(this));
        }
    }
}
