/*
 * Drives the login scene and the first-run setup end to end. Flows adds lookup, editing and Cloud
 * Save helpers on top of Harness, and LoginTests uses them to sign in, sign up, resume sessions
 * and walk through the setup steps. Each fact triggers scene actions, advances the engine with
 * Engine.Run or Engine.Frame, and asserts on UI text, animator states, the authentication service
 * and Vivox. Several facts call NewProcess between phases, so the next phase checks what carried
 * over to a fresh start, such as a saved resolution, a session or a cloud value. BreakCloudSave
 * changes a file on disk, so its returned action has to run before the next sign-in that is
 * expected to succeed.
 */
using System;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public abstract class Flows : Harness
{
    /// <summary>
    /// Exposes the Vivox and authentication singletons under short names so facts can assert
    /// directly on voice and sign-in state.
    /// </summary>
    protected static VivoxService V => VivoxService.Instance;
    protected static IAuthenticationService Auth => AuthenticationService.Instance;
    protected static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    /// <summary>
    /// Only animator layer 0 is checked, so a matching state that plays on any other layer reads as
    /// false.
    /// </summary>
    protected static bool Is(string animator, string state) => Get<Animator>(animator).GetCurrentAnimatorStateInfo(0).IsName(state);
    /// <summary>
    /// Takes the first matching component among the children of the object found by name, so it
    /// reaches the widget nested under a named field. If the name is not found, GameObject.Find
    /// returns null and the call throws; if nothing matches, indexing the empty array throws.
    /// </summary>
    protected static T C<T>(string field) where T : Component => GameObject.Find(field).GetComponentsInChildren<T>()[0];
    /// <summary>
    /// Casts the setting's value to string, so this helper only suits text settings.
    /// </summary>
    protected static string Field(string name) => (string)Get<SettingsFieldText>(name).GetValue();
    /// <summary>
    /// Blocks on Result until the load finishes; a failed load surfaces as an AggregateException.
    /// </summary>
    protected static string Cloud(string key) => NetworkTools.LoadCloudString(key).Result;
    /// <summary>
    /// Sets the text and then raises onEndEdit itself, because assigning text does not fire
    /// end-edit listeners. Handlers that save on end edit only run through this invoke.
    /// </summary>
    protected static void Edit(string field, string text)
    {
        var input = C<TMP_InputField>(field);
        input.text = text;
        input.onEndEdit.Invoke(text);
    }
    /// <summary>Makes Cloud Save fail until the returned call puts it back.</summary>
    protected static Action BreakCloudSave()
    {
        // Reads the current contents before overwriting them, and the lambda captures that text so
        // the restore puts back exactly what was there.
        string saves = System.IO.Path.Combine(Stubs.Folders.Cloud, "cloudsave.json"), kept = System.IO.File.ReadAllText(saves);
        // A lone brace is not valid JSON, so any read of the stored saves fails until the returned
        // action runs.
        System.IO.File.WriteAllText(saves, "{");
        return () => System.IO.File.WriteAllText(saves, kept);
    }
    /// <summary>
    /// Relaunches with NewProcess(false) and loads LoginScene, which the assertion requires to hand
    /// off to StartupScene on its own; the final 0.2 s run happens before callers make their
    /// checks.
    /// </summary>
    protected void Restart()
    {
        NewProcess(false);
        Load("LoginScene");
        Assert.True(Until(() => Scene == "StartupScene"));
        Engine.Run(0.2f);
    }
}

public class LoginTests : Flows
{
    /// <summary>
    /// Checks three starts. First, a saved 1280x720 resolution is applied at once and the curtain
    /// lifts only at about 3 s. Second, a relaunch resumes the same player with no curtain
    /// animation. Third, a relaunch with Cloud Save failing stays unauthorized on LoginScene until
    /// the file is restored.
    /// </summary>
    [Fact]
    public void StartLiftsCurtainAppliesSettingsOrResumesSession()
    {
        SettingsManager.SaveResolution(1280, 720);
        StartLogin();
        Assert.Equal(1280, Screen.width);
        // The 2.9 s and 0.2 s runs bracket the fade: FadeOut must not have started by 2.9 s and
        // must have started by 3.1 s.
        Engine.Run(2.9f);
        Assert.False(Is("anim", "FadeOut"));
        Engine.Run(0.2f);
        Assert.True(Is("anim", "FadeOut"));
        Get<LoginSceneManager>().Login(true);
        Assert.True(Until(() => Scene == "StartupScene"));
        string id = Auth.PlayerId;
        NewProcess(false);
        Load("LoginScene");
        var anim = Get<Animator>("anim");
        // The resumed session must reach StartupScene within the limit of 2 given to Until, and
        // neither FadeOut nor FadeIn may be playing.
        Assert.True(Until(() => Scene == "StartupScene", 2));
        Assert.False(anim.GetCurrentAnimatorStateInfo(0).IsName("FadeOut") || anim.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"));
        Assert.Equal(id, Auth.PlayerId);

        // With Cloud Save broken, an automatic resume must not count as signed in: the curtain
        // lifts, the scene stays LoginScene and Auth reports not authorized.
        Action repair = BreakCloudSave();
        NewProcess(false);
        StartLogin();
        Assert.True(Until(() => Is("anim", "FadeOut")) && Scene == "LoginScene" && !Auth.IsAuthorized);
        repair();
        // Once repaired, Login(true) returns the same PlayerId, so the failed resume did not
        // discard the stored identity.
        Get<LoginSceneManager>().Login(true);
        Assert.True(Until(() => Scene == "StartupScene"));
        Assert.Equal(id, Auth.PlayerId);
    }

    /// <summary>
    /// A wrong password shows the generic invalid message. The right password with Cloud Save
    /// broken still fails, shows text starting "Unexpected end" and leaves the player signed out.
    /// After repair, the same password signs in as neo@home.
    /// </summary>
    [Fact]
    public void SignsInWithPasswordAfterWrongOne()
    {
        SignUp("neo@home");
        NewProcess();
        StartLogin();
        Type("username", "neo@home");
        Type("password", "Wrong#123");
        Get<LoginSceneManager>().Login(false);
        Assert.True(Until(() => Text("responseText") == "Invalid username or password"));
        Type("password", "Secret#123");
        Action repair = BreakCloudSave();
        Get<LoginSceneManager>().Login(false);
        Assert.True(Until(() => Text("responseText").StartsWith("Unexpected end")) && !Auth.IsAuthorized);
        repair();
        Get<LoginSceneManager>().Login(false);
        Assert.True(Until(() => Scene == "StartupScene"));
        Assert.Equal("neo@home", Auth.PlayerInfo.Username);
    }

    /// <summary>
    /// A guest sign-in sets IsGuest and shows None for email and Guest for both name and username.
    /// Email still reads None after Restart.
    /// </summary>
    [Fact]
    public void GuestSignInIsMarked()
    {
        SignInGuest();
        Assert.True(SettingsManager.IsGuest);
        Assert.True(Until(() => Field("AccountEmail") == "None"));
        Assert.Equal(("Guest", "Guest"), (Field("AccountName"), Field("AccountUsername")));
        Restart();
        Assert.True(Until(() => Field("AccountEmail") == "None"));
    }

    [Fact]
    public void SignUpValidatesInOrderThenSavesAndStartsSetup()
    {
        // FillSignUp starts with every field invalid. Each loop pass calls SignUp, expects the
        // message for the first field still invalid, and then fixes only that field, so the order
        // of the table must match the order in which validation checks run.
        StartLogin();
        FillSignUp("ab", "Ab1#", "x", "neo@", "32", "13", "1899");
        // Username and password each appear twice: "neo home" passes the length check but fails
        // the character check, and "password123" passes the length check but fails the content
        // check.
        foreach (var (message, field, fix) in new[] {
            ("Username must be between", "username", "neo home"), ("Username can only", "username", "neo@home"),
            ("Password must be between", "password", "password123"), ("Password must contain", "password", "Secret#123"),
            ("Password and password verification", "passwordVerify", "Secret#123"), ("Please enter a valid email", "email", "neo@example.com"),
            ("Day of birth", "dobDay", "3"), ("Month of birth", "dobMonth", "4"), ("Year of birth", "dobYear", "1990") })
        {
            Get<LoginSceneManager>().SignUp();
            Assert.StartsWith(message, Text("responseText"));
            Type(field, fix);
        }
        Get<LoginSceneManager>().SignUp();
        Assert.True(Until(() => Text("titleText") == "Nice to meet you neo@home"));
        Assert.True(Is("screenAnim", "loginScreenFadeOut"));
        // Day 3, month 4 and year 1990 are stored as 1990-04-03, year first with zero-padded month
        // and day.
        Assert.Equal("neo@example.com", Cloud("email"));
        Assert.Equal("1990-04-03", Cloud("dateOfBirth"));
        NewProcess();
        StartLogin();
        // Signing up again as NEO@home is rejected as an existing name, so the uniqueness check
        // ignores case.
        FillSignUp("NEO@home");
        Get<LoginSceneManager>().SignUp();
        Assert.True(Until(() => Text("responseText") == "Username already exists"));
    }

    [Fact]
    public void SetupLinksTwitchTestsMicrophoneAndEnters()
    {
        SignUp("neo@home");
        var step = Get<InterStepManager>();
        step.OnClick();
        Assert.NotNull(GameObject.Find("linkPanel"));
        Get<TwitchAccountLink>().StartLinking();
        Authorize("pixelharbor");
        Assert.True(Until(() => Text("titleText") == "Account Linked!"));
        Assert.Equal("pixelharbor", TwitchChatConnect.accountName);
        Assert.Null(GameObject.Find("linkPanel"));
        step.OnClick();
        // Both device dropdowns must list 3 options, and choosing index 1 makes mic-1 the active
        // Vivox input immediately.
        Assert.True(Until(() => Get<TMP_Dropdown>("microphoneDropdown").options.Count == 3));
        Assert.Equal(3, Get<TMP_Dropdown>("speakerDropdown").options.Count);
        Get<TMP_Dropdown>("microphoneDropdown").value = 1;
        Assert.Equal("mic-1", V.ActiveInputDevice.DeviceID);
        // Holding a level of 0.5 for one second with the test toggle on must bring the meter width
        // to between 99 and 101.
        StandInMicrophone.Level = 0.5;
        Get<Toggle>("microphoneTest").isOn = true;
        Engine.Run(1);
        StandInMicrophone.Level = 0;
        Assert.InRange(Get<Image>("voiceMeter").rectTransform.sizeDelta.x, 99, 101);
        // Leaving the audio step must leave no transmitting channels and input muted. The last
        // click enters StartupScene and keeps mic-1 as the saved input device.
        step.OnClick();
        Assert.Equal("Set Up Complete!", Text("titleText"));
        Assert.Empty(V.TransmittingChannels);
        Assert.True(V.IsInputDeviceMuted);
        step.OnClick();
        Assert.True(Until(() => Scene == "StartupScene"));
        Assert.Equal("mic-1", SettingsManager.LoadInputDeviceID());
    }

    [Fact]
    public void SkippedLinkStepHidesPanelAndStopsListening()
    {
        SignUp("neo@home");
        var step = Get<InterStepManager>();
        step.OnClick();
        Get<TwitchAccountLink>().StartLinking();
        step.OnClick();
        step.OnClick();
        Assert.Null(GameObject.Find("linkPanel"));
        Assert.NotNull(GameObject.Find("audioPanel"));
        Assert.False(Get<TwitchAccountLink>().IsLinking);
    }

    [Fact]
    public void LoginScreenHelpersSwitchPanelsMaskPasswordAndTab()
    {
        // Each panel switch is checked by the state windowAnim plays afterwards. The password
        // toggle must flip between Password and Standard content and swap the icon sprite.
        StartLogin();
        var l = Get<LoginSceneManager>();
        foreach (var (switchTo, state) in new (Action, string)[] { (l.SwitchToSignUp, "Login2SignUp"), (l.SignUpBackPressed, "signUp2Login"),
            (l.SwitchToGuest, "Login2Guest"), (l.SwitchToSignUpFromGuest, "Guest2SignUp"), (l.GuestBackPressed, "Guest2Login") })
        {
            switchTo();
            Assert.True(Is("windowAnim", state));
        }
        var password = Get<TMP_InputField>("password");
        Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);
        Sprite open = C<Image>("password").sprite;
        Get<PasswordShowToggle>("password").TogglePasswordShow();
        Assert.Equal(TMP_InputField.ContentType.Standard, password.contentType);
        Assert.NotSame(open, C<Image>("password").sprite);
        Get<PasswordShowToggle>("password").TogglePasswordShow();
        Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);
        var events = EventSystem.current;
        // Tab moves forward and Shift+Tab moves back, wrapping between dobYear and username; with
        // nothing selected, Tab selects nothing.
        foreach (var (from, shift, to) in new[] { ("dobYear", false, "username"), ("username", true, "dobYear"),
            ("username", false, "password"), ("password", true, "username"), (null, false, null) })
        {
            events.SetSelectedGameObject(from == null ? null : GameObject.Find(from));
            // Shift is set on every pass so that a key held in the previous pass does not carry
            // over.
            Input.SetKey(KeyCode.LeftShift, shift);
            Input.SetKeyDown(KeyCode.Tab);
            Engine.Frame();
            Assert.Equal(to, events.currentSelectedGameObject?.name);
        }
    }
}
