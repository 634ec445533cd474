// Stand-in for Battlehub's ToolBar: the scene window's tool buttons (move, rotate, scale, view).
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class ToolBar : MonoBehaviour
    {
        public void SetTool(RuntimeTool tool)
        {
            IRTE editor = IOC.Resolve<IRTE>();
            if (editor != null) editor.Tools.Current = tool;
        }
    }
}
