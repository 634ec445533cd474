/*
 * Translates the text of a TextMeshProUGUI component on the same GameObject whenever a global
 * language setting emits a value. Each public Subscribe method and Localize subscribe to
 * GlobalSettings.GetGlobalSettingsDefault().language with one of several private handlers. Each
 * handler calls a Translate method, and every Translate method has the same body: it passes the
 * currently shown text and the language to LocalizationExtensions.Localize and writes the result
 * back. Only the first subscribe call on a component takes effect, because all of them share one
 * subscription field. Awake can start this automatically through the OnAwake flag.
 */
using TMPro;
using UnityEngine;
using UniRx;
using System;

namespace WelmeTor.UnityApp.Simulation
{
	public class LocalizationText : MonoBehaviour
	{
		/// <summary>
		/// Each Translate method reassigns this from GetComponent before use, so any value set
		/// elsewhere is replaced by the component found on this GameObject.
		/// </summary>
		public TextMeshProUGUI m_text;

		/// <summary>
		/// Null until the first Subscribe method or Localize runs. After that it stays set, so
		/// every later subscribe call on this component is skipped, even one that names a different
		/// handler.
		/// </summary>
		private IDisposable localizationSubscription;

		/// <summary>
		/// Read only in Awake; when true the component subscribes through Localize without any
		/// outside call.
		/// </summary>
		public bool OnAwake;

		/// <summary>
		/// The input to Localize is whatever the text shows at that moment. For example, if the
		/// text reads "Start" and the language emits French, the text becomes Localize("Start",
		/// French). A second emission then passes that result back in as the input.
		/// </summary>
		private void TranslateCaption(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		private void TranslateCategory(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		private void TranslateLabel(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		/// <summary>
		/// First call wins: this only subscribes while no subscription exists yet.
		/// </summary>
		public void SubscribeCaption()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnCaptionLanguageChanged);
			}
		}

		/// <summary>
		/// Used only by SubscribeStatus.
		/// </summary>
		private void OnStatusLanguageChanged(SystemLanguage language)
		{
			TranslateStatus(language);
		}

		private void TranslateStatus(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		/// <summary>
		/// Used by Localize and SubscribeCredit.
		/// </summary>
		private void OnLanguageChanged(SystemLanguage language)
		{
			TranslateText(language);
		}

		private void TranslateDescription(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		/// <summary>
		/// Shared by SubscribeLabel, SubscribeButton and SubscribeSubtitle.
		/// </summary>
		private void OnLabelLanguageChanged(SystemLanguage language)
		{
			TranslateLabel(language);
		}

		public void SubscribeHelp()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnHelpLanguageChanged);
			}
		}

		/// <summary>
		/// Caches the text component before the optional subscription, so m_text is set even when
		/// OnAwake is false.
		/// </summary>
		private void Awake()
		{
			m_text = GetComponent<TextMeshProUGUI>();
			if (OnAwake)
			{
				Localize();
			}
		}

		/// <summary>
		/// Shared by SubscribeTooltip and SubscribePrompt.
		/// </summary>
		private void OnTooltipLanguageChanged(SystemLanguage language)
		{
			TranslateTooltip(language);
		}

		public void SubscribeDescription()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnDescriptionLanguageChanged);
			}
		}

		/// <summary>
		/// Uses the same handler as SubscribeCaption, so a title and a caption are translated the
		/// same way.
		/// </summary>
		public void SubscribeTitle()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnCaptionLanguageChanged);
			}
		}

		public void SubscribeTooltip()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnTooltipLanguageChanged);
			}
		}

		private void TranslateHelp(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		public void SubscribeLabel()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnLabelLanguageChanged);
			}
		}

		private void TranslateFooter(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		/// <summary>
		/// Hint, Header, Error and Help all subscribe with OnHelpLanguageChanged.
		/// </summary>
		public void SubscribeHint()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnHelpLanguageChanged);
			}
		}

		public void SubscribeButton()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnLabelLanguageChanged);
			}
		}

		private void TranslateTooltip(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		public void SubscribeNotice()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnNoticeLanguageChanged);
			}
		}

		public void SubscribeHeader()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnHelpLanguageChanged);
			}
		}

		/// <summary>
		/// Called from Awake when OnAwake is set; it does nothing if any Subscribe method already
		/// ran.
		/// </summary>
		public void Localize()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnLanguageChanged);
			}
		}

		private void TranslateText(SystemLanguage language)
		{
			m_text = GetComponent<TextMeshProUGUI>();
			m_text.text = LocalizationExtensions.Localize(m_text.text, language);
		}

		public void SubscribeFooter()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnFooterLanguageChanged);
			}
		}

		private void OnHelpLanguageChanged(SystemLanguage language)
		{
			TranslateHelp(language);
		}

		private void OnDescriptionLanguageChanged(SystemLanguage language)
		{
			TranslateDescription(language);
		}

		/// <summary>
		/// Routes to TranslateHelp, so Notice and Message subscriptions run the same translation as
		/// Help.
		/// </summary>
		private void OnNoticeLanguageChanged(SystemLanguage language)
		{
			TranslateHelp(language);
		}

		public void SubscribeStatus()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnStatusLanguageChanged);
			}
		}

		public void SubscribeCategory()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnCategoryLanguageChanged);
			}
		}

		private void OnCategoryLanguageChanged(SystemLanguage language)
		{
			TranslateCategory(language);
		}

		/// <summary>
		/// Subscribes the tooltip handler, so a prompt is translated exactly like a tooltip.
		/// </summary>
		public void SubscribePrompt()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnTooltipLanguageChanged);
			}
		}

		public void SubscribeCredit()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnLanguageChanged);
			}
		}

		private void OnFooterLanguageChanged(SystemLanguage language)
		{
			TranslateFooter(language);
		}

		public void SubscribeSubtitle()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnLabelLanguageChanged);
			}
		}

		public void SubscribeMessage()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnNoticeLanguageChanged);
			}
		}

		private void OnCaptionLanguageChanged(SystemLanguage language)
		{
			TranslateCaption(language);
		}

		public void SubscribeError()
		{
			if (localizationSubscription == null)
			{
				localizationSubscription = GlobalSettings.GetGlobalSettingsDefault().language.Subscribe(OnHelpLanguageChanged);
			}
		}
	}
}
