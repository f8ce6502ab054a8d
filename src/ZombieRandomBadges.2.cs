using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

// Patches CharacterCustomization to reapply random badges after cosmetics update
[HarmonyLib.HarmonyPatch(typeof(CharacterCustomization), "OnPlayerDataChange")]
public static class ZombieBadgesOnCustomizationPatch {
    [HarmonyLib.HarmonyPostfix]
    public static void Postfix(CharacterCustomization __instance) {
        if (__instance == null) return;
        MushroomZombie zombie = __instance.GetComponent<MushroomZombie>();
        if (zombie == null) zombie = __instance.GetComponentInParent<MushroomZombie>();
        if (zombie != null) ZombieRandomBadges.Apply(zombie);
    }
}

// Patch to apply badges when the zombie's renderers fade in
[HarmonyLib.HarmonyPatch(typeof(MushroomZombie), "FadeInRenderers")]
public static class ZombieBadgesOnRevealPatch {
    [HarmonyLib.HarmonyPostfix]
    public static void Postfix(MushroomZombie __instance) {
        if (__instance != null) {
            ZombieRandomBadges.Apply(__instance);
        }
    }
}

// Helper component that caches a synchronized badge texture for the zombie.
public class ZombieRandomBadges : MonoBehaviour {
    private int cachedViewId = -1;
    private Texture2D badgeTexture;

    public static void Apply(MushroomZombie zombie) {
        if (zombie == null) return;
        
        Character character = zombie.GetComponent<Character>();
        if (character == null || character.refs == null || character.refs.customization == null || character.refs.customization.refs == null) return;
        
        var renderer = character.refs.customization.refs.sashRenderer;
        if (renderer == null || renderer.materials.Length == 0) return;

        PhotonView view = zombie.GetComponent<PhotonView>();
        if (view == null || view.ViewID == 0) return;

        // Get or add the component to cache the texture per-zombie
        ZombieRandomBadges badges = zombie.GetComponent<ZombieRandomBadges>();
        if (badges == null) {
            badges = zombie.gameObject.AddComponent<ZombieRandomBadges>();
        }

        if (badges.badgeTexture == null || badges.cachedViewId != view.ViewID) {
            badges.CreateTexture(view.ViewID);
        }

        if (badges.badgeTexture != null) {
            // Apply the cached texture to the sash material
            renderer.materials[0].SetTexture("BadgeUnlockTexture", badges.badgeTexture);
        }
    }

    private void CreateTexture(int viewId) {
        if (badgeTexture != null) Destroy(badgeTexture);
        cachedViewId = viewId;

        if (GUIManager.instance == null || GUIManager.instance.mainBadgeManager == null || GUIManager.instance.mainBadgeManager.badgeData == null) return;

        var allBadges = GUIManager.instance.mainBadgeManager.badgeData;
        int totalBadges = allBadges.Length;

        if (totalBadges <= 0) return;

        List<int> visualIds = new List<int>();
        for (int i = 0; i < totalBadges; i++) {
            int v = allBadges[i] != null ? allBadges[i].visualID : i;
            if (v >= 0 && v < totalBadges && !visualIds.Contains(v)) {
                visualIds.Add(v);
            }
        }

        if (visualIds.Count == 0) return;

        // Determine how many badges to unlock (1 up to 64 or the number of distinct badges)
        System.Random localRandom = new System.Random(viewId);
        int maxBadgesToUnlock = Math.Min(64, visualIds.Count);
        int unlockedCount = localRandom.Next(1, maxBadgesToUnlock + 1);

        // Shuffle list
        for (int i = visualIds.Count - 1; i > 0; i--) {
            int swapIndex = localRandom.Next(i + 1);
            int temp = visualIds[i];
            visualIds[i] = visualIds[swapIndex];
            visualIds[swapIndex] = temp;
        }

        badgeTexture = new Texture2D(totalBadges, 1, TextureFormat.RGBA32, false);
        badgeTexture.name = "ZombieRandomBadges_" + viewId;
        badgeTexture.filterMode = FilterMode.Point;
        badgeTexture.wrapMode = TextureWrapMode.Clamp;

        // Default to black (locked)
        for (int i = 0; i < totalBadges; i++) {
            badgeTexture.SetPixel(i, 0, Color.black);
        }

        // Set selected visual ids to white (unlocked)
        for (int i = 0; i < unlockedCount; i++) {
            badgeTexture.SetPixel(visualIds[i], 0, Color.white);
        }

        badgeTexture.Apply(false, false);
    }

    private void OnDestroy() {
        if (badgeTexture != null) Destroy(badgeTexture);
    }
}
