/*
 * A key/value row whose value comes from a drop-down. The setters return the field so calls can be
 * chained, and SetMutable turns the button's interactivity and the indicator's visibility on or
 * off together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WelmeTor.UnityApp.UI {
public class UIDropDownField : MonoBehaviour, IUIKeyValueField
{
	public TextMeshProUGUI key;
	public TextMeshProUGUI value;
	public Button dropDownButton;
	public GameObject dropDownIndicator;

	public string GetKey()
	{
		return key.text;
	}

	public string GetValue()
	{
		return value.text;
	}

	public IUIKeyValueField SetKey(string key)
	{
		this.key.text = key;
		return this;
	}

	public IUIKeyValueField SetValue(object value)
	{
		// Any object is shown through ToString, so a null value throws.
		this.value.text = value.ToString();
		return this;
	}

	public IUIKeyValueField SetMutable(bool mutable)
	{
		dropDownButton.interactable = mutable;
		dropDownIndicator.SetActive(mutable);

		return this;
	}
}
}
