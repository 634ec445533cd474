/*
 * Asks the analytics server for the caller's network details and for weather, each through a GET
 * request with its own token header. Both methods return default when the status is not 200 or
 * when parsing throws, so a bad answer reaches the caller as a default value rather than an
 * exception. The network result joins the server's plain-text reply with the address of a local
 * active network interface.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using WelmeTor.UnityApp.Bridge;
using WelmeTor.UnityApp.Common;

namespace WelmeTor.UnityApp.Bridge
{
    public static class IP318{
        private const string RequestIPToken = "YOUR_IP_TOKEN";
        private const string RequestWeatherToken = "YOUR_WEATHER_TOKEN";
    
    
        public static async UniTask<NetworkInformation> GetNetworkInformation()
        {
            using var www = UnityWebRequest.Get(url: CommandLineArgs.AnalyticsAddress + "/ip/?datatype=text");
            www.SetRequestHeader("token", RequestIPToken);
            await www.SendWebRequest();
    
            if (www.responseCode != 200) return default;
    
            try
            {
                // Collapses every whitespace run to one space and splits on spaces, so a body "X
                // Y\nZ" becomes ["X", "Y", "Z"]. X becomes the IP address and the remaining tokens
                // form the region "Y,Z". An empty body leaves no first token, and the resulting
                // index error is caught below.
                var answer = System.Text.RegularExpressions.Regex.Replace(www.downloadHandler.text, @"\s+", " ")
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
    
                var networkInformation = new NetworkInformation
                {
                    ipAddress = answer[0],
                    region = string.Join(",", answer.Skip(1)),
                    macAddress = NetworkInterface.GetAllNetworkInterfaces()
                          .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                          .Select(nic => nic.GetPhysicalAddress().ToString().ToLower()).FirstOrDefault()
                };
    
                return networkInformation;
            }
            catch
            {
                return default;
            }
    
    
        }
        
    
        
        public static async UniTask<WeatherInformation> GetWeatherInformation()
        {
            using var www = UnityWebRequest.Get(url: CommandLineArgs.AnalyticsAddress + "/weather/?style=3");
            www.SetRequestHeader("token", RequestWeatherToken);
            await www.SendWebRequest();
    
    
            if (www.responseCode != 200) return default;
    
            try
            {
              
                
                // A body that is not a JSON object, or a lookup below that throws on an unexpected
                // shape, ends in the catch and returns default.
                var json = JsonConvert.DeserializeObject<JObject>(www.downloadHandler.text);
    
                var province = json["province"].Value<string>();
                var city = json["city"].Value<string>();
                var temperature = json["data"]["weather"]
                    .Value<string>();
    
                Debug.Log(temperature);
                
                // This region is built as "province, city" with a space after the comma, unlike
                // the IP reply's region, which is joined with commas only.
                var weatherInformation =
                    new WeatherInformation {region = $"{province}, {city}",weather = temperature};
    
                return weatherInformation;
            }
            catch
            {
                return default;
            }
        }
    }
}
