/*
 * Static helpers that connect Netcode for GameObjects through Unity Relay. Each method creates or
 * joins an allocation, wraps it in RelayServerData using "dtls" and gives it to the
 * NetworkManager's UnityTransport. All except CreateRelayAllocation then start a host or a client,
 * always after the transport is configured. The create methods rethrow relay errors, JoinRelay and
 * JoinRelayAsClient return the error instead, and JoinRelayAsHost only logs it.
 */
using System;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

public static class RelayManager
{
    /// <summary>
    /// maxConnections goes to CreateAllocationAsync and defaults to 10. On success the host is
    /// started and the scene is switched to GameScene before the join code is returned for others
    /// to pass to a join method.
    /// </summary>
    public static async Task<string> CreateRelay(int maxConnections = 10)
    {
        try
        {
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);

            // The join code is requested from the allocation's id; peers use this code, not the
            // id, to join.
            string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            var relayServerData = new RelayServerData(allocation, "dtls");
            // Relay data must be on the transport before StartHost so the host connects through
            // the relay.
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            NetworkManager.Singleton.StartHost();
            Debug.Log("[RelayManager] Starting as Host");
            SceneTransitionManager.Instance.SwitchScene(SceneTransitionManager.Scene.GameScene);

            Debug.Log("[RelayManager] Created Relay with code :" + joinCode);
            return joinCode;

        }
        catch (RelayServiceException e)
        {
            Debug.LogError(e);
            // Uses a bare throw, so the caller gets the original exception after it is logged.
            throw;
        }

    }

    /// <summary>
    /// Same allocation and transport setup as CreateRelay, but it neither starts the host nor
    /// switches scenes, so the caller must start networking afterwards.
    /// </summary>
    public static async Task<string> CreateRelayAllocation(int maxConnections = 10)
    {
        try
        {
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);

            string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            var relayServerData = new RelayServerData(allocation, "dtls");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            Debug.Log("[RelayManager] Created Relay with code :" + joinCode);
            return joinCode;

        }
        catch (RelayServiceException e)
        {
            Debug.LogError(e);
            throw;
        }

    }

    /// <summary>
    /// Returns null on success and the caught RelayServiceException on failure, so callers check
    /// the result instead of catching. Other exception types still propagate.
    /// </summary>
    public static async Task<RelayServiceException> JoinRelay(string joinCode)
    {
        try
        {


            Debug.Log("[RelayManager] Try to join Relay with code :" + joinCode);

            var joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            Debug.Log(joinAllocation.ToString());
            RelayServerData relayServerData = new RelayServerData(joinAllocation, "dtls");
            Debug.Log(relayServerData.AllocationId);
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            Debug.Log("[RelayManager] Starting as Client");
            NetworkManager.Singleton.StartClient();

            return null;

        }
        catch (RelayServiceException e)
        {
            Debug.LogError(e);
            return e;
        }

    }

    public static async Task<RelayServiceException> JoinRelayAsClient(string joinCode)
    {
        try
        {
            Debug.Log("[RelayManager] Try to join Relay with code as Client :" + joinCode);

            var joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            Debug.Log(joinAllocation.ToString());
            RelayServerData relayServerData = new RelayServerData(joinAllocation, "dtls");
            // Logs the relay endpoint address instead of the allocation id; otherwise this matches
            // JoinRelay.
            Debug.Log(relayServerData.Endpoint.Address);
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            NetworkManager.Singleton.StartClient();

            return null;

        }
        catch (RelayServiceException e)
        {
            Debug.LogError(e);
            return e;
        }
    }

    /// <summary>
    /// Joins an existing allocation by code but then starts as host and switches to GameScene.
    /// </summary>
    public static async Task JoinRelayAsHost(string joinCode)
    {
        try
        {


            Debug.Log("[RelayManager] Try to join Relay with code as Host:" + joinCode);

            var joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);

            RelayServerData relayServerData = new RelayServerData(joinAllocation, "dtls");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            NetworkManager.Singleton.StartHost();

            SceneTransitionManager.Instance.SwitchScene(SceneTransitionManager.Scene.GameScene);



        }
        catch (RelayServiceException e)
        {
            // The error is logged and swallowed, so the returned task completes normally and the
            // caller gets no sign of failure.
            Debug.LogError(e);

        }
    }
}
