/*
 * Tests what eating a zombie does to the eater, and when zombies can be eaten. Eat patches
 * CharacterInteractible.GetEaten with a Harmony prefix that runs a callback during the meal, then
 * removes the patch. The callback is kept in the static field during, because the prefix must be a
 * static method. Each test spawns its players and zombies through Prefabs and Host.
 */
using System;
using HarmonyLib;
using RandomZombieCosmetics;
using Xunit;
using static CharacterAfflictions.STATUSTYPE;

public class EatingTests
{
    /// <summary>
    /// Holds the callback for the meal in progress; Eat sets it just before calling GetEaten.
    /// </summary>
    private static Action during;

    private static void DuringGetEaten() => during?.Invoke();

    private static void Eat(MushroomZombie zombie, Character eater, Action whileEating)
    {
        Harmony harmony = new Harmony("tests.eating");
        harmony.Patch(AccessTools.Method(typeof(CharacterInteractible), "GetEaten"),
            prefix: new HarmonyMethod(typeof(EatingTests), nameof(DuringGetEaten)) { priority = Priority.Low });
        during = whileEating;
        try
        {
            zombie.GetComponent<CharacterInteractible>().GetEaten(eater);
        }
        finally
        {
            // Unpatching by this ID removes only the test's prefix and leaves other patches on
            // GetEaten in place, even when GetEaten throws.
            harmony.UnpatchAll("tests.eating");
        }
    }

    [Fact]
    public void EatingAChickenZombiePoisonsWithoutTheCurse()
    {
        Character eater = Prefabs.SpawnPlayer(local: true);
        Host.Spawn(1009).GetComponent<CharacterInteractible>().GetEaten(eater);
        // A local eater of the chicken gets 0.45 poison and 0.2 spores, and no curse.
        Assert.Equal(0.45f, Host.Status(eater, Poison), 3);
        Assert.Equal(0.2f, Host.Status(eater, Spores), 3);
        Assert.Equal(0f, Host.Status(eater, Curse));
    }

    [Fact]
    public void ChickenZombiesAreCannibalTargetsAndInteractibleOnlyWhenCannibalizable()
    {
        Character player = Prefabs.SpawnPlayer(local: true);
        CharacterInteractible chicken = Host.Spawn(1009).GetComponent<CharacterInteractible>();
        Assert.True(chicken.IsCannibal());
        Assert.True(chicken.IsInteractible(player));
        // Once isCannibalizable is off, the chicken is still a cannibal target but may no longer
        // be interacted with.
        chicken.character.refs.customization.isCannibalizable = false;
        Assert.False(chicken.IsInteractible(player));

        CharacterInteractible plain = Host.Spawn(1001).GetComponent<CharacterInteractible>();
        Assert.False(plain.IsCannibal());
        Assert.False(plain.IsInteractible(player));
    }

    [Fact]
    public void TheCurseStaysForOtherMealsEatersAndMoments()
    {
        Character eater = Prefabs.SpawnPlayer(local: true);
        Host.Spawn(1001).GetComponent<CharacterInteractible>().GetEaten(eater);
        Assert.Equal(0.1f, Host.Status(eater, Curse), 3);
        Assert.Equal(0f, Host.Status(eater, Poison));

        Character remote = Prefabs.SpawnPlayer(local: false);
        Host.Spawn(1009).GetComponent<CharacterInteractible>().GetEaten(remote);
        Assert.Equal(0.1f, Host.Status(remote, Curse), 3);
        Assert.Equal(0f, Host.Status(remote, Poison));

        Character local = Prefabs.SpawnPlayer(local: true);
        Character bystander = Prefabs.SpawnPlayer(local: true);
        // Curse added to a bystander during the meal must stick. Curse added to the eater after
        // the meal must stick as well, so only the eater and only that moment are spared.
        Eat(Host.Spawn(1009), local, () => bystander.refs.afflictions.AddStatus(Curse, 0.3f, false, true, true, false, false));
        Assert.Equal(0.3f, Host.Status(bystander, Curse), 3);
        local.refs.afflictions.AddStatus(Curse, 0.3f, false, true, true, false, false);
        Assert.Equal(0.3f, Host.Status(local, Curse), 3);
    }

    [Fact]
    public void TheEaterLeavesTheSetWhenGetEatenThrows()
    {
        Character eater = Prefabs.SpawnPlayer(local: true);
        bool wasEating = false;
        Assert.Throws<InvalidOperationException>(() => Eat(Host.Spawn(1009), eater, () =>
        {
            // Records whether the eater is in the eating set during the meal, then throws, so that
            // 816 can check the eater is removed even on failure.
            wasEating = ChickenZombieEatingState.Eating.Contains(eater.refs.afflictions);
            throw new InvalidOperationException();
        }));
        Assert.True(wasEating);
        Assert.DoesNotContain(eater.refs.afflictions, ChickenZombieEatingState.Eating);
    }
}
