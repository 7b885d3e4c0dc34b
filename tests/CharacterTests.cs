using System.IO;
using System.Linq;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CharacterTests : Play
{
    [Fact]
    public void CreatesAndKeepsAvatar()
    {
        SignUp("kim");
        Load("StartupScene");
        var cc = Get<CharacterCreator>();
        DynamicCharacterAvatar avatar = cc.avatar;
        bool Shown(string name) => Part<Transform>(cc, name).gameObject.activeSelf;
        Engine.Run(0.2f);
        Assert.True(Shown("MaleOptions") && !Shown("FemaleOptions"));

        Part<Slider>(cc, "heightSlider").value = .8f;
        Part<Slider>(cc, "weightSlider").value = .3f;
        Part<Slider>(cc, "muscleSlider").value = .6f;
        Engine.Run(0.1f);
        // One weight slider sets both upperWeight and lowerWeight, and the muscle slider sets both
        // muscle values, so .3 and .6 each appear twice.
        Assert.Equal(new[] { .8f, .3f, .3f, .6f, .6f },
            new[] { "height", "upperWeight", "lowerWeight", "upperMuscle", "lowerMuscle" }.Select(n => avatar.GetDNA()[n].Get()));
        // Turning the creator off and on must leave the sliders wired to the avatar: the height of
        // .5 must still reach its DNA.
        cc.gameObject.SetActive(false);
        cc.gameObject.SetActive(true);
        Part<Slider>(cc, "heightSlider").value = .5f;
        Engine.Run(0.1f);
        Assert.Equal(.5f, avatar.GetDNA()["height"].Get());

        // Index 1 picks the second hair of the current sex: MaleHair2 now, FemaleHair2 after
        // ChangeSex(0).
        cc.ChangeHair(1);
        Assert.Equal("MaleHair2", avatar.GetWardrobeItemName("Hair"));
        cc.ChangeSex(0);
        Engine.Frame();
        Assert.True(Shown("FemaleOptions") && !Shown("MaleOptions"));
        cc.ChangeHair(1);
        Assert.Equal(("HumanFemale", "FemaleHair2"), (avatar.activeRace.name, avatar.GetWardrobeItemName("Hair")));
        cc.ChangeGender(true);
        Assert.Equal("HumanMale", avatar.activeRace.name);
        Engine.Frame();
        Assert.True(Shown("MaleOptions") && !Shown("FemaleOptions"));

        var red = new Color(1, 0, 0, 1);
        cc.ChangeHairColor(red);
        Assert.Equal(red, avatar.GetColor("Hair").color);
        cc.CancelHairColorChange();
        Assert.Equal(new Color(1, 1, 1, 1), avatar.GetColor("Hair").color);

        cc.ChangeHairBtn("None");
        Assert.Equal("", avatar.GetWardrobeItemName("Hair"));
        cc.ChangeHairBtn("FemaleHair1");
        Assert.True(Until(() => avatar.GetWardrobeItemName("Hair") == "FemaleHair1"));
        Assert.True(Shown("FemaleHair1Colors") && !Shown("MaleHair2Colors"));

        cc.OnPointerDownClockwise();
        // The model must be at 15° after being held for 0.25 s; the 0.1 s after pointer up must
        // add nothing, so turning stops on release.
        Engine.Run(0.25f);
        cc.OnPointerUpClockwise();
        Engine.Run(0.1f);
        Assert.Equal(15, cc.transform.eulerAngles.y, 0.01);

        cc.ChangeSex(0);
        Engine.Frame();
        string recipe = avatar.GetCurrentRecipe();
        cc.SaveCharacter();
        Assert.Equal(recipe, PlayerPrefs.GetString("CharacterData"));
        cc.SavePlayerChoices();
        Assert.Equal(recipe, File.ReadAllText(Path.Combine(Stubs.Folders.Device, "CharacterRecipes", "Player_Avatar.txt")));

        // A fresh device folder: the recipe file written above is gone, yet the sign-in must still
        // bring the same recipe back.
        NewProcess();
        SignIn("kim");
        Assert.True(Until(() => Get<CharacterCreator>().avatar.GetCurrentRecipe() == recipe));
        Engine.Frame();
        Assert.True(Part<Transform>(Get<CharacterCreator>(), "FemaleOptions").gameObject.activeSelf);
    }

    [Fact]
    public void ProgressBarAndCurtain()
    {
        SignInGuest();
        var bar = Get<ProgressBarManager>().progressBarImage.rectTransform;
        Get<ProgressBarManager>().SetProgress(.5f, 1);
        Engine.Run(0.5f);
        Assert.Equal(175, bar.sizeDelta.x, 0.01);
        Get<ProgressBarManager>().SetProgress(1, .11f);
        Engine.Run(1);
        Assert.Equal(400, bar.sizeDelta.x);

        Engine.Run(5);
        var curtain = LoadingTransitionManager.Instance;
        AudioSource music = GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>()._audioSource;
        Assert.Equal(0, music.volume);
        bool done = false;
        curtain.FadeOut(() => done = true);
        Assert.True(Curtain("FadeOut") && Until(() => done, 0.45f));
        done = false;
        curtain.FadeIn(() => done = true);
        // Fading in starts the music at full volume at once, but the callback comes only between
        // 0.35 and 0.45 s later.
        Assert.True(Curtain("FadeIn") && music.volume == 1 && music.isPlaying);
        Engine.Run(0.35f);
        Assert.False(done);
        Engine.Run(0.1f);
        Assert.True(done);

        // Delayed by 1 s, the curtain is still in at 0.9 s and out by 1.5 s, with the music about
        // half down; 0.6 s on, it is silent.
        curtain.DelayedFadeOut(1);
        Engine.Run(0.9f);
        Assert.True(Curtain("FadeIn"));
        Engine.Run(0.6f);
        Assert.True(Curtain("FadeOut"));
        Assert.Equal(0.5, music.volume, 0.05);
        Engine.Run(0.6f);
        Assert.Equal(0, music.volume);

        // A second curtain is gone within 0.1 s and Instance keeps the first; Assert.False relies
        // on Unity's rule that a destroyed object tests false.
        var copy = Object.Instantiate(curtain.gameObject);
        Engine.Run(0.1f);
        Assert.False(copy);
        Assert.Same(curtain, LoadingTransitionManager.Instance);
    }
}
