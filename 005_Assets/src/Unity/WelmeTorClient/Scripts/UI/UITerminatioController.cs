/*
 * Counts down once per second after a session ends and quits the application when the count runs
 * out.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UITerminatioController : MonoBehaviour
    {
        [SerializeField] private Text _terminationMessage;

        [SerializeField] private int _terminationTime = 5;

        // Start is called before the first frame update
        void Start()
        {
            // With the default of 5, the first four ticks show 4, 3, 2 and 1 seconds. The fifth
            // tick reaches 0 without changing the text, and the sixth fails TakeWhile, which
            // completes the stream and calls Application.Quit. AddTo ties the timer to this
            // object's lifetime.
            Observable.Interval(System.TimeSpan.FromSeconds(1))
                .TakeWhile(_ => _terminationTime > 0)
                .Subscribe(_ =>
                {
                    if (_terminationTime > 0)
                    {
                        _terminationTime--;

                        if(_terminationTime > 0)
                        {
                            _terminationMessage.text = "Your session has been closed.\nWelmeTor will be closed in " + _terminationTime + " seconds";
                        }
                    }
                }, () =>
                {
                    Application.Quit();
                }).AddTo(this);
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
