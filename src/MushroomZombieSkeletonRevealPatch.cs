/*
 * Picks one fixed look for each infected non-player zombie when its renderers fade in. The Photon
 * ViewID seeds the roll, so every client that sees the same view arrives at the same look without
 * extra network traffic. A roll of 0-19 gives a skeleton and tags the character with
 * SkeletonZombieMarker. A roll of 20-29 goes to ApplyChubby, 30-34 goes to ApplyChicken plus
 * mushroom recolouring and hiding human parts, and 35-99 leaves the zombie as it is. Bite and
 * eating patches later read the marker components to choose their effects.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using static RandomZombieCosmetics.MushroomZombieCosmeticsPatch;

[HarmonyPatch(typeof(MushroomZombie), "FadeInRenderers")]
public static class MushroomZombieSkeletonRevealPatch
{
    [HarmonyPostfix]
    public static void Postfix(MushroomZombie __instance)
    {
        try
        {
            if (__instance == null || !__instance.isNPCZombie)
                return;

            // Mushroom men keep their own look.
            if (__instance.isMushroomMan)
                return;

            // A view without a positive ID gives no stable seed, so no look is chosen.
            if (__instance.photonView == null || __instance.photonView.ViewID <= 0)
                return;

            int viewId = __instance.photonView.ViewID;

            // XOR with a fixed constant gives this roll a different number sequence from the raw
            // ViewID seeds used for mushroom colours and badges.
            System.Random random = new System.Random(viewId ^ 1597463007);

            // The value is in 0..99 and the branches below test it in rising order. Example: a
            // roll of 27 fails the first test (not below 20) and passes the second (below 30), so
            // the chubby branch runs.
            int roll = random.Next(100);

            Character character = __instance.GetComponent<Character>();

            if (character == null ||
                character.refs == null ||
                character.refs.customization == null ||
                character.refs.customization.refs == null)
                return;

            CustomizationRefs cust = character.refs.customization.refs;

            // ---------------------------------------------------
            // SKELETON / 20%
            // ---------------------------------------------------
            if (roll < SkeletonChance)
            {
                // All three skeleton references must exist. If any is missing, neither the look
                // nor the marker is set, and this zombie's bites stay as the game makes them.
                if (cust.skeletonRenderer != null &&
                    cust.skeletonThirdPerson != null &&
                    cust.skeletonThirdPersonMat != null)
                {
                    cust.SetSkeleton(true, false);

                    if (character.GetComponent<SkeletonZombieMarker>() == null)
                        character.gameObject.AddComponent<SkeletonZombieMarker>();
                }
            }

            // ---------------------------------------------------
            // CHUBBY / 10%
            // ---------------------------------------------------
            else if (roll < SkeletonChance + ChubbyChance)
            {
                RandomZombieCosmetics.MushroomZombieCosmeticsPatch.ApplyChubby(
                    character,
                    __instance,
                    cust,
                    viewId);
            }

            // ---------------------------------------------------
            // CHICKEN / 5%
            // ---------------------------------------------------
            else if (roll < SkeletonChance + ChubbyChance + ChickenChance)
            {
                RandomZombieCosmetics.MushroomZombieCosmeticsPatch.ApplyChicken(
                    character,
                    viewId);

                // The colorizer gets the raw ViewID as its seed, so its colour picks repeat on
                // every client.
                MushroomZombieColorizer.Apply(
                    __instance,
                    viewId);

                RandomZombieCosmetics.MushroomZombieCosmeticsPatch.HideChickenHumanParts(cust);
            }
        }
        catch (Exception e)
        {
            // Logging instead of rethrowing keeps a failure here from escaping the patched
            // FadeInRenderers call.
            Debug.LogError("[RandomZombieCosmetics] Error restoring zombie variant: " + e);
        }
    }
}
