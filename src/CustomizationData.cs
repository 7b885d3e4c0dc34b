using System;

/// <summary>
/// The avatar choices CharacterCreator records: race, wardrobe item names and colours.
/// </summary>
[Serializable]
public class CustomizationData
{
    public string Race;
    public string HairType;
    public string Chest;
    public string Legs;
    public string Feet;
    public string EyeType;
    public ColorData HairColor;
    public ColorData EyeColor;
    public ColorData SkinColor;
}
