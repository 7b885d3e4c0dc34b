/*
 * Runs a settings screen whose category toggles cross-fade between panels and whose fields load
 * saved values at Start and then save and apply each change. Start wires each toggle, records the
 * toggle already on as the current category, subscribes to the Twitch linker's events, then fills
 * the video, controls, audio and account fields in that order from SettingsManager. Each Populate
 * method sets its fields first and subscribes its handlers afterwards, and each handler writes one
 * setting back through SettingsManager. Resolutions and Vivox devices are cached so that dropdown
 * indexes can be mapped back to real entries. Log-out and account deletion end by fading into the
 * login scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.CloudSave;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsSceneManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a category with the panel shown for it; GetCanvasGroup returns the panel of the first
    /// entry whose category matches.
    /// </summary>
    [System.Serializable]
    public class CategoryCanvas
    {
        public SettingsCategories category;
        public CanvasGroup canvasGroup;
    }

    /// <summary>
    /// Pairs a category with its tab toggle; Start gives each toggle a listener, and the toggle
    /// already on at that point sets the starting category.
    /// </summary>
    [System.Serializable]
    public class CategoryToggle
    {
        public SettingsCategories category;
        public Toggle toggle;
    }

    [Header("Category Canvases")]
    [SerializeField] private List<CategoryCanvas> categoryCanvases = new List<CategoryCanvas>();

    [Header("Category Toggles")]
    [SerializeField] private List<CategoryToggle> categoryToggles = new List<CategoryToggle>();

    /// <summary>
    /// The fade length is in seconds; at 0.5, a frame of 0.1 seconds moves each panel's alpha by a
    /// fifth.
    /// </summary>
    [Header("Fade Settings")]
    [SerializeField] private float fadeDuration = 0.5f;

    [Header("Account Settings")]
    [SerializeField] private SettingsFieldText AccountName;
    [SerializeField] private SettingsFieldText AccountUsername;
    [SerializeField] private SettingsFieldText AccountEmail;
    [SerializeField] private Animator TwitchConnectAnimator;
    [SerializeField] private TextMeshProUGUI TwitchUsername;
    [SerializeField] private TwitchAccountLink Linker;

    [Header("Video Settings")]
    [SerializeField] private SettingsFieldDropdown ResolutionDropdown;
    [SerializeField] private SettingsFieldDropdown WindowmodeDropdown;

    [Header("Audio Settings")]
    [SerializeField] private SettingsFieldSlider MasterVolumeSlider;
    [SerializeField] private SettingsFieldSlider StreamerVolumeSlider;
    [SerializeField] private SettingsFieldSlider VoiceVolumeSlider;
    [SerializeField] private SettingsFieldSlider MicrophoneVolumeSlider;
    [SerializeField] private SettingsFieldDropdown InputDeviceDropdown;
    [SerializeField] private SettingsFieldDropdown OutputDeviceDropdown;
    [SerializeField] private SettingsFieldDropdown VoiceModeDropdown;

    [Header("Controls Settings")]
    [SerializeField] private SettingsFieldSlider MouseSensetivity;

    /// <summary>
    /// Stays null until a toggle is found on at Start or a switch happens; while null,
    /// GetCanvasGroup returns null, so the first switch only fades the new panel in.
    /// </summary>
    private SettingsCategories? currentCategory;
    /// <summary>
    /// Kept so that a new switch can stop the fade still running before it starts its own.
    /// </summary>
    private Coroutine fadeCoroutine;
    /// <summary>
    /// Held so the index chosen in the resolution dropdown maps back to a width and height; the
    /// options are built in this array's order.
    /// </summary>
    private Resolution[] availableResolutions;
    /// <summary>
    /// Read once in PopulateAudio; the device handlers index into these same collections with the
    /// index the dropdown reports.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<VivoxInputDevice> inputDevices;
    private System.Collections.ObjectModel.ReadOnlyCollection<VivoxOutputDevice> outputDevices;

    private void Start()
    {
        foreach (var categoryToggle in categoryToggles)
        {
            // The foreach variable is a fresh copy on each pass, so each lambda reports its own
            // toggle's category.
            categoryToggle.toggle.onValueChanged.AddListener((isOn) => OnCategoryToggleChanged(categoryToggle.category, isOn));

            // If more than one toggle is on, the last one in the list becomes the current
            // category.
            if (categoryToggle.toggle.isOn)
            {
                currentCategory = categoryToggle.category;
            }
        }

        if (Linker != null)
        {
            Linker.OnTokenProcessed += Linker_OnTokenProcessed;
            Linker.OnTokenCanceled += Linker_OnTokenCanceled;
            Linker.OnTokenError += Linker_OnTokenError;
        }

        PopulateSettings();
    }

    /// <summary>
    /// Only the event that turns a toggle on starts a switch, and choosing the category already
    /// shown does nothing.
    /// </summary>
    private void OnCategoryToggleChanged(SettingsCategories newCategory, bool isOn)
    {
        if (isOn && (!currentCategory.HasValue || currentCategory != newCategory))
        {
            ChangeCanvas(newCategory);
        }
    }

    private void ChangeCanvas(SettingsCategories newCategory)
    {
        // The outgoing panel has to be looked up before currentCategory is overwritten below.
        CanvasGroup currentCanvas = GetCanvasGroup(currentCategory);
        CanvasGroup newCanvas = GetCanvasGroup(newCategory);

        // Only one fade runs at a time; the earlier one stops where it stands, and its panels keep
        // the alpha they had reached.
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        fadeCoroutine = StartCoroutine(SmoothSwitchCanvas(currentCanvas, newCanvas));
        currentCategory = newCategory;
    }

    /// <summary>
    /// A null category or one missing from the list yields null, and SmoothSwitchCanvas skips null
    /// panels.
    /// </summary>
    private CanvasGroup GetCanvasGroup(SettingsCategories? category)
    {
        if (category == null) return null;

        foreach (var canvas in categoryCanvases)
        {
            if (canvas.category == category)
            {
                return canvas.canvasGroup;
            }
        }

        return null;
    }

    /// <summary>
    /// Input moves to the new panel at once, before any fading, so clicks reach it during the fade.
    /// Mathf.Lerp clamps t, so the last frame cannot overshoot. With fadeDuration 0.5, after 0.25
    /// seconds both alphas are 0.5. The two assignments after the loop pin the alphas at exactly 0
    /// and 1.
    /// </summary>
    private IEnumerator SmoothSwitchCanvas(CanvasGroup currentCanvas, CanvasGroup newCanvas)
    {
        float timeElapsed = 0;

        if (currentCanvas != null)
        {
            currentCanvas.interactable = false;
            currentCanvas.blocksRaycasts = false;
        }
        if (newCanvas != null)
        {
            newCanvas.interactable = true;
            newCanvas.blocksRaycasts = true;
        }

        while (timeElapsed < fadeDuration)
        {
            timeElapsed += Time.deltaTime;
            float t = timeElapsed / fadeDuration;
            if (currentCanvas != null) currentCanvas.alpha = Mathf.Lerp(1, 0, t);
            if (newCanvas != null) newCanvas.alpha = Mathf.Lerp(0, 1, t);
            yield return null;
        }

        if (currentCanvas != null) currentCanvas.alpha = 0;
        if (newCanvas != null) newCanvas.alpha = 1;
    }

    /// <summary>
    /// Signs out first, then loads the login scene once the loading overlay has faded in.
    /// </summary>
    public void OnLogOutPressed()
    {
        AuthenticationService.Instance.SignOut(true);
        LoadingTransitionManager.Instance.FadeIn(() =>
        {
            SceneManager.LoadScene("LoginScene");
        });
    }

    /// <summary>
    /// Player data in Cloud Save is deleted before the account itself. If either await throws, the
    /// method stops there and the login scene is not loaded.
    /// </summary>
    public async void OnDeleteAccount()
    {
        await CloudSaveService.Instance.Data.Player.DeleteAllAsync();
        Debug.Log("[SettingsSceneManager]: User data deleted");
        await AuthenticationService.Instance.DeleteAccountAsync();

        LoadingTransitionManager.Instance.FadeIn(() =>
        {
            SceneManager.LoadScene("LoginScene");
        });
    }

    /// <summary>
    /// Stops the linker's listener, slides the link panel back up and shows the current link state
    /// again.
    /// </summary>
    public void OnStopLinkingPressed()
    {
        Linker?.StopHttpListener();
        TwitchConnectAnimator?.Play("up");
        UpdateTwitchUsername();
    }

    public void OnTwitchPressed()
    {
        // Does nothing when an account name is already stored or a link is under way.
        if (TwitchChatConnect.accountName != null || Linker.IsLinking) return;

        TwitchConnectAnimator?.Play("down");
        Linker?.StartLinking();
    }

    private void Linker_OnTokenCanceled()
    {
        TwitchConnectAnimator?.Play("up");
        UpdateTwitchUsername();
    }

    /// <summary>
    /// The error text takes the place of the username label until UpdateTwitchUsername next runs.
    /// </summary>
    private void Linker_OnTokenError(string errorMessage)
    {
        TwitchConnectAnimator?.Play("up");
        if (TwitchUsername != null)
        {
            TwitchUsername.text = errorMessage;
        }
    }

    private void Linker_OnTokenProcessed()
    {
        TwitchConnectAnimator?.Play("up");
        UpdateTwitchUsername();
    }

    private void PopulateSettings()
    {
        PopulateVideo();
        PopulateControls();
        PopulateAudio();
        PopulateAccountInfo();
    }

    private void PopulateControls()
    {
        // The loaded value is set before the handler is subscribed, so any event this SetValue
        // raises reaches no handler here.
        MouseSensetivity?.SetValue(SettingsManager.LoadMouseSens());

        if (MouseSensetivity != null)
            MouseSensetivity.OnValueChanged += MouseSensetivity_OnValueChanged;
    }

    private void PopulateAudio()
    {
        inputDevices = VivoxService.Instance.AvailableInputDevices;
        outputDevices = VivoxService.Instance.AvailableOutputDevices;

        string inputDeviceID = SettingsManager.LoadInputDeviceID();
        string outputDeviceID = SettingsManager.LoadOutputDeviceID();
        VoiceMode voiceMode = SettingsManager.LoadVoiceMode();
        int masterVolume = SettingsManager.LoadMasterVolume();
        int streamerVolume = SettingsManager.LoadStreamerVolume();
        int voiceVolume = SettingsManager.LoadVoiceVolume();
        int microphoneVolume = SettingsManager.LoadMicrophoneVolume();

        List<string> inputNames = new List<string>();
        int selectedInputIndex = 0;
        // The selected index is the device's position in the name list; if no device matches the
        // saved ID, the first entry stays selected.
        foreach (var device in inputDevices)
        {
            if (device.DeviceID == inputDeviceID)
            {
                selectedInputIndex = inputNames.Count;
            }
            inputNames.Add(device.DeviceName);
        }
        inputNames.RemoveAt(inputNames.Count - 1);
        InputDeviceDropdown?.SetOptions(inputNames);
        InputDeviceDropdown?.SetValue(selectedInputIndex);

        List<string> outputNames = new List<string>();
        int selectedOutputIndex = 0;
        foreach (var device in outputDevices)
        {
            if (device.DeviceID == outputDeviceID)
            {
                selectedOutputIndex = outputNames.Count;
            }
            outputNames.Add(device.DeviceName);
        }
        outputNames.RemoveAt(outputNames.Count - 1);
        OutputDeviceDropdown?.SetOptions(outputNames);
        OutputDeviceDropdown?.SetValue(selectedOutputIndex);

        // The dropdown index is the enum's integer value, so the option order must follow the
        // declaration order of VoiceMode.
        VoiceModeDropdown?.SetValue((int)voiceMode);
        MasterVolumeSlider?.SetValue(masterVolume);
        StreamerVolumeSlider?.SetValue(streamerVolume);
        VoiceVolumeSlider?.SetValue(voiceVolume);
        MicrophoneVolumeSlider?.SetValue(microphoneVolume);

        // Subscribed only after every field holds its loaded value, so filling the fields does not
        // trigger a save or apply.
        if (OutputDeviceDropdown != null)
            OutputDeviceDropdown.OnValueApplied += OutputDeviceDropdown_OnValueApplied;
        if (InputDeviceDropdown != null) 
            InputDeviceDropdown.OnValueApplied += InputDeviceDropdown_OnValueApplied;
        if (VoiceModeDropdown != null) 
            VoiceModeDropdown.OnValueApplied += VoiceModeDropdown_OnValueApplied;
        if (MasterVolumeSlider != null) 
            MasterVolumeSlider.OnValueChanged += MasterVolumeSlider_OnValueChanged;
        if (StreamerVolumeSlider != null) 
            StreamerVolumeSlider.OnValueChanged += StreamerVolumeSlider_OnValueChanged;
        if (VoiceVolumeSlider != null) 
            VoiceVolumeSlider.OnValueChanged += VoiceVolumeSlider_OnValueChanged;
        if (MicrophoneVolumeSlider != null) 
            MicrophoneVolumeSlider.OnValueChanged += MicrophoneVolumeSlider_OnValueChanged;
    }

    /// <summary>
    /// Guests see fixed text instead of service data. The email is still fetched for a guest but is
    /// replaced by "None". Handlers are attached only after the await, so edits made before the
    /// email arrives are not handled.
    /// </summary>
    private async void PopulateAccountInfo()
    {
        AccountName?.SetValue(SettingsManager.IsGuest ? "Guest" : AuthenticationService.Instance.PlayerName);
        AccountUsername?.SetValue(SettingsManager.IsGuest ? "Guest" : AuthenticationService.Instance.PlayerInfo.Username);

        string email = await NetworkTools.LoadRegisteredEmail();
        AccountEmail?.SetValue(SettingsManager.IsGuest ? "None" : email);

        //when it is init not from main menu scene the animator value is default generating weird effects
        if (TwitchConnectAnimator != null)
        {
            TwitchConnectAnimator?.Play("up");
        }

        UpdateTwitchUsername();

        if (AccountName != null)
            AccountName.OnValueApplied += AccountName_OnValueApplied;
        if (AccountUsername != null)
            AccountUsername.OnValueApplied += AccountUsername_OnValueApplied;
        if (AccountEmail != null)
            AccountEmail.OnValueApplied += AccountEmail_OnValueApplied;
    }

    /// <summary>
    /// A null or empty account name shows "Not Linked"; any other name is shown with an "@" in
    /// front.
    /// </summary>
    private void UpdateTwitchUsername()
    {
        if (TwitchUsername != null)
        {
            TwitchUsername.text = string.IsNullOrEmpty(TwitchChatConnect.accountName)
                ? "Not Linked"
                : "@" + TwitchChatConnect.accountName;
        }
    }

    private void PopulateVideo()
    {
        availableResolutions = Screen.resolutions;

        List<string> resolutionStrings = new List<string>();
        foreach (var res in availableResolutions)
        {
            // The refresh rate is rounded to a whole number, so 59.94 shows as "60Hz".
            resolutionStrings.Add($"{res.width} x {res.height} {Mathf.RoundToInt((float)res.refreshRateRatio.value)}Hz");
        }
        ResolutionDropdown?.SetOptions(resolutionStrings);

        int resolutionWidth = SettingsManager.LoadResolutionWidth();
        int resolutionHeight = SettingsManager.LoadResolutionHeight();

        // The match uses width and height only, so among entries that differ only in refresh rate
        // the first one is selected; if nothing matches, the dropdown value is not set.
        for (int i = 0; i < availableResolutions.Length; i++)
        {
            if (availableResolutions[i].width == resolutionWidth && availableResolutions[i].height == resolutionHeight)
            {
                ResolutionDropdown?.SetValue(i);
                break;
            }
        }

        // Window mode index 0 means fullscreen and 1 means windowed;
        // WindowmodeDropdown_OnValueApplied reads the same mapping.
        if (SettingsManager.LoadFullScreen())
        {
            WindowmodeDropdown?.SetValue(0);
        }
        else
        {
            WindowmodeDropdown?.SetValue(1);
        }

        if (ResolutionDropdown != null)
            ResolutionDropdown.OnValueApplied += ResolutionDropdown_OnValueApplied;
        if (WindowmodeDropdown != null)
            WindowmodeDropdown.OnValueApplied += WindowmodeDropdown_OnValueApplied;
    }

    private void MouseSensetivity_OnValueChanged(object obj)
    {
        // The value is rounded up, so 2.1 is saved as 3; obj must be a boxed float or the unboxing
        // cast throws.
        SettingsManager.SaveMouseSens(Mathf.CeilToInt((float)obj));
    }

    private async void AccountName_OnValueApplied(object obj)
    {
        // Spaces are stripped before the name is sent, so "Big Fish" becomes "BigFish". The field
        // then shows the name the service returns, not the typed text.
        string newName = obj as string;
        newName = newName.Replace(" ", "");
        string result = await AuthenticationService.Instance.UpdatePlayerNameAsync(newName);

        AccountName.SetValue(result);
    }

    private async void AccountEmail_OnValueApplied(object obj)
    {
        // The field shows the value SaveEmail returns, not the raw input.
        string email = await NetworkTools.SaveEmail(obj as string);
        AccountEmail.SetValue(email);
    }

    /// <summary>
    /// Usernames cannot be changed here, so an applied value is only logged.
    /// </summary>
    private void AccountUsername_OnValueApplied(object obj)
    {
        Debug.LogWarning("[SettingsSceneManager] Impossible to change username");
    }

    private void WindowmodeDropdown_OnValueApplied(object obj)
    {
        bool isFullscreen = ((int)obj == 0) ? true : false;
        SettingsManager.SaveFullScreen(isFullscreen);
        SettingsManager.ApplyGraphicsSettings();
    }

    private void ResolutionDropdown_OnValueApplied(object obj)
    {
        // The index comes from the dropdown itself instead of obj, then goes through
        // availableResolutions.
        Resolution resolution = availableResolutions[(int)ResolutionDropdown.GetValue()];
        SettingsManager.SaveResolution(resolution.width, resolution.height);
        SettingsManager.ApplyGraphicsSettings();
    }

    private void InputDeviceDropdown_OnValueApplied(object obj)
    {
        // obj is a dropdown index into the device collection cached by PopulateAudio; the device's
        // ID is saved and the device is applied.
        SettingsManager.SaveInputDevice(inputDevices[(int)obj].DeviceID);
        SettingsManager.ApplyInputDevice(inputDevices[(int)obj]);
    }

    private void OutputDeviceDropdown_OnValueApplied(object obj)
    {
        SettingsManager.SaveOutputDevice(outputDevices[(int)obj].DeviceID);
        SettingsManager.ApplyOutputDevice(outputDevices[(int)obj]);
    }

    private void VoiceModeDropdown_OnValueApplied(object obj)
    {
        // The index is cast back to the enum, matching the cast used when the dropdown was filled.
        SettingsManager.SaveVoiceMode((VoiceMode)(int)obj);
        SettingsManager.ApplyVoiceMode();
    }

    private void StreamerVolumeSlider_OnValueChanged(object obj)
    {
        // Slider values are rounded to the nearest integer, so 74.6 is saved as 75; the volume is
        // applied right after each save.
        SettingsManager.SaveStreamerVolume(Mathf.RoundToInt((float)obj));
        SettingsManager.ApplyVolume();
    }

    private void VoiceVolumeSlider_OnValueChanged(object obj)
    {
        // Follows the same path as the other volume sliders: round, save, then apply.
        SettingsManager.SaveVoiceVolume(Mathf.RoundToInt((float)obj));
        SettingsManager.ApplyVolume();
    }

    private void MicrophoneVolumeSlider_OnValueChanged(object obj)
    {
        // The microphone level follows the same round, save and apply path as the other sliders.
        SettingsManager.SaveMicrophoneVolume(Mathf.RoundToInt((float)obj));
        SettingsManager.ApplyVolume();
    }

    private void MasterVolumeSlider_OnValueChanged(object obj)
    {
        // The master level follows the same round, save and apply path as the other sliders.
        SettingsManager.SaveMasterVolume(Mathf.RoundToInt((float)obj));
        SettingsManager.ApplyVolume();
    }
}
