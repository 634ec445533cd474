/*
 * Shows a user's name, colour and a speaking marker. Update waits until a User with a non-empty
 * UserId is available, taken from SetUpUser when isUI is set or from a parent User otherwise.
 * SetUpIndicator then runs once: it binds the colour and name streams and polls voice status every
 * frame. _chatIndicator must be assigned, because it is used without a null check.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp
{
    public class ChatIndicator : MonoBehaviour
    {
        public string _uid;
        public GameObject _chatIndicator;
        public Text _nametag;
        public TextMeshPro _3dNameTag;
        public Image _chatIcon;
        private bool _setup;

        public bool isUI = false;

        private User _user;

        void SetUpIndicator(User user)
        {
            _setup = true;
            _uid = user.UserId;

            // DoOnSubscribe paints the current colour as soon as the stream is subscribed. Each
            // later distinct colour name is resolved through the local user and applied to every
            // assigned target.
            user.userColor
                .DistinctUntilChanged()
                .DoOnSubscribe(() =>
                {
                    var color = User.LocalInstance.GetUserColor(user.userColor.Value);

                    if (_nametag != null)
                        _nametag.color = color;
                    if (_3dNameTag != null)
                        _3dNameTag.color = color;
                    if (_chatIndicator.GetComponent<Renderer>() != null)
                        _chatIndicator.GetComponent<Renderer>().material.color = color;
                    if (_chatIcon != null)
                        _chatIcon.color = color;
                })
                .Subscribe((string a) =>
                {
                    var color = User.LocalInstance.GetUserColor(a);
                    if (_nametag != null)
                        _nametag.color = color;
                    if (_3dNameTag != null)
                        _3dNameTag.color = color;
                    if (_chatIndicator.GetComponent<Renderer>() != null)
                        _chatIndicator.GetComponent<Renderer>().material.color = color;
                    if (_chatIcon != null)
                        _chatIcon.color = color;
                }).AddTo(this);

            if (_nametag != null)
                user.RxUserName.DistinctUntilChanged().Subscribe((a) => 
                {
                    _nametag.text = a;                  
                }).AddTo(this);

            if (_3dNameTag != null)
                user.RxUserName.DistinctUntilChanged().Subscribe((a) =>
                {
                    _3dNameTag.text = a;                 
                }).AddTo(this);

            // Polled every frame. The marker is on while the user's speak status is true, except
            // for the local user, where it stays off while muted. Users with no speak entry are
            // skipped, and DistinctUntilChanged means SetActive runs only when the result flips.
            Observable.EveryUpdate().Where((_) => VoiceChatWrapper.Instance.UserSpeakStatus.ContainsKey(_uid))
                .Select((_) => VoiceChatWrapper.Instance.UserSpeakStatus[_uid] && (user != User.LocalInstance || !VoiceChatWrapper.Instance.IsMuted))
                .DistinctUntilChanged()
                .Subscribe((a) => _chatIndicator.SetActive(a)).AddTo(this);
        }

        public void SetUpUser(User user) { _user = user; }

        private void Update()
        {
            // _setup makes this run at most once. When isUI is set and no user has been given yet,
            // the null check short-circuits before UserId is read.
            if (!_setup && (isUI ? _user : GetComponentInParent<User>()) != null && (isUI ? _user.UserId : GetComponentInParent<User>().UserId) != "") SetUpIndicator(isUI ? _user : GetComponentInParent<User>());
        }
    }
}
