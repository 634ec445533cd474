/*
 * Rebuilds a debug text every frame from the XR device model, the joystick buttons held down and
 * four named input axes, one value per line.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.XR;

public class XRDeviceDebugger : MonoBehaviour
{
    public Text text;
	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        string texts = "";
        // Reading the model can throw; the empty catch lets the rest of the text still build.
        try
        {
            texts += XRDevice.model + "\n";
        }
        catch { }

        // Tries JoystickButton0 through JoystickButton19 and lists each one held this frame.
        for (int i = 0; i < 20; ++i)
        {

            KeyCode result;
            Enum.TryParse("JoystickButton" + i, out result);
            if (Input.GetKey(result))
            {
                texts += result + "\n";
            }
        }

        texts += Input.GetAxis("Right Joy X") + "\n";
        texts += Input.GetAxis("Right Joy Y") + "\n";
        texts += Input.GetAxis("VRCRightGrip") + "\n";
        texts += Input.GetAxis("VRCRightTrigger") + "\n";

        // There is no null check, so the text field must be assigned.
        text.text = texts;
    }
}
