/*
 * Keeps a legacy Text or TextMeshProUGUI label set to the localized string for its key, at Start
 * and after each LocaleSetting language change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp
{
	public class UIStringLocalizer : MonoBehaviour
	{
		[SerializeField] private string key;
		[SerializeField] private MaskableGraphic textField;

		private void Start()
		{
			if (textField == null)
			{
				// Falls back to a graphic on the same GameObject. If there is none, the component
				// stays idle and never subscribes.
				textField = GetComponent<MaskableGraphic>();

				if (textField == null)
				{
					return;
				}
			}

			string currentText = "";
			switch (textField)
			{
				case Text text:
					currentText = text.text;
					break;
				case TextMeshProUGUI textMesh:
					currentText = textMesh.text;
					break;
			}

			// With no key set, the label's authored text becomes the key.
			if (string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(currentText))
			{
				key = currentText;
			}
			
			ResetText();
			
			LocaleSetting.OnLanguageChanged += HandleLanguageChanged;
		}

		private void OnDestroy()
		{
			LocaleSetting.OnLanguageChanged -= HandleLanguageChanged;
		}

		private void HandleLanguageChanged(SystemLanguage kind)
		{
			ResetText();
		}

		private void ResetText()
		{
			// If the key has no localization, the label keeps its current text.
			if (!StringLocale.CanLocalize(key, out var text)) return;
			switch (textField)
			{
				case Text t:
					t.text = text;
					break;
				case TextMeshProUGUI textMesh:
					textMesh.text = text;
					break;
			}
		}
	}
}
