/// <summary>
/// The settings screen's categories, one canvas and toggle each.
/// </summary>
public enum SettingsCategories
{
    Account,
    Video,
    Audio,
    Controls
}
