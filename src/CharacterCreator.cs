/*
 * Drives a UMA character-customization screen. UI callbacks change race, wardrobe slots, colors
 * and body DNA on the DynamicCharacterAvatar, and most of them copy the choice into custoData.
 * Start sets the load path and subscribes to avatar and slider events. A coroutine then calls
 * Load, which reads a string saved under "AvatarData" in Cloud Save and applies it as a recipe.
 * The DNA dictionary is re-read on each avatar create and update event. Slider handlers write into
 * it and rebuild, and each rebuild pushes the DNA values back into the sliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UMA;
using UMA.CharacterSystem;
using Unity.Services.CloudSave.Models;
using UnityEngine;
using UnityEngine.UI;



public class CharacterCreator : MonoBehaviour
{
    public DynamicCharacterAvatar avatar;
    /// <summary>
    /// Null until OnCharacterCreated or OnCharacterUpdated first runs, and the slider handlers
    /// index into it, so they depend on a build having completed.
    /// </summary>
    private Dictionary<string, DnaSetter> DNA;
    /// <summary>
    /// Its text becomes avatarNew.Name when Save runs.
    /// </summary>
    public TextAsset textfile;


    [SerializeField] private GameObject hairColorPicker;
    [SerializeField] private GameObject eyeColorPicker;


    /// <summary>
    /// These arrays are indexed by the int handlers (ChangeHair, ChangeShirt, ChangePants,
    /// ChangeShoes) by active race, so each index must be below the matching array's length.
    /// </summary>
    [SerializeField] private UMAWardrobeRecipe[] maleHair;
    [SerializeField] private UMAWardrobeRecipe[] femaleHair;
    [SerializeField] private UMAWardrobeRecipe[] maleShirt;
    [SerializeField] private UMAWardrobeRecipe[] femaleShirt;
    [SerializeField] private UMAWardrobeRecipe[] malePants;
    [SerializeField] private UMAWardrobeRecipe[] femalePants;
    [SerializeField] private UMAWardrobeRecipe[] maleShoes;
    [SerializeField] private UMAWardrobeRecipe[] femaleShoes;

    [SerializeField] private Slider heightSlider;
    [SerializeField] private Slider muscleSlider;
    [SerializeField] private Slider weightSlider;

    /// <summary>
    /// Despite its field name, Name carries a recipe string: Load passes it to
    /// LoadFromRecipeString.
    /// </summary>
    [Serializable]
    public struct AvatarData
    {
         public string Name;
    }


    /// <summary>
    /// Set and cleared by the pointer handlers and read each physics step by FixedUpdate.
    /// </summary>
    bool isPressedClockwise, isPressedCounterClockwise;
    [SerializeField] float rotateFactor;

    [SerializeField] AvatarData avatarNew;

    [SerializeField] private CustomizationData custoData;

    public string loadedRecipe;

    /// <summary>
    /// Yields one frame, then waits briefly, so Load runs only after Start has returned and the
    /// avatar has had frames to build.
    /// </summary>
    public IEnumerator wait()
    {
        yield return null;
        print("wait function has ran");
       
        yield return new WaitForSeconds(0.0000001f);
        Load();
    }

    private void Start()
    {
        // The avatar is built with its current recipe before any cloud data arrives, so a later
        // Load replaces an already existing character.
        avatar.BuildCharacter(true);
        avatar.UpdateColors();

        //Character Loading 
        avatar.loadPathType = DynamicCharacterAvatar.loadPathTypes.Resources;
        // These are the same path values SavePlayerChoices uses when saving, so a saved
        // "Player_Avatar" recipe is the one loaded here.
        avatar.loadPath = "CharacterRecipes";
        avatar.loadFilename = "Player_Avatar";

        // OnDestroy removes these same handlers.
        avatar.CharacterUpdated.AddListener(OnCharacterUpdated);
        avatar.CharacterCreated.AddListener(OnCharacterCreated);

        heightSlider.onValueChanged.AddListener(OnHeightChange);
        weightSlider.onValueChanged.AddListener(OnWeightChange);
        muscleSlider.onValueChanged.AddListener(OnMuscleChange);

        
        
        // CharacterUIController.instance must already exist when Start runs.
        CharacterUIController.instance.ChangeGenderUI();

        StartCoroutine(wait());
    }



    /// <summary>
    /// Removes exactly the listeners added in Start, which stay while the object is disabled and
    /// enabled again.
    /// </summary>
    private void OnDestroy()
    {
        avatar.CharacterUpdated.RemoveListener(OnCharacterUpdated);
        avatar.CharacterCreated.RemoveListener(OnCharacterCreated);

        heightSlider.onValueChanged.RemoveListener(OnHeightChange);
        weightSlider.onValueChanged.RemoveListener(OnWeightChange);
        muscleSlider.onValueChanged.RemoveListener(OnMuscleChange);
    }

    [ContextMenu("Save")]
    public void Save()
    {
        
        avatarNew.Name = textfile.text;
        print(avatarNew.Name);
        CharacterBuild.SaveData(avatarNew, "AvatarData");
        print("Saved");

    }

    
    
    [ContextMenu("Load")]
    public async void Load()
    {
        
        // If the key is missing or loading fails, LoadData yields default(AvatarData), so Name is
        // null and that null is passed on to LoadFromRecipeString unchanged.
        AvatarData data = await CharacterBuild.LoadData<AvatarData>("AvatarData");
        loadedRecipe = data.Name;
        avatarNew.Name = data.Name;
        avatar.LoadFromRecipeString(avatarNew.Name);
        print(avatarNew);
    }
    
    private void FixedUpdate()
    {
        // If both flags are set, the first branch clears the counter-clockwise flag and rotates by
        // +rotateFactor, and the second branch is skipped, so clockwise wins that step.
        if (isPressedClockwise)
        {
            isPressedCounterClockwise = false;
            // Turns rotateFactor degrees each step.
            this.transform.Rotate(0f, rotateFactor, 0f, Space.World);
        }

        if (isPressedCounterClockwise)
        {
            isPressedClockwise = false;
            this.transform.Rotate(0f, -rotateFactor, 0f, Space.World);
        }
    }

    public void SaveCharacter()
    {

        // Stores the recipe under the "CharacterData" key in PlayerPrefs, which is separate from
        // both the Resources file and Cloud Save.
        PlayerPrefs.SetString("CharacterData", avatar.GetCurrentRecipe());

    }

    //PLAYER CHOICES
    public void SavePlayerChoices()
    {
        // Values are read back from the avatar itself rather than from what the individual
        // handlers wrote, so custoData matches the built character.
        custoData.Race = avatar.activeRace.name;
        custoData.HairType = avatar.GetWardrobeItemName("Hair");
        custoData.Chest = avatar.GetWardrobeItemName("Chest");
        custoData.Legs = avatar.GetWardrobeItemName("Legs");
        custoData.Feet = avatar.GetWardrobeItemName("Feet");
        custoData.EyeType = avatar.GetWardrobeItemName("Eyes");
        // Each channel is copied one by one into a ColorData, calling GetColor once per channel.
        custoData.HairColor = new ColorData { r = avatar.GetColor("Hair").color.r, g = avatar.GetColor("Hair").color.g, b = avatar.GetColor("Hair").color.b, a = avatar.GetColor("Hair").color.a };
        custoData.EyeColor = new ColorData { r = avatar.GetColor("Eyes").color.r, g = avatar.GetColor("Eyes").color.g, b = avatar.GetColor("Eyes").color.b, a = avatar.GetColor("Eyes").color.a };
        custoData.SkinColor = new ColorData { r = avatar.GetColor("Skin").color.r, g = avatar.GetColor("Skin").color.g, b = avatar.GetColor("Skin").color.b, a = avatar.GetColor("Skin").color.a };
        avatar.saveFilename = "Player_Avatar"; //Player Save File
        avatar.savePath = "CharacterRecipes";
        avatar.savePathType = DynamicCharacterAvatar.savePathTypes.Resources;
        avatar.DoSave();
        // The saved recipe also goes to Cloud Save, where Load finds it on the next start.
        SaveCustomizationOptionsToCloud();
    }

    private async void SaveCustomizationOptionsToCloud()
    {
        // The string sent to the cloud comes from the static
        // DynamicCharacterAvatar.loadedTheString(), not from the recipe just written by DoSave.
        avatarNew.Name = DynamicCharacterAvatar.loadedTheString();
        print(DynamicCharacterAvatar.loadedTheString());
        

        await CharacterBuild.SaveData(avatarNew, "AvatarData");
        

    }


    private void OnCharacterCreated(UMAData data)
    {
        DNA = avatar.GetDNA();
    }

    private void OnCharacterUpdated(UMAData data)
    {
        // Re-read on every update so the handlers set the DNA of the latest build, for example
        // after a race change.
        DNA = avatar.GetDNA();

        UpdateSliders();
    }

    void OnHeightChange(float height)
    {
        // The key must exist in the dictionary or its indexer throws. Each change starts a full
        // rebuild, which fires CharacterUpdated and so UpdateSliders.
        DNA["height"].Set(height);
        avatar.BuildCharacter();
    }

    void OnWeightChange(float weight)
    {
        // One slider drives both the lower and upper values.
        DNA["lowerWeight"].Set(weight);
        DNA["upperWeight"].Set(weight);
        avatar.BuildCharacter();
    }

    void OnMuscleChange(float muscle)
    {
        DNA["lowerMuscle"].Set(muscle);
        DNA["upperMuscle"].Set(muscle);
        avatar.BuildCharacter();
    }

    void UpdateSliders()
    {
        // Without notifying, so the lower DNA keeps its own value and no second build starts.
        heightSlider.SetValueWithoutNotify(DNA["height"].Get());
        // The slider shows only the upper value. With upperWeight 0.7 and lowerWeight 0.4 it shows
        // 0.7, and moving it then sets both values to the new position.
        weightSlider.SetValueWithoutNotify(DNA["upperWeight"].Get());
        muscleSlider.SetValueWithoutNotify(DNA["upperMuscle"].Get());
    }

    /// <summary>
    /// These four handlers are meant for UI pointer events: holding a button keeps its flag set, so
    /// rotation continues until release.
    /// </summary>
    public void OnPointerDownClockwise()
    {
        isPressedClockwise = true;
    }

    public void OnPointerUpClockwise()
    {
        isPressedClockwise = false;

    }

    public void OnPointerDownCounterClockwise()
    {
        isPressedCounterClockwise = true;
    }

    public void OnPointerUpCounterClockwise()
    {
        isPressedCounterClockwise = false;
    }

    //MALE FEMALE CHANGE

    public void ChangeSex(int sex)
    {
        // Only 0 selects female; any other value, such as 1 or 2, selects male.
        if (sex == 0)
        {
            avatar.ChangeRace("HumanFemale");
        }
        else
        {
            avatar.ChangeRace("HumanMale");
        }

        avatar.BuildCharacter();

    }

    public void ChangeGender(bool male)
    {
        // The male path changes race only when the avatar is not already male, while the female
        // path always calls ChangeRace. Both paths rebuild.
        if (male && avatar.activeRace.name != "HumanMale")
        {
            avatar.ChangeRace("HumanMale");
            custoData.Race = "HumanMale";
        }
        else if (!male)
        {
            avatar.ChangeRace("HumanFemale");
            custoData.Race = "HumanFemale";
        }

        avatar.BuildCharacter();
    }

    //Hair

    public void ChangeSkinColor(Color col)
    {
        Debug.Log("Clicked");
        avatar.SetColor("Skin", col);
        avatar.UpdateColors(true);
        custoData.SkinColor.r =  col.r;
        custoData.SkinColor.g =  col.g;
        custoData.SkinColor.b =  col.b;
        custoData.SkinColor.a =  col.a;
        avatar.BuildCharacter();
    }

    public void ChangeHairBtn(string hair)
    {
        // Only the "None" branch calls BuildCharacter here; other names are handed to
        // WardrobeAddressables.LoadAsset with the avatar.
        if(hair != "None")
        {
            WardrobeAddressables.instance.LoadAsset(hair, avatar);
            custoData.HairType = hair;
        }
        else
        {
            avatar.ClearSlot("Hair");
            avatar.BuildCharacter();
            custoData.HairType = "None";
        }
    }

    public void ChangeHair(int hair)
    {
        // A race other than these two leaves the slot unchanged, but the avatar is still rebuilt.
        if (avatar.activeRace.name == "HumanMale")
        {
            avatar.SetSlot(maleHair[hair]);

        }
        if (avatar.activeRace.name == "HumanFemale")
        {
            avatar.SetSlot(femaleHair[hair]);
        }
        avatar.BuildCharacter();
    }

    public void ChangeHairColor(Color col)
    {
        avatar.SetColor("Hair", col);
        avatar.UpdateColors(true);
        custoData.HairColor.r = col.r;
        custoData.HairColor.g = col.g;
        custoData.HairColor.b = col.b;
        custoData.HairColor.a = col.a;
        avatar.BuildCharacter();
    }

    public void CancelHairColorChange()
    {
        avatar.ClearColor("Hair");
        // After clearing, custoData holds 0,0,0,0 for the hair color.
        custoData.HairColor.r = 0;
        custoData.HairColor.g = 0;
        custoData.HairColor.b = 0;
        custoData.HairColor.a = 0;
        avatar.BuildCharacter();
    }




    //Eyes Change


    public void ChangeEyeColor(Color col)
    {
        avatar.SetColor("Eyes", col);
        avatar.UpdateColors(true);
        custoData.EyeColor.r = col.r;
        custoData.EyeColor.g = col.g;
        custoData.EyeColor.b = col.b;
        custoData.EyeColor.a = col.a;
        avatar.BuildCharacter();
    }

    public void ActivateEyeColorChanger()
    {
        // Hides the hair picker and shows the eye picker; nothing in this class switches back.
        hairColorPicker.SetActive(false);
        eyeColorPicker.SetActive(true);
    }

    public void ClearEyeColor()
    {
        avatar.ClearColor("Eyes");
        custoData.EyeColor.r = 0;
        custoData.EyeColor.g = 0;
        custoData.EyeColor.b = 0;
        custoData.EyeColor.a = 0;
        avatar.BuildCharacter();
    }



    //Shirt change
    public void ChangeShirtBtn(string shirt)
    {
        WardrobeAddressables.instance.LoadAsset(shirt, avatar);
        custoData.Chest = shirt;
    }

    public void ChangeShirt(int shirt)
    {
        if (avatar.activeRace.name == "HumanMale")
        {
            avatar.SetSlot(maleShirt[shirt]);

        }
        if (avatar.activeRace.name == "HumanFemale")
        {
            avatar.SetSlot(femaleShirt[shirt]);
        }
        avatar.BuildCharacter();
    }

    public void ChangeShirtColor(Color col)
    {
        // Sets the "Shirt1" color only: nothing is stored in custoData, and this method neither
        // calls UpdateColors nor rebuilds.
        avatar.SetColor("Shirt1", col);
    }

    //Pants Change
    public void ChangePantsBtn(string pants)
    {
        WardrobeAddressables.instance.LoadAsset(pants, avatar);
        custoData.Legs = pants;
    }
    public void ChangePants(int pants)
    {
        if (avatar.activeRace.name == "HumanMale")
        {
            avatar.SetSlot(malePants[pants]);

        }
        if (avatar.activeRace.name == "HumanFemale")
        {
            avatar.SetSlot(femalePants[pants]);
        }
        avatar.BuildCharacter();
    }

    //Shoes Change
    public void ChangeShoesBtn(string shoes)
    {
        WardrobeAddressables.instance.LoadAsset(shoes, avatar);
        custoData.Feet = shoes;
    }

    public void ChangeShoes(int shoes)
    {
        if (avatar.activeRace.name == "HumanMale")
        {
            avatar.SetSlot(maleShoes[shoes]);

        }
        if (avatar.activeRace.name == "HumanFemale")
        {
            avatar.SetSlot(femaleShoes[shoes]);
        }
        avatar.BuildCharacter();
    }

    //Eye Slot

    public void ChangeEyeBtn(string eye)
    {
        // The string is used as the recipe name for the "Eyes" slot and stored in
        // custoData.EyeType.
        avatar.SetSlot("Eyes", eye);
        Debug.Log("Eye Changed");
        avatar.BuildCharacter();
        custoData.EyeType = eye;
        avatar.BuildCharacter();
    }
}
