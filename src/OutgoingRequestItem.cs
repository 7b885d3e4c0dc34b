/*
 * Displays one outgoing friend request row: Initialize shows the recipient's name and keeps the
 * relationship, which Cancel hands to OnCancel listeners.
 */
using Unity.Services.Friends.Models;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class OutgoingRequestItem : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI requestPlayerIDText;

    Relationship rel;

    public UnityEvent<Relationship> OnCancel;

    public void Initialize(Relationship relationship)
    {
        requestPlayerIDText.text = $"{relationship.Member.Profile.Name}";
        rel = relationship;
    }

    public void Cancel()
    {
        OnCancel?.Invoke(rel);
    }
}
