using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMACustomizer
{
    /// <summary>
    /// Shows the colour dropdowns listed for the wardrobe recipe just loaded and hides the others.
    /// </summary>
    public class CharacterCustomizer : MonoBehaviour
    {
        [Serializable]
        public class RecipeColorDropdown
        {
            public string recipeName;
            public GameObject dropdown;
        }

        [SerializeField] private List<RecipeColorDropdown> colorDropdowns = new List<RecipeColorDropdown>();

        public void ShowHideColorDropdowns(string recipeName)
        {
            // A dropdown listed for several recipes shows when any of them is the one loaded.
            foreach (RecipeColorDropdown entry in colorDropdowns)
            {
                entry.dropdown.SetActive(colorDropdowns.Exists(e => e.dropdown == entry.dropdown && e.recipeName == recipeName));
            }
        }
    }
}
