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
		protected override void OnModelSelectionChanged1(object sender, SelectionChangedArgs args)
		{
		}

		protected override void RegisterModelsPanel1()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged2(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged3(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged4(object sender, SelectionChangedArgs args)
		{
		}

		protected override void Awake()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged5(object sender, SelectionChangedArgs args)
		{
		}

		protected override void RegisterModelsPanel2()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged6(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged7(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged8(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged9(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged10(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnSelectionChanged(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged12(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged13(object sender, SelectionChangedArgs args)
		{
		}

		protected override void RegisterModelsPanel3()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged14(object sender, SelectionChangedArgs args)
		{
		}

		protected override void RegisterModelsPanel4()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged15(object sender, SelectionChangedArgs args)
		{
		}

		protected override void OnModelSelectionChanged16(object sender, SelectionChangedArgs args)
		{
		}

		protected override void RegisterModelsPanel5()
		{
			base.Awake();
			IOC.Register(this);
		}
		public PanelContent_Models()
		{
		}
		protected override void RegisterModelsPanel6()
		{
			base.Awake();
			IOC.Register(this);
		}

		protected override void OnModelSelectionChanged17(object sender, SelectionChangedArgs args)
		{
		}
	}
}
