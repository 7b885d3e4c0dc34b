/*
 * Wraps Unity Cloud Save player data. SaveData stores one value under a key. LoadData fetches that
 * key and parses its stored string as JSON into T. DeleteData removes the key. LoadData turns a
 * missing key and any exception into a logged message and default(T), so a caller cannot tell
 * failure from absent data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.CloudSave;
using UnityEngine;

public static class CharacterBuild
{
    /// <summary>
    /// The returned value is always default(T), not the saved data.
    /// </summary>
    public static async Task<T> SaveData<T>(T inData, string key)
    {
        // SaveAsync takes a map of key to value, so the single value is wrapped in a one-entry
        // dictionary.
        var data = new Dictionary<string, object>
        {
            { key, inData}
        };
        await Unity.Services.CloudSave.CloudSaveService.Instance.Data.Player.SaveAsync(data);

        return default(T);
    }

    public static async Task<T> LoadData<T>(string key)
    {
        try
        {
            var result = await Unity.Services.CloudSave.CloudSaveService.Instance.Data.Player.LoadAsync(new HashSet<string> { key });

            if (result.ContainsKey(key))
            {
                // The item is read back as a string and parsed by JsonUtility, so T must be a type
                // JsonUtility can fill, such as a [Serializable] struct with public fields.
                return JsonUtility.FromJson<T>(result[key].Value.GetAsString());
            }
            else
            {
                Debug.LogWarning("The given key '" + key + "' was not present in the cloud save data.");
                return default(T);
            }
        }
        catch (Exception e)
        {
            // Catches every exception type, not only Cloud Save errors.
            Debug.LogError("Error loading data for key '" + key + "': " + e.Message);
            return default(T);
        }
    }

    public static async void DeleteData(string key)
    {
        await Unity.Services.CloudSave.CloudSaveService.Instance.Data.Player.DeleteAsync(key);
    }
}
