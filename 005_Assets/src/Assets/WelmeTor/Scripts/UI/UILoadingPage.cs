/*
 * Mirrors BIMManager's load progress and status onto a slider and a text field every frame, unless
 * the scene builder is in use or no slider is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace WelmeTor.UnityApp.UI
{
    public class UILoadingPage : MonoBehaviour
    {
        [SerializeField] Slider progress;
        [SerializeField] Text status;

        void Start()
        {
            if (!BIMManager.UseSceneBuilder && progress !=  null)
            {
                // Progress is clamped to 0–100, and each distinct status is logged.
                Observable.EveryUpdate().Select(x => BIMManager.Instance.GetLoadProgress())
                    .DistinctUntilChanged().Subscribe(x => progress.value = Mathf.Clamp(x, 0, 100)).AddTo(this);

                Observable.EveryUpdate().Select(x =>BIMManager.Instance.GetLoadStatus().Localize())
                     .DistinctUntilChanged().Subscribe(x => { Debug.Log("[Loading status] " + x); status.text = x; }).AddTo(this);
            }
        }

    }
}
