using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using WelmeTor.Format;
using WelmeTor.UGC;
using UIFromCode;

namespace WelmeTor.UnityApp.UI
{
    public class UIChatsPage : UINamedPageBase
    {
        private bool _isXr;
        private bool _isCave;

        [SerializeField] private GameObject _userItemPrefab;
        [SerializeField] private GameObject collum1;
        [SerializeField] private GameObject collum2;

        private ReactiveProperty<string> _chatMessage = new ReactiveProperty<string>();

        private void Start()
        {
            // Only the UI root owned by this user builds the page; on any other root the page
            // stays empty.
            if (!UserUIRoot.IsMine(transform))
                return;
            _isXr = UserUIRoot.IsXR(transform);
            _isCave = GlobalData.Settings.caveSettings.IsActive;

            GameObject _textMultiLine = null;
            GameObject _textLabel = null;
            GameObject checkboxPrefab = null;

            // Wide prefabs apply only in cave or XR. Otherwise these stay null and are passed on
            // unchanged.
            if (_isCave || _isXr)
            {
                _textMultiLine = UIContext.GetPrefabByName("TextMultiLineWide");
                _textLabel = UIContext.GetPrefabByName("TextLabelWide");
                checkboxPrefab = UIContext.GetPrefabByName("CheckBoxWide");
            }

            UIContext ui;
            // In XR with both columns, participants and voice controls go into collum1 and chat
            // into collum2. Otherwise everything stacks on this object.
            if (_isXr && collum1 != null && collum2 != null)
            {
                ui = new UIContext(collum1, true, true);
            }
            else
            {
                ui = new UIContext(gameObject, true, true);
            }

            ReactiveCollection<Ref<KeyValuePair<BaseProperties, ChatMessage>>> chatData =
                new ReactiveCollection<Ref<KeyValuePair<UGC.BaseProperties, ChatMessage>>>();

            // Both UGC subscriptions are tied to this first context, which stays alive after `ui`
            // is reassigned to collum2.
            UGCManager.Instance.GetAddStream<ChatMessage>().Subscribe(x =>
            {
                chatData.Add(x);
            }).AddTo(ui);

            UGCManager.Instance.GetRemoveStream<ChatMessage>().Subscribe(x =>
            {
                // The loop runs over a copy because removing from chatData while enumerating it
                // would throw. Every entry with the removed _id is dropped.
                foreach (var e in chatData.ToList())
                    if (e.Value.Key._id == x.Key._id)
                        chatData.Remove(e);
            }).AddTo(ui);


            var userList = SessionManager.Instance.UserList;

            ui.Space(_isXr ? 20 : 15);
            ui.TextLabelFaded("Meeting participants".Localize() + ":", _textLabel);
            if (_isXr)
            {
                ui.Space(10);
            }
            ui.LineDividerWithoutMargins();
            ui.ListScrollable(userList, (item, user) =>
            {
                var userListItem = item.ListItemButton(null, () => { OnListItemClick(user); }, _userItemPrefab)
                    .Bind("Text", user.RxUserName.Select(a => a + (user == User.LocalInstance ? " (Me)" : ""))
                        .ToReactiveProperty())
                    .Bind("Icon", user.RxXRUserPresence.Select(a => "UserState_" + (a ? "VR" : "Desktop"))
                        .ToReactiveProperty()).gameObject.GetComponent<UIUserListItem>();
                userListItem.SetupAsUser(user);
            });

            ui.LineDividerWithoutMargins();

            // The device count is polled each frame; the checkbox is disabled while no voice
            // devices exist.
            var pushToTalkDisabled = Observable.EveryUpdate()
                .Select(x => VoiceChatWrapper.Instance.Devices.Count == 0)
                .DistinctUntilChanged()
                .ToReactiveProperty();

            User.LocalInstance.RxPushToTalk
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    VoiceChatWrapper.Instance.PushToTalk = a;
                }).AddTo(this);

            // The two spaces give 5 + 0 in XR and 15 + 8 = 23 on desktop.
            ui.Space(_isXr ? 5 : 15);
            ui.Space(_isXr ? 0 : 8);

            if (_isXr)
            {
                ui.Checkbox("Hold left trigger to talk".Localize(), User.LocalInstance.RxPushToTalk, checkboxPrefab)
                    .Bind("Disable", pushToTalkDisabled);
            }
            else
            {
                ui.Checkbox("Press and hold [M] key to talk".Localize(), User.LocalInstance.RxPushToTalk, checkboxPrefab)
                    .Bind("Disable", pushToTalkDisabled);
            }

            if (_isXr && collum2 != null && collum1 != null)
            {
                ui = new UIContext(collum2, true, true);
                ui.Space(22);
                ui.TextLabelFaded("Text Chat".Localize() + ":", _textLabel);
                ui.Space(10);
                ui.LineDividerWithoutMargins();
            }
            else
            {
                ui.Space(8);
            }


            ui.ListScrollable(chatData, (itemUI, val) =>
            {
                itemUI.Space(15);
                // The sender header is skipped when the second-to-last entry has this message's
                // uid. For a newly appended message that entry is its predecessor, so a run from
                // one sender shares one header.
                if (chatData.Count > 1 && chatData[chatData.Count - 2].Value.Key.uid == val.Value.Key.uid)
                {
                }
                else
                {
                    var userName = SessionManager.Instance.GetRxNameFromUserId(val.Value.Key.uid);
                    var userColor = SessionManager.Instance.GetRxColorFromUserId(val.Value.Key.uid);
                    // The user colour goes through GetUserColor and becomes an RGBA hex tag, e.g.
                    // "<color=#FF0000FF>Name</color> ".
                    var nameLabel = userName.CombineLatest(userColor,
                            (l, r) => "<color=#" + ColorUtility.ToHtmlStringRGBA(User.LocalInstance.GetUserColor(r)) + ">" + l + "</color> ")
                        .DistinctUntilChanged()
                        .ToReactiveProperty();
                    itemUI.TextLabelFaded(null, _textLabel).Bind("Text", itemUI.Transform(nameLabel, x => x + ":"));
                }

                var chatText = itemUI.TextMultiLine(_textMultiLine).Set("Text", val.Value.Value.text).gameObject;
                itemUI.Space(5);
                // The layout is rebuilt first so the new text's height counts before scrolling. A
                // normalized position of 0 is the bottom.
                LayoutRebuilder.ForceRebuildLayoutImmediate(chatText.transform.parent.GetComponent<RectTransform>());
                chatText.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
           });

            // Only desktop gets a text input; in XR chat is read-only here.
            if (!_isXr)
            {
                ui.LineDividerWithoutMargins();
                ui.Space(15);
                ui.ColumnLayoutBegin(2);
                ui.InputField(_chatMessage, SendChatMessage).Set("Placeholder", "Type a message here!".Localize());
                ui.Button("Send".Localize(), SendChatMessage).Set("Width", 72f);
                ui.ColumnLayoutEnd();
            }
        }

        /// <summary>
        /// Null or empty text is not sent, but the field is cleared in every case.
        /// </summary>
        private void SendChatMessage()
        {
            if (!string.IsNullOrEmpty(_chatMessage.Value))
            {
                var chat = new ChatMessage(_chatMessage.Value);
                UGCManager.Instance.CreateOrUpdate(chat, null);
            }

            _chatMessage.Value = "";
        }

        /// <summary>
        /// XR teleports the local rig; desktop moves the keyboard camera. A desktop target's camera
        /// is a head position, so in XR it is converted to a rig position first.
        /// </summary>
        void OnListItemClick(User user)
        {
            if (_isXr)
            {
                if (user == User.LocalInstance)
                {//don't teleport ourselves to ourselves. Only needed for XR.
                    return;
                }
                if (user.RxXRUserPresence.Value)
                {
                    User.LocalInstance.TeleportXRTo(user.XRRig.transform.position);
                }
                else
                {
                    User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(user.KBCam.transform.position));
                }
            }
            else
            {
                if (user.RxXRUserPresence.Value)
                {
                    User.LocalInstance.SetKBCameraPos(user.XRRig.transform.position, true);
                    User.LocalInstance.SetKBCameraRot(user.XRRig.transform.rotation, true);
                }
                else
                {
                    User.LocalInstance.SetKBCameraPos(user.KBCam.transform.position, true);
                    User.LocalInstance.SetKBCameraRot(user.KBCam.transform.rotation, true);
                }
            }
        }
    }
}
