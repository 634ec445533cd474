/*
 * Shows one prefab instance under this object for each user in the session, keyed by user, adding
 * one when a user joins and destroying it when they leave. The add subscription first runs over
 * the users already in the list, then handles later additions. In standalone mode nothing is
 * built.
 */
using TMPro;
using UnityEngine;
using UniRx;
using WelmeTor.UGC;
using UIFromCode;
using System.Collections.Generic;

namespace WelmeTor.UnityApp.UI
{
	public class UIChatVoiceNotification : MonoBehaviour
	{
		[SerializeField] private GameObject textPrefab;

		private void Start()
		{
			// In standalone mode the object is destroyed at once and returns before any
			// subscription is made.
			if (GlobalData.Options.IsStandalone)
			{
				DestroyImmediate(gameObject);
				return;
			}

			var ui = new UIFromCode.UIContext(gameObject, true, true);

			SessionManager.Instance.UserList.ObserveAdd().Select(a => a.Value)
				.Where(a => !_remoteUserRep.ContainsKey(a))
				.DoOnSubscribe(() => 
					{
					// Users already in the list get a representation here, before new additions
					// arrive; a later add for a user who already has an entry is dropped by the
					// Where filter.
					foreach (User user in SessionManager.Instance.UserList)
						{
							
							HandleUserJoined(user);
						}
					}
				)
				.Subscribe(a =>
				{
					HandleUserJoined(a);
				}).AddTo(this);
			

			// The local user is never removed through this path, and users without an entry are
			// ignored.
			SessionManager.Instance.UserList.ObserveRemove().Select(a => a.Value)
				.Where(a => a != User.LocalInstance && _remoteUserRep.ContainsKey(a))
				.Subscribe(a =>
				{
					HandleUserLeft(a);
				}).AddTo(this);
		}

		public Dictionary<string, bool> prevUserSpeakStatus = new Dictionary<string, bool>();

		private Dictionary<User, GameObject> _remoteUserRep = new Dictionary<User, GameObject>();

		private void HandleUserJoined(User user)
		{
			GameObject g = Instantiate(textPrefab);
			g.transform.SetParent(transform, false);
			// GetComponentInParent checks the new instance itself before its parents, which are
			// now this object's hierarchy.
			g.GetComponentInParent<ChatIndicator>().SetUpUser(user);
			_remoteUserRep[user] = g;
		}

		private void HandleUserLeft(User user)
		{
			if (_remoteUserRep.TryGetValue(user, out GameObject rep))
			{
				Destroy(rep);
			}

			_remoteUserRep.Remove(user);
		}
	}
}
