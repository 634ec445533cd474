// Stand-in for Battlehub's IRTE: the runtime editor that panels reach through IOC: its windows, selection, input,
// tools, drag and drop, undo.
using System.Collections;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IRTE
    {
        RuntimeWindow ActiveWindow { get; }
        RuntimeWindow[] Windows { get; }
        event RTEEvent<RuntimeWindow> ActiveWindowChanged;
        void ActivateWindow(RuntimeWindow window);

        IRuntimeSelection Selection { get; }
        IInput Input { get; }
        RuntimeTools Tools { get; }
        IDragDrop DragDrop { get; }
        IRuntimeUndo Undo { get; }
        CameraLayerSettings CameraLayerSettings { get; }
        bool IsBusy { get; set; }

        Coroutine StartCoroutine(IEnumerator routine);
    }
}
