/*
 * Builds the friends screen from the Friends service. After the service initializes in Start, it
 * fills the friends, incoming request and outgoing request lists with one row prefab per
 * relationship, and wires each row's events back to its own handlers. Each handler awaits one
 * Friends call and then rebuilds the lists that call affects, so the screen follows the service's
 * cached collections.
 */
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Friends.Exceptions;
using Unity.Services.Friends.Models;
using Unity.Services.Friends;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class SocialCanvasManager : MonoBehaviour
{
    [SerializeField]
    private GameObject FriendsListPrefab;

    [SerializeField]
    private Transform FriendsListContent;

    [SerializeField]
    private GameObject BlockListPrefab;

    [SerializeField]
    private Transform BlockListContent;

    [SerializeField]
    private GameObject IncomingRequestsListPrefab;

    [SerializeField]
    private Transform IncomingRequestsListContent;

    [SerializeField]
    private GameObject OutgoingRequestsListPrefab;

    [SerializeField]
    private Transform OutgoingRequestsListContent;

    [SerializeField]
    TMP_InputField FriendCandidateID;

    async void Start()
    {
        // The lists are read from the service's collections, so they can only be built once
        // initialization has finished.
        await FriendsService.Instance.InitializeAsync();
        UpdateFriendsList();
        UpdateIncomingRequestsList();
        UpdateOutgoingRequestsList();
    }

    public async void SendRequest()
    {
        if (string.IsNullOrEmpty(FriendCandidateID.text))
        {
            return;
        }

        try 
        { 
         // Sends the request by profile name and rebuilds the outgoing list on success; a service
         // error is only logged and leaves every list as it was.
         await FriendsService.Instance.AddFriendByNameAsync(FriendCandidateID.text);
         UpdateOutgoingRequestsList();
        }
        catch (FriendsServiceException ex)
        {
            Debug.Log(ex.ErrorCode);
            Debug.Log(ex.Message);
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Handles a row's approve or decline. Approving adds the sender as a friend and rebuilds the
    /// friends list, and declining deletes the request. In both cases the incoming list is rebuilt
    /// afterwards.
    /// </summary>
    public async void ProcessRequest(Relationship relationship, bool decision)
    {
        if (decision)
        {
            await FriendsService.Instance.AddFriendAsync(relationship.Member.Id);
            UpdateFriendsList();
        }
        else
        {
            await FriendsService.Instance.DeleteIncomingFriendRequestAsync(relationship.Member.Id);
        }
        UpdateIncomingRequestsList();
    }

    public async void RemoveFriend(Relationship relationship)
    {
        await FriendsService.Instance.DeleteFriendAsync(relationship.Member.Id);
        UpdateFriendsList();
    }
    public async void BlockFriend(Relationship relationship)
    {
        // Only the friends list is rebuilt after a block.
        await FriendsService.Instance.AddBlockAsync(relationship.Member.Id);
        UpdateFriendsList();
    }

    public async void CancelRequest(Relationship relationship)
    {
        await FriendsService.Instance.DeleteOutgoingFriendRequestAsync(relationship.Member.Id);
        UpdateOutgoingRequestsList();
    }

    void UpdateFriendsList()
    {
        // Destroy only takes effect at the end of the frame, so removing rows while looping over
        // the children does not disturb the loop.
        foreach (Transform item in FriendsListContent)
        {
            Destroy(item.gameObject);
        }

        foreach (var friend in FriendsService.Instance.Friends)
        {
            // The prefab needs a FriendsItem component on its root for the row to be initialized
            // and wired.
            var item = Instantiate(FriendsListPrefab, FriendsListContent).GetComponent<FriendsItem>();
            item.Initialize(friend);

            // Rows come from a prefab, so their remove and block events are wired here.
            item.OnRemovePressed.AddListener(RemoveFriend);
            item.OnBlockPressed.AddListener(BlockFriend);
        }
    }

    void UpdateIncomingRequestsList()
    {
        foreach (Transform item in IncomingRequestsListContent)
        {
            Destroy(item.gameObject);
        }

        foreach (var request in FriendsService.Instance.IncomingFriendRequests)
        {
            var item = Instantiate(IncomingRequestsListPrefab, IncomingRequestsListContent).GetComponent<IncomingRequestItem>();
            item.Initialize(request);

            // ProcessRequest receives the relationship and the approve flag directly from the row.
            item.OnDecisionMade.AddListener(ProcessRequest);
            Debug.Log($"Request: {request}");
        }
    }

    void UpdateOutgoingRequestsList()
    {
        foreach (Transform item in OutgoingRequestsListContent)
        {
            Destroy(item.gameObject);
        }

        foreach (var request in FriendsService.Instance.OutgoingFriendRequests)
        {
            var item = Instantiate(OutgoingRequestsListPrefab, OutgoingRequestsListContent).GetComponent<OutgoingRequestItem>();
            item.Initialize(request);

            item.OnCancel.AddListener(CancelRequest);
        }
    }
}
