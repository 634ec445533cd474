/*
 * Shows the comment thread for one hub issue and lets keyboard users post new comments. Start
 * destroys the object when no hub backend is configured, otherwise registers it in the static slot
 * for its XR or keyboard UI, builds the reply list and hides the comment page. Awake fetches
 * existing comments for _issueID into replyList, which the list built in SetUpReplyBox renders.
 * SendChatMessage posts the text held in _chatMessage under the same _issueID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UIFromCode;
using WelmeTor.UGC;
using WelmeTor.Common.Hub;
using WelmeTor.Common.HTTP;
using HttpClient = WelmeTor.Common.HTTP.HttpClient;
using Issue = WelmeTor.UGC.Issue;

namespace WelmeTor.UnityApp.UI
{
	public class UIIssueHubCommentsHeader : MonoBehaviour
	{
		[SerializeField] UnityEngine.UI.Button _backButton;

		[SerializeField] UIIssueItem _detailCard;

		[SerializeField] GameObject _ChatVerticalBox;

		// Body of the Comment Page
		[SerializeField] public GameObject _commentPage;

		/// <summary>
		/// Issue whose comments are fetched and posted to; SetUpCard sets it from a HubIssue.
		/// </summary>
		public string _issueID;

		/// <summary>
		/// The scrollable list built in SetUpReplyBox renders each comment added here.
		/// </summary>
		public ReactiveCollection<CommentType> replyList = new ReactiveCollection<CommentType>();

		/// <summary>
		/// Holds the text of the input field in the non-XR layout, and SendChatMessage reads and
		/// clears it.
		/// </summary>
		ReactiveProperty<string> _chatMessage = new ReactiveProperty<string>();
		/// <summary>
		/// Unity calls Start only after Awake, so each static slot is filled only on Start and is
		/// never filled when the object is destroyed for lack of a backend.
		/// </summary>
		public static UIIssueHubCommentsHeader KBVersionHub;
		public static UIIssueHubCommentsHeader VRVersionHub;

		bool _isXr = false;
		bool _isCave = false;

		public HubIssue _hubIssue;
		public Issue _issue;

		private void Start()
		{
			_isXr = UserUIRoot.IsXR(transform);
			_isCave = GlobalData.Settings.caveSettings.IsActive;
			if (HttpClientHub.Instance._backend.Backend.ToString() == HubStrings.NONE)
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

			SetUpReplyBox();
			_commentPage.SetActive(false);

		}


		/// <summary>
		/// Awake returns at once unless _issueID already holds a value when Unity calls it.
		/// </summary>
		async void Awake()
		{
			if (String.IsNullOrEmpty(_issueID))
			{
				return;
			}

			// set up comments
			WelmeTor.Common.HTTP.HttpClient.Response<List<IssueComment>> commentsResults = await HubGlobal.AppHubClient.GetIssueComments(HubGlobal.OrganizationID, HubGlobal.ProjectID, _issueID);
			if (!String.IsNullOrEmpty(commentsResults.ErrorMessage))
			{
				Debug.LogWarning(String.Format("[HubClient] GetIssueComments Failed. StatusCode: {0}. Error: {1}", commentsResults.StatusCode, commentsResults.ErrorMessage));
				return;
			}

			// Serializing the results and parsing them back turns the IssueComment list into a
			// CommentType list, matching fields by their JSON form.
			List<CommentType> newComments = HubGlobal.ConvertJSON<List<CommentType>>(HubGlobal.SerializeJSON(commentsResults.Results));
			foreach (CommentType comment in newComments)
			{
				replyList.Add(comment);
			}
			// The card is set from _hubIssue, not from the value SetUpCard receives.
			_detailCard.Setup(_hubIssue);
		}

		public void SetUpCard(HubIssue issue)
		{
			_issueID = issue.ID;
			Debug.Log("SET UP CARD ");
			_detailCard.Setup(issue);
		}

		void SetUpReplyBox()
		{
			var context = new UIContext(_ChatVerticalBox);

			context.ListScrollable(replyList, (itemUI, val) =>
			{
				itemUI.Space(15);
				itemUI.TextLabelFaded(val.CommentAuthor + ":");
				itemUI.TextMultiLine().Set("Text", val.Comment);
			});


			// The XR layout gets only the read-only list, with no input field or Send button.
			if (!_isXr)
			{

				context.LineDividerWithoutMargins(0);
				context.Space(15);

				context.ColumnLayoutBegin(2);
				// SendChatMessage is passed both here and to the Send button, so either input path
				// posts through it.
				context.InputField(_chatMessage, SendChatMessage).Set("Placeholder", "Type a message here!");
				context.Button("Send", SendChatMessage).Set("Width", 72f);
				context.ColumnLayoutEnd();
			}
		}

		async void SendChatMessage()
		{
			// An empty or null message is never sent.
			if (string.IsNullOrEmpty(_chatMessage.Value))
			{
				return;
			}

			IssueComment newComment = new IssueComment();
			newComment.Comment = _chatMessage.Value;
			newComment.CommentAuthor = HttpClientHub.Instance.UserEmail;
			// An empty ReplyTo posts the comment at top level rather than as a reply.
			newComment.ReplyTo = "";
			newComment.CreationDate = DateTime.Now;
			newComment.ModifiedDate = DateTime.Now;


			WelmeTor.Common.HTTP.HttpClient.Response<IssueComment> result = await HubGlobal.AppHubClient.CreateIssueComment(HubGlobal.OrganizationID, HubGlobal.ProjectID, _issueID, newComment);
			if (!string.IsNullOrEmpty(result.ErrorMessage))
			{
				Debug.LogWarning(String.Format("[HubClient] CreateIssueComment Failed. StatusCode: {0}. Error: {1}", result.StatusCode, result.ErrorMessage));
				return;

			}

			// The input is cleared only after the server accepts the comment, so a failed send
			// keeps the typed text for another try.
			_chatMessage.Value = "";

		}


	}
}
