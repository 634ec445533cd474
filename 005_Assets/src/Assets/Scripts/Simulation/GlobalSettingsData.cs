/*
 * Global settings record; with OptIn, Json.NET writes only fields marked JsonProperty, which here
 * is just the language.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct GlobalSettingsData
    {
        [JsonProperty]
        public SystemLanguage language;
    }
}
