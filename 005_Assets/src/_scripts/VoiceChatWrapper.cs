/*
 * Keeps one voice chat controller in step with the application. It configures the voice components
 * on startup, mirrors microphone and echo-cancellation choices through reactive properties, and
 * each frame refreshes speaking states and the device list. Awake must run first, since Update
 * uses the components it fetches.
 */
using System.Linq;
using Dissonance;
using Dissonance.Config;
using UnityEngine; using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using UniRx;

namespace WelmeTor.UnityApp
{
    public class VoiceChatWrapper : MonoBehaviour
    {
        public static VoiceChatWrapper Instance;
        public List<string> Devices;

        private DissonanceComms _controller;
        private VoiceBroadcastTrigger _broadcast;
        public Dictionary<string, bool> UserSpeakStatus = new Dictionary<string, bool>();
        public ReactiveCollection<string> DevicesRp = new ReactiveCollection<string>();
        public ReactiveProperty<string> CurrentDeviceRp = new ReactiveProperty<string>();
        public ReactiveProperty<string> EchoCancellingRp = new ReactiveProperty<string>();
        
        /// <summary>
        /// The first instance becomes Instance, and later ones remove only this component. In
        /// standalone mode the whole object is destroyed and no voice components are set up.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                if (GlobalData.Options.IsStandalone)
                {
                    DestroyImmediate(gameObject);
                    return;
                }
                    
                _controller = GetComponent<DissonanceComms>();
                _broadcast = GetComponent<VoiceBroadcastTrigger>();

                _broadcast.Mode = CommActivationMode.PushToTalk;
                _controller.LocalPlayerName = GlobalData.Options.UserName;

                EchoCancellingRp.Value = VoiceSettings.Instance.AecSuppressionAmount.ToString();
                CurrentDeviceRp.Value = string.IsNullOrEmpty(_controller.MicrophoneName) ? "Default" : _controller.MicrophoneName;

                // "Default" in the reactive value stands for an empty microphone name.
                // DistinctUntilChanged skips repeated values, and AddTo(this) ends the
                // subscription along with this component.
                CurrentDeviceRp.DistinctUntilChanged().Subscribe(x => _controller.MicrophoneName = x == "Default" ? "" : x).AddTo(this);

                EchoCancellingRp.DistinctUntilChanged().Subscribe((x =>
                {
                    // The value is an AecSuppressionLevels name; strings that do not parse are
                    // ignored and leave the setting unchanged.
                    if (System.Enum.TryParse(x, out AecSuppressionLevels aec))
                    {
                        VoiceSettings.Instance.AecSuppressionAmount = aec;
                    }
                })).AddTo(this);
            }
            else
            {
                Destroy(this);
            }
        }

        private void Update()
        {
            // Voice runs only while a local user exists.
            _controller.enabled = User.LocalInstance != null;

            foreach (var player in _controller.Players)
            {
                // Entries are added or updated per player name and are not removed when a player
                // leaves.
                UserSpeakStatus[player.Name] = player.IsSpeaking;
            }

            if (User.LocalInstance != null)
            {
                // Disable/enable mic if user is texting
                _broadcast._isTexting = User.LocalInstance.DesktopUserInstance.Texting;
            }

            // The list is rebuilt from the system each frame, with "Default" put first only when
            // at least one device exists.
            Devices = Microphone.devices.ToList();

            if (Devices.Count > 0)
            {
                Devices.Insert(0, "Default");
                // DevicesRp is changed by removing and adding single items rather than being
                // replaced, so subscribers see only real changes.
                foreach (var device in DevicesRp.ToList())
                {
                    if (!Devices.Contains(device))
                        DevicesRp.Remove(device);
                }

                // If the selected device was unplugged, the choice falls back to "Default", which
                // the subscription turns into an empty microphone name.
                if (!Devices.Contains(CurrentDeviceRp.Value))
                {
                    CurrentDeviceRp.Value = "Default";
                }

                foreach (var device in Devices)
                {
                    if (!DevicesRp.Contains(device))
                        DevicesRp.Add(device);
                }
            }
            else
            {
                DevicesRp.Clear();
            }
        }

        /// <summary>
        /// Sets the microphone directly, without updating CurrentDeviceRp.
        /// </summary>
        public void ChangeDevice(string deviceName)
        {
            _controller.MicrophoneName = deviceName;
        }

        /// <summary>
        /// These properties read as false and ignore writes when the components were never fetched,
        /// as in standalone mode or on a duplicate.
        /// </summary>
        public bool IsMuted
        {
            get => _controller != null && _controller.IsMuted;
            set
            {
                if (_controller == null) return;
                _controller.IsMuted = value;
            }
        }

        public bool IsDeafened
        {
            get => _controller != null && _controller.IsDeafened;
            set
            {
                if (_controller == null) return;
                _controller.IsDeafened = value;
            }
        }

        public bool PushToTalk
        {
            get => _broadcast != null && _broadcast.Mode == CommActivationMode.PushToTalk;
            set
            {
                if (_broadcast == null) return;
                // Turning push-to-talk off switches to voice activation.
                _broadcast.Mode = value ? CommActivationMode.PushToTalk : CommActivationMode.VoiceActivation;
            }
        }
    }
}
