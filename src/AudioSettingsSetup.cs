/*
 * Fills the microphone and speaker dropdowns from the Vivox device lists, refreshes them when
 * either list changes, and saves and applies the device the player picks through SettingsManager.
 * Initialize must be called first: it subscribes to the device and participant events, which
 * OnDestroy later removes. A microphone test joins an echo channel named "InputTest", and when the
 * self participant appears there, Update drives the meter width from that participant's
 * AudioEnergy. Stopping the test leaves the channel and restores the voice mode.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsSetup : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown microphoneDropdown;
    [SerializeField] private TMP_Dropdown speakerDropdown;
    [SerializeField] private Image voiceMeter;
    [SerializeField] private float smoothSpeed = 10f;
    [SerializeField] private Mask voiceMeterMask;

    /// <summary>
    /// Kept from the last population so a dropdown index maps straight to a device; both
    /// collections are refreshed together whenever either device list changes.
    /// </summary>
    private ReadOnlyCollection<VivoxInputDevice> inputDevices;
    private ReadOnlyCollection<VivoxOutputDevice> outputDevices;

    private float currentWidth;

    /// <summary>
    /// Set only when the self participant joins a channel and cleared when the test stops; while it
    /// is null the meter eases toward zero.
    /// </summary>
    private VivoxParticipant localVivoxClient;
    private bool isTestingInput = false;

    /// <summary>
    /// Runs every frame, so after a test ends the meter keeps easing back to zero instead of
    /// snapping shut.
    /// </summary>
    private void Update()
    {
        if (isTestingInput && localVivoxClient != null)
        {
            UpdateVoiceMeter((float)localVivoxClient.AudioEnergy);
        }
        else
        {
            UpdateVoiceMeter(0f);
        }
    }

    private void UpdateVoiceMeter(float level)
    {
        // The level is a fraction of the mask width: with a 200-unit mask and level 0.5 the target
        // is 100. The lerp moves part of the way each frame; at smoothSpeed 10 and a 0.016 s frame
        // it covers 16% of the gap, so starting from 0 the first frame reaches 16.
        float targetWidth = voiceMeterMask.rectTransform.rect.width * level;
        currentWidth = Mathf.Lerp(currentWidth, targetWidth, Time.deltaTime * smoothSpeed);
        voiceMeter.rectTransform.sizeDelta = new Vector2(currentWidth, voiceMeter.rectTransform.sizeDelta.y);
    }

    private void OnDestroy()
    {
        // Removes the same three handlers that Initialize adds.
        VivoxService.Instance.AvailableInputDevicesChanged -= PopulateAudioSettings;
        VivoxService.Instance.AvailableOutputDevicesChanged -= PopulateAudioSettings;
        VivoxService.Instance.ParticipantAddedToChannel -= ConnectedToVivoxChannel;
    }

    /// <summary>
    /// Must run before the dropdowns or the meter are used; it subscribes to the events and fills
    /// the dropdowns once straight away.
    /// </summary>
    public void Initialize()
    {
        VivoxService.Instance.AvailableInputDevicesChanged += PopulateAudioSettings;
        VivoxService.Instance.AvailableOutputDevicesChanged += PopulateAudioSettings;
        VivoxService.Instance.ParticipantAddedToChannel += ConnectedToVivoxChannel;
        PopulateAudioSettings();
    }

    private void PopulateAudioSettings()
    {
        inputDevices = VivoxService.Instance.AvailableInputDevices;
        outputDevices = VivoxService.Instance.AvailableOutputDevices;

        microphoneDropdown.ClearOptions();
        // Each device list is expected to hold at least one entry, because the last one is dropped
        // unconditionally; since only the final entry goes, dropdown index i still names device i
        // in the stored collection.
        List<string> inputNames = new List<string>();
        foreach (var inputDevice in inputDevices)
        {
            inputNames.Add(inputDevice.DeviceName);
        }
        inputNames.RemoveAt(inputNames.Count - 1); // Remove the None option
        microphoneDropdown.AddOptions(inputNames);

        speakerDropdown.ClearOptions();
        List<string> outputNames = new List<string>();
        foreach (var outputDevice in outputDevices)
        {
            outputNames.Add(outputDevice.DeviceName);
        }
        outputNames.RemoveAt(outputNames.Count - 1); // Removes the None option
        speakerDropdown.AddOptions(outputNames);
    }

    private void ConnectedToVivoxChannel(VivoxParticipant obj)
    {
        if (obj.IsSelf)
        {
            localVivoxClient = obj;
        }
    }

    public void MicrophoneChanged(int index)
    {
        // The dropdown index addresses the stored collection directly; the device ID is persisted
        // first, then the device object is applied.
        SettingsManager.SaveInputDevice(inputDevices[index].DeviceID);
        SettingsManager.ApplyInputDevice(inputDevices[index]);
    }

    public void SpeakerChanged(int index)
    {
        SettingsManager.SaveOutputDevice(outputDevices[index].DeviceID);
        SettingsManager.ApplyOutputDevice(outputDevices[index]);
    }

    public void SetMicrophoneTest(bool status)
    {
        if (status)
            StartMicrophoneTest();
        else
            StopMicrophoneTest();
    }

    /// <summary>
    /// Sets the flag before joining so the meter activates as soon as the self participant is
    /// added. The input is unmuted while the test runs, since a muted input gives no energy.
    /// </summary>
    public async void StartMicrophoneTest()
    {
        isTestingInput = true;
        VivoxService.Instance.UnmuteInputDevice();
        try
        {
            // Vivox's echo channel plays the local input back; when the self participant is added,
            // ConnectedToVivoxChannel stores it and the meter starts reading its energy.
            await VivoxService.Instance.JoinEchoChannelAsync("InputTest", ChatCapability.AudioOnly, null);
        }
        catch (System.Exception e)
        {
            // No channel was joined: the test ends, and the input gets its voice mode back.
            Debug.LogException(e);
            isTestingInput = false;
            SettingsManager.ApplyVoiceMode();
        }
    }

    public void StopMicrophoneTest()
    {
        // Returns early when no test is running, so repeated calls, or a toggle that is already
        // off, leave the channel and voice mode alone.
        if (!isTestingInput)
        {
            return;
        }
        
        // The flag and participant are cleared before leaving, so the meter stops reading energy
        // at once; the leave itself is not awaited.
        isTestingInput = false;
        localVivoxClient = null;
        VivoxService.Instance.LeaveChannelAsync("InputTest");
        SettingsManager.ApplyVoiceMode();
    }
}
