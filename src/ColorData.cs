using System;

/// <summary>
/// A colour as four serializable channels.
/// </summary>
[Serializable]
public struct ColorData
{
    public float r;
    public float g;
    public float b;
    public float a;
}
