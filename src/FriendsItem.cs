/*
 * Displays one friend row: Initialize shows the friend's profile name and keeps the relationship,
 * and the remove and block buttons pass that relationship to whoever listens on the matching
 * event.
 */
using Unity.Services.Friends.Models;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class FriendsItem : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI friendID;

    public UnityEvent<Relationship> OnRemovePressed;
    public UnityEvent<Relationship> OnBlockPressed;

    Relationship relationship;

    /// <summary>
    /// Must run before either button is pressed, or both events carry a null relationship.
    /// </summary>
    public void Initialize(Relationship relationship)
    {
        friendID.text = relationship.Member.Profile.Name;
        this.relationship = relationship; 
    }

    public void RemoveFriend()
    {
        OnRemovePressed?.Invoke(relationship);
    }
    public void BlockFriend()
    {
        OnBlockPressed?.Invoke(relationship);
    }

}
