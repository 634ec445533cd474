// Stand-in for Battlehub's IInput: keys, pointer buttons and axes as the editor reads them.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IInput
    {
        bool GetKey(KeyCode key);
        bool GetKeyDown(KeyCode key);
        bool GetPointer(int button);
        bool GetPointerDown(int button);
        float GetAxis(InputAxis axis);
        Vector3 GetPointerXY(int pointer);
    }
}
