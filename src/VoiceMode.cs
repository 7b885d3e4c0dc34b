/// <summary>
/// Push keeps the microphone muted until something unmutes it; Auto keeps it open. The value is
/// the voice mode dropdown's index.
/// </summary>
public enum VoiceMode
{
    Push,
    Auto
}
