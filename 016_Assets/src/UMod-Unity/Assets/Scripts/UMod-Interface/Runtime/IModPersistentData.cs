using System.Collections.Generic;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Allows mod persistent data access.
    /// </summary>
    public interface IModPersistentData
    {
        /// <summary>
        /// Returns true if the data file on the mod host contains data.
        /// </summary>
        bool HasData { get; }

        /// <summary>
        /// Returns all of the keys inside the persistent data file on mod host.
        /// </summary>
        IEnumerable<string> AllKeys { get; }

        /// <summary>
        /// Clear all saved data.
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Check if the a saved item exists.
        /// </summary>
        /// <param name="key">The key to search for the saved item..</param>
        bool Exists(string key);

        /// <summary>
        /// Save a number value to the data file on the mod host, under a key that can be used for retrieving in the future.
        /// </summary>
        void SaveInt(string key, int value);

        /// <summary>
        /// Save a decumal value to the data file on the mod host, under a key that can be used for retrieving in the future.
        /// </summary> 
        void SaveFloat(string key, float value);

        /// <summary>
        /// Save a boolean value to the data file on the mod host, under a key that can be used for retrieving in the future.
        /// </summary>
        void SaveBool(string key, bool value);

        /// <summary>
        /// Save a string value to the data file on the mod host, under a key that can be used for retrieving in the future.
        /// </summary>
        void SaveString(string key, string value);

        /// <summary>
        /// Load a number value from the data file currently saved on the mod host, under the requested key.
        /// </summary>
        int LoadInt(string key, int errorValue = 0);

        /// <summary>
        /// Load a decumal value from the data file currently saved on the mod host, under the requested key.
        /// </summary>
        float LoadFloat(string key, float errorValue = 0f);

        /// <summary>
        /// Load a boolean value from the data file currently saved on the mod host, under the requested key.
        /// </summary>
        bool LoadBool(string key, bool errorValue = false);

        /// <summary>
        /// Load a string value from the data file currently saved on the mod host, under the requested key.
        /// </summary>
        string LoadString(string key, string errorValue);
    }
}
