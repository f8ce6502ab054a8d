/*
 * Gives marked zombies their own bite effects, makes chicken zombies edible, and loads every
 * Harmony patch in the assembly. The bite prefix reads the zombie behind a bite collider and
 * checks its marker components. It then either falls through to the game's bite or replaces it
 * with its own status mix, a stun and the zombie's bite callback. Gradual statuses run as
 * per-frame coroutines on the victim. While a chicken zombie is being eaten, the eater's
 * afflictions sit in a shared set between the GetEaten prefix and finalizer, and the AddStatus
 * prefix drops any Curse aimed at an afflictions object in that set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Forces IsCannibal to true for any character carrying ChickenZombieMarker; other characters keep
/// the original result.
/// </summary>
[HarmonyPatch(typeof(CharacterInteractible), "IsCannibal")]
public static class ChickenZombieCannibalPatch
{
    [HarmonyPostfix]
    private static void Postfix(CharacterInteractible __instance, ref bool __result)
    {
        if (__instance == null || __instance.character == null) return;
        if (__instance.character.GetComponent<ChickenZombieMarker>() != null)
        {
            __result = true;
        }
    }
}

[HarmonyPatch(typeof(CharacterInteractible), "IsInteractible")]
public static class ChickenZombieInteractPatch
{
    [HarmonyPostfix]
    private static void Postfix(CharacterInteractible __instance, ref bool __result)
    {
        // The result is forced to true only when the chicken zombie's customization is
        // cannibalizable. Otherwise the original result is kept, whether true or false.
        if (__instance == null || __instance.character == null) return;
        if (__instance.character.GetComponent<ChickenZombieMarker>() != null)
        {
            if (__instance.character.refs != null &&
                __instance.character.refs.customization != null &&
                __instance.character.refs.customization.isCannibalizable)
            {
                __result = true;
            }
        }

    }
}

/// <summary>
/// Empty components used only as tags that patches test for with GetComponent; the skeleton one is
/// added when that look is applied.
/// </summary>
public class ChickenZombieMarker : MonoBehaviour { }
public class SkeletonZombieMarker : MonoBehaviour { }
public class ChubbyZombieMarker : MonoBehaviour { }

namespace RandomZombieCosmetics
{
    [HarmonyPatch(typeof(MushroomZombieBiteCollider), "OnTriggerEnter")]
    public static class ZombieBitePatch
    {
        /// <summary>
        /// Chicken-bite hunger is 0.45 spread over 60 seconds. HungerDuration also serves as the
        /// fallback length for the skeleton injury ramp.
        /// </summary>
        private const float HungerTotal = 0.45f;
        private const float HungerDuration = 60f;

        /// <summary>
        /// Shared by all bites: it holds the single running timer that ends the numb effect, so a
        /// new chubby bite can restart it.
        /// </summary>
        private static Coroutine mushroomStaminaCoroutine;

        /// <summary>
        /// Private fields and the Fall method are reached by reflection. If either field lookup
        /// fails, the prefix lets the original bite run.
        /// </summary>
        private static readonly System.Reflection.FieldInfo ParentZombieField =
            AccessTools.Field(typeof(MushroomZombieBiteCollider), "parentZombie");

        private static readonly System.Reflection.FieldInfo LastBiteField =
            AccessTools.Field(typeof(MushroomZombieBiteCollider), "lastBitLocalCharacter");

        private static readonly System.Reflection.MethodInfo CharacterFallMethod =
            AccessTools.Method(
                typeof(Character),
                "Fall",
                new Type[] { typeof(float), typeof(float) },
                null);

        /// <summary>
        /// Returning true lets the game's OnTriggerEnter run and returning false skips it. Unmarked
        /// zombies always fall through, while marked zombies never reach the original, even when
        /// their bite is rejected.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix(
            MushroomZombieBiteCollider __instance,
            Collider other)
        {
            if (__instance == null ||
                other == null)
                return true;

            if (ParentZombieField == null ||
                LastBiteField == null)
                return true;

            MushroomZombie zombie =
                ParentZombieField.GetValue(__instance)
                    as MushroomZombie;

            if (zombie == null)
                return true;

            Character zombieCharacter =
                zombie.GetComponent<Character>();

            if (zombieCharacter == null)
                return true;

            bool isChicken =
                zombieCharacter.GetComponent<ChickenZombieMarker>() != null;

            bool isSkeleton =
                zombieCharacter.GetComponent<SkeletonZombieMarker>() != null;

            bool isChubby =
                zombieCharacter.GetComponent<ChubbyZombieMarker>() != null;

            // No special zombie cosmetics: original behaviour.
            if (!isChicken &&
                !isSkeleton &&
                !isChubby)
                return true;

            // This reads the original's lastBitLocalCharacter timestamp, so the 5-second cooldown
            // is checked before the collider is resolved. A bite at 12.0 after one at 8.5 is
            // dropped because 3.5 < 5.
            float lastBite =
                (float)LastBiteField.GetValue(__instance);

            if (Time.time - lastBite < 5f)
                return false;

            if (!CharacterRagdoll.TryGetCharacterFromCollider(
                    other,
                    out Character victim))
            {
                return false;
            }

            // Each client handles only bites on its own character. Bites on remote characters are
            // dropped here without touching the cooldown.
            if (!victim.IsLocal)
                return false;

            // The cooldown is stamped before the affliction check, so a local victim with no
            // afflictions still starts a new 5-second window.
            LastBiteField.SetValue(
                __instance,
                Time.time);

            if (victim.refs == null ||
                victim.refs.afflictions == null)
                return false;

            // ----------------------------------------------------
            // Chicken zombie:
            // original chicken-style damage.
            // ----------------------------------------------------
            if (isChicken)
            {
                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Spores,
                    0.05f,
                    false,
                    true,
                    true,
                    false,
                    false);

                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Poison,
                    0.2f,
                    false,
                    true,
                    true,
                    false,
                    false);

                // The coroutine runs on the victim, so it stops if the victim's object is
                // destroyed or deactivated.
                victim.StartCoroutine(
                    ApplyHunger(victim));
            }

            // ----------------------------------------------------
            // Skeleton zombie:
            // Curse + Spores, then delayed Injury,
            // gradually ramped to 0.35.
            // ----------------------------------------------------
            else if (isSkeleton)
            {
                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Curse,
                    0.05f,
                    false,
                    true,
                    true,
                    false,
                    false);

                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Spores,
                    0.1f,
                    false,
                    true,
                    true,
                    false,
                    false);

                // Injury starts after the zombie's spore delay and is
                // spread over its spore time, or 60 seconds if none.
                victim.StartCoroutine(
                    ApplySkeletonInjury(
                        victim,
                        zombie.biteDelayBeforeSpores,
                        zombie.totalBiteSporesTime));
            }

            // ----------------------------------------------------
            // Chubby zombie:
            //   immediately: 0.05 Hunger + 0.1 Poison + 0.1 Injury
            //   over 60 s:   +0.55 Spores
            // ----------------------------------------------------
            else if (isChubby)
            {
                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Hunger,
                    0.05f,
                    false,
                    true,
                    true,
                    false,
                    false);

                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Poison,
                    0.1f,
                    false,
                    true,
                    true,
                    false,
                    false);

                victim.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Injury,
                    0.1f,
                    false,
                    true,
                    true,
                    false,
                    false);

                victim.StartCoroutine(
                    ApplyChubbySpores(victim));

                // Also starts the numb effect on GUIManager, which is not tied to the victim.
                StartMushroomStamina();
            }

            // ----------------------------------------------------
            // Common actions
            // ----------------------------------------------------
            CharacterFallMethod?.Invoke(
                victim,
                new object[]
                {
                    zombie.biteStunTime,
                    0f
                });

            // All three looks end the same way. The victim falls for biteStunTime through the
            // reflected Fall, which is skipped if that overload was not found, and then the
            // zombie's own OnBitCharacter runs.
            zombie.OnBitCharacter(victim);

            // The game's bite never runs for a marked zombie, so its own effects are not stacked
            // on top of these.
            return false;
        }

        /// <summary>
        /// Adds 0.55 Spores at 0.55/60 ≈ 0.00917 per second, one slice per frame. Min trims the
        /// last slice so the sum lands exactly on the total; at 60 fps a slice is about 0.000153.
        /// </summary>
        private static IEnumerator ApplyChubbySpores(
            Character character)
        {
            float applied = 0f;

            const float total = 0.55f;
            const float rate = total / 60f;

            while (applied < total)
            {
                if (character == null ||
                    character.refs == null ||
                    character.refs.afflictions == null)
                    yield break;

                float amount = Mathf.Min(
                    rate * Time.deltaTime,
                    total - applied);

                character.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Spores,
                    amount,
                    false,
                    true,
                    true,
                    false,
                    false);

                applied += amount;

                yield return null;
            }
        }

        /// <summary>
        /// Each chubby bite restarts the 120-second timer, so numbness ends 120 s after the latest
        /// bite: bites at t=0 and t=100 end it at t=220. The old coroutine is stopped first,
        /// otherwise its earlier StopNumb would cut the new period short.
        /// </summary>
        private static void StartMushroomStamina()
        {
            if (GUIManager.instance == null)
                return;

            GUIManager.instance.StartNumb();

            if (mushroomStaminaCoroutine != null)
            {
                GUIManager.instance.StopCoroutine(
                    mushroomStaminaCoroutine);

                mushroomStaminaCoroutine = null;
            }

            mushroomStaminaCoroutine =
                GUIManager.instance.StartCoroutine(
                    StopMushroomStaminaAfterDelay());
        }

        private static IEnumerator StopMushroomStaminaAfterDelay()
        {
            yield return new WaitForSeconds(120f);

            if (GUIManager.instance != null)
                GUIManager.instance.StopNumb();

            mushroomStaminaCoroutine = null;
        }

        /// <summary>
        /// Same per-frame pattern as ApplyChubbySpores, at HungerTotal/HungerDuration = 0.0075
        /// Hunger per second. No progress is made while Time.deltaTime is zero, and the loop ends
        /// early if the victim or its afflictions are gone.
        /// </summary>
        private static IEnumerator ApplyHunger(
            Character character)
        {
            float applied = 0f;

            float rate = HungerTotal / HungerDuration;

            while (applied < HungerTotal)
            {
                if (character == null ||
                    character.refs == null ||
                    character.refs.afflictions == null)
                    yield break;

                float amount = Mathf.Min(
                    rate * Time.deltaTime,
                    HungerTotal - applied);

                character.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Hunger,
                    amount,
                    false,
                    true,
                    true,
                    false,
                    false);

                applied += amount;

                yield return null;
            }
        }

        /// <summary>
        /// Waits out the zombie's spore delay, then ramps Injury to 0.35 over the spore time; a
        /// non-positive time falls back to 60 s. Example: a delay of 2 and a duration of 10 give
        /// 0.035 per second, finishing about 12 s after the bite.
        /// </summary>
        private static IEnumerator ApplySkeletonInjury(
            Character character,
            float delay,
            float duration)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            if (duration <= 0f)
                duration = HungerDuration;

            const float targetInjury = 0.35f;

            float applied = 0f;

            float rate = targetInjury / duration;

            while (applied < targetInjury)
            {
                if (character == null ||
                    character.refs == null ||
                    character.refs.afflictions == null)
                    yield break;

                float amount = Mathf.Min(
                    rate * Time.deltaTime,
                    targetInjury - applied);

                character.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Injury,
                    amount,
                    false,
                    true,
                    true,
                    false,
                    false);

                applied += amount;

                yield return null;
            }
        }
    }

    [HarmonyPatch(typeof(CharacterInteractible), "GetEaten")]
    public static class ChickenZombieEatingPatch
    {
        // While a ChickenZombieMarker character is being eaten, the
        // eater's afflictions are kept in a set, so the Curse block
        // applies to that eater only.

        [HarmonyPrefix]
        private static void Prefix(
            CharacterInteractible __instance,
            Character eater,
            ref CharacterAfflictions __state)
        {
            // __state carries the eater's afflictions from the prefix to the postfix and
            // finalizer. Null means this call was not a local eater of a chicken zombie, and both
            // later steps then do nothing.
            __state = null;

            if (__instance == null ||
                __instance.character == null ||
                eater == null ||
                !eater.IsLocal ||
                eater.refs == null ||
                eater.refs.afflictions == null)
                return;

            if (__instance.character.GetComponent<ChickenZombieMarker>() == null)
                return;

            __state = eater.refs.afflictions;

            ChickenZombieEatingState.Eating.Add(__state);
        }

        // Adds Poison and Spores to the eater after eating.
        // Cleanup lives in the finalizer so it always runs.
        [HarmonyPostfix]
        private static void Postfix(CharacterAfflictions __state)
        {
            if (__state == null)
                return;

            // These two statuses are added while the eater is still in the set, because the
            // finalizer runs after the postfix.
            __state.AddStatus(
                CharacterAfflictions.STATUSTYPE.Poison,
                0.45f,
                false,
                true,
                true,
                false,
                false);

            __state.AddStatus(
                CharacterAfflictions.STATUSTYPE.Spores,
                0.2f,
                false,
                true,
                true,
                false,
                false);
        }

        /// <summary>
        /// Harmony runs the finalizer even when GetEaten throws and the postfix is skipped, so the
        /// eater always leaves the set. Returning __exception rethrows the exception unchanged.
        /// </summary>
        [HarmonyFinalizer]
        private static Exception Finalizer(
            CharacterAfflictions __state,
            Exception __exception)
        {
            if (__state != null)
                ChickenZombieEatingState.Eating.Remove(__state);

            return __exception;
        }
    }

    // Blocks Curse only on the eater's afflictions while
    // GetEaten is running for a chicken zombie.
    [HarmonyPatch(typeof(CharacterAfflictions), "AddStatus")]
    public static class ChickenZombieCursePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(
            CharacterAfflictions __instance,
            CharacterAfflictions.STATUSTYPE statusType)
        {
            if (statusType != CharacterAfflictions.STATUSTYPE.Curse)
                return true;

            // Returning false skips the game's AddStatus entirely, so the Curse is dropped
            // outright rather than reduced.
            if (ChickenZombieEatingState.Eating.Contains(__instance))
                return false;

            return true;
        }
    }

    public static class ChickenZombieEatingState
    {
        /// <summary>
        /// Filled and emptied only by the GetEaten prefix and finalizer, so membership lasts for
        /// one GetEaten call.
        /// </summary>
        public static readonly HashSet<CharacterAfflictions> Eating =
            new HashSet<CharacterAfflictions>();
    }

    [BepInPlugin(
        "com.local.RandomZombieCosmetics",
        "Random Zombie Cosmetics",
        "1.5.0"
    )]
    public class RandomZombieCosmeticsPlugin : BaseUnityPlugin
    {
        void Awake()
        {
            Harmony harmony =
                new Harmony(
                    "com.local.RandomZombieCosmetics");

            // PatchAll applies every class in this assembly that carries a HarmonyPatch attribute,
            // including the look, badge and bite patches.
            harmony.PatchAll();

            Logger.LogInfo(
                "Random Zombie Cosmetics loaded!");
        }
    }
}
