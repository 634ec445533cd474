// Stand-in for JoyconLib's JoyconManager: the JoyCons found at start. None is present here, so the list stays empty.
using System.Collections.Generic;
using UnityEngine;

public class JoyconManager : MonoBehaviour
{
    public static JoyconManager Instance { get; private set; }

    public List<Joycon> j = new List<Joycon>();

    private void Awake() => Instance = this;
}
