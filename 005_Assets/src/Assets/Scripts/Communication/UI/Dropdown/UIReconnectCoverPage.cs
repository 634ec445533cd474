/*
 * Shows reconnect progress while the network layer retries after a disconnect, and offers
 * Reconnect and Offline buttons once retrying stops. The disconnect handler is attached only while
 * the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using WelmeTor.UnityApp.Network;
using System;

namespace WelmeTor.UnityApp.UI {
    public class UIReconnectCoverPage : MonoBehaviour {
        [SerializeField] private Text _retryText;
        [SerializeField] private GameObject _buttons;
        [SerializeField] private Button _reconnect;
        [SerializeField] private Button _offline;

        private void Awake() {
            // Throttle waits for 200 ms without clicks, so a burst of clicks starts only one
            // session; the buttons stay hidden until the next disconnect event.
            _reconnect
                .OnClickAsObservable()
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Subscribe(x => {
                    _buttons.SetActive(false);
                    NetworkManager.Instance.BeginSession();
                })
                .AddTo(this);

            _offline
                .OnClickAsObservable()
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Subscribe(x => {
                    _buttons.SetActive(false);
                    NetworkManager.Instance.BeginOfflineSession();
                })
                .AddTo(this);
        }

        private void OnEnable() {
            NetworkManager.DisconnectedFromServerHandler += OnDisconnectedFromServer;
        }

        private void OnDisable() {
            NetworkManager.DisconnectedFromServerHandler -= OnDisconnectedFromServer;
        }

        /// <summary>
        /// While retrying, the counter text replaces the buttons; when retrying is false, the
        /// buttons return and the text hides. The total shown in the text is fixed.
        /// </summary>
        private void OnDisconnectedFromServer(bool retrying, int count) {
            _buttons.SetActive(!retrying);
            _retryText.text = "Trying to reconnect... (" + count + " out of 5)";
            _retryText.gameObject.SetActive(retrying);
        }
    }
} 
