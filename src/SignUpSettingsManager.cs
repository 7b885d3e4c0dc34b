using Unity.Services.Vivox;
using UnityEngine;

/// <summary>
/// Runs the setup after sign-up: greeting, Twitch link, audio devices, then StartupScene. Each
/// click on the interstep (or the audio panel's continue button) moves to the next step.
/// </summary>
public class SignUpSettingsManager : MonoBehaviour
{
    [SerializeField] private LoginSceneManager loginSceneManager;
    [SerializeField] private InterStepManager interStep;
    [SerializeField] private TwitchAccountLink twitchLinker;
    [SerializeField] private AudioSettingsSetup audioSetup;
    [SerializeField] private GameObject linkPanel;
    [SerializeField] private GameObject audioPanel;

    public SignUpSettingsSteps CurrentStep { get; private set; }

    private void Start()
    {
        twitchLinker.OnTokenProcessed += TwitchLinker_OnTokenProcessed;
    }

    public void StartSettings()
    {
        CurrentStep = SignUpSettingsSteps.Greet;
        interStep.UpdateState();
    }

    public async void InterstepClick()
    {
        if (CurrentStep == SignUpSettingsSteps.Complete)
        {
            loginSceneManager.LoadGame(true);
            return;
        }

        if (CurrentStep == SignUpSettingsSteps.LinkAccount)
        {
            linkPanel.SetActive(false);
            twitchLinker.StopHttpListener();
        }
        CurrentStep++;
        Debug.Log($"[SignUpSettingsManager] Step {CurrentStep}");
        switch (CurrentStep)
        {
            case SignUpSettingsSteps.LinkAccount:
                // The panel's button starts linking; a processed token moves on by itself.
                linkPanel.SetActive(true);
                break;
            case SignUpSettingsSteps.AudioSetup:
                audioPanel.SetActive(true);
                // The device lists and the echo test need a Vivox login.
                await VivoxService.Instance.LoginAsync();
                audioSetup.Initialize();
                break;
            case SignUpSettingsSteps.Complete:
                audioSetup.StopMicrophoneTest();
                audioPanel.SetActive(false);
                interStep.UpdateState();
                break;
        }
    }

    private void TwitchLinker_OnTokenProcessed()
    {
        linkPanel.SetActive(false);
        CurrentStep = SignUpSettingsSteps.AccountLinkedInterstep;
        interStep.UpdateState();
    }
}
