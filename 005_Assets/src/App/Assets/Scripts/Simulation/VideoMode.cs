/*
 * Unity component that only holds fields: a TextMeshPro text, a color, a private timer and a
 * frequency.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace WelmeTor.UnityApp.Simulation
{
    public class VideoMode : MonoBehaviour
    {
        public TextMeshProUGUI circle;
        public Color circleColor;
        private float timer;
        /// <summary>
        /// A value set in the Unity inspector replaces this default of 8.
        /// </summary>
        public float frequency = 8f;
    }
}
