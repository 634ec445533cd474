/*
 * Drives a button's colour and optional label from a shared observable dictionary found on a
 * parent ModelContext. Init creates or reuses a Button plus either a Text (when textValue is set)
 * or an Image showing the sprite, then registers one observer for the toggleValue and textValue
 * keys. Each change notification re-reads those keys and recolours. Hover and press flags from the
 * base class's pointer hooks feed the same colouring, and a press flips the stored boolean.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestButton : UnityUIWrap, ObsDict.IObserverCallback
{
    public string toggleValue = "";
    public string textValue = "";

    public Sprite sprite;

    Button _button;
    Image _image;
    Text _text;

    ObsDict _ctx;
    ObsDict.ObserverHandler _obs;

    bool _hovering = false;
    bool _pressed = false;
    bool _value = false;
    public override void Init()
    {
        _button = GetComponent<Button>();
        if (_button == null)
        {
            _button = gameObject.AddComponent<Button>();
        }
        // A non-empty textValue picks the Text path, so such a button gets no Image and shows no
        // sprite.
        if (textValue != "")
        {
            _text = GetComponent<Text>();
            if (_text == null)
            {
                _text = gameObject.AddComponent<Text>();
            }

            var Arialfont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            _text.font = Arialfont;
        }
        else
        {
            _image = GetComponent<Image>();
            if (_image == null)
            {
                _image = gameObject.AddComponent<Image>();
            }
            _image.sprite = sprite;
        }
        
        {
            // GetComponentInParent searches this object and its ancestors, so every button under
            // one ModelContext shares the same dictionary.
            _ctx = gameObject.GetComponentInParent<ModelContext>().GetObsDict();
            if (_ctx == null)
            {
                Debug.Log("satab");
            }

            _obs = new ObsDict.ObserverHandler(false, true, this);

            if (toggleValue != "") {
                _ctx.AddListener(_obs, toggleValue);
            }
            if (textValue != "") {
                _ctx.AddListener(_obs, textValue);
            }
        }

        // Syncs once at startup so the button shows the stored values before any change event
        // arrives.
        GetDataAndUpdateModel();
    }

    public override void CleanUp()
    {
        _obs.StopListening();
    }

    void GetDataAndUpdateModel()
    {
        if (toggleValue != "") {
            _value = _ctx.GetBool(toggleValue);
        }

        if (textValue != "")
        {
            _text.text = _ctx.GetString(textValue);
        }

        UpdateColor();

    }

    void ObsDict.IObserverCallback.OnChange(ObsDict.Event e)
    {
        GetDataAndUpdateModel();
    }

    void UpdateColor()
    {
        // Example: _value true gives (0.2, 0.4, 0.6); hovering scales every component by 1.4,
        // alpha included, giving (0.28, 0.56, 0.84, 1.4); pressing overrides both with white.
        Color c = _value ? new Color(0.2f, 0.4f, 0.6f) : new Color(0.6f, 0.4f, 0.2f);
        if (_hovering)
            c *= 1.4f;
        if (_pressed)
            c = Color.white;

        if (_image != null)
            _image.color = c;
        if (_text != null)
            _text.color = c;
    }

    public override void OnPointerEnter()
    {
        _hovering = true;
        UpdateColor();
    }

    public override void OnPointerExit()
    {
        _hovering = false;
        UpdateColor();
    }

    public override void OnButtonPressed()
    {
        _pressed = true;
        
        if (toggleValue != "") {
            // Re-reads the stored value before flipping it, so the toggle acts on the dictionary's
            // current state rather than on a cached copy.
            _value = _ctx.GetBool(toggleValue);
            _value = !_value;
            _ctx.SetBool(toggleValue, _value);
        }
    }


    public override void OnButtonReleased()
    {
        _pressed = false;
        UpdateColor();
    }


}
