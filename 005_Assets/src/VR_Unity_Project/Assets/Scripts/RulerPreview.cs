/*
 * Keeps a Ruler's line visibility and its two endpoint positions in step across the network. The
 * side with authority checks the ruler every frame in OnStartAuthority and sends each value under
 * its own key, but only when that value changes. Remote copies apply those keys in
 * OnRemoteReceiveUpdate. GetNetInitData packs all three values at once, so a receiver can be given
 * the whole current state.
 */
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class RulerPreview : Network.VRCNetBehaviour
    {
        [SerializeField] private Ruler _ruler;
        
        /// <summary>
        /// The sending methods and the receiving method below share these keys, so a value is
        /// applied only if both sides use the same string.
        /// </summary>
        private static readonly string KEY_LINE_VIS = "LineVis";
        private static readonly string KEY_START_POS = "StartPos";
        private static readonly string KEY_END_POS = "EndPos";

        public override void OnRemoteReceiveUpdate(System.Collections.Generic.Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);
            
            byte[] data;
            // Each key is handled on its own, so an update that carries only one key changes only
            // that part of the ruler.
            if (receivedData.TryGetValue(KEY_LINE_VIS, out data))
            {
                _ruler.SetActive(Deserialize<bool>(data));
            }
            
            if (receivedData.TryGetValue(KEY_START_POS, out data))
            {
                // The received start is paired with the end point's current position, so only the
                // start is replaced; the end case below does the same the other way round.
                _ruler.UpdateRuler(Deserialize<Vector3>(data), _ruler.EndPoint.transform.position);
            }
            if (receivedData.TryGetValue(KEY_END_POS, out data))
            {
                _ruler.UpdateRuler(_ruler.StartPoint.transform.position, Deserialize<Vector3>(data));
            }
        }

        public override System.Collections.Generic.Dictionary<string, byte[]> GetNetInitData()
        {
            var dict = new System.Collections.Generic.Dictionary<string, byte[]>();
            
            dict.Add(KEY_LINE_VIS, Serialize(_ruler.Line.activeSelf));
            dict.Add(KEY_START_POS, Serialize(_ruler.StartPoint.transform.position));
            dict.Add(KEY_END_POS, Serialize(_ruler.EndPoint.transform.position));
            
            return dict;
        }
        
        public override void OnStartAuthority()
        {
            base.OnStartAuthority();
            
            // Each stream reads one value per frame and skips frames where the object is inactive
            // or the ruler is missing. It sends the value only when it differs from the last one
            // sent. DistinctUntilChanged always passes its first element, so the first value read
            // is sent as well.
            AddSub(
                Observable.EveryUpdate()
                    .Where(_ => this.gameObject != null && this.gameObject.activeSelf && _ruler != null)
                    .Select(_ => _ruler.Line.activeSelf)
                    .DistinctUntilChanged()
                    .Subscribe(a =>
                    {
                        SyncValue(KEY_LINE_VIS, a);
                    })
                    .AddTo(this));
            
            AddSub(
                Observable.EveryUpdate()
                    .Where(_ => this.gameObject != null && this.gameObject.activeSelf && _ruler != null)
                    .Select(_ => _ruler.StartPoint.transform.position)
                    .DistinctUntilChanged()
                    .Subscribe(a =>
                    {
                        SyncValue(KEY_START_POS, a);
                    })
                    .AddTo(this));

            AddSub(
                Observable.EveryUpdate()
                    .Where(_ => this.gameObject != null && this.gameObject.activeSelf && _ruler != null)
                    .Select(_ => _ruler.EndPoint.transform.position)
                    .DistinctUntilChanged()
                    .Subscribe(a =>
                    {
                        SyncValue(KEY_END_POS, a);
                    })
                    .AddTo(this));
        }
    }
}
