using System.Collections.Generic;

namespace WelmeTor.UnityApp
{
    // The viewer's usage events (model loads, scene views), sent through the session's HttpClient when it runs.
    public static class AnalyticSystem
    {
        public static void ModelLoad(bool status) =>
            Send("model_load", new Dictionary<string, object> { { "status", status } });

        public static void ViewScene(string stage) =>
            Send("view_scene", new Dictionary<string, object> { { "stage", stage } });

        private static void Send(string measurement, Dictionary<string, object> fields)
        {
            if (HttpClient.Instance == null) return;
            HttpClient.Instance.SendAnalytic(measurement, null, fields);
        }
    }
}
