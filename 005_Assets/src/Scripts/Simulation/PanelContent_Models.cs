/*
 * Runs as an asset panel for 3D models. On Unity's Awake it first runs the PanelContent_Asset
 * setup and then registers itself with Battlehub's IOC container, so other code can resolve this
 * panel. Its selection-change override and all the numbered OnModelSelectionChanged handlers have
 * empty bodies, so they only serve as hooks for subclasses. The RegisterModelsPanel methods each
 * repeat the two Awake steps in the same order.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	/// <summary>
	/// 3D model panel
	/// </summary>
	public class PanelContent_Models : PanelContent_Asset
	{
		/// <summary>
		/// Empty virtual hook with the selection-changed handler signature; a subclass can override
		/// it to react to model selection.
		/// </summary>
		protected virtual void OnModelSelectionChanged1(object sender, SelectionChangedArgs args)
		{
		}

		/// <summary>
		/// Runs the same two steps as Awake in the same order: base setup, then IOC registration of
		/// this instance.
		/// </summary>
		protected virtual void RegisterModelsPanel1()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged2(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged3(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged4(object sender, SelectionChangedArgs args)
		{
		}

		/// <summary>
		/// Unity calls this when the component wakes. Base setup runs before registration, so the
		/// panel is initialized before the container can hand it out.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged5(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void RegisterModelsPanel2()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged6(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged7(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged8(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged9(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged10(object sender, SelectionChangedArgs args)
		{
		}

		/// <summary>
		/// The override does not call base, so the base handler's body does not run when the
		/// selection in this panel changes.
		/// </summary>
		protected override void OnSelectionChanged(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged12(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged13(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void RegisterModelsPanel3()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged14(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void RegisterModelsPanel4()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged15(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void OnModelSelectionChanged16(object sender, SelectionChangedArgs args)
		{
		}

		protected virtual void RegisterModelsPanel5()
		{
			base.Awake();
			IOC.Register(this);
		}
		public PanelContent_Models()
		{
		}
		protected virtual void RegisterModelsPanel6()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected virtual void OnModelSelectionChanged17(object sender, SelectionChangedArgs args)
		{
		}
	}
}
