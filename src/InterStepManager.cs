/*
 * Shows the title and subtitle for the pauses between steps of the sign-up setup flow and fades
 * that panel in or out. UpdateState reads the current step from the sign-up settings manager and
 * fills the texts for the Greet, AccountLinkedInterstep and Complete steps; any other step leaves
 * the panel unchanged. OnClick fades the panel out and hands control back to the manager.
 */
using TMPro;
using UnityEngine;
using Unity.Services.Authentication;

public class InterStepManager : MonoBehaviour
{
    [SerializeField] private SignUpSettingsManager manager;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI subText;

    [SerializeField] private Animator animator;

    public void UpdateState()
    {
        var state = manager.CurrentStep;

        switch (state)
        {
            case SignUpSettingsSteps.Greet:
                Greet();
                break;
            case SignUpSettingsSteps.AccountLinkedInterstep:
                AccountLinked();
                break;
            case SignUpSettingsSteps.Complete:
                Complete();
                break;
        }
    }

    public void OnClick()
    {
        FadeOut();
        manager.InterstepClick();
    }

    private void Greet()
    {
        // The ?. chain and the ?? fall back to "Guest" when the service, its player info or the
        // username is null.
        titleText.text = $"Nice to meet you {AuthenticationService.Instance?.PlayerInfo?.Username ?? "Guest"}";
        subText.text = "Let's get you set up";

        FadeIn();
    }

    private void AccountLinked()
    {
        titleText.text = "Account Linked!";
        subText.text = "Now lets make sure your experience is\ntailored perfectly to you";

        FadeIn();
    }

    private void Complete()
    {
        titleText.text = "Set Up Complete!";
        subText.text = "You're ready to dive in and explore Net VR Theaters.\n Let's get started!";
        FadeIn();
    }

    private void FadeIn()
    {
        animator.Play("InterStepFadeIn");
    }

    private void FadeOut()
    {
        animator.Play("InterStepFadeOut");
    }
}
