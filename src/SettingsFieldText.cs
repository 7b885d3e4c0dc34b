using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A text setting: the text is applied when the player ends the edit.
/// </summary>
public class SettingsFieldText : SettingsField
{
    [SerializeField] private TMP_InputField inputField;

    private void Awake()
    {
        inputField.onEndEdit.AddListener(text => RaiseValueApplied(text));
    }

    public override void SetValue(object value)
    {
        // A null value shows as empty text.
        inputField.SetTextWithoutNotify(Convert.ToString(value));
    }

    public override object GetValue()
    {
        return inputField.text;
    }
}
