/*
 * Runs a stack of pages that slide in sideways, each made from the content prefab and filled by
 * its BuildAction. The page on screen is _currentView, and earlier pages wait in _contentStack.
 * Pushing slides the old page halfway out and hides it; popping slides the current page fully out,
 * destroys it and slides the previous one back. The title, back button and previous-page label are
 * refreshed from these two fields after each push or pop. With hideIfNoContent, the whole panel
 * slides in with the first page and out with the last.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UIPushInPage : MonoBehaviour
    {
        /// <summary>
        /// Content is always replaced by PushPage, so any value the caller sets is lost. PopAction
        /// runs only when this page is the current one being popped; pages skipped by a multi-page
        /// pop never run it.
        /// </summary>
        public struct PageView
        {
            public string Title;
            public RectTransform Content;
            public Action<RectTransform> BuildAction;
            public Action PopAction;
        }

        protected readonly Stack<PageView> _contentStack = new Stack<PageView>();
        /// <summary>
        /// Null means no page is shown. The stack holds only pages that were current before a later
        /// push.
        /// </summary>
        protected PageView? _currentView = null;
        [SerializeField] protected bool hideIfNoContent;
        [SerializeField] protected TextMeshProUGUI title;
        [SerializeField] protected Button back;
        [SerializeField] protected TextMeshProUGUI prev;
        [SerializeField] protected RectTransform contentRoot;
        [SerializeField] protected RectTransform contentPrefab;

        protected virtual void Start()
        {
            back.onClick.RemoveAllListeners();
            back.onClick.AddListener(() => PopPage());
            // The panel starts off screen only if no page was pushed before Start.
            if (hideIfNoContent && _currentView == null)
            {
                RectTransform rect = GetComponent<RectTransform>();
                rect.anchoredPosition = GetOutOfViewPosition(rect);
            }
        }
        /// <summary>
        /// Returns the anchored position that puts the rect just past its own edge. For example,
        /// pivot.x, anchorMin.x and anchorMax.x all equal to 1 with width 300 give (300, 0); all
        /// equal to 0 give (-300, 0). Any other setup returns zero, so that rect does not leave the
        /// screen.
        /// </summary>
        protected virtual Vector3 GetOutOfViewPosition(RectTransform rect)
        {
            if (rect.pivot.x.Equals(1))
            {
                if (rect.anchorMin.x.Equals(1))
                {
                    if (rect.anchorMax.x.Equals(1))
                    {
                        return new Vector3(rect.sizeDelta.x, 0);
                    }
                }
            }
            if (rect.pivot.x.Equals(0))
            {
                if (rect.anchorMin.x.Equals(0))
                {
                    if (rect.anchorMax.x.Equals(0))
                    {
                        return new Vector3(-rect.sizeDelta.x, 0);
                    }
                }
            }

            return Vector3.zero;
        }
        protected virtual void PushPage(PageView newView)
        {
            RectTransform content = Instantiate(contentPrefab, contentRoot, false);
            newView.Content = content;
            newView.BuildAction?.Invoke(content);

            // This runs after BuildAction, so any size the build sets is used for the off-screen
            // start that AnimateNewPushIn slides to zero.
            content.anchoredPosition = GetOutOfViewPosition(content);

            // The old page is kept on the stack so a pop can bring it back; its content is hidden
            // once its half-out slide ends.
            if (_currentView.HasValue)
            {
                _contentStack.Push(_currentView.Value);
                if (_currentView.Value.Content != null)
                {
                    var oldContent = _currentView.Value.Content;
                    AnimateOldPushOut(oldContent, () => oldContent.gameObject.SetActive(false));
                }
            }
            _currentView = newView;

            title.text = newView.Title;
            if (newView.Content != null)
            {
                newView.Content.gameObject.SetActive(true);
            }
            UpdateBackButtonAndPrevText();

            // For the first page of a hidden panel, the panel itself slides in, and the content is
            // placed straight at zero instead of sliding too.
            if (hideIfNoContent && _contentStack.Count == 0)
            {
                AnimateNewPushIn(GetComponent<RectTransform>());
                content.anchoredPosition = Vector2.zero;
            }
            else
            {
                AnimateNewPushIn(content);
            }
        }

        protected virtual void UpdateBackButtonAndPrevText()
        {
            // The back button shows for any current page, including the first; the previous-page
            // label is filled only when a page lies beneath.
            back.gameObject.SetActive(_currentView != null);
            prev.text = "";
            if (_currentView == null)
            {
                return;
            }
            if (_contentStack.Count > 0)
            {
                prev.text = _contentStack.Peek().Title;
            }
        }

        protected virtual void PopPage(int count = 1)
        {
            PopStackAndPage(count);
            UpdateBackButtonAndPrevText();
        }

        /// <summary>
        /// Pops count pages but never more than exist. Example: count 3 with stack A, B, C (C on
        /// top): the current page slides out, C is popped, and the loop runs min(2, 2) = 2 times,
        /// destroying C and then B, leaving A shown.
        /// </summary>
        protected virtual void PopStackAndPage(int count = 1)
        {
            if (_currentView == null)
            {
                return;
            }
            // PopAction runs before the page's content is taken down.
            _currentView.Value.PopAction?.Invoke();
            RectTransform content = null;
            if (_currentView.Value.Content != null)
            {
                content = _currentView.Value.Content;
                title.text = "";
            }
            _currentView = null;
            prev.text = "";
            back.gameObject.SetActive(false);
            // When no page will remain and hideIfNoContent is set, the whole panel slides out
            // instead. The content is destroyed when the slide ends, in either case.
            AnimateCurrentPushOut(_contentStack.Count <= 0 && hideIfNoContent ? GetComponent<RectTransform>() : content,
                () =>
                {
                    if (content != null)
                    {
                        Destroy(content.gameObject);
                    }
                });

            // With an empty stack, _currentView stays null and nothing is shown.
            if (_contentStack.Count <= 0)
            {
                return;
            }

            _currentView = _contentStack.Pop();
            int count2 = _contentStack.Count;
            // Pages passed over are destroyed at once, with no animation and no PopAction.
            for (int i = 0; i < Mathf.Min(count - 1, count2); i++)
            {
                if (_currentView.Value.Content != null)
                {
                    Destroy(_currentView.Value.Content.gameObject);
                }
                _currentView = _contentStack.Pop();
            }
            title.text = _currentView.Value.Title;
            if (_currentView.Value.Content == null)
            {
                return;
            }
            // The page was hidden when it was pushed under, so it is shown again before sliding
            // back from its half-out position.
            _currentView.Value.Content.gameObject.SetActive(true);
            AnimateOldPushBack(_currentView.Value.Content);
        }
        protected virtual void AnimateNewPushIn(RectTransform target, Action onComplete = null)
        {
            LeanTween.move(target, Vector3.zero, 0.333f)
                .setEaseOutCubic()
                .setOnComplete(onComplete);
        }

        protected virtual void AnimateCurrentPushOut(RectTransform target, Action onComplete = null)
        {   
            LeanTween.move(target, GetOutOfViewPosition(target), 0.333f)
                .setEaseInCubic()
                .setOnComplete(onComplete);
        }

        protected virtual void AnimateOldPushOut(RectTransform target, Action onComplete = null)
        {
            // Moves half the off-screen distance the other way; for example, a right-edge rect 300
            // wide goes to (-150, 0) while the new page enters from the right.
            LeanTween.move(target, -GetOutOfViewPosition(target) / 2, 0.333f)
                .setEaseInOutCubic()
                .setOnComplete(onComplete);
        }
        protected virtual void AnimateOldPushBack(RectTransform target, Action onComplete = null)
        {
            LeanTween.move(target, Vector3.zero, 0.333f)
                .setEaseInOutCubic()
                .setOnComplete(onComplete);
        }
        protected virtual void ReturnToRoot()
        {
            if (_contentStack.Count == 0)
            {
                return;
            }
            // Popping as many pages as the stack holds walks back down to the bottom page, which
            // stays shown.
            PopPage(_contentStack.Count);
        }
    }
}
