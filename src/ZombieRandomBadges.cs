/*
 * Fills a zombie's sash with a random, seeded set of badges. Two postfixes call Apply, one after
 * customization data changes and one when the zombie fades in. Apply attaches a ZombieRandomBadges
 * component that owns a one-row texture keyed to the ViewID. It builds that texture once per
 * ViewID and sets it on the sash's first material.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

[HarmonyPatch(
    typeof(CharacterCustomization),
    "OnPlayerDataChange")]
public static class ZombieBadgesOnCustomizationPatch
{
    [HarmonyPostfix]
    public static void Postfix(
        CharacterCustomization __instance)
    {
        if (__instance == null)
            return;

        MushroomZombie zombie =
            __instance.GetComponent<MushroomZombie>();

        // Falls back to a parent MushroomZombie when the customization sits on a child object.
        if (zombie == null)
            zombie =
                __instance.GetComponentInParent<MushroomZombie>();

        if (zombie != null)
            ZombieRandomBadges.Apply(zombie);
    }
}

[HarmonyPatch(
    typeof(MushroomZombie),
    "FadeInRenderers")]
public static class ZombieBadgesOnRevealPatch
{
    [HarmonyPostfix]
    public static void Postfix(
        MushroomZombie __instance)
    {
        if (__instance != null)
            ZombieRandomBadges.Apply(__instance);
    }
}

public class ZombieRandomBadges : MonoBehaviour
{
    private Texture2D badgeTexture;
    private int cachedViewId = -1;

    public static void Apply(MushroomZombie zombie)
    {
        if (zombie == null)
            return;

        Character character =
            zombie.GetComponent<Character>();

        if (character == null ||
            character.refs == null ||
            character.refs.customization == null ||
            character.refs.customization.refs == null)
            return;

        Renderer sashRenderer =
            character.refs.customization.refs.sashRenderer;

        // Renderer.materials gives this renderer its own material instances, so the texture set
        // below changes only this zombie's sash.
        if (sashRenderer == null ||
            sashRenderer.materials.Length == 0)
            return;

        PhotonView photonView =
            zombie.GetComponent<PhotonView>();

        // A ViewID of 0 means no view is assigned yet, so there is no seed; a later call can still
        // apply badges.
        if (photonView == null ||
            photonView.ViewID == 0)
            return;

        ZombieRandomBadges behaviour =
            zombie.GetComponent<ZombieRandomBadges>();

        if (behaviour == null)
            behaviour =
                zombie.gameObject.AddComponent<ZombieRandomBadges>();

        // The texture is rebuilt only when it is missing or the view ID changed, so repeated calls
        // just re-apply the cached texture.
        if (behaviour.badgeTexture == null ||
            behaviour.cachedViewId != photonView.ViewID)
        {
            behaviour.CreateTexture(photonView.ViewID);
        }

        if (behaviour.badgeTexture != null)
        {
            sashRenderer.materials[0].SetTexture(
                "BadgeUnlockTexture",
                behaviour.badgeTexture);
        }
    }

    private void CreateTexture(int viewId)
    {
        if (badgeTexture != null)
            UnityEngine.Object.Destroy(badgeTexture);

        // Stored before the early returns: if badge data is not ready, badgeTexture stays null and
        // the next Apply tries again.
        cachedViewId = viewId;

        if (GUIManager.instance == null ||
            GUIManager.instance.mainBadgeManager == null ||
            GUIManager.instance.mainBadgeManager.badgeData == null)
            return;

        BadgeData[] badgeData =
            GUIManager.instance.mainBadgeManager.badgeData;

        int badgeCount = badgeData.Length;

        if (badgeCount <= 0)
            return;

        // Distinct visual IDs that fit inside the texture.
        System.Collections.Generic.List<int> available =
            new System.Collections.Generic.List<int>();

        for (int i = 0; i < badgeCount; i++)
        {
            // Null entries fall back to their own index. IDs outside 0..badgeCount-1 and repeats
            // are dropped, since each must be a pixel column in a badgeCount-wide texture.
            int shaderSlot =
                badgeData[i] != null
                    ? badgeData[i].visualID
                    : i;

            if (shaderSlot >= 0 &&
                shaderSlot < badgeCount &&
                !available.Contains(shaderSlot))
            {
                available.Add(shaderSlot);
            }
        }

        if (available.Count == 0)
            return;

        System.Random random = new System.Random(viewId);

        int maxBadges =
            Math.Min(64, available.Count);

        // Between 1 and min(64, available) badges are shown. The order of draws, the count first
        // and then the shuffle, fixes each ViewID's result, so reordering the Next calls changes
        // every zombie's badges.
        int active =
            random.Next(1, maxBadges + 1);

        // Fisher–Yates shuffle, after which the first active entries become the shown slots.
        // Example: 10 valid IDs and active 4 turn four shuffled columns white, while the other six
        // stay black.
        for (int i = available.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);

            int tmp = available[i];
            available[i] = available[j];
            available[j] = tmp;
        }

        badgeTexture =
            new Texture2D(
                badgeCount,
                1,
                TextureFormat.RGBA32,
                false);

        badgeTexture.name =
            "ZombieRandomBadges_" + viewId;

        // Point filtering and clamping keep each column a hard on/off value, with no blending
        // between neighbours.
        badgeTexture.filterMode = FilterMode.Point;
        badgeTexture.wrapMode = TextureWrapMode.Clamp;

        for (int i = 0; i < badgeCount; i++)
        {
            badgeTexture.SetPixel(
                i,
                0,
                Color.black);
        }

        for (int i = 0; i < active; i++)
        {
            badgeTexture.SetPixel(
                available[i],
                0,
                Color.white);
        }

        // Uploads the pixels without mipmaps and keeps the texture readable.
        badgeTexture.Apply(false, false);
    }

    private void OnDestroy()
    {
        // A texture created at runtime is not freed along with the component, so it is destroyed
        // here.
        if (badgeTexture != null)
            UnityEngine.Object.Destroy(badgeTexture);
    }
}
