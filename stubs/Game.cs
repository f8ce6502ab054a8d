/*
 * Stand-in for the game's own classes that the plug-in reads or patches. Bodies stay plain: they
 * switch, add or note what their names say, so that what the plug-in changed can be seen. Methods
 * that the plug-in patches are kept from inlining, since an inlined call skips its patch.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public class MushroomZombie : MonoBehaviourPun
{
    public bool isNPCZombie;
    public bool isMushroomMan;
    public GameObject[] mushroomVisuals;
    public float biteDelayBeforeSpores;
    public float totalBiteSporesTime;
    public float biteStunTime;
    public readonly List<Character> bitCharacters = new List<Character>();

    private RuntimeAnimatorController animatorMushroomMan;

    private void Awake() => animatorMushroomMan = new RuntimeAnimatorController { name = "MushroomMan" };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_SetOutfit() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FadeInRenderers() { }

    public void OnBitCharacter(Character character) => bitCharacters.Add(character);

    private void ClearMushroomVisuals()
    {
        foreach (GameObject visual in mushroomVisuals)
        {
            visual.SetActive(false);
        }
    }
}

public class MushroomZombieBiteCollider : MonoBehaviour
{
    private MushroomZombie parentZombie;
    private float lastBitLocalCharacter = float.NegativeInfinity;

    private void Awake() => parentZombie = GetComponentInParent<MushroomZombie>();

    /// <summary>
    /// The game's own bite: a local character not bitten in the last 5 s is bitten.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider other)
    {
        if (Time.time - lastBitLocalCharacter < 5f ||
            !CharacterRagdoll.TryGetCharacterFromCollider(other, out Character character) ||
            !character.IsLocal)
        {
            return;
        }

        lastBitLocalCharacter = Time.time;
        parentZombie.OnBitCharacter(character);
    }
}

public class Character : MonoBehaviour
{
    public bool IsLocal;
    public CharacterRefs refs = new CharacterRefs();
    public readonly List<float> falls = new List<float>();

    public void Fall(float seconds, float screenShake) => falls.Add(seconds);

    public class CharacterRefs
    {
        public CharacterAfflictions afflictions;
        public CharacterCustomization customization;
        public Animator animator;
    }
}

public class CharacterRagdoll : MonoBehaviour
{
    public static bool TryGetCharacterFromCollider(Collider collider, out Character character)
    {
        character = collider.GetComponentInParent<Character>();
        return character != null;
    }
}

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Poison, Curse, Spores }

    private readonly Dictionary<STATUSTYPE, float> statuses = new Dictionary<STATUSTYPE, float>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddStatus(STATUSTYPE statusType, float amount, bool fromRPC, bool updateUI, bool playEffects, bool ignoreLimit, bool quiet)
    {
        statuses[statusType] = GetStatus(statusType) + amount;
    }

    public float GetStatus(STATUSTYPE statusType) => statuses.TryGetValue(statusType, out float value) ? value : 0f;
}

public class CharacterInteractible : MonoBehaviour
{
    public Character character;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCannibal() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsInteractible(Character interactor) => false;

    /// <summary>
    /// Eating a person costs the eater a Curse.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetEaten(Character eater)
    {
        eater.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Curse, 0.1f, false, true, true, false, false);
    }
}

public class CharacterCustomization : MonoBehaviour
{
    public static readonly string MainTex = "_MainTex";

    public CustomizationRefs refs;
    public bool isCannibalizable;
    public bool isChicken;

    public void BecomeChicken() => isChicken = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlayerDataChange() { }
}

public class CustomizationRefs : MonoBehaviour
{
    public SkinnedMeshRenderer mainRenderer;
    public SkinnedMeshRenderer mainRendererShadow;
    public Renderer headShadow;
    public Renderer[] PlayerRenderers;
    public Renderer[] EyeRenderers;
    public Renderer mouthRenderer;
    public Renderer accessoryRenderer;
    public bool accessoryEnabled;
    public GameObject thirdEye;
    public Renderer sashRenderer;
    public Material[] sashAscentMaterials;
    public Renderer medalRenderer;
    public Renderer shorts;
    public Renderer skirt;
    public Renderer shortsShadow;
    public Renderer skirtShadow;
    public Renderer[] playerHats;
    public MeshFilter hatShadowMeshFilter;
    public Renderer chickenRenderer;
    public Renderer skeletonRenderer;
    public GameObject skeletonThirdPerson;
    public Material skeletonThirdPersonMat;
    public Mesh mushroomManMesh;
    public Material mushroomManMaterial;
    public bool skeletonActive;
    public bool mushroomManActive;

    public void SetSkeleton(bool active, bool firstPerson) => skeletonActive = active;

    public void SetMushroomMan(bool active) => mushroomManActive = active;
}

public class Customization : Singleton<Customization>
{
    public CustomizationOption[] fits;
    public CustomizationOption[] hats;
    public CustomizationOption[] accessories;
    public CustomizationOption[] sashes;
    public CustomizationOption[] medals;
    public CustomizationOption[] skins;
    public CustomizationOption[] mouths;
}

public class CustomizationOption : Object
{
    public Mesh fitMesh;
    public Material fitMaterial;
    public Material fitMaterialShoes;
    public Material fitPantsMaterial;
    public Material fitHatMaterial;
    public bool noPants;
    public bool isSkirt;
    public bool overrideHat;
    public bool isThirdEye;
    public bool drawUnderEye;
    public Texture texture;
    public Color color;
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;

    public BadgeManager mainBadgeManager;
    public bool numb;

    private void Awake() => instance = this;

    public void StartNumb() => numb = true;

    public void StopNumb() => numb = false;
}

public class BadgeManager
{
    public BadgeData[] badgeData;
}

public class BadgeData
{
    public int visualID;
}
