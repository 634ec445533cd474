/*
 * Base for export panels: Start binds the file-path and resolution editors, switches off scene
 * camera control and wires the buttons. Subclasses supply the path, completion and cancel logic.
 * Pressing Export turns frustum culling off, and Close turns culling and camera control back on
 * before destroying the window.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
	public abstract class PanelContent_ExportBase : PanelContentBase
	{
		public StringEditorWithIcon filePathEditor;

		public OptionsEditorWithIcon resolutionEditor;

		public Button exportButton;

		public Button choosePathButton;

		protected Camera exportCamera;

		/// <summary>
		/// This default is replaced in Start, which selects the last ScreenResolution value.
		/// </summary>
		protected ScreenResolution selectedResolution = ScreenResolution.UHD_3840x2160;

		private string filePath;

		protected string FilePath
		{
			get
			{
				return filePath;
			}
			set
			{
				filePath = value;
			}
		}

		/// <summary>
		/// The editor's int is cast straight to and from the enum, while the option list follows
		/// Enum.GetValues order, sorted by value, so the two line up only when the values run 0, 1,
		/// 2 and so on.
		/// </summary>
		private int ResolutionIndex
		{
			get
			{
				return (int)selectedResolution;
			}
			set
			{
				selectedResolution = (ScreenResolution)value;
			}
		}

		protected override void Start()
		{
			base.Start();
			exportCamera = VolumeManager.Instance.mainCamera.GetComponent<Camera>();
			// Camera control stays off while the panel is open; Close restores it.
			IOC.Resolve<Sim_SceneComponentInput>().isCameraControl = false;
			filePathEditor.Init(this, this, Strong.PropertyInfo<PanelContent_ExportBase, string>((Expression<Func<PanelContent_ExportBase, string>>)((PanelContent_ExportBase x) => x.FilePath)), null, LocalizationExtensions.Localize("File Path", null), null, null, null, true, null);
			choosePathButton.onClick.AddListener(ChoosePath);
			// In this class, pressing Export only disables frustum culling, so instances outside
			// the view are not skipped during export.
			exportButton.onClick.AddListener(DisableFrustumCulling);
			Array values = Enum.GetValues(typeof(ScreenResolution));
			List<RangeOptions.Option> list = new List<RangeOptions.Option>();
			foreach (ScreenResolution item in values)
			{
				list.Add(new RangeOptions.Option(VideoFormatExtensions.ToLabel(item), null));
			}
			resolutionEditor.Options = list.ToArray();
			resolutionEditor.Init(this, this, Strong.PropertyInfo<PanelContent_ExportBase, int>((Expression<Func<PanelContent_ExportBase, int>>)((PanelContent_ExportBase x) => x.ResolutionIndex)), null, LocalizationExtensions.Localize("Resolution", null), null, null, null, true, null);
			// Uses the last enum value rather than its index; for values 0 to 3, this passes 3.
			resolutionEditor.SetValue((int)values.GetValue(values.Length - 1));
			IOC.Resolve<IRTEAppearance>().ApplyColors(base.gameObject);
		}

		protected abstract string GetExportPath();

		protected virtual void DisableFrustumCulling()
		{
			InstancerManager.Instance.prefabManager.isFrustumCulling = false;
		}

		public abstract void CompleteExport();

		public abstract void CancelExport();

		public virtual void EndExport()
		{
		}

		/// <summary>
		/// Undoes the culling and camera changes from Start and the Export button before destroying
		/// the parent window.
		/// </summary>
		public void Close()
		{
			InstancerManager.Instance.prefabManager.isFrustumCulling = true;
			IOC.Resolve<Sim_SceneComponentInput>().isCameraControl = true;
			choosePathButton.onClick.RemoveAllListeners();
			(base.Editor as Sim_RuntimeEditor).WindowManager.DestroyWindow(base.transform.parent);
		}

		private void ChoosePath()
		{
			FilePath = GetExportPath();
		}
	}
}
