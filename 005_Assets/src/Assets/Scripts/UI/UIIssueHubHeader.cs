/*
 * Fills the issue hub header with the active backend's logo and label and keeps the refresh
 * button's state and tooltip in step with the app. Start removes the header when no backend is
 * selected and registers it in the static slot for its XR or keyboard UI. It then wires reactive
 * streams: a per-frame poll copies the UGCManager refresh flag into RXRefreshDisable. That flag,
 * combined with the send and connection flags, drives the button's interactability, its hover
 * state and a reason string for the tooltip. GoToProjectPage and RefreshIssues are public entry
 * points, opening the backend's web page or reloading, refreshing or warning when offline.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;


namespace WelmeTor.UnityApp.UI
{
	public class UIIssueHubHeader : MonoBehaviour
	{
		[SerializeField] Text _header;
		[SerializeField] Text _hub;
		[SerializeField] Text _project;
		[SerializeField] Text _button;
		[SerializeField] Image _logo;
		[SerializeField] Sprite _welmeTorLogo;
		[SerializeField] Sprite _bim360Logo;
		[SerializeField] Sprite _bimtrackLogo;
		[SerializeField] Sprite _fulcrumLogo;
		[SerializeField] UnityEngine.UI.Button _refreshButton;
		public static UIIssueHubHeader KBVersionHub;
		public static UIIssueHubHeader VRVersionHub;

		bool _isXr = false;
		bool _isCave = false;

		void Start()
		{
			_isXr = UserUIRoot.IsXR(transform);
			_isCave = GlobalData.Settings.caveSettings.IsActive;
			if (HubGlobal.BackendID == HubGlobal.BackendType.None)
			{
				Destroy(gameObject);
				return;
			}
			if (_isXr)
			{
				VRVersionHub = this;
			}
			else
			{
				KBVersionHub = this;
			}

			switch (HubGlobal.BackendID)
			{
				case HubGlobal.BackendType.BIM360:
					_logo.sprite = _bim360Logo;
					_button.text = "Autodesk® BIM 360™";
					break;
				case HubGlobal.BackendType.BIMTrack:
					_logo.sprite = _bimtrackLogo;
					_button.text = "BIMTrack™ Hub";
					break;
				case HubGlobal.BackendType.Fulcrum:
					_logo.sprite = _fulcrumLogo;
					_button.text = "Fulcrum Plus™ Hub";
					break;
				case HubGlobal.BackendType.WelmeTor:
					_logo.sprite = _welmeTorLogo;
					_button.text = "WelmeTor Issue Hub";
					break;
				default:
					_logo.sprite = _welmeTorLogo;
					// Backends without their own case keep the default logo and use the enum name
					// as the label, giving something like "Foo Hub" for a value named Foo.
					_button.text = $"{HubGlobal.BackendID} Hub";
					break;
			}

			// refresh button interactability
			Observable.EveryUpdate().Subscribe((_) =>
			{
				RXRefreshDisable.Value = UGCManager.Instance.isRefreshing;
			}).AddTo(this);

			// The hover state is true while a refresh runs or the connection has failed, and it
			// turns the tooltip on.
			ReactiveProperty<bool> RXRefreshButtonHoverState = Observable.DistinctUntilChanged(Observable.CombineLatest(RXRefreshDisable, HttpClientHub.Instance.RXFailedToConnect, (l, r) =>
			{
				return l || r;
			})).ToReactiveProperty();

			// A true value here means disabled: a refresh is running or an issue is still being
			// sent.
			ReactiveProperty<bool> RXRefreshButtonInteractable = Observable.DistinctUntilChanged(Observable.CombineLatest(RXRefreshDisable, IssueGenerator.Instance.RXStillSending, (l, r) =>
			{
				return l || r;
			})).ToReactiveProperty();

			ReactiveProperty<string> disableReasonRp = new ReactiveProperty<string>();
			disableReasonRp.Value = "";
			Observable.DistinctUntilChanged(RXRefreshButtonInteractable).Subscribe((bool isDisabled) =>
			{
				_refreshButton.interactable = !isDisabled;

				if (isDisabled)
				{
					// The reasons are checked in a fixed order, so a running refresh wins over a
					// pending send, which wins over a lost connection.
					if (RXRefreshDisable.Value)
					{
						disableReasonRp.Value = "Waiting for refresh results.";
					}
					else if (IssueGenerator.Instance.RXStillSending.Value)
					{
						disableReasonRp.Value = "Please wait for Issue to be sent.";
					}
					else if (HttpClientHub.Instance.RXFailedToConnect.Value)
					{
						disableReasonRp.Value = "Attempting to reconnect.";
					}
				}
				else
				{
					// Clearing the reason leaves the tooltip empty once the button is usable
					// again.
					disableReasonRp.Value = "";
				}

			}).AddTo(this);

			TooltipHoverTrigger.AttachHoverTipTrigger(_refreshButton.gameObject, RXRefreshButtonHoverState, disableReasonRp);
		}

		/// <summary>
		/// Only BIM 360, WelmeTor and BIMTrack open a page. For any other backend ID the call does
		/// nothing.
		/// </summary>
		public void GoToProjectPage()
		{
			if (HttpClientHub.Instance.BackEndID == HubStrings.BIM360)
			{
				Application.OpenURL("https://docs.b360.autodesk.com/projects/" + HttpClientHub.Instance.ProjectID + "/issues");
			}
			else if (HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
			{
				// The staging flag picks between two base addresses for the WelmeTor hub.
				string baseUrl = HttpClientHub.Instance.staging ? "https://staging-app.issuehub.example/hubs" : "https://app.issuehub.example/hubs";
				Application.OpenURL(baseUrl + "/" + HttpClientHub.Instance.Organization + "/" + HttpClientHub.Instance.ProjectID + "/issues");
			}
			else if (HttpClientHub.Instance.BackEndID == HubStrings.BIMTrack)
			{
				Application.OpenURL("https://" + HttpClientHub.Instance._backend.OrganizationName + ".bimtrackapp.co/Projects/" + HttpClientHub.Instance.ProjectID);
			}
		}

		/// <summary>
		/// Initialized with its field, so it exists before Start subscribes to it.
		/// </summary>
		readonly ReactiveProperty<bool> RXRefreshDisable = new ReactiveProperty<bool>();

		public void RefreshIssues()
		{
			// A failed connection triggers a full hub reload rather than an issue refresh.
			if (HttpClientHub.Instance.RXFailedToConnect.Value)
			{
				UGCManager.Instance.ReloadHub();
			}
			else if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				// The warning goes to the dialogue of the UI this header belongs to, keyboard or
				// local VR.
				if (!UserUIRoot.IsXR(transform))
				{
					DialogueController.KBInstance.CallDialogue("Unable to Refresh, please check your internet connection.", 1.0f);
				}
				else
				{
					DialogueController.LocalVRInstance.CallDialogue("Unable to Refresh, please check your internet connection.", 1.0f);
				}
			}
			else
			{
				UGCManager.Instance.RefreshIssues();
			}
		}
	}
}
