/*
 * Switches a TMP input field between masked and plain text, with an eye icon that always shows the
 * opposite of the current state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_InputField))]
public class PasswordShowToggle : MonoBehaviour
{
    [SerializeField] private bool isShown = false;
    [SerializeField] private Image image;
    [SerializeField] private Sprite openEye;
    [SerializeField] private Sprite closedEye;

    private TMP_InputField passwordField;

    /// <summary>
    /// Applies the serialized starting state once the field has been found.
    /// </summary>
    void Start()
    {
        passwordField = GetComponent<TMP_InputField>();
        SetPasswordShow();
    }

    public void TogglePasswordShow()
    {
        isShown = !isShown;
        SetPasswordShow();
    }

    private void SetPasswordShow()
    {
        if (isShown)
        {
            passwordField.contentType = TMP_InputField.ContentType.Standard;
            image.sprite = closedEye;
        }
        else
        {
            passwordField.contentType = TMP_InputField.ContentType.Password;
            image.sprite = openEye;
        }
        // ForceLabelUpdate redraws the field, so the new content type shows at once rather than on
        // the next edit.
        passwordField.ForceLabelUpdate();
    }
}
