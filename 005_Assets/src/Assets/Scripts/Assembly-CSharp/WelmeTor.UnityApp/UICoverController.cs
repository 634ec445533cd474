/*
 * Shows full-screen Loading and Reconnect cover pages by switching CanvasGroups on and off, driven
 * by network, scene-loading and local-user events. Awake registers the single Instance, hides
 * everything and records an on/off flag per page. Toggle updates one page and keeps the Main group
 * visible while any page is on. Loading is raised when scene loading starts and dropped one second
 * after the local user starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WelmeTor.UnityApp.Network;

namespace WelmeTor.UnityApp
{
	public class UICoverController: MonoBehaviour
	{
		public static UICoverController Instance;

		public List<CanvasGroupMap> Groups = new List<CanvasGroupMap>();

		/// <summary>
		/// Maps each page type to its group and its current on flag. It is filled from Groups in
		/// Awake, and a repeated type keeps the last entry.
		/// </summary>
		private Dictionary<CoverPageType, KeyValuePair<CanvasGroup, bool>> _groups = new Dictionary<CoverPageType, KeyValuePair<CanvasGroup, bool>>(); 
		public CanvasGroup Main; 

		[Serializable]
		public struct CanvasGroupMap
		{
			public CoverPageType Type;
			public CanvasGroup Group;
		}
		
		public enum CoverPageType
		{
			Loading,
			Reconnect
		}
		
		private void Awake()
		{
			if (UICoverController.Instance != null)
			{
				Debug.LogWarning("[VRCUI] Duplicated cover controller found");
				// Destroys only this component, so Toggle calls keep reaching the first instance.
				Destroy(this);
				return;
			}

			UICoverController.Instance = this;
			
			this.Main = GetComponent<CanvasGroup>();
			
			this.ToggleCanvasGroup(this.Main, false);

			foreach (var pair in this.Groups)
			{
				this._groups[pair.Type] = new KeyValuePair<CanvasGroup, bool>(pair.Group, false);
				this.ToggleCanvasGroup(pair.Group, false);
			}

			NetworkManager.DisconnectedFromServerHandler += OnDisconnectedFromServer;
			NetworkManager.ConnectedToServerHandler += OnConnectedToServer;
			BIMManager.SceneLoadingStartedHandler += OnOneTimeLoadStarted;
			User.OnLocalUserStarted += OnLocalUserStarted;
		}

		private void OnDestroy()
		{
			NetworkManager.DisconnectedFromServerHandler -= OnDisconnectedFromServer;
			NetworkManager.ConnectedToServerHandler -= OnConnectedToServer;
			BIMManager.SceneLoadingStartedHandler -= OnOneTimeLoadStarted;
			User.OnLocalUserStarted -= OnLocalUserStarted;
		}

		public void Toggle(CoverPageType groupType, bool on)
		{
			Debug.Log($"[VRCUI.CoverPage] Toggle{groupType} : {on}");
			
			if (_groups.TryGetValue(groupType, out var pair))
			{
				this.ToggleCanvasGroup(pair.Key, on);
				_groups[groupType] = new KeyValuePair<CanvasGroup, bool>(pair.Key, on);
				
				if (on)
				{
					this.ToggleCanvasGroup(this.Main, true);
				}
				else
				{
					// The variable ends true only when every flag is false, so Main is shown if
					// any page is still on. Example: turning off Reconnect while Loading is on
					// gives flags true and false, the variable ends false, and Main stays visible.
					bool anyGroupOn = true;
					foreach (var item in _groups)
					{
						anyGroupOn &= !item.Value.Value;
					}
					this.ToggleCanvasGroup(this.Main, !anyGroupOn);
				}
			}
			else
			{
				Debug.LogError($"[VRCUI.CoverPage] Unable to find the group{groupType}");
			}
		}

		private void ToggleCanvasGroup(CanvasGroup canvasGroup, bool on)
		{
			// Hiding also stops raycasts and interaction, so a hidden cover can't swallow clicks.
			canvasGroup.alpha = on ? 1: 0;
			canvasGroup.blocksRaycasts = on;
			canvasGroup.interactable = on;
		}

		#region Network callbacks
		
		private void OnDisconnectedFromServer(bool retrying, int count)
		{
			this.Toggle(CoverPageType.Reconnect,true);
		}
		
		
		private void OnConnectedToServer()
		{
			this.Toggle(CoverPageType.Reconnect,false);
		}

		#endregion

		#region AppCallbacks 
		
		private void OnOneTimeLoadStarted()
		{
			// Cancels any pending delayed hide, so it can't drop the Loading page raised here.
			this.CancelInvoke();
			this.Toggle(CoverPageType.Loading, true);
		}

		private void OnLocalUserStarted()
		{
			this.CancelInvoke();
			// Restarts the one-second delay. The call is made by method name, so renaming
			// InternalLocalUserStarted breaks it.
			this.Invoke("InternalLocalUserStarted", 1f);
		}

		private void InternalLocalUserStarted()
		{
			this.Toggle(CoverPageType.Loading, false);
		}

		#endregion
	}
}
