// Stand-in for Vivox (Unity.Services.Vivox): the voice state of this process: login, fixed
// stand-in devices, active devices, mute and volumes, joined channels with the self participant,
// and the last 3D position set. No audio is carried; the self participant's energy is the
// stand-in microphone's level. Remote participants are not simulated.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Vivox
{
    public static class StandInMicrophone
    {
        public static double Level; // what the microphone hears, 0..1; the host sets it
    }

    public enum ChatCapability { AudioOnly }
    public enum AudioFadeModel { InverseByDistance }
    public class ChannelOptions { }

    public class Channel3DProperties
    {
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistance, AudioFadeModel audioFadeModel) { }
    }

    public class VivoxInputDevice
    {
        public string DeviceID { get; }
        public string DeviceName { get; }
        internal VivoxInputDevice(string id, string name) { DeviceID = id; DeviceName = name; }
    }

    public class VivoxOutputDevice
    {
        public string DeviceID { get; }
        public string DeviceName { get; }
        internal VivoxOutputDevice(string id, string name) { DeviceID = id; DeviceName = name; }
    }

    public class VivoxParticipant
    {
        readonly VivoxService service;
        public bool IsSelf { get; } = true; // only the local participant is simulated
        public double AudioEnergy => service.IsInputDeviceMuted ? 0 : StandInMicrophone.Level;
        internal VivoxParticipant(VivoxService service) { this.service = service; }
    }

    public class VivoxService
    {
        public static VivoxService Instance { get; private set; } = new VivoxService();

        static VivoxService() { Engine.Resetting += () => Instance = new VivoxService(); }

        public event Action AvailableInputDevicesChanged, AvailableOutputDevicesChanged;
        public event Action<VivoxParticipant> ParticipantAddedToChannel;
        public event Action<string> ChannelJoined, ChannelLeft;

        // The last entry of each list is the "None" device.
        public ReadOnlyCollection<VivoxInputDevice> AvailableInputDevices { get; } = Array.AsReadOnly(new[] {
            new VivoxInputDevice("default", "Default System Device"), new VivoxInputDevice("mic-1", "Stand-in Microphone"),
            new VivoxInputDevice("mic-2", "Stand-in Headset Microphone"), new VivoxInputDevice("none", "None") });
        public ReadOnlyCollection<VivoxOutputDevice> AvailableOutputDevices { get; } = Array.AsReadOnly(new[] {
            new VivoxOutputDevice("default", "Default System Device"), new VivoxOutputDevice("out-1", "Stand-in Speakers"),
            new VivoxOutputDevice("out-2", "Stand-in Headphones"), new VivoxOutputDevice("none", "None") });

        public VivoxInputDevice ActiveInputDevice { get; private set; }
        public VivoxOutputDevice ActiveOutputDevice { get; private set; }
        public bool IsInputDeviceMuted { get; private set; }
        public int InputDeviceVolume { get; private set; }
        public int OutputDeviceVolume { get; private set; }
        public bool IsLoggedIn { get; private set; }
        public Vector3 Position3D { get; private set; }
        readonly List<string> channels = new List<string>();

        // Every joined channel transmits.
        public ReadOnlyCollection<string> TransmittingChannels => channels.AsReadOnly();

        VivoxService()
        {
            ActiveInputDevice = AvailableInputDevices[0];
            ActiveOutputDevice = AvailableOutputDevices[0];
        }

        public Task InitializeAsync() => Task.CompletedTask;

        public Task LoginAsync()
        {
            IsLoggedIn = true;
            return Task.CompletedTask;
        }

        public Task LogoutAsync()
        {
            foreach (string name in channels.ToArray()) LeaveChannelAsync(name);
            IsLoggedIn = false;
            return Task.CompletedTask;
        }

        public Task SetActiveInputDeviceAsync(VivoxInputDevice device)
        {
            ActiveInputDevice = device;
            return Task.CompletedTask;
        }

        public Task SetActiveOutputDeviceAsync(VivoxOutputDevice device)
        {
            ActiveOutputDevice = device;
            return Task.CompletedTask;
        }

        public void MuteInputDevice() { IsInputDeviceMuted = true; }
        public void UnmuteInputDevice() { IsInputDeviceMuted = false; }
        public void SetInputDeviceVolume(int value) { InputDeviceVolume = value; }
        public void SetOutputDeviceVolume(int value) { OutputDeviceVolume = value; }

        public Task JoinEchoChannelAsync(string channelName, ChatCapability chatCapability, ChannelOptions channelOptions) => Join(channelName);

        public Task JoinPositionalChannelAsync(string channelName, ChatCapability chatCapability, Channel3DProperties positionalChannelProperties) => Join(channelName);

        Task Join(string channelName)
        {
            if (!IsLoggedIn) return Task.FromException(new InvalidOperationException("Vivox: log in before joining a channel"));
            if (!channels.Contains(channelName))
            {
                channels.Add(channelName);
                ParticipantAddedToChannel?.Invoke(new VivoxParticipant(this));
                ChannelJoined?.Invoke(channelName);
            }
            return Task.CompletedTask;
        }

        public Task LeaveChannelAsync(string channelName)
        {
            if (channels.Remove(channelName)) ChannelLeft?.Invoke(channelName);
            return Task.CompletedTask;
        }

        public void Set3DPosition(GameObject participantObject, string channelName, bool allowPanning)
        {
            Position3D = participantObject.transform.position;
        }
    }
}
