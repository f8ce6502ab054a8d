/*
 * Gives each NPC mushroom zombie one of several looks as soon as the game finishes its
 * RPC_SetOutfit call. The result is seeded from the zombie's Photon view id, so every client that
 * runs this postfix for the same id reaches the same outcome without sending anything extra. A
 * first generator rolls 0–99 to choose skeleton, chubby mushroom body, chicken, or a mixed outfit.
 * For the mixed outfit, a second generator feeds a fixed chain of fit, hat, accessory, sash,
 * medal, skin and mouth pickers, and the colorizer runs last. Each of the three special looks adds
 * a marker component and clears the mushroom visuals. The only shared state is the stamina
 * coroutine handle.
 */
using System;
using System.Reflection;
using System.Collections;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;


namespace RandomZombieCosmetics;

/// <summary>
/// Harmony postfix on MushroomZombie.RPC_SetOutfit. It runs after the game has set up the outfit,
/// so whatever it writes replaces the game's choice.
/// </summary>
[HarmonyPatch(typeof(MushroomZombie), "RPC_SetOutfit")]
public static partial class MushroomZombieCosmeticsPatch
{
    /// <summary>
    /// The chances are percentages checked cumulatively on a 0–99 roll: skeleton below 20, chubby
    /// 20–29, chicken 30–34, and mixed outfit 35–99, which is 65% of zombies.
    /// </summary>
    public const int ChubbyChance = 10;
    public const int SkeletonChance = 20;
    public const int ChickenChance = 5;
    /// <summary>
    /// Handle of the running numbness timer, kept so that a restart can stop the earlier timer.
    /// </summary>
    private static Coroutine mushroomStaminaCoroutine;

    [HarmonyPostfix]
    public static void Postfix(MushroomZombie __instance)
    {
        if (__instance == null)
        {
            return;
        }

        try
        {
            if (!__instance.isNPCZombie)
            {
                return;
            }

            Character character = __instance.GetComponent<Character>();
            if (character == null || character.refs == null)
            {
                return;
            }

            CharacterCustomization customization = character.refs.customization;
            if (customization == null || customization.refs == null)
            {
                return;
            }

            Customization cosmetics = Singleton<Customization>.Instance;
            if (cosmetics == null)
            {
                return;
            }

            CustomizationRefs refs = customization.refs;
            // The view id seeds both generators. Without a positive id, clients would have no
            // common seed to agree on, so nothing is applied.
            if (__instance.photonView == null || __instance.photonView.ViewID <= 0)
            {
                return;
            }

            // Zombies that are already mushroom men keep the look the game gave them.
            if (__instance.isMushroomMan)
            {
                return;
            }

            int viewId = __instance.photonView.ViewID;
            // XOR-ing the id with a constant gives the mode roll a sequence separate from the
            // cosmetic generator below, which is seeded with the plain id.
            System.Random decisionRandom = new System.Random(viewId ^ 1597463007);
            int modeRoll = decisionRandom.Next(100);

            // Example: a roll of 12 is below 20, so the zombie becomes a skeleton.
            if (modeRoll < SkeletonChance)
            {
                // If any skeleton asset is missing, the method still returns here. The zombie
                // keeps its existing look and does not fall through to another branch.
                if (refs.skeletonRenderer != null && refs.skeletonThirdPerson != null && refs.skeletonThirdPersonMat != null)
                {
                    refs.SetSkeleton(true, false);
                    // The component is checked first, so a repeated RPC adds no second marker.
                    if (character.GetComponent<SkeletonZombieMarker>() == null)
                    {
                        character.gameObject.AddComponent<SkeletonZombieMarker>();
                    }

                    // The method is found by name through reflection. The null-conditional skips
                    // the call when no method of that name exists.
                    AccessTools.Method(typeof(MushroomZombie), "ClearMushroomVisuals")?.Invoke(__instance, null);
                }

                return;
            }

            // Rolls 20–29 take the chubby branch.
            if (modeRoll < SkeletonChance + ChubbyChance)
            {
                ApplyChubby(character, __instance, refs, viewId);
                return;
            }

            // Rolls 30–34 take the chicken branch.
            if (modeRoll < SkeletonChance + ChubbyChance + ChickenChance)
            {
                ApplyChicken(character, viewId);
                return;
            }

            // Each picker below takes draws from this shared generator, so their order is part of
            // the result. Reordering the calls, or adding a draw, changes every later pick for the
            // same view id.
            System.Random random = new System.Random(viewId);

            // The fit index goes to the hat picker so that outfits which override the hat skip the
            // hat choice; -1 means no fit was applied.
            int fitIndex = ApplyRandomFit(refs, cosmetics, random, viewId);
            ApplyRandomHat(refs, cosmetics, random, viewId, fitIndex);
            ApplyRandomAccessory(refs, cosmetics, random, viewId);
            ApplyRandomSash(refs, cosmetics, random, viewId);
            ApplyRandomMedal(refs, cosmetics, random, viewId);
            ApplyRandomSkinColor(refs, cosmetics, random, viewId);
            ApplyRandomMouth(refs, cosmetics, random, viewId);
            MushroomZombieColorizer.Apply(__instance, viewId);
        }
        catch (Exception exception)
        {
            // Logging here keeps an exception from leaving the postfix and reaching the game's RPC
            // call.
            Debug.LogError("[RandomZombieCosmetics] Error applying cosmetics: " + exception);
        }
    }

    /// <summary>
    /// Turns off every human body, face, clothing and hat renderer and turns on the chicken
    /// renderer. Null arrays and null entries are skipped by the helpers.
    /// </summary>
    public static void HideChickenHumanParts(CustomizationRefs refs)
    {
        if (refs == null)
        {
            return;
        }

        SetRendererEnabled(refs.mainRenderer, false);
        SetRendererEnabled(refs.mainRendererShadow, false);
        SetRendererEnabled(refs.headShadow, false);
        SetRenderersEnabled(refs.PlayerRenderers, false);
        SetRenderersEnabled(refs.EyeRenderers, false);
        SetRendererEnabled(refs.mouthRenderer, false);
        SetRendererEnabled(refs.accessoryRenderer, false);
        if (refs.thirdEye != null)
        {
            refs.thirdEye.SetActive(false);
        }
        SetRendererEnabled(refs.sashRenderer, false);
        SetRendererEnabled(refs.medalRenderer, false);
        SetRendererEnabled(refs.shorts, false);
        SetRendererEnabled(refs.skirt, false);
        SetRendererEnabled(refs.shortsShadow, false);
        SetRendererEnabled(refs.skirtShadow, false);
        SetRenderersEnabled(refs.playerHats, false);
        SetRendererEnabled(refs.chickenRenderer, true);
    }

    /// <summary>
    /// Starts the numb effect, then starts a fresh 120-second timer. Any earlier timer is stopped
    /// first so that it cannot end the new effect early.
    /// </summary>
    private static void StartMushroomStamina()
    {
        if (GUIManager.instance == null)
        {
            return;
        }

        GUIManager.instance.StartNumb();
        if (mushroomStaminaCoroutine != null)
        {
            GUIManager.instance.StopCoroutine(mushroomStaminaCoroutine);
            mushroomStaminaCoroutine = null;
        }

        mushroomStaminaCoroutine = GUIManager.instance.StartCoroutine(StopMushroomStaminaAfterDelay());
    }

    /// <summary>
    /// Waits 120 seconds, stops the numb effect if the GUI manager still exists, and clears the
    /// handle so the next start finds no timer to stop.
    /// </summary>
    private static IEnumerator StopMushroomStaminaAfterDelay()
    {
        yield return new WaitForSeconds(120f);

        if (GUIManager.instance != null)
        {
            GUIManager.instance.StopNumb();
        }

        mushroomStaminaCoroutine = null;
    }

    /// <summary>
    /// A null array is ignored, and each element goes through the null-tolerant single-renderer
    /// helper.
    /// </summary>
    private static void SetRenderersEnabled(Renderer[] renderers, bool enabled)
    {
        if (renderers == null)
        {
            return;
        }

        foreach (Renderer renderer in renderers)
        {
            SetRendererEnabled(renderer, enabled);
        }
    }

    private static void SetRendererEnabled(Renderer renderer, bool enabled)
    {
        if (renderer != null)
        {
            renderer.enabled = enabled;
        }
    }

    /// <summary>
    /// Switches the character to the game's chicken form, tags it with a marker added only once,
    /// and clears mushroom visuals when a MushroomZombie is present.
    /// </summary>
    public static void ApplyChicken(Character character, int viewId)
    {
        if (character == null || character.refs == null || character.refs.customization == null)
        {
            return;
        }

        character.refs.customization.BecomeChicken();
        if (character.GetComponent<ChickenZombieMarker>() == null)
        {
            character.gameObject.AddComponent<ChickenZombieMarker>();
        }

        MushroomZombie zombie = character.GetComponent<MushroomZombie>();
        if (zombie != null)
        {
            AccessTools.Method(typeof(MushroomZombie), "ClearMushroomVisuals")?.Invoke(zombie, null);
        }
    }

    /// <summary>
    /// Uses the game's mushroom-man body only when both its mesh and material exist; otherwise it
    /// logs a warning with the view id and changes nothing.
    /// </summary>
    public static void ApplyChubby(Character character, MushroomZombie zombie, CustomizationRefs refs, int viewId)
    {
        if (character == null || zombie == null || refs == null)
        {
            return;
        }

        if (refs.mushroomManMesh == null || refs.mushroomManMaterial == null)
        {
            Debug.LogWarning("[RandomZombieCosmetics] Mushroom Chubby model or material is missing! ViewID: " + viewId);
            return;
        }

        refs.SetMushroomMan(true);
        if (character.GetComponent<ChubbyZombieMarker>() == null) character.gameObject.AddComponent<ChubbyZombieMarker>();

        // The mushroom-man animator controller is read by reflection from the field
        // animatorMushroomMan. The animator is swapped only when that value really is a
        // RuntimeAnimatorController.
        FieldInfo mushroomManField = AccessTools.Field(typeof(MushroomZombie), "animatorMushroomMan");
        RuntimeAnimatorController mushroomManController = mushroomManField?.GetValue(zombie) as RuntimeAnimatorController;
        if (mushroomManController != null)
        {
            character.refs.animator.runtimeAnimatorController = mushroomManController;
        }

        AccessTools.Method(typeof(MushroomZombie), "ClearMushroomVisuals")?.Invoke(zombie, null);
        if (refs.skeletonRenderer != null)
        {
            // Reading Renderer.materials gives this renderer its own material instances, so
            // setting opacity to 1 affects only this zombie.
            foreach (Material material in refs.skeletonRenderer.materials)
            {
                if (material == null) continue;
                material.SetFloat("_Opacity", 1f);
            }
        }
    }

    /// <summary>
    /// Only fits with a mesh, a body material and a shoe material are candidates. Returns the
    /// chosen index into cosmetics.fits, or -1 when nothing was applied.
    /// </summary>
    private static int ApplyRandomFit(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        if (refs.mainRenderer == null || refs.mainRendererShadow == null || cosmetics.fits == null) return -1;

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < cosmetics.fits.Length; i++)
        {
            CustomizationOption fit = cosmetics.fits[i];
            if (fit != null && fit.fitMesh != null && fit.fitMaterial != null && fit.fitMaterialShoes != null)
            {
                candidates.Add(i);
            }
        }

        // This early return takes no draw from the generator, so every later pick shifts.
        if (candidates.Count == 0) return -1;
        
        // Example: if only fits 0, 2 and 5 are valid, Next(3) returning 1 picks fit 2.
        int chosenIndex = candidates[random.Next(candidates.Count)];
        CustomizationOption chosenFit = cosmetics.fits[chosenIndex];
        refs.mainRenderer.sharedMesh = chosenFit.fitMesh;
        refs.mainRendererShadow.sharedMesh = chosenFit.fitMesh;
        
        System.Collections.Generic.List<Material> materials = new System.Collections.Generic.List<Material>();
        Material[] currentMaterials = refs.mainRenderer.materials;
        // The first existing slot is kept and the fit and shoe materials are added after it. This
        // gives three slots, or two if the renderer had none.
        if (currentMaterials != null && currentMaterials.Length > 0) materials.Add(currentMaterials[0]);
        materials.Add(chosenFit.fitMaterial);
        materials.Add(chosenFit.fitMaterialShoes);
        refs.mainRenderer.SetSharedMaterials(materials);

        // noPants hides both skirt and shorts; otherwise isSkirt decides which one, with its
        // shadow, is shown and gets the pants material.
        if (chosenFit.noPants)
        {
            SetActive(refs.skirt, false);
            SetActive(refs.shorts, false);
            SetActive(refs.skirtShadow, false);
            SetActive(refs.shortsShadow, false);
        }
        else if (chosenFit.isSkirt)
        {
            SetActive(refs.skirt, true);
            SetActive(refs.shorts, false);
            SetActive(refs.skirtShadow, true);
            SetActive(refs.shortsShadow, false);
            if (refs.skirt != null) refs.skirt.sharedMaterial = chosenFit.fitPantsMaterial;
        }
        else
        {
            SetActive(refs.skirt, false);
            SetActive(refs.shorts, true);
            SetActive(refs.skirtShadow, false);
            SetActive(refs.shortsShadow, true);
            if (refs.shorts != null) refs.shorts.sharedMaterial = chosenFit.fitPantsMaterial;
        }

        if (refs.playerHats != null)
        {
            // Only the first two hat renderers get the fit's hat material.
            for (int i = 0; i < refs.playerHats.Length && i < 2; i++)
            {
                if (refs.playerHats[i] != null) refs.playerHats[i].material = chosenFit.fitHatMaterial;
            }
        }

        return chosenIndex;
    }

    private static void ApplyRandomHat(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId, int fitIndex)
    {
        if (cosmetics.hats == null || refs.playerHats == null || refs.playerHats.Length == 0)
        {
            return;
        }

        // A valid fit that sets overrideHat makes the hat step return without taking a draw.
        if (fitIndex >= 0 && cosmetics.fits != null && fitIndex < cosmetics.fits.Length)
        {
            CustomizationOption chosenFit = cosmetics.fits[fitIndex];
            if (chosenFit != null && chosenFit.overrideHat)
            {
                return;
            }
        }

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < cosmetics.hats.Length; i++)
        {
            // An index is a candidate only if it exists and is non-null in both hats and
            // playerHats. This keeps chosenIndex valid for playerHats below.
            if (cosmetics.hats[i] != null && i < refs.playerHats.Length && refs.playerHats[i] != null)
            {
                candidates.Add(i);
            }
        }

        if (candidates.Count == 0)
        {
            return;
        }

        int chosenIndex = candidates[random.Next(candidates.Count)];
        for (int i = 0; i < refs.playerHats.Length; i++)
        {
            if (refs.playerHats[i] != null)
            {
                // The chosen hat is activated and every other hat object is deactivated.
                refs.playerHats[i].gameObject.SetActive(i == chosenIndex);
            }
        }

        // The shadow copies the chosen hat's mesh, world position, rotation and local scale so
        // that it matches the visible hat.
        if (refs.hatShadowMeshFilter != null && refs.playerHats[chosenIndex] != null)
        {
            MeshFilter sourceMeshFilter = refs.playerHats[chosenIndex].GetComponent<MeshFilter>();
            if (sourceMeshFilter != null)
            {
                refs.hatShadowMeshFilter.sharedMesh = sourceMeshFilter.sharedMesh;
                refs.hatShadowMeshFilter.transform.SetPositionAndRotation(sourceMeshFilter.transform.position, sourceMeshFilter.transform.rotation);
                refs.hatShadowMeshFilter.transform.localScale = sourceMeshFilter.transform.localScale;
            }
        }
    }

    private static void ApplyRandomAccessory(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        if (cosmetics.accessories == null || refs.accessoryRenderer == null)
        {
            return;
        }

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < cosmetics.accessories.Length; i++)
        {
            CustomizationOption option = cosmetics.accessories[i];
            if (option == null)
            {
                continue;
            }

            // An accessory is a candidate if it is the third-eye option or carries a texture.
            if (option.isThirdEye || option.texture != null)
            {
                candidates.Add(i);
            }
        }

        if (candidates.Count == 0)
        {
            return;
        }

        int chosenIndex = candidates[random.Next(candidates.Count)];
        CustomizationOption chosen = cosmetics.accessories[chosenIndex];
        if (chosen.isThirdEye)
        {
            // The third eye is shown as its own object, and the textured accessory is turned off.
            refs.accessoryEnabled = false;
            if (refs.thirdEye != null)
            {
                refs.thirdEye.SetActive(true);
            }
        }
        else
        {
            refs.accessoryRenderer.material.SetTexture(CharacterCustomization.MainTex, chosen.texture);
            // In Unity, a lower render queue draws earlier. 3007 places the accessory under the
            // eyes when drawUnderEye is set, and 3009 places it over them.
            refs.accessoryRenderer.material.renderQueue = chosen.drawUnderEye ? 3007 : 3009;
            refs.accessoryEnabled = true;
            if (refs.thirdEye != null)
            {
                refs.thirdEye.SetActive(false);
            }
        }
    }

    private static void ApplyRandomSash(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        if (refs.sashRenderer == null || refs.sashAscentMaterials == null || refs.sashAscentMaterials.Length == 0 || cosmetics.sashes == null)
        {
            return;
        }

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        // The scan is capped at the shorter array, so the chosen index is valid in both. The
        // material applied comes from refs.sashAscentMaterials, not from cosmetics.sashes.
        int scanCount = Math.Min(cosmetics.sashes.Length, refs.sashAscentMaterials.Length);
        for (int i = 0; i < scanCount; i++)
        {
            if (cosmetics.sashes[i] != null && refs.sashAscentMaterials[i] != null)
            {
                candidates.Add(i);
            }
        }

        if (candidates.Count == 0)
        {
            return;
        }

        int chosenIndex = candidates[random.Next(candidates.Count)];
        System.Collections.Generic.List<Material> materials = new System.Collections.Generic.List<Material>();
        Material[] currentMaterials = refs.sashRenderer.materials;
        // The sash renderer keeps its first existing material and gets the chosen material as a
        // second slot.
        if (currentMaterials != null && currentMaterials.Length > 0) materials.Add(currentMaterials[0]);
        materials.Add(refs.sashAscentMaterials[chosenIndex]);
        refs.sashRenderer.SetMaterials(materials);
    }

    private static void ApplyRandomMedal(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        // At least two medals must exist; otherwise no draw is taken.
        if (refs.medalRenderer == null || cosmetics.medals == null || cosmetics.medals.Length <= 1)
        {
            return;
        }

        // Next(2) shows the medal for about half of these zombies.
        int chosenMedalStatus = random.Next(2);
        refs.medalRenderer.gameObject.SetActive(chosenMedalStatus == 1);
    }

    private static void ApplyRandomSkinColor(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        if (refs.PlayerRenderers == null || cosmetics.skins == null || cosmetics.skins.Length == 0)
        {
            return;
        }

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < cosmetics.skins.Length; i++)
        {
            if (cosmetics.skins[i] != null)
            {
                candidates.Add(i);
            }
        }

        if (candidates.Count == 0)
        {
            return;
        }

        int chosenIndex = candidates[random.Next(candidates.Count)];
        // The chosen skin's colour is written to _SkinColor on every material instance of every
        // player renderer.
        Color color = cosmetics.skins[chosenIndex].color;
        foreach (Renderer renderer in refs.PlayerRenderers)
        {
            if (renderer == null)
            {
                continue;
            }

            foreach (Material material in renderer.materials)
            {
                if (material != null)
                {
                    material.SetColor("_SkinColor", color);
                }
            }
        }
    }

    private static void ApplyRandomMouth(CustomizationRefs refs, Customization cosmetics, System.Random random, int viewId)
    {
        if (refs.mouthRenderer == null || cosmetics.mouths == null || cosmetics.mouths.Length == 0)
        {
            return;
        }

        System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < cosmetics.mouths.Length; i++)
        {
            // Only mouths that have a texture can be chosen.
            if (cosmetics.mouths[i] != null && cosmetics.mouths[i].texture != null)
            {
                candidates.Add(i);
            }
        }

        if (candidates.Count == 0)
        {
            return;
        }

        int chosenIndex = candidates[random.Next(candidates.Count)];
        refs.mouthRenderer.material.SetTexture(CharacterCustomization.MainTex, cosmetics.mouths[chosenIndex].texture);
    }

    /// <summary>
    /// Unlike SetRendererEnabled, this toggles the whole GameObject, so its children and components
    /// are switched on or off too.
    /// </summary>
    private static void SetActive(Renderer renderer, bool active)
    {
        if (renderer != null)
        {
            renderer.gameObject.SetActive(active);
        }
    }
}
