/*
 * Drives one row of the user list. In standalone mode it hides the voice controls. Otherwise it
 * binds the row to a User and checks voice-chat state every frame to recolor the speaking
 * indicator and swap the mute and deafen icons. MuteUser and DeafUser act on the user stored by
 * SetupAsUser, so that call comes first. Muting another user is sent as a network broadcast, while
 * muting or deafening the local user changes VoiceChatWrapper directly.
 */
using UniRx;
using WelmeTor.UnityApp.Network;
using Utf8Json;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp
{
    public class UIUserListItem : MonoBehaviour
    {
        [SerializeField]
        GameObject _voiceStatus;
        [SerializeField]
        User _relatedUser;
        [SerializeField]
        GameObject _muteButton;
        [SerializeField]
        GameObject _deafButton;
        [SerializeField]
        Sprite _muteIcon;
        [SerializeField]
        Sprite _muteIconX;
        [SerializeField]
        Sprite _deafIcon;
        [SerializeField]
        Sprite _deafIconX;

        public void SetupAsUser(User user)
        {
            if (GlobalData.Options.IsStandalone)
            {
                _voiceStatus.SetActive(false);
                _muteButton.SetActive(false);
                _deafButton.SetActive(false);
            }
            else
            {
                _relatedUser = user;
                if (VoiceChatWrapper.Instance != null)
                {
                    // Only the local user can deafen themselves, so for anyone else the deafen
                    // button is made non-interactable and tinted to 75% of the default normal
                    // color.
                    if (user != User.LocalInstance)
                    {
                        _deafButton.GetComponent<Button>().interactable = false;
                        _deafButton.GetComponent<Button>().image.color = VRCStyle.DEFAULT_COLOR_SCHEME.Normal * disableDarkenMultiplier;
                    }
                    // Each frame, once VoiceChatWrapper has a speak entry for this user, the
                    // indicator is set to the full user color while they speak and half brightness
                    // otherwise; the local user also counts as silent while muted.
                    // DistinctUntilChanged writes the color only when that flag flips, and
                    // AddTo(this) ties the subscription's lifetime to this object.
                    Observable.EveryUpdate().Where(_ => VoiceChatWrapper.Instance.UserSpeakStatus.ContainsKey(user.UserId)).Select(_ => (VoiceChatWrapper.Instance.UserSpeakStatus[user.UserId] && (user != User.LocalInstance || !VoiceChatWrapper.Instance.IsMuted))).DistinctUntilChanged().Subscribe(a => _voiceStatus.GetComponent<Image>().color = a ? User.LocalInstance.GetUserColor(user.userColor.Value) : User.LocalInstance.GetUserColor(user.userColor.Value) * 0.5f).AddTo(this);
                    // The stream above ignores color changes, so this one reapplies the same
                    // coloring rule whenever the user's color value changes.
                    Observable.EveryUpdate().Where(_ => VoiceChatWrapper.Instance.UserSpeakStatus.ContainsKey(user.UserId)).Select(_ => user.userColor.Value).DistinctUntilChanged().Subscribe(_ => _voiceStatus.GetComponent<Image>().color = VoiceChatWrapper.Instance.UserSpeakStatus[user.UserId] && (user != User.LocalInstance || !VoiceChatWrapper.Instance.IsMuted) ? User.LocalInstance.GetUserColor(user.userColor.Value) : User.LocalInstance.GetUserColor(user.userColor.Value) * 0.5f).AddTo(this);
                    // Swaps the mute icon each time isMuted changes, using the crossed icon for
                    // muted.
                    Observable.EveryUpdate().Where(_ => VoiceChatWrapper.Instance.UserSpeakStatus.ContainsKey(user.UserId)).Select(_ => user.isMuted).DistinctUntilChanged().Subscribe(_ =>
                    {
                        Button muteButtonImg = _muteButton.GetComponent<Button>();
                        if (user.isMuted)
                        {
                            muteButtonImg.image.sprite = _muteIconX;
                        }
                        else
                        {
                            muteButtonImg.image.sprite = _muteIcon;
                        }
                    }).AddTo(this);
                    // Same pattern for the deafen icon, following isDeafened.
                    Observable.EveryUpdate().Where(_ => VoiceChatWrapper.Instance.UserSpeakStatus.ContainsKey(user.UserId)).Select(_ => user.isDeafened).DistinctUntilChanged().Subscribe(_ =>
                    {
                        Button deafButtonImg = _deafButton.GetComponent<Button>();
                        Button muteButtonImg = _muteButton.GetComponent<Button>();
                        if (user.isDeafened)
                        {
                            deafButtonImg.image.sprite = _deafIconX;
                        }
                        else
                        {
                            deafButtonImg.image.sprite = _deafIcon;
                        }
                    }).AddTo(this);
                }
                
            }
        }

        /// <summary>
        /// Scales the default normal color when greying out the deafen button for other users.
        /// </summary>
        float disableDarkenMultiplier = 0.75f;
        public void MuteUser ()
        {
            // For another user, the icon flips at once and a MUTE_ACTIVITY message carrying that
            // user's id and the new state is broadcast as JSON. The user's isMuted is not changed
            // here.
            if (_relatedUser != User.LocalInstance)
            {
                var muteBool = !_relatedUser.isMuted;
                Button muteButtonImg = _muteButton.GetComponent<Button>();
                if (muteBool)
                {
                    muteButtonImg.image.sprite = _muteIconX;
                }
                else
                {
                    muteButtonImg.image.sprite = _muteIcon;
                }
                MuteInfo mInfo = new();
                mInfo.uiD = _relatedUser.UserId;
                mInfo.isMuted = muteBool;
                NetworkManager.Instance.NetworkBroadcastMessage(new()
                    {
                        { User.MUTE_ACTIVITY, Serialize(mInfo) }
                    }
                );
            }
            else
            {
                // For the local user, mute toggles and deafen is cleared.
                VoiceChatWrapper.Instance.IsMuted = !VoiceChatWrapper.Instance.IsMuted;
                VoiceChatWrapper.Instance.IsDeafened = false;
            }
        }
        /// <summary>
        /// Holds the mute state from before deafening, restored when deafening ends. It is null
        /// until DeafUser first runs for the local user.
        /// </summary>
        bool? wasMute;
        public void DeafUser ()
        {
            if (_relatedUser == User.LocalInstance)
            {
                // While not deafened, the current mute state is saved; while deafened, the saved
                // value is kept. Example: an unmuted user deafens, so wasMute is false and IsMuted
                // becomes true. On undeafening, IsMuted becomes false || false, which is false. A
                // user who was muted first stays muted.
                wasMute = VoiceChatWrapper.Instance.IsDeafened ? wasMute : VoiceChatWrapper.Instance.IsMuted;
                VoiceChatWrapper.Instance.IsDeafened = !VoiceChatWrapper.Instance.IsDeafened;
                VoiceChatWrapper.Instance.IsMuted = VoiceChatWrapper.Instance.IsDeafened || wasMute.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Utf8Json turns the value into UTF-8 JSON bytes for the broadcast payload.
        /// </summary>
        protected byte[] Serialize<T> (T data)
        {
            return JsonSerializer.Serialize(data);
        }
    }
}
