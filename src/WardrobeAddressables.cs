/*
 * Loads UMA wardrobe recipes through Addressables by key and applies them to an avatar in a
 * coroutine. The key's locations are resolved first, the first one is loaded as a recipe, set on
 * the avatar, the character rebuilt and the customizer's colour dropdowns updated.
 */
using System.Collections;
using UMA.CharacterSystem;
using UMACustomizer;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class WardrobeAddressables : MonoBehaviour
{
    public static WardrobeAddressables instance;
    public CharacterCustomizer customizer;
    void Start()
    {
        // The first instance to start is kept; later ones stay alive without replacing it.
        if (instance == null)
        {
            instance = this;
        }

    }
    public void LoadAsset(string wardrobeItem, DynamicCharacterAvatar currentAvatar)
    {
        StartCoroutine(LoadWardrobeAsset(wardrobeItem, currentAvatar));
    }

    IEnumerator LoadWardrobeAsset(string assetRef, DynamicCharacterAvatar avatar)
    {
        print("LOADING WARDROBE ASSET: " + assetRef);
        AsyncOperationHandle<System.Collections.Generic.IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>>
            locationHandle = Addressables.LoadResourceLocationsAsync(assetRef, null);

        yield return locationHandle;

        // An unknown key yields an empty location list, so nothing is applied; when several
        // locations match only the first is used.
        if (locationHandle.Status == AsyncOperationStatus.Succeeded && locationHandle.Result.Count > 0)
        {
            AsyncOperationHandle<UMAWardrobeRecipe>
                wardrobeHandle = Addressables.LoadAssetAsync<UMAWardrobeRecipe>(locationHandle.Result[0]);

            yield return wardrobeHandle;

            if (wardrobeHandle.Status == AsyncOperationStatus.Succeeded)
            {
                UMAWardrobeRecipe asyncRecipe = wardrobeHandle.Result;
                avatar.SetSlot(asyncRecipe);
                avatar.BuildCharacter(true, false, true);
                customizer.ShowHideColorDropdowns(asyncRecipe.name);            }
        }
        // The location handle is released whether or not the recipe loaded.
        Addressables.Release(locationHandle);
    }
}
