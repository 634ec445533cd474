using Battlehub.RTEditor;
using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class BoolEditorWithIcon : BoolEditor
    {
        [SerializeField]
        private TextMeshProUGUI m_icon;

        public void SetIcon(string iconHex)
        {
            m_icon.text = HexCodec.HexToString(iconHex);
        }
    }
}
