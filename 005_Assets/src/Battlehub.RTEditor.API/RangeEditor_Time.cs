/*
 * Shows a range value as an HH:mm time of day and turns typed HH:mm text back into a fraction of a
 * day. The slider handler and SetInputField both format the value through EnviorSettings, while
 * OnValueChanged parses the text in the other direction.
 */
namespace WelmeTor.UnityApp.Simulation {
    using Battlehub.RTEditor;
public class RangeEditor_Time : RangeEditorWithIcon
{
	private SliderOverride m_slider;
	protected override void AwakeOverride()
	{
		base.AwakeOverride();
		// Fetches the base class's private slider by reflection, then clears its listeners so that
		// only the time-formatting handler runs.
		m_slider = typeof(RangeEditor).GetField("m_slider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(this) as SliderOverride;
		m_slider.onValueChanged.RemoveAllListeners();
		m_slider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(OnSliderValueChanged));
	}
	private void OnSliderValueChanged(float value)
	{
		m_input.text = HasMixedValues() ? null : EnviorSettings.Instance.GetDateTimeFromValue(value).ToString("HH:mm");
	}
	protected override void SetInputField(float value)
	{
		base.SetInputField(value);
		m_input.text = HasMixedValues() ? null : EnviorSettings.Instance.GetDateTimeFromValue(value).ToString("HH:mm");
	}
	protected override void OnValueChanged(string value)
	{
		if (!value.Contains(":"))
		{
			return;
		}
		string[] parts = value.Split(':');
		int hours;
		int minutes;
		if (!int.TryParse(parts[0], out hours) || !int.TryParse(parts[1], out minutes))
		{
			return;
		}
		// Example: "12:30" gives (43200 + 1800 + 40) / 86400 ≈ 0.5214. Parts after a second colon
		// are ignored.
		string fraction = ((float)((hours * 3600f) + (minutes * 60f) + 40f) / 86400f).ToString();
		base.OnValueChanged(fraction);
	}
}
}
