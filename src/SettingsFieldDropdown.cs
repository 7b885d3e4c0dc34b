using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A choice setting: the value is the option index, applied when the player picks an entry.
/// </summary>
public class SettingsFieldDropdown : SettingsField
{
    [SerializeField] private TMP_Dropdown dropdown;

    private void Awake()
    {
        dropdown.onValueChanged.AddListener(index => RaiseValueApplied(index));
    }

    public void SetOptions(List<string> options)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
    }

    public override void SetValue(object value)
    {
        dropdown.SetValueWithoutNotify((int)value);
    }

    public override object GetValue()
    {
        return dropdown.value;
    }
}
