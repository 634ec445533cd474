/*
 * Pages through a list of tutorial panels that appear only in standalone mode; in any other mode
 * the container is closed at start. Next and previous move a clamped index, and then SetPage
 * redraws every page, the two navigation buttons and the "page n / total" label. The other buttons
 * open external pages, or set the global "Settings"/"OrbitMode" flag and close the tutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UIStandAloneTutorial : MonoBehaviour
    {
        public GameObject _nextButton;
        public GameObject _prevButton;
        public GameObject _container;

        public List<GameObject> uiPageList = new List<GameObject>();
        /// <summary>
        /// Index into uiPageList of the visible page; NextPage and PreviousPage keep it between 0
        /// and Count - 1.
        /// </summary>
        public int currentPage;

        public Text pageNum;

        private void Start()
        {
            if (!GlobalData.Options.IsStandalone)
            {
                Close();
                return;
            }
            SetPage();
        }

        public void GoToPurchase()
        {
            Application.OpenURL("https://vendor.example/pricing/");
        }

        public void GoToStandAlone()
        {
            Application.OpenURL("https://vendor.example/help/standalone-exe/");
        }

        public void TurnRevitModeOn()
        {
            ReactiveStruct.SetGlobalValue("Settings", "OrbitMode", true);
            Close();
        }

        public void NextPage()
        {
            // On the last page the index stays where it is, but the page is still redrawn.
            if (currentPage < uiPageList.Count - 1)
            {
                currentPage += 1;
            }
            SetPage();
        }
        
        public void PreviousPage()
        {
            if (currentPage > 0)
            {
                currentPage -= 1;
            }
            SetPage();
        }

        /// <summary>
        /// Hides all pages, then shows the current one. With three pages and currentPage 1, both
        /// buttons show and the label reads "page 2 / 3". Index 0 hides previous, index 2 hides
        /// next, and a single page hides both.
        /// </summary>
        void SetPage()
        {
            _container.SetActive(true);
            foreach (GameObject page in uiPageList)
            {
                page.SetActive(false);
            }
            
            uiPageList[currentPage].SetActive(true);

            if(currentPage == 0)
            {
                _prevButton.SetActive(false);
            }
            if (currentPage < uiPageList.Count - 1)
            {
                _nextButton.SetActive(true);
            }

            if (currentPage != 0)
            {
                _prevButton.SetActive(true);
            }
            if (currentPage == uiPageList.Count - 1)
            {
                _nextButton.SetActive(false);
            }
            pageNum.text = $"page {currentPage +1} / {uiPageList.Count}";

        }

        public void Close()
        {
            _container.SetActive(false);
        }
    }
}
