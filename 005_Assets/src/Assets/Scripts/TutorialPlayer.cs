/*
 * Cycles a tutorial panel of text and image during scene loading. On start it may swap in splash
 * images loaded from disk and shows a random entry. Every five seconds it then picks a different
 * random entry, until the scene-finished event or Interrupt disposes the timer. TutorialText and
 * TutorialImage are read with the same index. The static helpers load a file into a texture and
 * copy a texture into a readable one.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp {
	public class TutorialPlayer : MonoBehaviour {
		public Text TextTarget;
		public Image ImageTarget;
		IDisposable playthrough;
		public List<string> TutorialText = new List<string>();

		public List<Sprite> TutorialImage = new List<Sprite>();

		System.Random rngNum;
		int current;

		private void Start()
		{
			try {
				if (GlobalData.Settings.splashList != null && GlobalData.Settings.splashList.Count > 0) {
					ReplaceSplashScreens(GlobalData.Settings.splashList);
				}

				StartTutorial();
				// The handler is added after StartTutorial, so playthrough is already set when
				// loading finishes.
				BIMManager.SceneLoadingFinishedHandler += () => StopTutorial();
			} catch (Exception e) {
				Debug.Log("TutorialPlayer Start " + e.Data);
			}
		}
		void InitializeTutorial() {
			if (rngNum == null)
				rngNum = new System.Random(DateTime.Now.Millisecond);

			// Each image gets five draw slots, and the draw is then divided by five, so every
			// index is equally likely; with 4 images a draw of 13 gives index 2.
			current = rngNum.Next(0, TutorialImage.Count * 5);

			NextTutorial(Mathf.FloorToInt(current / 5));
		}

		public void StartTutorial() {
			InitializeTutorial();
			playthrough = Observable.Interval(TimeSpan.FromMilliseconds(5000)).Subscribe(_ => {
				NextRandomTutorial();

			}).AddTo(this);
		}

		private void NextRandomTutorial()
		{
			int prev = Mathf.FloorToInt(current / 5);
			// Redraws until the index differs from the one on screen, so an entry never repeats
			// back to back; with one image or fewer the loop is skipped.
			while (prev == Mathf.FloorToInt(current / 5) && TutorialImage.Count > 1)
				current = rngNum.Next(0, TutorialImage.Count * 5);
			Debug.Log("splash being shown  " + Mathf.FloorToInt(current / 5) + " out of " + TutorialImage.Count);

			NextTutorial(Mathf.FloorToInt(current / 5));
		}

		public void Interrupt(string text, Sprite image) {
			playthrough.Dispose();
			TextTarget.text = text;
			ImageTarget.sprite = image;
			ImageTarget.preserveAspect = true;
			if (image == null)
				ImageTarget.enabled = false;
		}

		public void StopTutorial() {
			playthrough.Dispose();
		}

		void NextTutorial(int current) {
			if (TutorialText.Count == 0)
				return;
			// An index past the end of the text list wraps to the first entry.
			if (current >= TutorialText.Count)
				current = 0;
			TextTarget.text = TutorialText[current];
			ImageTarget.sprite = TutorialImage[current];
		}

		public void ReplaceSplashScreens(List<string> splashScreens) {
			try {
				Debug.Log("replacing tutorial screens");
				Debug.Log("splash amount " + splashScreens.Count);
				TutorialImage.Clear();
				TutorialImage = new List<Sprite>();
				if (splashScreens.Count < TutorialText.Count) {
					foreach (string file in splashScreens) {
						Debug.Log("splash put  " + file);
						var temp = LoadTexture(file);
						Sprite tempSprite = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0, 0));
						TutorialImage.Add(tempSprite);
					}

				} else {
					foreach (string file in splashScreens) {
						var temp = LoadTexture(file);
						Sprite tempSprite = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0, 0));

						TutorialImage.Add(tempSprite);
					}

					// Pads the text list by repeating its own entries from the start, so each
					// image has a text; with 3 texts and 5 images, texts 0 and 1 are appended for
					// a count of 5.
					for (int i = 0; i < splashScreens.Count - TutorialText.Count; i++) {
						TutorialText.Add(TutorialText[i]);
					}
				}
			} catch (Exception e) {
				Debug.Log("TutorialPlayer ReplaceSplashScreens " + e.Data);
			}
		}

		public static Texture2D LoadTexture(string FilePath, bool MipMap = true)
		{
			try {
				if (System.IO.File.Exists(FilePath)) {
					var FileData = System.IO.File.ReadAllBytes(FilePath);
					// The 2×2 size is a placeholder, since LoadImage resizes the texture to the
					// decoded image. Null is returned if the file is missing, can't be decoded or
					// reading throws.
					var Tex2D = new Texture2D(2, 2, TextureFormat.RGBA32, MipMap);
					if (Tex2D.LoadImage(FileData))
						return Tex2D;
				}
			} catch (Exception e) {
				Debug.Log("TutorialPlayer LoadTexture " + e.Data);
			}
			return null;
		}

		public static Texture2D MakeReadableTexture(Texture2D source)
		{
			// ReadPixels copies from the active render texture, so the source is blitted into a
			// temporary one and made active first. Afterwards the previous target is restored and
			// the temporary is released.
			RenderTexture tmp = RenderTexture.GetTemporary(
					source.width,
					source.height,
					0,
					RenderTextureFormat.Default,
					RenderTextureReadWrite.Linear);

			Graphics.Blit(source, tmp);
			RenderTexture previous = RenderTexture.active;
			RenderTexture.active = tmp;
			Texture2D myTexture2D = new Texture2D(source.width, source.height);
			myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
			myTexture2D.Apply();
			RenderTexture.active = previous;
			RenderTexture.ReleaseTemporary(tmp);

			return myTexture2D;
		}
	}

}
