/*
 * Mirrors a CommentController's visibility, position, surface normal, issue tag and text across
 * the network. The owning side polls those five values every frame and sends each one under its
 * own key only when it changes. Remote copies apply whatever keys arrive, and GetNetInitData
 * supplies all five at once. The key strings must match on both sides, because the receiver looks
 * values up by the same constants.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using WelmeTor.UnityApp.Network;

namespace WelmeTor.UnityApp
{
    public class CommentControllerPreview : VRCNetBehaviour
    {
        [SerializeField] CommentController _comment;

        private static readonly string KEY_VIS = "Vis";
        private static readonly string KEY_POS = "Pos";
        private static readonly string KEY_NORMAL = "Normal";
        private static readonly string KEY_ISSUE = "Issue";
        private static readonly string KEY_TEXT = "Text";

        protected override void Awake()
        {
            base.Awake();
            // Falls back to a CommentController on the same GameObject when none is assigned in
            // the inspector; the receive and init paths use _comment without a null check.
            if(_comment == null)
                _comment = GetComponent<CommentController>();
        }

        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);
            byte[] value;
            // Each key is optional, so a partial update changes only the values it carries.
            if (receivedData.TryGetValue(KEY_VIS, out value))
            {
                _comment.SetActive(Deserialize<bool>(value));
            }

            if (receivedData.TryGetValue(KEY_POS, out value))
            {
                // Position is applied together with the current normal. When Pos and Normal arrive
                // in the same update this step runs first, so the normal step below reuses the
                // position just set.
                _comment.RepositionTag(Deserialize<Vector3>(value), _comment.PosNormal);
            }

            if (receivedData.TryGetValue(KEY_NORMAL, out value))
            {
                _comment.RepositionTag(_comment.transform.position, Deserialize<Vector3>(value));
            }

            if (receivedData.TryGetValue(KEY_ISSUE, out value))
            {
                _comment.SetIssueTag(Deserialize<string>(value));
            }

            if (receivedData.TryGetValue(KEY_TEXT, out value))
            {
                _comment.UpdateText(Deserialize<string>(value));
            }
        }


        public override Dictionary<string, byte[]> GetNetInitData()
        {
            // Builds a full snapshot with the same keys and types that OnRemoteReceiveUpdate
            // decodes; CommentLine.activeSelf is the value used as comment visibility.
            return new Dictionary<string, byte[]>()
            {
                {KEY_VIS,Serialize(_comment.CommentLine.activeSelf)},
                { KEY_POS,Serialize(_comment.transform.position)},
                { KEY_NORMAL, Serialize(_comment.PosNormal)},
                { KEY_ISSUE,Serialize(_comment.currentIssue)},
                {KEY_TEXT, Serialize(_comment.Text()) }
            };
        }

        public override void OnStartAuthority()
        {
            base.OnStartAuthority();

            // The check runs each frame while this object is active. DistinctUntilChanged drops
            // frames whose value equals the last one sent, so after reactivation only values that
            // differ from that last one are sent. AddTo(this) ends the subscription when this
            // component is destroyed.
            AddSub(Observable.EveryUpdate().Where(_ => this.gameObject != null && _comment != null && this.gameObject.activeSelf).Select(_ => _comment.CommentLine.activeSelf).DistinctUntilChanged().Subscribe(a =>
            {
                this.SyncValue(KEY_VIS, a);
            }).AddTo(this));

            AddSub(Observable.EveryUpdate().Where(_ => this.gameObject != null && _comment != null && this.gameObject.activeSelf).Select(_ => _comment.transform.position).DistinctUntilChanged().Subscribe(a =>
            {
                this.SyncValue(KEY_POS, a);
            }).AddTo(this));

            AddSub(Observable.EveryUpdate().Where(_ => this.gameObject != null && _comment != null && this.gameObject.activeSelf).Select(_ => _comment.PosNormal).DistinctUntilChanged().Subscribe(a =>
            {
                this.SyncValue(KEY_NORMAL, a);
            }).AddTo(this));

            AddSub(Observable.EveryUpdate().Where(_ => this.gameObject != null && _comment != null && this.gameObject.activeSelf).Select(_ => _comment.currentIssue).DistinctUntilChanged().Subscribe(a =>
            {
                this.SyncValue(KEY_ISSUE, a);
            }).AddTo(this));

            // Text() is read every frame, and a change is detected by string equality.
            AddSub(Observable.EveryUpdate().Where(_ => this.gameObject != null && _comment != null && this.gameObject.activeSelf).Select(_ => _comment.Text()).DistinctUntilChanged().Subscribe(a =>
            {
                this.SyncValue(KEY_TEXT, a);
            }).AddTo(this));
        }
    }
}
