/*
 * Stores player settings in PlayerPrefs under fixed string keys and pushes them to Vivox voice,
 * the browser view and the screen. Each Save method writes one value, and three of them also raise
 * a change event. Each Load method reads a value back and returns a default when the key is
 * missing. ApplyAllSettings reapplies the saved devices, volumes, voice mode and resolution, and
 * skips Vivox calls when no Vivox instance exists.
 */
using System;
using TMPro;
using UMA;
using UnityEngine;
using Unity.Services.Vivox;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Vuplex.WebView;
using System.Globalization;

public static class SettingsManager
{
    public static bool IsGuest = false;

    /// <summary>
    /// These strings are the PlayerPrefs keys, so renaming one loses any value already saved under
    /// the old key.
    /// </summary>
    public static readonly string INPUT_DEVICE = "INPUT_DEVICE";
    public static readonly string OUTPUT_DEVICE = "OUTPUT_DEVICE";

    public static readonly string MOUSE_SENSETIVITY = "MOUSE_SENSETIVITY";
    public static readonly string FULLSCREEN = "FULLSCREEN";
    public static readonly string RESOLUTION_WIDTH = "RESOLUTION_WIDTH";
    public static readonly string RESOLUTION_HEIGHT = "RESOLUTION_HEIGHT";

    public static readonly string MASTER_VOLUME = "MASTER_VOLUME";
    public static readonly string STREAMER_VOLUME = "STREAMER_VOLUME";
    public static readonly string VOICE_VOLUME = "VOICE_VOLUME";
    public static readonly string MICROPHONE_VOLUME = "MICROPHONE_VOLUME";
    public static readonly string VOICE_MODE = "VOICE_MODE";



    /// <summary>
    /// Raised with the new value right after it is saved; loading or applying settings does not
    /// raise them.
    /// </summary>
    public static event Action<int> OnStreamerVolumeChanged;
    public static event Action<int> OnMasterVolumeChanged;
    public static event Action<int> OnSensetivityChanged;

    /// <summary>
    /// Device choices, Vivox volumes and voice mode apply only when a Vivox instance exists.
    /// Graphics are applied on every call.
    /// </summary>
    public static void ApplyAllSettings()
    {
        Debug.Log("[SettingsManager] Applying All Settings");

        // Keeps the player running when the window loses focus.
        Application.runInBackground = true;

        if(VivoxService.Instance != null)
        {
            var inputDevices = VivoxService.Instance.AvailableInputDevices;
            var outputDevices = VivoxService.Instance.AvailableOutputDevices;

            // Each device list is scanned for its saved id, and when nothing matches, no device
            // change is made.
            var inputID = SettingsManager.LoadInputDeviceID();
            var outputID = SettingsManager.LoadOutputDeviceID();

            foreach (var device in inputDevices)
                if (device.DeviceID == inputID) ApplyInputDevice(device);
            foreach (var device in outputDevices)
                if (device.DeviceID == outputID) ApplyOutputDevice(device);

        }

        ApplyVolume();
        ApplyVoiceMode();
        ApplyGraphicsSettings();
    }
    public static void ApplyInputDevice(VivoxInputDevice device)
    {
        // The returned task is not awaited, so the device switch may still be in progress when
        // this method returns.
        VivoxService.Instance.SetActiveInputDeviceAsync(device);    
    }
    public static void ApplyOutputDevice(VivoxOutputDevice device)
    {
        VivoxService.Instance.SetActiveOutputDeviceAsync(device);
    }

    public static void ApplyVoiceMode()
    {
        VoiceMode mode = LoadVoiceMode();
        if (VivoxService.Instance == null)
            return;
        Debug.Log("[SettingsManager] voicemode applied");
        // Auto unmutes the input device, and every other mode, including the Push default, mutes
        // it.
        if (mode == VoiceMode.Auto)
        {
            VivoxService.Instance.UnmuteInputDevice();
        }
        else
        {
            VivoxService.Instance.MuteInputDevice();
        }
    }

    /// <summary>
    /// Streamer volume is scaled by master volume. For example, master 50 and streamer 80 give 0.4
    /// for the browser player.
    /// </summary>
    public static float LoadBrowserVolume()
    {
        // Master volume is divided by 100f first so the result stays a float; with both volumes at
        // their default of 100, this returns 1.
        float master = LoadMasterVolume()/100f;
        return LoadStreamerVolume()*master/100;
    }

    /// <summary>
    /// The browser player gets LoadBrowserVolume. Voice volume sets the Vivox output level,
    /// microphone volume the input level.
    /// </summary>
    public static void ApplyVolume(CanvasWebViewPrefab screen = null )
    {
        // Voice and microphone percentages become fractions from 0 to 1 before they are mapped to
        // Vivox levels.
        float voice = LoadVoiceVolume()/100f;
        float mic = LoadMicrophoneVolume()/100f;
        float streamer = LoadBrowserVolume();

        // Maps 0 to 100 percent onto a level from -50 to 0; for example, 60 percent gives -50 + 30
        // = -20, and 100 percent gives 0.
        int vivoxOutputVolume = Mathf.RoundToInt(-50 + 50 * voice);
        int vivoxInputVolume = Mathf.RoundToInt(-50 + 50 * mic);
        if (VivoxService.Instance != null)
        {
            VivoxService.Instance.SetOutputDeviceVolume(vivoxOutputVolume);
            VivoxService.Instance.SetInputDeviceVolume(vivoxInputVolume);
        }



        Debug.Log($"[SettingsManager] Applied vivox output volume {vivoxOutputVolume}");

        // Without a screen, only the Vivox levels change.
        if (screen != null)
        {
            Debug.Log($"[SettingsManager] Applying Volume to browser: {streamer}");
            // Execute JavaScript
            string jsCommand = $@"
                (function() {{
                    // Update
                    window.updateDesiredVolume({(streamer).ToString(CultureInfo.InvariantCulture)});
                    return window.desiredVolume;
                }})()
            ";

            screen.WebView.ExecuteJavaScript(jsCommand, (result) => {
                Debug.Log(result);
            });
        }
    }
   
    public static void ApplyGraphicsSettings()
    {
        // When nothing is saved, the loaded values fall back to the current display resolution and
        // fullscreen state.
        Screen.SetResolution(LoadResolutionWidth(), LoadResolutionHeight(), LoadFullScreen());
    }

    public static void SaveResolution(int width, int height)
    {
        PlayerPrefs.SetInt(RESOLUTION_WIDTH, width);
        PlayerPrefs.SetInt(RESOLUTION_HEIGHT, height);
    }
    public static void SaveFullScreen(bool isFullScreen)
    {
        // Stored as 1 or 0 because PlayerPrefs has no bool type; LoadFullScreen treats only 1 as
        // true.
        PlayerPrefs.SetInt(FULLSCREEN, isFullScreen ? 1 : 0);
    }

    public static void SaveMouseSens(int sens)
    {
        PlayerPrefs.SetInt(MOUSE_SENSETIVITY, sens);
        OnSensetivityChanged?.Invoke(sens);
    }

    public static void SaveInputDevice(string vivoxDeviceId)
    {
        PlayerPrefs.SetString(INPUT_DEVICE, vivoxDeviceId);
    }

    public static void SaveOutputDevice(string vivoxDeviceId)
    {
        PlayerPrefs.SetString(OUTPUT_DEVICE, vivoxDeviceId);
    }
    public static void SaveVoiceMode(VoiceMode newMode)
    {
        // Stored as the enum name, which LoadVoiceMode parses back.
        PlayerPrefs.SetString(VOICE_MODE, newMode.ToString());
    }

    


    public static void SaveMasterVolume(int volume)
    {
        PlayerPrefs.SetInt(MASTER_VOLUME, volume);
        OnMasterVolumeChanged?.Invoke(volume);
    }
    public static void SaveVoiceVolume(int volume)
    {
        PlayerPrefs.SetInt(VOICE_VOLUME, volume);
    }
    public static void SaveMicrophoneVolume(int volume)
    {
        PlayerPrefs.SetInt(MICROPHONE_VOLUME, volume);
    }
    public static void SaveStreamerVolume(int volume)
    {
        PlayerPrefs.SetInt(STREAMER_VOLUME, volume);
        OnStreamerVolumeChanged?.Invoke(volume);
    }



    public static int LoadResolutionWidth()
    {
        return PlayerPrefs.GetInt(RESOLUTION_WIDTH, Screen.currentResolution.width);
    }
    public static int LoadResolutionHeight()
    {
        return PlayerPrefs.GetInt(RESOLUTION_HEIGHT, Screen.currentResolution.height);
    }
    public static bool LoadFullScreen()
    {
        return PlayerPrefs.GetInt(FULLSCREEN, Screen.fullScreen ? 1 : 0) == 1;
    }

    public static int LoadMouseSens()
    {
        // Sensitivity and all four volumes default to 100 when nothing is saved.
        return PlayerPrefs.GetInt(MOUSE_SENSETIVITY, 100);
    }
    public static string LoadInputDeviceID()
    {
        return PlayerPrefs.GetString( INPUT_DEVICE, "");
    }

    public static string LoadOutputDeviceID()
    {
        return PlayerPrefs.GetString( OUTPUT_DEVICE, "");
    }

    public static VoiceMode LoadVoiceMode()
    {
        // The default is the Push name, so only a saved string that names no VoiceMode reaches the
        // else branch.
        if (Enum.TryParse<VoiceMode>( PlayerPrefs.GetString(VOICE_MODE, VoiceMode.Push.ToString()), out VoiceMode mode))
        {
            return mode;
        }
        else
        {
            return VoiceMode.Push;
        }
    }

    public static int LoadMasterVolume()
    {
        return PlayerPrefs.GetInt(MASTER_VOLUME, 100);
    }
    public static int LoadVoiceVolume()
    {
        return PlayerPrefs.GetInt(VOICE_VOLUME, 100);
    }
    public static int LoadMicrophoneVolume()
    {
        return PlayerPrefs.GetInt(MICROPHONE_VOLUME, 100);
    }
    public static int LoadStreamerVolume()
    {
        return PlayerPrefs.GetInt(STREAMER_VOLUME, 100);
    }


    /// <summary>
    /// Reads and writes a string under any key; GetSetting returns null when the key has never been
    /// saved.
    /// </summary>
    public static void SaveSetting( string tag , string data)
    {
        PlayerPrefs.SetString(tag, data);
    }

    public static string GetSetting( string tag)
    {
        return PlayerPrefs.GetString(tag, null);
    }
}
