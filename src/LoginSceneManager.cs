/*
 * Runs the login screen: it initializes Unity Services, tries to resume a cached session, and
 * otherwise waits for the player to log in, register or play as a guest. Every sign-in path
 * follows the same order: sign in, fetch player info and name, initialize Vivox and download the
 * Twitch token. Only after all of these succeed does it load StartupScene, and a failure after the
 * sign-in step signs out again. Registration validates the form first and, once the account
 * exists, saves the registration data and hands off to the sign-up settings flow instead of
 * loading the game. Errors are shown in responseText through LogError.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginSceneManager : MonoBehaviour
{
    /// <summary>
    /// When set, services start in the "production" environment; otherwise they start in the
    /// project's default environment.
    /// </summary>
    [SerializeField] private bool IsProduction = true;
    [SerializeField] private Animator screenAnim;
    [SerializeField] private Animator windowAnim;
    [SerializeField] private TextMeshProUGUI responseText;
    [SerializeField] private LoadingTransitionManager transition;

    [Header("Login fields")]
    [SerializeField] private TMP_InputField username;
    [SerializeField] private TMP_InputField password;

    [Header("SignUp fields")]
    [SerializeField] private SignUpSettingsManager signUpManager;
    [SerializeField] private TMP_InputField email;
    [SerializeField] private TMP_InputField dobDay;
    [SerializeField] private TMP_InputField dobMonth;
    [SerializeField] private TMP_InputField dobYear;
    [SerializeField] private TMP_InputField passwordVerify;

    [SerializeField] private TwitchChatConnect connectObj;
    [SerializeField] private TwitchAccountLink twitchLinker;

    private async void Start()
    {
        Debug.Log("[LoginSceneManager] On loggin screen");

        if (IsProduction)
        {
            var options = new InitializationOptions();
            options.SetEnvironmentName("production");
            await UnityServices.InitializeAsync(options);
        }
        else
        {
            await UnityServices.InitializeAsync();
        }
        

        // The curtain is lifted here only when no cached session signs in; a successful cached
        // sign-in loads StartupScene directly without a transition. Settings are applied in both
        // cases.
        if (!await SignInCachedUserAsync())
        {
            transition.DelayedFadeOut(3f);
        }
        SettingsManager.ApplyAllSettings();
    }

    /// <summary>
    /// Checks IsAuthorized before leaving the scene, so a path that reaches here without a live
    /// session logs an error and stays on this screen.
    /// </summary>
    private void OnSuccessfulLogin(bool withTransition)
    {
        if (AuthenticationService.Instance.IsAuthorized)
        {
            LoadGame(withTransition);
        }
        else
        {
            Debug.LogError("[LoginSceneManager] Trying to switch scene, but player is not logged in!");
        }
    }
    public void LoadGame(bool withTransition)
    {
        // Every sign-in ends here: a player without a username is a guest.
        SettingsManager.IsGuest = AuthenticationService.Instance.PlayerInfo.Username == null;
        // Falls back to an immediate load when the transition component is inactive, since Unity
        // cannot start its fade coroutine there.
        if (withTransition && transition.isActiveAndEnabled)
        {
            transition.FadeIn(() => { SceneManager.LoadScene("StartupScene"); });
        }
        else
        {
            SceneManager.LoadScene("StartupScene");
        }
    }

    public void SwitchToGuest()
    {
        windowAnim.Play("Login2Guest");
    }

    public void SwitchToLogin()
    {
        windowAnim.Play("signUp2Login");
    }

    public void SwitchToLoginFromGuest()
    {
        windowAnim.Play("Guest2Login");
    }

    public void SwitchToSignUp()
    {
        windowAnim.Play("Login2SignUp");
    }

    public void SwitchToSignUpFromGuest()
    {
        windowAnim.Play("Guest2SignUp");
    }

    /// <summary>
    /// Starts the settings flow before fading the login screen out.
    /// </summary>
    public void SwitchToSignUpSettings()
    {
        signUpManager.StartSettings();
        screenAnim.Play("loginScreenFadeOut");
    }

    public void LogError(string errorMessage)
    {
        // Passing an empty string clears the message; each sign-in attempt does this before
        // calling the service.
        responseText.text = errorMessage;
    }

    public void SignUpBackPressed()
    {
        SwitchToLogin();
    }

    public void GuestBackPressed()
    {
        SwitchToLoginFromGuest();
    }

    /// <summary>
    /// The async sign-in methods are started without being awaited; each one catches its own
    /// exceptions and reports them through LogError.
    /// </summary>
    public void Login(bool anonymous)
    {
        if (!anonymous)
        {
            // Both fields are trimmed, so leading or trailing spaces never reach the service.
            SignInWithUsernamePasswordAsync(username.text.Trim(), password.text.Trim());
        }
        else
        {
            SignInAnonymousAsync();
        }
    }

    public void SignUp()
    {
        // Nothing is sent unless every form check passes; the first failing check writes its
        // message and stops.
        if(ValidateInputs())
            SignUpWithUsernamePasswordAsync(username.text.Trim(), password.text.Trim());
    }

    #region Sign In Methods
    /// <summary>
    /// Attempts to sign in a player with a username and password if those credentials are valid and an account with those credentials exists.
    /// </summary>
    async Task SignInWithUsernamePasswordAsync(string username, string password)
    {
        bool signedIn = false;
        try
        {
            LogError("");

            // signedIn becomes true only after this call returns, so a wrong password leaves
            // nothing to sign out.
            await AuthenticationService.Instance.SignInWithUsernamePasswordAsync(username, password);
            signedIn = true;
            // Player info and name are fetched before Vivox starts and the Twitch token loads; the
            // scene changes only after all of these succeed.
            await AuthenticationService.Instance.GetPlayerInfoAsync();
            await AuthenticationService.Instance.GetPlayerNameAsync(true);
            await VivoxService.Instance.InitializeAsync();

            await twitchLinker.DownloadTwitchToken();

            Debug.Log("PlayerID: " + AuthenticationService.Instance.PlayerId);

            OnSuccessfulLogin(true);
        }
        catch (AuthenticationException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            // A step after this attempt's sign-in failed: signs out, so the next attempt can sign in.
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
        catch (RequestFailedException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
    }

    /// <summary>
    /// Attempts to create a new player account with the given username and password.
    /// Errors that may occur:
    ///     - Password not strong enough
    ///     - Player with same username already exists
    ///     - Username is not valid
    /// </summary>
    async Task SignUpWithUsernamePasswordAsync(string username, string password)
    {
        bool signedIn = false;
        try
        {
            LogError("");

            // Creating the account also signs the player in, which is why signedIn is set right
            // after this call.
            await AuthenticationService.Instance.SignUpWithUsernamePasswordAsync(username, password);
            signedIn = true;
            await AuthenticationService.Instance.GetPlayerInfoAsync();
            await AuthenticationService.Instance.GetPlayerNameAsync(true);
            await VivoxService.Instance.InitializeAsync();
            await twitchLinker.DownloadTwitchToken();

            Debug.Log($"[LoginSceneManager] Signed Up with playerId {AuthenticationService.Instance.PlayerId}");

            // Registration data is saved after the account exists. If saving fails, the account
            // remains, signed out, and setup does not start.
            await NetworkTools.SaveRegistrationData(email.text, dobMonth.text, dobDay.text, dobYear.text);
            // On success the player stays in this scene and moves on to the settings flow rather
            // than loading StartupScene.
            SwitchToSignUpSettings();
        }
        catch (AuthenticationException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
        catch (RequestFailedException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
            if (signedIn) AuthenticationService.Instance.SignOut(false);
        }
    }


    /// <summary>
    /// Checks for and signs in a cached user. If there is no cached user, return and wait for a user to login
    /// </summary>
    async Task<bool> SignInCachedUserAsync()
    {
        // Without a stored session token there is nothing to resume, so no request is made.
        if (!AuthenticationService.Instance.SessionTokenExists)
        {
            // Let the user go through the start menu options to sign in / create an account
            return false;
        }

        bool signedIn = false;
        try
        {
            // With a session token present, this call resumes the cached player rather than
            // creating a new anonymous one.
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            signedIn = true;
            await AuthenticationService.Instance.GetPlayerInfoAsync();
            await AuthenticationService.Instance.GetPlayerNameAsync(true);
            await VivoxService.Instance.InitializeAsync();

            await twitchLinker.DownloadTwitchToken();

            Debug.Log($"Cached sign in as {AuthenticationService.Instance.PlayerInfo.Username}");
            Debug.Log("PlayerID: " + AuthenticationService.Instance.PlayerId);
            // Passes false, so the cached path loads StartupScene with no fade; because this
            // method then returns true, Start skips its own fade-out.
            OnSuccessfulLogin(false);

            return true;
        }
        catch (AuthenticationException ex)
        {
            Debug.LogException(ex);
        }
        catch (RequestFailedException ex)
        {
            Debug.LogException(ex);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }

        // Any failure returns false, so Start still lifts the curtain and shows the manual login
        // options; a failure after the sign-in signs out again, keeping the session token.
        if (signedIn) AuthenticationService.Instance.SignOut(false);
        return false;
    }

    /// <summary>
    /// Signs the player in anonymously as a guest. Returns true if successful.
    /// </summary>
    async Task<bool> SignInAnonymousAsync()
    {
        bool signedIn = false;
        try
        {
            LogError("");

            // Without a session token this creates a new anonymous player; with one, it resumes
            // the cached player.
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            signedIn = true;
            await AuthenticationService.Instance.GetPlayerInfoAsync();
            await AuthenticationService.Instance.GetPlayerNameAsync(true);
            await VivoxService.Instance.InitializeAsync();
            await twitchLinker.DownloadTwitchToken();

            Debug.Log($"Anonymous sign in as {AuthenticationService.Instance.PlayerInfo.Username}");
            Debug.Log("PlayerID: " + AuthenticationService.Instance.PlayerId);
            // LoadGame sets IsGuest again from whether the username is null, so that later value
            // is the one kept.
            SettingsManager.IsGuest = true;
            OnSuccessfulLogin(true);

            return true;
        }
        catch (Unity.Services.Authentication.AuthenticationException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
        }
        catch (RequestFailedException ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            LogError(ex.Message);
        }

        if (signedIn) AuthenticationService.Instance.SignOut(false);
        return false;
    }
    #endregion

    /// <summary>
    /// Checks run in a fixed order: username, password, verification, email, then date of birth.
    /// The first failure writes its message and returns false, so only one error shows at a time.
    /// </summary>
    public bool ValidateInputs()
    {
        // Validate Username
        string trimmedUsername = username.text.Trim();
        if (trimmedUsername.Length < 3 || trimmedUsername.Length > 20)
        {
            LogError("Username must be between 3 and 20 characters.");
            return false;
        }

        // Allows only letters, digits, '.', '_', '@' and '-': "a b" fails on the space, while
        // "user.name" passes.
        string usernamePattern = @"^[a-zA-Z0-9._@-]+$"; // Allowed characters in the username
        if (!Regex.IsMatch(trimmedUsername, usernamePattern))
        {
            LogError("Username can only contain letters, numbers, and the symbols .-_@.");
            return false;
        }

        // Validate Password
        string trimmedPassword = password.text.Trim();
        if (trimmedPassword.Length < 8 || trimmedPassword.Length > 30)
        {
            LogError("Password must be between 8 and 30 characters.");
            return false;
        }

        // The four lookaheads require at least one uppercase letter, one lowercase letter, one
        // digit and one symbol from #?!@$%^&*-, and .{8,30} repeats the length limit. "Abcdef1!"
        // passes; "abcdef1!" fails for lack of an uppercase letter.
        string passwordPattern = @"^(?=.*?[A-Z])(?=.*?[a-z])(?=.*?[0-9])(?=.*?[#?!@$%^&*-]).{8,30}$";
        if (!Regex.IsMatch(trimmedPassword, passwordPattern))
        {
            LogError("Password must contain at least 1 lowercase letter, 1 uppercase letter, 1 number, and 1 special character.");
            return false;
        }

        // Ensure password and password verification matches
        string trimmedPasswordVerify = passwordVerify.text.Trim();
        // Both sides are trimmed, so a trailing space in either field does not cause a mismatch.
        if (trimmedPassword != trimmedPasswordVerify)
        {
            LogError("Password and password verification do not match.");
            return false;
        }

        // Validate Email
        string trimmedEmail = email.text.Trim();
        string emailPattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"; // Standard email pattern
        if (!Regex.IsMatch(trimmedEmail, emailPattern))
        {
            LogError("Please enter a valid email address.");
            return false;
        }

        // Validate Date of Birth (DOB)
        string dayOfBirth = dobDay.text.Trim();
        // Day, month and year are each parsed as integers after trimming; text such as "3rd" fails
        // TryParse and gets the range message. The year's upper bound comes from the local clock's
        // current year.
        string monthOfBirth = dobMonth.text.Trim();
        string yearOfBirth = dobYear.text.Trim();

        // Validate day (1-31)
        if (!int.TryParse(dayOfBirth, out int day) || day < 1 || day > 31)
        {
            LogError("Day of birth must be a valid number between 1 and 31.");
            return false;
        }

       
        // Validate month (1-12)
        if (!int.TryParse(monthOfBirth, out int month) || month < 1 || month > 12)
        {
            LogError("Month of birth must be a valid number between 1 and 12.");
            return false;
        }


      
        // Validate year (4-digit year between 1900 and current year)
        if (!int.TryParse(yearOfBirth, out int year) || year < 1900 || year > System.DateTime.Now.Year)
        {
            LogError("Year of birth must be a valid number between 1900 and the current year.");
            return false;
        }

        // This check runs last because DaysInMonth needs a month from 1 to 12 and a valid year,
        // which the checks above guarantee. For day 29, month 2, year 2023 it returns 28, so the
        // date fails with a message naming 28.
        if (day > System.DateTime.DaysInMonth(year, month))
        {
            LogError($"Day of birth must be a valid number between 1 and {System.DateTime.DaysInMonth(year, month)}.");
            return false;
        }

        // If all validations pass
        return true;
    }

}
