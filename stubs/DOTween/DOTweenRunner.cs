// Stand-in for DOTween's runner component: advances the running tweens each frame of the player loop.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenRunner : MonoBehaviour
    {
        private void Update() { DOTween.Update(Time.deltaTime); }
    }
}
