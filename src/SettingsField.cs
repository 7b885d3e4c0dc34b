using System;
using UnityEngine;

/// <summary>
/// A control of the settings screen. SetValue shows a value without raising an event;
/// OnValueChanged follows the control as it moves, OnValueApplied fires when the player confirms.
/// </summary>
public abstract class SettingsField : MonoBehaviour
{
    public event Action<object> OnValueChanged;
    public event Action<object> OnValueApplied;

    public abstract void SetValue(object value);
    public abstract object GetValue();

    protected void RaiseValueChanged(object value)
    {
        OnValueChanged?.Invoke(value);
    }

    protected void RaiseValueApplied(object value)
    {
        OnValueApplied?.Invoke(value);
    }
}
