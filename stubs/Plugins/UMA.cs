// Stand-in for the UMA avatar system (a renderer: plain): a DynamicCharacterAvatar keeps race,
// wardrobe slots, colours and DNA; a build finishes on its next Update, as UMA's generator does,
// raising CharacterCreated the first time and CharacterUpdated after. Nothing is drawn.
// The recipe string is the JSON of that state.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace UMA
{
    /// <summary>
    /// Empty here, so the created and updated events carry no built character. UMA's UMAData holds
    /// the generated character's data.
    /// </summary>
    public class UMAData { }
    [Serializable] public class UMADataEvent : UnityEvent<UMAData> { }
    public class OverlayColorData { public Color color; }

    // One DNA value (0..1) of an avatar's current state.
    public class DnaSetter
    {
        readonly CharacterSystem.DynamicCharacterAvatar a;
        readonly string n;
        internal DnaSetter(CharacterSystem.DynamicCharacterAvatar avatar, string name) { a = avatar; n = name; }
        public float Get() { return a.s.dna[n]; }
        public void Set(float value) { a.s.dna[n] = Math.Clamp(value, 0f, 1f); }
    }
}

namespace UMA.CharacterSystem
{
    public class UMAWardrobeRecipe : ScriptableObject { public string wardrobeSlot; }

    public class DynamicCharacterAvatar : MonoBehaviour
    {
        public enum loadPathTypes { Resources }
        public enum savePathTypes { Resources }
        [Serializable] public class RaceSetter { public string name; }

        internal class Recipe
        {
            public string race;
            public Dictionary<string, string> wardrobe = new Dictionary<string, string>();
            public Dictionary<string, float[]> colors = new Dictionary<string, float[]>();
            /// <summary>
            /// GetDNA offers only these five names, the same for every race. UMA takes the DNA
            /// names from the active race's DNA.
            /// </summary>
            public Dictionary<string, float> dna = new Dictionary<string, float> {
                { "height", .5f }, { "upperWeight", .5f }, { "lowerWeight", .5f }, { "upperMuscle", .5f }, { "lowerMuscle", .5f } };
        }

        public RaceSetter activeRace = new RaceSetter();
        public UMADataEvent CharacterCreated = new UMADataEvent();
        public UMADataEvent CharacterUpdated = new UMADataEvent();
        public loadPathTypes loadPathType;
        public string loadPath, loadFilename;
        public savePathTypes savePathType;
        public string savePath, saveFilename;
        internal Recipe s = new Recipe();
        readonly UMAData umaData = new UMAData();
        bool dirty, built;
        static string last;

        static DynamicCharacterAvatar() { Engine.Resetting += () => last = null; }

        public void ChangeRace(string racename) { activeRace.name = racename; }
        public void SetSlot(UMAWardrobeRecipe recipe) { s.wardrobe[recipe.wardrobeSlot] = recipe.name; }
        public void SetSlot(string slot, string recipeName) { s.wardrobe[slot] = recipeName; }
        public void ClearSlot(string slot) { s.wardrobe.Remove(slot); }
        public string GetWardrobeItemName(string slot) { string n; return s.wardrobe.TryGetValue(slot, out n) ? n : ""; }

        public void SetColor(string name, Color color) { s.colors[name] = new[] { color.r, color.g, color.b, color.a }; }
        public void ClearColor(string name) { s.colors.Remove(name); }
        // A colour never set (or cleared) reads as white, the overlay's untinted default.
        public OverlayColorData GetColor(string name)
        {
            float[] c;
            if (!s.colors.TryGetValue(name, out c)) c = new[] { 1f, 1f, 1f, 1f };
            return new OverlayColorData { color = new Color(c[0], c[1], c[2], c[3]) };
        }
        public void UpdateColors(bool triggerDirty = false) { if (triggerDirty) dirty = true; }

        public Dictionary<string, DnaSetter> GetDNA()
        {
            var d = new Dictionary<string, DnaSetter>();
            foreach (string n in s.dna.Keys) d[n] = new DnaSetter(this, n);
            return d;
        }

        // Builds in one frame merge into one, as UMA's dirty flag does.
        public void BuildCharacter(bool RestoreDNA = true, bool skipBundleCheck = false, bool useBundleParameter = false) { dirty = true; }

        void Update()
        {
            if (!dirty) return;
            dirty = false;
            UMADataEvent e = built ? CharacterUpdated : CharacterCreated;
            built = true;
            e.Invoke(umaData);
        }

        public string GetCurrentRecipe() { s.race = activeRace.name; return JsonConvert.SerializeObject(s); }

        public void LoadFromRecipeString(string recipe)
        {
            if (string.IsNullOrEmpty(recipe)) return;
            s = JsonConvert.DeserializeObject<Recipe>(recipe);
            activeRace.name = s.race;
            last = recipe;
            BuildCharacter();
        }

        // Writes <device folder>/<savePath>/<saveFilename>.txt.
        public void DoSave()
        {
            // savePathType is not read. The file always goes under the device folder, whereas UMA
            // uses savePathType to choose where the recipe is written.
            string dir = Path.Combine(Stubs.Folders.Device, savePath ?? "");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, saveFilename + ".txt"), last = GetCurrentRecipe());
        }

        // The last recipe string loaded or saved.
        public static string loadedTheString() { return last; }
    }
}
