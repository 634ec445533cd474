/*
 * Copies Inspector-assigned container transforms into static fields and registers this component
 * with IOC during Awake, then resolves the runtime editor service.
 */
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_RuntimeManager : MonoBehaviour
    {
		private Sim_RuntimeEditor runtimeEditor;

		public RectTransform baseCanvas;

		public GameObject togglePrefab;

		public Texture2D defaultCursor;

		public int userAssetLayer;

		public int simulationAssetLayer;

		public InstancerManager instancerManager;

		public static Transform UserAssetsContainer;

		public Transform userAssetsContainer;

		public static Transform AssetsContainer;

		public Transform assetsContainer;

		public static Transform TemplateContainer;

		public Transform templateContainer;

		private void Awake()
		{
			// The static copies let code without a reference to this component reach these
			// containers.
			AssetsContainer = assetsContainer;
			UserAssetsContainer = userAssetsContainer;
			IOC.Register<Sim_RuntimeManager>(this);
			// The as cast leaves runtimeEditor null when the resolved IRTE is not a
			// Sim_RuntimeEditor.
			runtimeEditor = IOC.Resolve<IRTE>() as Sim_RuntimeEditor;
		}
    }
}
