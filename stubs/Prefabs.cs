/*
 * Stand-in for what the game's scene and prefabs hold: the Customization singleton with a few
 * options in each list, the GUIManager with its badge data, an NPC mushroom zombie and a player.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;

public static class Prefabs
{
    /// <summary>
    /// Unity's Shader has no public constructor and no way to add properties; shaders come from
    /// shader assets, for example through Shader.Find. This stub instead builds the shader with new
    /// and gives it its property list by hand.
    /// </summary>
    private static readonly Shader Standard = new Shader { name = "Standard" };

    static Prefabs()
    {
        Standard.properties.Add(("_BaseColor", UnityEngine.Rendering.ShaderPropertyType.Color));
        Standard.properties.Add(("_MainTex", UnityEngine.Rendering.ShaderPropertyType.Texture));
    }

    /// <summary>
    /// Fills the scene's singletons. Fit "Torn" has no shoes, hat "Halo" has no player hat and mouth
    /// "Blank" and accessory "None" have no texture, as some of the game's options lack parts.
    /// </summary>
    public static void LoadScene()
    {
        Customization customization = new GameObject("Customization").AddComponent<Customization>();
        customization.fits = new[]
        {
            Fit("Hiker"),
            Fit("Dress", isSkirt: true),
            Fit("Torn", shoes: false),
            Fit("Swimsuit", noPants: true),
            Fit("Spacesuit", overrideHat: true),
        };
        customization.hats = new[] { "Beanie", "Cap", "Bucket", "Crown", "Halo" }.Select(n => Option(n)).ToArray();
        customization.accessories = new[]
        {
            Option("None"),
            Option("Glasses", texture: true),
            Option("Blush", texture: true),
            new CustomizationOption { name = "Third Eye", isThirdEye = true },
        };
        customization.accessories[2].drawUnderEye = true;
        customization.sashes = new[] { "Sash 1", "Sash 2", "Sash 3" }.Select(n => Option(n)).ToArray();
        customization.medals = new[] { Option("No medal"), Option("Medal") };
        customization.skins = new[]
        {
            new CustomizationOption { name = "Pale", color = new Color(0.95f, 0.85f, 0.75f) },
            new CustomizationOption { name = "Tan", color = new Color(0.8f, 0.6f, 0.45f) },
            new CustomizationOption { name = "Brown", color = new Color(0.5f, 0.35f, 0.25f) },
            new CustomizationOption { name = "Green", color = new Color(0.45f, 0.7f, 0.4f) },
        };
        customization.mouths = new[] { Option("Smile", true), Option("Frown", true), Option("Blank"), Option("Grin", true) };

        GUIManager gui = new GameObject("GUIManager").AddComponent<GUIManager>();
        gui.mainBadgeManager = new BadgeManager
        {
            badgeData = Enumerable.Range(0, 24).Select(i => new BadgeData { visualID = i }).ToArray(),
        };
    }

    public static MushroomZombie SpawnZombie(int viewId)
    {
        GameObject root = new GameObject("MushroomZombie");
        root.AddComponent<PhotonView>().ViewID = viewId;
        Character character = CharacterOn(root);
        character.refs.customization.isCannibalizable = true;
        character.refs.customization.refs = BuildRefs(root);

        MushroomZombie zombie = root.AddComponent<MushroomZombie>();
        zombie.isNPCZombie = true;
        zombie.biteDelayBeforeSpores = 2f;
        zombie.biteStunTime = 1.5f;
        zombie.totalBiteSporesTime = 20f;
        zombie.mushroomVisuals = new[] { Visual(root, "Cap", 2), Visual(root, "Shoulder", 1), Visual(root, "Back", 2) };

        Child(root, "Bite").AddComponent<MushroomZombieBiteCollider>();
        root.AddComponent<CharacterInteractible>().character = character;
        return zombie;
    }

    public static Character SpawnPlayer(bool local)
    {
        GameObject root = new GameObject("Player");
        Character player = CharacterOn(root);
        player.IsLocal = local;
        root.AddComponent<Collider>();
        return player;
    }

    private static Character CharacterOn(GameObject root)
    {
        Character character = root.AddComponent<Character>();
        character.refs.afflictions = root.AddComponent<CharacterAfflictions>();
        character.refs.animator = root.AddComponent<Animator>();
        character.refs.customization = root.AddComponent<CharacterCustomization>();
        return character;
    }

    private static CustomizationRefs BuildRefs(GameObject root)
    {
        CustomizationRefs refs = root.AddComponent<CustomizationRefs>();
        refs.mainRenderer = Part<SkinnedMeshRenderer>(root, "Body", Mat("Skin"), Mat("Clothes"), Mat("Shoes"));
        refs.mainRenderer.sharedMesh = new Mesh { name = "Default body" };
        refs.mainRendererShadow = Part<SkinnedMeshRenderer>(root, "Body shadow");
        refs.headShadow = Part<Renderer>(root, "Head shadow");
        refs.PlayerRenderers = new[] { refs.mainRenderer, Part<Renderer>(root, "Head", Mat("Skin")) };
        refs.EyeRenderers = new[] { Part<Renderer>(root, "Left eye"), Part<Renderer>(root, "Right eye") };
        refs.mouthRenderer = Part<Renderer>(root, "Mouth", Mat("Mouth"));
        refs.accessoryRenderer = Part<Renderer>(root, "Accessory", Mat("Accessory"));
        refs.thirdEye = Child(root, "Third eye");
        refs.thirdEye.SetActive(false);
        refs.sashRenderer = Part<Renderer>(root, "Sash", Mat("Sash"));
        refs.sashAscentMaterials = new[] { Mat("Ascent 1"), Mat("Ascent 2"), Mat("Ascent 3") };
        refs.medalRenderer = Part<Renderer>(root, "Medal", Mat("Medal"));
        refs.shorts = Part<Renderer>(root, "Shorts", Mat("Pants"));
        refs.skirt = Part<Renderer>(root, "Skirt", Mat("Pants"));
        refs.shortsShadow = Part<Renderer>(root, "Shorts shadow");
        refs.skirtShadow = Part<Renderer>(root, "Skirt shadow");
        refs.playerHats = new Renderer[4];
        for (int i = 0; i < refs.playerHats.Length; i++)
        {
            refs.playerHats[i] = Part<Renderer>(root, "Hat " + i, Mat("Hat"));
            MeshFilter filter = refs.playerHats[i].gameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = new Mesh { name = "Hat mesh " + i };
            filter.transform.position = new Vector3(0f, 1.8f + 0.1f * i, 0f);
        }

        refs.hatShadowMeshFilter = Child(root, "Hat shadow").AddComponent<MeshFilter>();
        refs.chickenRenderer = Part<Renderer>(root, "Chicken", Mat("Chicken"));
        refs.chickenRenderer.enabled = false;
        refs.skeletonRenderer = Part<Renderer>(root, "Skeleton", Mat("Bones"), Mat("Skull"));
        refs.skeletonThirdPerson = Child(root, "Skeleton third person");
        refs.skeletonThirdPersonMat = Mat("Bones third person");
        refs.mushroomManMesh = new Mesh { name = "Mushroom man" };
        refs.mushroomManMaterial = Mat("Mushroom man");
        return refs;
    }

    private static GameObject Visual(GameObject root, string name, int renderers)
    {
        GameObject visual = Child(root, name + " mushrooms");
        for (int i = 0; i < renderers; i++)
        {
            Part<Renderer>(visual, name + " mushroom " + i, Mat("Mushroom"));
        }

        return visual;
    }

    private static CustomizationOption Fit(string name, bool shoes = true, bool isSkirt = false, bool noPants = false, bool overrideHat = false)
    {
        return new CustomizationOption
        {
            name = name,
            fitMesh = new Mesh { name = name },
            fitMaterial = Mat(name),
            fitMaterialShoes = shoes ? Mat(name + " shoes") : null,
            fitPantsMaterial = Mat(name + " pants"),
            fitHatMaterial = Mat(name + " hat"),
            isSkirt = isSkirt,
            noPants = noPants,
            overrideHat = overrideHat,
        };
    }

    private static CustomizationOption Option(string name, bool texture = false)
    {
        return new CustomizationOption { name = name, texture = texture ? new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = name } : null };
    }

    private static T Part<T>(GameObject parent, string name, params Material[] materials) where T : Renderer, new()
    {
        T renderer = Child(parent, name).AddComponent<T>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static Material Mat(string name) => new Material(Standard) { name = name };
}
