/*
 * Exercises the friends panel with several players in turn. Each Guest call starts a new process
 * with a fresh guest and returns that guest's name, which later serves as a request target or list
 * entry. Names reads the sorted text of every label under a list, and Row returns the first row
 * whose first label matches a name, so rows are addressed by player name. Send types a name, sends
 * the request and requires it to appear among outgoing requests.
 */
using System.Linq;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using Xunit;

public class SocialTests : Play
{
    static string[] Names(string list) =>
        GameObject.Find(list).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).OrderBy(n => n).ToArray();

    static T Row<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>().First(r => r.gameObject.GetComponentsInChildren<TextMeshProUGUI>()[0].text == name);

    static void Send(string name)
    {
        Type("FriendCandidateID", name);
        Get<SocialCanvasManager>().SendRequest();
        Assert.True(Until(() => Names("OutgoingRequestsListContent").Contains(name)));
    }

    string Guest()
    {
        NewProcess();
        SignInGuest();
        return AuthenticationService.Instance.PlayerName;
    }

    [Fact]
    public void ManagesFriends()
    {
        SignUp("ann");
        string ann = AuthenticationService.Instance.PlayerName, bob = Guest();
        // An empty candidate ID sends nothing, and within 0.1 s no log line may start with "No
        // player".
        Type("FriendCandidateID", "");
        Get<SocialCanvasManager>().SendRequest();
        Engine.Run(0.1f);
        Assert.DoesNotContain(Logs, l => l.StartsWith("No player"));
        Send(ann);
        Row<OutgoingRequestItem>(ann).Cancel();
        Assert.True(Until(() => Names("OutgoingRequestsListContent").Length == 0));
        Send(ann);
        string cy = Guest();
        Send(ann);
        string dee = Guest();
        Send(ann);

        // Ann signs back in to the requests from bob, cy and dee. Declining one and approving two
        // leaves exactly two friends.
        NewProcess();
        SignIn("ann");
        Assert.True(Until(() => Names("IncomingRequestsListContent").Length == 3));
        Row<IncomingRequestItem>(dee).Decline();
        Row<IncomingRequestItem>(bob).Approve();
        Row<IncomingRequestItem>(cy).Approve();
        Assert.True(Until(() => Names("IncomingRequestsListContent").Length == 0 && Names("FriendsListContent").Length == 2));
        Assert.Equal(new[] { bob, cy }.OrderBy(n => n), Names("FriendsListContent"));
        Row<FriendsItem>(bob).RemoveFriend();
        Assert.True(Until(() => Names("FriendsListContent").SequenceEqual(new[] { cy })));
        // Blocking cy removes the friend, and a later request to cy is refused with the block
        // message in the log.
        Row<FriendsItem>(cy).BlockFriend();
        Assert.True(Until(() => Names("FriendsListContent").Length == 0));
        Type("FriendCandidateID", cy);
        Get<SocialCanvasManager>().SendRequest();
        Assert.True(Until(() => Logs.Contains("A block is in place between these players.")));
    }
}
