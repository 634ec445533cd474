/*
 * Drives a calendar picker for a due date that starts 14 days from today. The selection lives in
 * currentDay, currentMonth and currentYear. The month and year arrows and lists only move that
 * selection, relabel and rebuild the day grid through SetUpDay. dueDate is recomputed only when
 * UpdateTextbox runs, as on a day click, when the day dropdown opens, or in a dropdown callback.
 * SetUpDay stores the leading blank count in daysToSkip, which the highlight passes then use to
 * find the selected day's cell. The owned keyboard and XR instances register in static slots, and
 * a day click writes to both.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


namespace WelmeTor.UnityApp.UI
{

    public class DateInputController : MonoBehaviour
    {
        /// <summary>
        /// Committed date, rebuilt from the three selection fields by UpdateTextbox.
        /// </summary>
        public DateTime dueDate = DateTime.Today.AddDays(14);
        public int currentDay = 1;
        public int currentMonth = 1;
        public int currentYear = 2020;
        /// <summary>
        /// Navigation reaches from the year before currentDate to currentDate's year plus yearcap,
        /// e.g. 30 years ahead.
        /// </summary>
        private int yearcap = 30;

        /// <summary>
        /// Captured when the component is created; every navigation limit is measured from its
        /// year, and the year-back arrow also compares against its month.
        /// </summary>
        private DateTime currentDate = DateTime.Today;

        public TextMeshProUGUI txtMonth;
        public TextMeshProUGUI txtYear;
        public TextMeshProUGUI txtDate;

        public Button buttDate;
        public Button buttMonth;
        public Button buttMonthNext;
        public Button buttMonthPrev;
        public Button buttYear;
        public Button buttYearNext;
        public Button buttYearPrev;

        public GameObject gridDate;
        public GameObject scrlVMonth;
        public GameObject scrlVYear;

        public GameObject drpDDate;
        public GameObject drpDMonth;
        public GameObject drpDYear;

        public GameObject tagSelectionItemPrefab;
        public GameObject gridSelectionItemPrefab;

        public static DateInputController KBVersion;
        public static DateInputController VRVersion;
        /// <summary>
        /// Blank cells placed before day 1 by the last SetUpDay; the selected day's cell is child
        /// index daysToSkip + currentDay - 1.
        /// </summary>
        private int daysToSkip;

        // Start is called before the first frame update
        void Start()
        {
            //Check owner
            if (!UserUIRoot.IsMine(transform))
            {
                // Non-owned instances stop here and build no UI.
                return;
            }

            //Setup owner so they can communicate
            if (UserUIRoot.IsXR(transform))
            {
                VRVersion = this;
            }
            else
            {
                KBVersion = this;
            }

            // Copy the default due date into the selection before the first redraw and grid build.
            currentDay = dueDate.Day;
            currentMonth = dueDate.Month;
            currentYear = dueDate.Year;

            UpdateTextbox();
            SetUpDay(dueDate.Month, dueDate.Year);

            //Select Day
            buttDate.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                drpDDate.SetActive(!drpDDate.activeSelf);
                if (drpDDate.activeSelf)
                {
                    VRUIDropdownManager.NewStackKBLayerObj(drpDDate, SelectDate);
                    UpdateTextbox();
                    SetUpDay(currentMonth, currentYear);
                }
            }).AddTo(this);

            //Select Month
            ContentSizeFitter parTransform3 = scrlVMonth.GetComponentInChildren<ContentSizeFitter>();
            // One entry per month 1 to 12, labelled with the localized MonthOfYear value at index
            // month - 1; the per-iteration buttonValue gives each click its own month.
            for (int i = 1; i < 13; i++)
            {
                GameObject newDateItem = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);
                var buttonValue = i;
                newDateItem.GetComponentInChildren<Text>().text = ((MonthOfYear)(buttonValue - 1)).ToString().Localize();
                newDateItem.transform.SetParent(parTransform3.transform, false);

                // A pick moves only the month in view; dueDate waits for UpdateTextbox.
                newDateItem.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                    currentMonth = buttonValue;
                    var total = DateTime.DaysInMonth(currentYear, currentMonth);
                    UpdateMonthNYear();
                    drpDMonth.SetActive(false);

                    SetUpDay(currentMonth, currentYear);
                }).AddTo(this);
            }
            drpDMonth.SetActive(false);

            buttMonth.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                drpDMonth.SetActive(!drpDMonth.activeSelf);
                if (drpDMonth.activeSelf)
                {
                    VRUIDropdownManager.NewStackKBLayerObj(drpDMonth, EditMonth);
                }
            }).AddTo(this);

            buttMonthNext.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                // From December, a step that would enter a year beyond currentDate.Year + yearcap
                // is ignored, so December of that last year is the furthest month reachable.
                if (currentMonth + 1 == 13 && currentYear + 1 > (currentDate.Year + yearcap))
                {
                    return;
                }

                // Otherwise December wraps to January of the next year and any other month just
                // advances.
                currentYear = ((currentMonth + 1) == 13) ? ((currentYear + 1 > (currentDate.Year + yearcap)) ? currentYear : currentYear + 1) : currentYear;
                currentMonth = ((currentMonth + 1) == 13) ? 1 : currentMonth + 1;
                var total = DateTime.DaysInMonth(currentYear, currentMonth);
                UpdateMonthNYear();

                SetUpDay(currentMonth, currentYear);
            }).AddTo(this);

            buttMonthPrev.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                // From January the step back is refused once currentYear is below
                // currentDate.Year, so January of the year before currentDate is the earliest
                // month reachable.
                if ((currentMonth - 1 == 0) && currentYear - 1 < currentDate.Year - 1)
                {
                    return;
                }

                // January wraps to December of the previous year; other months step back by one.
                currentYear = ((currentMonth - 1) == 0) ? ((currentYear - 1 < currentDate.Year - 1) ? currentYear : currentYear - 1) : currentYear;
                currentMonth = (currentMonth - 1 == 0) ? 12 : currentMonth - 1;
                var total = DateTime.DaysInMonth(currentYear, currentMonth);
                UpdateMonthNYear();
                SetUpDay(currentMonth, currentYear);
            }).AddTo(this);

            //Select Year
            ContentSizeFitter parTransform = scrlVYear.GetComponentInChildren<ContentSizeFitter>();

            var currentYr = DateTime.Today.Year;
            // Runs i from -1 to yearcap, listing 32 years with yearcap 30, from last year to this
            // year plus yearcap, matching the arrow limits.
            for (int i = -1; i < (yearcap + 1); i++)
            {
                GameObject newDateItem = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);
                var buttonValue = currentYr + i;
                newDateItem.GetComponentInChildren<Text>().text = buttonValue + "";
                newDateItem.transform.SetParent(parTransform.transform, false);

                newDateItem.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                    // The month is kept; a day past the new month's end is clamped later by
                    // UpdateTextbox.
                    currentYear = buttonValue;
                    UpdateMonthNYear();
                    drpDYear.SetActive(false);

                    SetUpDay(currentMonth, currentYear);
                }).AddTo(this);
            }
            drpDYear.SetActive(false);

            buttYear.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                drpDYear.SetActive(!drpDYear.activeSelf);
                if (drpDYear.activeSelf)
                {
                    VRUIDropdownManager.NewStackKBLayerObj(drpDYear, EditYear);
                }
            }).AddTo(this);

            buttYearNext.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                Debug.Log(currentYear);
                // Same upper limit as the month arrow.
                if (currentYear + 1 > (currentDate.Year + yearcap))
                {
                    return;
                }
                currentYear++;
                var total = DateTime.DaysInMonth(currentYear, currentMonth);
                UpdateMonthNYear();

                SetUpDay(currentMonth, currentYear);
            }).AddTo(this);

            buttYearPrev.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                // Refused once currentYear is below currentDate.Year, so the year before
                // currentDate is the lowest.
                if (currentYear - 1 < currentDate.Year - 1)
                {
                    return;
                }
                currentYear--;
                // A step from currentDate.Year + 1 down to currentDate.Year is undone when the
                // month is earlier than currentDate's month, e.g. with currentDate in June, March
                // of next year stays put.
                currentYear = (currentMonth < currentDate.Month && currentYear == currentDate.Year) ? (currentYear + 1) : currentYear;
                var total = DateTime.DaysInMonth(currentYear, currentMonth);
                UpdateMonthNYear();

                SetUpDay(currentMonth, currentYear);
            }).AddTo(this);

            drpDDate.SetActive(false);
        }

        /// <summary>
        /// Redraws the labels and highlight without touching dueDate: every cell's normal colour is
        /// reset to its selected colour, then the cell at daysToSkip + currentDay - 1 takes the
        /// highlighted colour if the grid has that many children.
        /// </summary>
        private void UpdateMonthNYear()
        {
            txtMonth.text = (((MonthOfYear)(currentMonth - 1))).ToString().Localize();
            txtYear.text = currentYear + "";

            foreach (Transform child in gridDate.transform)
            {
                var button = child.GetComponentInChildren<Button>();
                var colors = button.colors;

                colors.normalColor = colors.selectedColor;
                button.colors = colors;
            }

            if (gridDate.transform.childCount > (daysToSkip + currentDay - 1))
            {

                var currentGO = gridDate.transform.GetChild(daysToSkip + currentDay - 1).GetComponentInChildren<Button>();


                var colors = currentGO.colors;

                colors.normalColor = colors.highlightedColor;
                currentGO.colors = colors;
            }
        }

        /// <summary>
        /// Commits the selection.
        /// </summary>
        private void UpdateTextbox()
        {
            txtMonth.text = (((MonthOfYear)(currentMonth - 1))).ToString().Localize();
            txtYear.text = currentYear + "";
            // Keeps the day inside the month, e.g. 31 becomes 30 after moving to a 30-day month,
            // and 29 becomes 28 in a non-leap February.
            currentDay = Math.Min(currentDay, DateTime.DaysInMonth(currentYear, currentMonth));
            // Midnight local time; ToLocalTime leaves a Local-kind value unchanged.
            dueDate = new DateTime(currentYear, currentMonth, currentDay, 0, 0, 0, DateTimeKind.Local).ToLocalTime();

            // Two-digit day, e.g. 5 shows as "05", then the first three characters of the
            // MonthOfYear name, localized, the year, and the localized weekday after four spaces.
            var day = currentDay > 9 ? currentDay + "" : "0" + currentDay;
            var month = (((MonthOfYear)(currentMonth - 1))).ToString().Substring(0, 3);
            txtDate.text = string.Format("{0} {1} {2}    {3}", day, month.Localize(), currentYear, dueDate.DayOfWeek.ToString().Localize());

            // Same highlight pass as UpdateMonthNYear.
            foreach (Transform child in gridDate.transform)
            {
                var button = child.GetComponentInChildren<Button>();
                var colors = button.colors;

                colors.normalColor = colors.selectedColor;
                button.colors = colors;
            }

            if (gridDate.transform.childCount > (daysToSkip + currentDay - 1))
            {

                var currentGO = gridDate.transform.GetChild(daysToSkip + currentDay - 1).GetComponentInChildren<Button>();


                var colors = currentGO.colors;

                colors.normalColor = colors.highlightedColor;
                currentGO.colors = colors;
            }
        }

        /// <summary>
        /// Rebuilds the grid as blanks, one button per day and trailing blanks. The day count comes
        /// from the arguments while the first weekday comes from currentMonth and currentYear; each
        /// caller here passes those same values.
        /// </summary>
        private void SetUpDay(int month, int year)
        {
            foreach (Transform child in gridDate.transform)
            {
                Destroy(child.gameObject);
            }

            var total = DateTime.DaysInMonth(year, month);
            daysToSkip = 0;

            var current = new DateTime(currentYear, currentMonth, 1, 0, 0, 0, DateTimeKind.Local).ToLocalTime();

            // The blank count is the weekday index of the 1st with Sunday as 0, e.g. a month
            // starting on Wednesday gets 3 blanks.
            switch (current.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    daysToSkip++;
                    break;
                case DayOfWeek.Tuesday:
                    daysToSkip += 2;
                    break;
                case DayOfWeek.Wednesday:
                    daysToSkip += 3;
                    break;
                case DayOfWeek.Thursday:
                    daysToSkip += 4;
                    break;
                case DayOfWeek.Friday:
                    daysToSkip += 5;
                    break;
                case DayOfWeek.Saturday:
                    daysToSkip += 6;
                    break;
                case DayOfWeek.Sunday:
                default:
                    //Day skip in here is zero
                    break;
            }

            for (int i = 0; i < daysToSkip; i++)
            {
                GameObject newDateItem = Instantiate(gridSelectionItemPrefab, Vector3.zero, Quaternion.identity);
                newDateItem.GetComponentInChildren<TextMeshProUGUI>().text = "";
                newDateItem.transform.SetParent(gridDate.transform, false);

                // Blank cells are disabled so they cannot be picked.
                newDateItem.GetComponentInChildren<Button>().interactable = false;
            }

            for (int i = 0; i < total; i++)
            {
                GameObject newDateItem = Instantiate(gridSelectionItemPrefab, Vector3.zero, Quaternion.identity);

                var buttonValue = i + 1;
                var buttonValueString = buttonValue > 9 ? buttonValue + "" : "0" + buttonValue;

                newDateItem.GetComponentInChildren<TextMeshProUGUI>().text = buttonValueString;
                newDateItem.transform.SetParent(gridDate.transform, false);

                // The selected day's cell is highlighted only when the selection equals dueDate,
                // i.e. only in the committed month and year.
                if (i == currentDay - 1)
                {
                    var button = newDateItem.GetComponentInChildren<Button>();
                    var colors = button.colors;

                    if (currentDay == dueDate.Day && currentMonth == dueDate.Month && currentYear == dueDate.Year)
                        colors.normalColor = colors.highlightedColor;

                    button.colors = colors;
                }

                // Writes the day, plus this instance's month and year, into KBVersion, which must
                // be set, and into VRVersion when present, then commits and closes the date
                // dropdown on each.
                newDateItem.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                    newDateItem.GetComponentInChildren<Button>().Select();

                    KBVersion.currentDay = buttonValue;
                    KBVersion.currentMonth = currentMonth;
                    KBVersion.currentYear = currentYear;

                    if (VRVersion != null)
                    {
                        VRVersion.currentDay = buttonValue;
                        VRVersion.currentMonth = currentMonth;
                        VRVersion.currentYear = currentYear;

                        VRVersion.UpdateTextbox();
                        VRVersion.drpDDate.SetActive(false);
                    }

                    KBVersion.UpdateTextbox();
                    KBVersion.drpDDate.SetActive(false);
                }).AddTo(this); ;
            }

            // Pads the grid to 42 cells; the largest case is 6 blanks plus 31 days = 37, leaving
            // 5, so the count never goes negative.
            var skipEnd = 42 - daysToSkip - total;
            for (int i = 0; i < skipEnd; i++)
            {
                GameObject newDateItem = Instantiate(gridSelectionItemPrefab, Vector3.zero, Quaternion.identity);
                newDateItem.GetComponentInChildren<TextMeshProUGUI>().text = "";
                newDateItem.transform.SetParent(gridDate.transform, false);

                newDateItem.GetComponentInChildren<Button>().interactable = false;
            }
        }

        /// <summary>
        /// Resets the selection to today plus 14 days, commits it and closes all three dropdowns;
        /// the day grid is not rebuilt here.
        /// </summary>
        public void InstatiateTag()
        {
            dueDate = DateTime.Today.AddDays(14);
            currentDay = dueDate.Day;
            currentMonth = dueDate.Month;
            currentYear = dueDate.Year;

            UpdateTextbox();
            drpDDate.SetActive(false);
            drpDMonth.SetActive(false);
            drpDYear.SetActive(false);
        }

        /// <summary>
        /// Dropdown callback; like EditMonth and EditYear, it commits the selection and closes its
        /// own list.
        /// </summary>
        public void SelectDate()
        {
            UpdateTextbox();
            drpDDate.SetActive(false);
        }

        public void EditMonth()
        {
            UpdateTextbox();
            drpDMonth.SetActive(false);
        }

        public void EditYear()
        {
            UpdateTextbox();
            drpDYear.SetActive(false);
        }

    }
}
