/*
 * Picks the scene skybox material from a name-indexed list and keeps it in step with the
 * SceneChoice setting and the rendering mode. The material at index 6 gets a panorama texture,
 * read from a local file or, for clients, downloaded. While rendering mode 3 is active the Xray
 * skybox is forced, and the chosen scene comes back when that mode ends.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp {
	public class WelmeTorSkyboxController : MonoBehaviour {
		public List<Material> skyboxMatList = new List<Material>();
		public List<string> skyboxNameList = new List<string>();
		public static WelmeTorSkyboxController Instance;
		WelmeTorRenderControl _renderController;
		IDisposable _handle;
		private bool XrayOnce;
		public static bool clientskyLoaded;
		bool skyhandling;

		void Start() {
			Instance = this;
			if (!string.IsNullOrEmpty(GlobalData.Settings.panoramaSkybox) && !GlobalData.Options.IsClient) { 
				try {
					print("placing this skybox = " + GlobalData.Settings.panoramaSkybox);
					var temp = TutorialPlayer.LoadTexture(GlobalData.Settings.panoramaSkybox, false);
					skyboxMatList[6].SetTexture("_Tex", temp);
					skyhandling = true;
				} catch (Exception e) {
					Debug.Log("WelmeTorSkyboxController Start " + e.Data);
				}
			}
			else if (GlobalData.Options.IsClient)
			{
				// After the download arrives, re-applies the skybox if Custom is already selected,
				// so an earlier Custom choice shows the new texture.
				HttpResourceManager.GetSkybox().Subscribe(x => {
					clientskyLoaded = true;
					skyboxMatList[6].SetTexture("_Tex", x);	
					if (ReactiveStruct.GetGlobalValue<string>("Settings", "SceneChoice") == "Custom")
						SwitchSkybox(ReactiveStruct.GetGlobalValue<string>("Settings", "SceneChoice"));

				});
				skyhandling = true;
			}
		}

		void OnEnable() {
			_renderController = GetComponent<WelmeTorRenderControl>();
			// Scene changes are ignored during rendering mode 3; Update restores the current
			// choice when that mode ends.
			_handle = ReactiveStruct.OnChangeGlobalValue<string>("Settings", "SceneChoice", x => {
				if ((int)ReactiveStruct.GetGlobalValue<float>("Session", "RenderingMode") != 3) {
					SwitchSkybox(x);
				} 
			});
		}

		void OnDisable() {
			if (_handle != null) {
				_handle.Dispose();
			}
		}

		//for xray
		void Update() {
			CustomSkyCheck();
			// XrayOnce makes each switch happen once per entry or exit, not every frame.
			if (!XrayOnce && (int)ReactiveStruct.GetGlobalValue<float>("Session", "RenderingMode") == 3) {
				print("changed to xray");
				XrayOnce = true;
				SwitchSkybox("Xray");
			} else if (XrayOnce && (int)ReactiveStruct.GetGlobalValue<float>("Session", "RenderingMode") != 3) {
				XrayOnce = false;
				SwitchSkybox(ReactiveStruct.GetGlobalValue<string>("Settings", "SceneChoice"));
			}
		}
		void SwitchSkybox(string curScene) {
			// An unknown name keeps the current skybox, but the renderer is refreshed anyway.
			if (skyboxNameList.Contains(curScene)) {
				_renderController.Skybox = skyboxMatList[skyboxNameList.IndexOf(curScene)];
			}
			_renderController.ForceUpdate();
		}

		Material GenerateCubeMaterial(string filePath) {
			return null;
		}

		public void CustomSkyCheck() {

			// If Custom is chosen with no local panorama configured, and this is not a client,
			// falls back to City once.
			if (!skyhandling && string.IsNullOrEmpty(GlobalData.Settings.panoramaSkybox) && !GlobalData.Options.IsClient &&
				ReactiveStruct.GetGlobalValue<string>("Settings", "SceneChoice") == "Custom" && User.LocalInstance != null) {
				ReactiveStruct.SetGlobalValue("Settings", "SceneChoice", "City");
				skyhandling = true;
			}
		}
	}
}
