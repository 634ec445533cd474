/*
 * On start, sends a places autocomplete request for a partial query using the inspector-set API
 * key, then logs each parsed result's description, or "Error" and the raw response when parsing
 * fails.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/FindAutocompleteExample")]
    public class FindAutocompleteExample : MonoBehaviour
    {
        public string apiKey;

        private void Start()
        {
            PlacesAutocompleteRequest.CreateNearEnd("Los ang", apiKey, null, -1, default(Vector2), -1, null, null, null).ResultCallback += OnComplete;
        }

        private void OnComplete(string response)
        {
            PlaceResult4[] array = PlacesAutocompleteRequest.ParseEvents(response);
            // A null array from ParseEvents is the only error signal checked, so the raw response
            // text is logged to show what came back.
            if (array == null)
            {
                Debug.Log("Error");
                Debug.Log(response);
                return;
            }

            foreach (PlaceResult4 entry in array)
            {
                Debug.Log(entry.description);
            }
        }
    }
}
