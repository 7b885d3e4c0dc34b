/*
 * Displays one incoming friend request row: Initialize logs the sender's id and name, shows the
 * name and keeps the relationship, and Approve and Decline raise OnDecisionMade with it and true
 * or false.
 */
using Unity.Services.Friends.Models;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class IncomingRequestItem : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI requestPlayerIDText;

    Relationship rel;

    public UnityEvent<Relationship, bool> OnDecisionMade;

    public void Initialize(Relationship relationship)
    {
        Debug.Log(relationship.Member.Id);
        Debug.Log(relationship.Member.Profile.Name);
        requestPlayerIDText.text = $"{relationship.Member.Profile.Name}";
        rel = relationship;
    }

    public void Approve()
    {
        OnDecisionMade?.Invoke(rel, true);
    }
    public void Decline()
    {
        OnDecisionMade?.Invoke(rel, false);
    }
}
