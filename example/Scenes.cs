// The host's part: builds what LoginScene, StartupScene and GameScene's scene files would hold
// (objects, components, serialized references, prefabs, tags, navigation links). No game logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UMA.CharacterSystem;
using UMACustomizer;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuplex.WebView;

/// <summary>
/// Builds scenes as object trees in code: each registered builder runs when its scene loads, while
/// prefabs and wardrobe recipes are made once beforehand and shared by every scene.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Top-level objects of the scene being built, in creation order; only these are filled, woken
    /// and searched for shared components.
    /// </summary>
    private static List<GameObject> roots = new List<GameObject>();
    private static GameObject playerPrefab, cardPrefab, friendPrefab, incomingPrefab, outgoingPrefab;
    /// <summary>
    /// Sixteen wardrobe recipes: two sexes, four slots, two variants each.
    /// </summary>
    private static UMAWardrobeRecipe[] recipes;

    public static void Register()
    {
        // Assets come first because the builders read the prefab fields and recipes when a scene
        // loads.
        BuildAssets();
        Engine.RegisterScene("LoginScene", () => Build(LoginScene));
        Engine.RegisterScene("StartupScene", () => Build(StartupScene));
        Engine.RegisterScene("GameScene", () => Build(GameScene));
    }

    private static void Build(Action build)
    {
        roots.Clear();
        build();
        // Music and the loading curtain are added to every scene after its own objects, so a
        // scene's first object is still roots[0].
        GameObject music = Root("Music", typeof(LoadingMusicClass));
        music.tag = "Music";
        // A blank placeholder for the loading music.
        Child(music, "_audioSource").AddComponent<AudioSource>().clip = new AudioClip();
        // LoginSceneManager lifts LoginScene's curtain itself, only when no session is cached.
        Root("LoadingTransitionManager", typeof(LoadingTransitionManager)).GetComponent<LoadingTransitionManager>().transitionOnEnable = build != (Action)LoginScene;
        // Filling waits until every root exists, so a reference can point to a component of a root
        // created later.
        foreach (GameObject root in roots) Fill(root);
        // A scene wakes once everything in it is deserialized.
        foreach (GameObject root in roots.ToList()) root.SetActive(true);
    }

    private static void LoginScene()
    {
        Root("EventSystem", typeof(EventSystem), typeof(TabButtonHandler));
        GameObject login = Root("LoginSceneManager", typeof(LoginSceneManager));
        GameObject signUp = Root("SignUpSettingsManager", typeof(SignUpSettingsManager));
        Child(signUp, "linkPanel").SetActive(false);
        Child(signUp, "audioPanel").SetActive(false);
        Root("InterStepManager", typeof(InterStepManager));
        GameObject audio = Root("AudioSettingsSetup", typeof(AudioSettingsSetup));
        Size(audio, "voiceMeterMask", 200, 20);
        var setup = audio.GetComponent<AudioSettingsSetup>();
        // Listeners are added in code as the scene's saved events would hold them, so changing the
        // dropdowns or the toggle reaches the setup component.
        Child(audio, "microphoneDropdown").AddComponent<TMP_Dropdown>().onValueChanged.AddListener(setup.MicrophoneChanged);
        Child(audio, "speakerDropdown").AddComponent<TMP_Dropdown>().onValueChanged.AddListener(setup.SpeakerChanged);
        Child(audio, "microphoneTest").AddComponent<Toggle>().onValueChanged.AddListener(setup.SetMicrophoneTest);
        Root("TwitchAccountLink", typeof(TwitchAccountLink));
        Root("TwitchChatConnect", typeof(TwitchChatConnect));
        // Tab order of the sign-in and sign-up fields, as the scene's navigation links hold it.
        string[] fields = { "username", "password", "passwordVerify", "email", "dobDay", "dobMonth", "dobYear" };
        // The inputs are children of the LoginSceneManager object, in tab order; a later Fill
        // takes a child whose name matches a field. inputs[1] is the password.
        TMP_InputField[] inputs = fields.Select(f => Child(login, f).AddComponent<TMP_InputField>()).ToArray();
        inputs[1].gameObject.AddComponent<PasswordShowToggle>();
        foreach (string eye in new[] { "openEye", "closedEye" })
        {
            // Blank placeholders for the eye icons.
            Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
            sprite.name = eye;
            // Set stores each sprite in the field of that name on the first component of the
            // password object that has one.
            Set(inputs[1].gameObject, eye, sprite);
        }
        for (int i = 0; i < inputs.Length; i++)
        {
            // Up and down move to the neighbouring field: passwordVerify goes up to password and
            // down to email; the first has no up and the last no down.
            inputs[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i > 0 ? inputs[i - 1] : null,
                selectOnDown = i < inputs.Length - 1 ? inputs[i + 1] : null
            };
        }
    }

    private static void StartupScene()
    {
        Root("LobbyManager", typeof(LobbyManager));
        GameObject network = Root("NetworkManager", typeof(NetworkManager), typeof(UnityTransport));
        network.GetComponent<NetworkManager>().NetworkConfig.PlayerPrefab = playerPrefab;
        Root("SceneTransitionManager", typeof(SceneTransitionManager));

        GameObject list = Root("TheaterListUI", typeof(TheaterListUI));
        // The content is four times the viewport's width (1600 to 400), so the list has room to
        // scroll sideways.
        ScrollRect scroll = Child(list, "scrollView").AddComponent<ScrollRect>();
        scroll.viewport = Child(scroll.gameObject, "viewport").GetComponent<RectTransform>();
        scroll.viewport.sizeDelta = new Vector2(400, 160);
        scroll.content = Child(scroll.gameObject, "content").GetComponent<RectTransform>();
        scroll.content.sizeDelta = new Vector2(1600, 160);
        GameObject menu = Root("TheaterMenuManager", typeof(TheaterMenuManager));
        Set(menu, "theaterCardPrefab", cardPrefab);
        Slider maxPlayers = Child(menu, "maxPlayersSlider").AddComponent<Slider>();
        maxPlayers.minValue = 2;
        maxPlayers.maxValue = 10;
        maxPlayers.value = 4;

        GameObject social = Root("SocialCanvasManager", typeof(SocialCanvasManager));
        Set(social, "FriendsListPrefab", friendPrefab);
        Set(social, "IncomingRequestsListPrefab", incomingPrefab);
        Set(social, "OutgoingRequestsListPrefab", outgoingPrefab);

        Settings();

        // The four creator components share one object, so Set finds each of their fields on the
        // same holder.
        GameObject creator = Root("CharacterCreator", typeof(CharacterCreator), typeof(WardrobeAddressables), typeof(CharacterUIController), typeof(CharacterCustomizer));
        var avatar = Child(creator, "avatar").AddComponent<DynamicCharacterAvatar>();
        // The avatar starts as HumanMale, the race name CharacterUIController compares when
        // choosing panels.
        avatar.activeRace.name = "HumanMale";
        // The scene's listeners: the option panels follow each build of the avatar.
        var ui = creator.GetComponent<CharacterUIController>();
        // Both events switch the panels, so they match the race after the first build and after
        // every change.
        avatar.CharacterCreated.AddListener(_ => ui.ChangeGenderUI());
        avatar.CharacterUpdated.AddListener(_ => ui.ChangeGenderUI());
        foreach (string slot in new[] { "Hair", "Shirt", "Pants", "Shoes" })
        {
            // Recipes are chosen by name prefix: maleShirt gets MaleShirt1 and MaleShirt2,
            // femaleShoes gets FemaleShoes1 and FemaleShoes2.
            Set(creator, "male" + slot, recipes.Where(r => r.name.StartsWith("Male" + slot)).ToArray());
            Set(creator, "female" + slot, recipes.Where(r => r.name.StartsWith("Female" + slot)).ToArray());
        }
        Set(creator, "malePanels", new[] { Child(creator, "MaleOptions") });
        Set(creator, "femalePanels", new[] { Child(creator, "FemaleOptions") });
        // Each recipe gets its own dropdown child named after it, such as FemaleHair2Colors, so
        // ShowHideColorDropdowns shows only the loaded recipe's dropdown.
        Set(creator, "colorDropdowns", recipes.Select(r => new CharacterCustomizer.RecipeColorDropdown { recipeName = r.name, dropdown = Child(creator, r.name + "Colors") }).ToList());
        Set(creator, "rotateFactor", 1f);
        foreach (string name in new[] { "heightSlider", "muscleSlider", "weightSlider" })
            Child(creator, name).AddComponent<Slider>().maxValue = 1;

        Size(Root("ProgressBarManager", typeof(ProgressBarManager)), "progressBarMask", 400, 20);
        Root("UsumeNetworkManagerUI", typeof(UsumeNetworkManagerUI));
    }

    private static void GameScene()
    {
        Root("TheaterManager", typeof(TheaterManager));
        // roots[0] is TheaterManager, since Build cleared the list and it is the first root added;
        // its child screen holds the web view.
        Child(roots[0], "screen").AddComponent<CanvasWebViewPrefab>();
        Root("StreamerMenuLoader", typeof(StreamerMenuLoader));
        Root("ChatManager", typeof(ChatManager));
        Settings();
    }

    /// <summary>The settings screen, in the main menu and in the theater.</summary>
    private static void Settings()
    {
        GameObject settings = Root("SettingsSceneManager", typeof(SettingsSceneManager), typeof(TwitchAccountLink));
        var canvases = new List<SettingsSceneManager.CategoryCanvas>();
        var toggles = new List<SettingsSceneManager.CategoryToggle>();
        // One canvas and one toggle per SettingsCategories value; only Account starts visible and
        // switched on.
        foreach (SettingsCategories category in Enum.GetValues(typeof(SettingsCategories)))
        {
            CanvasGroup canvas = Child(settings, category + "Canvas").AddComponent<CanvasGroup>();
            canvas.alpha = category == SettingsCategories.Account ? 1 : 0;
            Toggle toggle = Child(settings, category + "Toggle").AddComponent<Toggle>();
            toggle.isOn = category == SettingsCategories.Account;
            // The toggles exclude each other: turning one on turns every other off. The closure
            // reads the shared list when it fires, so it sees toggles added after it; the others'
            // listeners get false and do nothing.
            toggle.onValueChanged.AddListener(on => { if (on) foreach (var t in toggles) if (t.toggle != toggle) t.toggle.isOn = false; });
            canvases.Add(new SettingsSceneManager.CategoryCanvas { category = category, canvasGroup = canvas });
            toggles.Add(new SettingsSceneManager.CategoryToggle { category = category, toggle = toggle });
        }
        Set(settings, "categoryCanvases", canvases);
        Set(settings, "categoryToggles", toggles);
        foreach (string name in new[] { "AccountName", "AccountUsername", "AccountEmail" })
            Child(settings, name).AddComponent<SettingsFieldText>();
        foreach (string name in new[] { "ResolutionDropdown", "WindowmodeDropdown", "InputDeviceDropdown", "OutputDeviceDropdown", "VoiceModeDropdown" })
            Child(settings, name).AddComponent<SettingsFieldDropdown>();
        foreach (string name in new[] { "MasterVolumeSlider", "StreamerVolumeSlider", "VoiceVolumeSlider", "MicrophoneVolumeSlider", "MouseSensetivity" })
        {
            // The slider sits on a child named slider under the field object; mouse sensitivity
            // runs to 200, the volumes to 100.
            Slider slider = Child(Child(settings, name), "slider").AddComponent<Slider>();
            slider.maxValue = name == "MouseSensetivity" ? 200 : 100;
            Child(settings, name).AddComponent<SettingsFieldSlider>();
        }
        Child(Child(settings, "WindowmodeDropdown"), "dropdown").AddComponent<TMP_Dropdown>().AddOptions(new List<string> { "Fullscreen", "Windowed" });
        Child(Child(settings, "VoiceModeDropdown"), "dropdown").AddComponent<TMP_Dropdown>().AddOptions(Enum.GetNames(typeof(VoiceMode)).ToList());
    }

    /// <summary>Prefabs and wardrobe assets, kept across scenes as assets are.</summary>
    private static void BuildAssets()
    {
        playerPrefab = Prefab("Player", typeof(Rigidbody), typeof(PlayerController1), typeof(CameraManager), typeof(MuteManager), typeof(PositionalChatManager));
        GameObject cam = Child(playerPrefab, "cam");
        cam.AddComponent<Camera>();
        cam.AddComponent<FollowCam>().player = playerPrefab.transform;
        cardPrefab = Prefab("TheaterCard", typeof(TheaterCardManager));
        friendPrefab = Prefab("FriendsItem", typeof(FriendsItem));
        incomingPrefab = Prefab("IncomingRequestItem", typeof(IncomingRequestItem));
        outgoingPrefab = Prefab("OutgoingRequestItem", typeof(OutgoingRequestItem));
        // Prefabs are filled here, before any scene exists: roots is empty, so every reference a
        // prefab lacks becomes a new child of the prefab rather than a shared scene component.
        foreach (GameObject prefab in new[] { playerPrefab, cardPrefab, friendPrefab, incomingPrefab, outgoingPrefab }) Fill(prefab);

        var list = new List<UMAWardrobeRecipe>();
        foreach (string sex in new[] { "Male", "Female" })
        {
            // Recipe names use the slot words, while wardrobeSlot takes Chest, Legs and Feet for
            // Shirt, Pants and Shoes.
            foreach (var (slot, wardrobe) in new[] { ("Hair", "Hair"), ("Shirt", "Chest"), ("Pants", "Legs"), ("Shoes", "Feet") })
            {
                for (int i = 1; i <= 2; i++)
                {
                    var recipe = ScriptableObject.CreateInstance<UMAWardrobeRecipe>();
                    recipe.name = sex + slot + i;
                    recipe.wardrobeSlot = wardrobe;
                    Addressables.Register(recipe.name, recipe);
                    list.Add(recipe);
                }
            }
        }
        recipes = list.ToArray();
    }

    private static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        // Inactive until the whole scene is built, so Awake sees its references set.
        go.SetActive(false);
        foreach (Type type in components) go.AddComponent(type);
        roots.Add(go);
        return go;
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        // Prefabs stay out of roots, so no scene build fills, wakes or searches them.
        var go = Engine.AsPrefab(new GameObject(name));
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// Returns an existing direct child of that name, else makes one, so repeated calls with a name
    /// give the same object; deeper descendants are not searched.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            if (child.name == name) return child.gameObject;
        }
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>A mask of that size in a new child named after the field.</summary>
    private static void Size(GameObject holder, string field, float width, float height)
    {
        // Naming the child after the field lets Fill give that field this child or a component on
        // it.
        Child(holder, field).AddComponent<Mask>().rectTransform.sizeDelta = new Vector2(width, height);
    }

    private static void Set(GameObject holder, string field, object value)
    {
        // The first component, in GetComponents order, with a serialized field of that name
        // receives the value; later components are not checked.
        foreach (MonoBehaviour component in holder.GetComponents<MonoBehaviour>())
        {
            FieldInfo info = Fields(component.GetType()).FirstOrDefault(f => f.Name == field);
            if (info != null)
            {
                info.SetValue(component, value);
                return;
            }
        }
        throw new ArgumentException("No field " + field + " on " + holder.name);
    }

    private static IEnumerable<FieldInfo> Fields(Type type)
    {
        // Walks up to but not including MonoBehaviour, reading each level's own fields, so private
        // fields of base classes are found and Unity's own fields are not.
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Public fields and those marked SerializeField count.
                if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
            }
        }
    }

    /// <summary>
    /// Fills each empty serialized reference of the project's components as a scene holds it: a
    /// child named after the field, else the scene's own component of that type (for the project's
    /// and the packages' types), else a new child named after the field. Serializable classes and
    /// events are never null in a deserialized scene.
    /// </summary>
    private static void Fill(GameObject root)
    {
        // The component list is taken up front because filling adds children and components while
        // it runs; objects added here are not themselves filled.
        foreach (Component component in All(root).SelectMany(go => go.GetComponents<MonoBehaviour>()).ToList())
        {
            // Only components from the project's assembly, the one holding LobbyManager, are
            // filled; engine and package components keep their defaults.
            if (component.GetType().Assembly != typeof(LobbyManager).Assembly) continue;
            foreach (FieldInfo field in Fields(component.GetType()))
            {
                object value = field.GetValue(component);
                Type type = field.FieldType;
                // Fields already holding a value are left alone, so what a builder set beforehand
                // survives; Unity objects use their own null test.
                if (value is UnityEngine.Object o ? o != null : value != null) continue;
                if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
                {
                    GameObject child = null;
                    // A child named like the field is taken; with several, the last one wins.
                    foreach (Transform t in component.transform) if (t.name == field.Name) child = t.gameObject;
                    // Widget types from UnityEngine and TMPro are never shared, and GameObject
                    // counts as one, so GameObject fields always get a child; other types take the
                    // first scene component of that type.
                    Component found = child == null && !IsWidget(type) ? SceneComponent(type) : null;
                    if (found == null && child == null) child = Child(component.gameObject, field.Name);
                    if (type == typeof(GameObject)) field.SetValue(component, child);
                    else field.SetValue(component, found ?? child.GetComponent(type) ?? child.AddComponent(type));
                }
                else if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsClass && type != typeof(string)
                    && (type.IsDefined(typeof(SerializableAttribute)) || typeof(UnityEventBase).IsAssignableFrom(type)))
                {
                    // Classes marked Serializable and UnityEvents get a fresh default instance;
                    // structs, strings and Unity objects are skipped.
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
        }
    }

    private static bool IsWidget(Type type)
    {
        string ns = type.Namespace ?? "";
        return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
    }

    private static Component SceneComponent(Type type)
    {
        // Searches roots in creation order, each tree depth first, and returns the first component
        // found.
        return roots.SelectMany(All).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
    }

    private static IEnumerable<GameObject> All(GameObject root)
    {
        yield return root;
        foreach (Transform child in root.transform)
        {
            foreach (GameObject go in All(child.gameObject)) yield return go;
        }
    }
}
