/*
 * Holds one issue row's data: the issue, its texture and a flag for a failed send.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    public class IssueItemModel 
    {
        public HubIssue AssignedIssue;
        public Texture2D ssTexture;
        public bool failedToSend = false;
    }
}
