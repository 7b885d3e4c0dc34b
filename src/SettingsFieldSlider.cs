using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A number setting: OnValueChanged gets the slider's float value as it moves.
/// </summary>
public class SettingsFieldSlider : SettingsField
{
    [SerializeField] private Slider slider;

    private void Awake()
    {
        slider.onValueChanged.AddListener(value => RaiseValueChanged(value));
    }

    public override void SetValue(object value)
    {
        // Saved settings come as ints.
        slider.SetValueWithoutNotify(Convert.ToSingle(value));
    }

    public override object GetValue()
    {
        return slider.value;
    }
}
