using UMA.CharacterSystem;
using UnityEngine;

/// <summary>
/// Shows the character creator's option panels that fit the avatar's race and hides the others.
/// </summary>
public class CharacterUIController : MonoBehaviour
{
    public static CharacterUIController instance;

    [SerializeField] private DynamicCharacterAvatar avatar;
    [SerializeField] private GameObject[] malePanels;
    [SerializeField] private GameObject[] femalePanels;

    private void Awake()
    {
        instance = this;
    }

    public void ChangeGenderUI()
    {
        string race = avatar.activeRace.name;
        foreach (GameObject panel in malePanels) panel.SetActive(race == "HumanMale");
        foreach (GameObject panel in femalePanels) panel.SetActive(race == "HumanFemale");
    }
}
