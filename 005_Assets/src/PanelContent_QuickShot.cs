/*
 * A settings panel fills a dropdown with every ScreenResolution value and binds it, through an
 * integer property, to the chosen resolution. The take button then captures a screenshot at that
 * resolution's pixel size.
 */
using System;
using System.Linq;
using Battlehub.RTEditor;
using Battlehub.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_QuickShot : PanelContentBase
    {
        [SerializeField]
        private OptionsEditorWithIcon resolutionDropdown;
        [SerializeField]
        private Button takeButton;

		private ScreenResolution quickShotResolution = ScreenResolution.UHD_3840x2160;

		/// <summary>
		/// Exposes the resolution as its underlying integer so the dropdown, bound to this
		/// property, can read and write it.
		/// </summary>
		private int count
		{
			get
			{
				return (int)quickShotResolution;
			}
			set
			{
				quickShotResolution = (ScreenResolution)value;
			}
		}

		protected override void Start()
		{
			var values = Enum.GetValues(typeof(ScreenResolution));
			resolutionDropdown.Options = values.Cast<ScreenResolution>()
				.Select(item => new RangeOptions.Option(VideoFormatExtensions.ToLabel(item), null))
				.ToArray();
			resolutionDropdown.Init(this, this,
				Strong.PropertyInfo((PanelContent_QuickShot x) => x.count, null),
				null, LocalizationExtensions.Localize("Resolution", null), null, null, null, true);
			// Preselects the last value from Enum.GetValues, which orders values by their
			// underlying number.
			resolutionDropdown.SetValue((int)values.GetValue(values.Length - 1), -1);

			takeButton.onClick.AddListener(Capture);

			base.Start();
		}

		private void Capture()
		{
			// The capture is started but not awaited, so the click handler returns at once.
			ScreenshotUtility.Instance.Capture(VideoFormatExtensions.ToPixelSize(quickShotResolution), null).GetAwaiter();
		}
	}
}
