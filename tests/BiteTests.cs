/*
 * Tests what happens when zombies of several view IDs bite a player. Host.Bite spawns a player and
 * sends its collider to the zombie's first bite collider. Host.Run steps 0.1-second frames so that
 * effects spread over time can be checked at set moments. By the test names, 1009 is the chicken,
 * 1017 the skeleton and 1011 the chubby zombie, while 1001 carries no special look.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;
using static CharacterAfflictions.STATUSTYPE;

public class BiteTests
{
    /// <summary>
    /// Reads the private field "lastBitLocalCharacter" through Harmony's Traverse from the first
    /// bite collider, counting inactive ones.
    /// </summary>
    private static float LastBite(MushroomZombie zombie) =>
        Traverse.Create(zombie.GetComponentsInChildren<MushroomZombieBiteCollider>(true)[0]).Field<float>("lastBitLocalCharacter").Value;

    [Fact]
    public void ChickenBitePoisonsAtOnceThenStarvesOverAMinute()
    {
        MushroomZombie zombie = Host.Spawn(1009);
        Character victim = Host.Bite(zombie);
        // The last argument is the number of decimal places compared, so 0.0502 would pass against
        // 0.05.
        Assert.Equal(0.05f, Host.Status(victim, Spores), 3);
        Assert.Equal(0.2f, Host.Status(victim, Poison), 3);
        Assert.True(Host.Status(victim, Hunger) < 0.01f);
        Assert.Equal(new[] { 1.5f }, victim.falls);
        Assert.Equal(new[] { victim }, zombie.bitCharacters);

        // 61 seconds, or 610 frames, after the bite, hunger must have reached 0.45.
        Host.Run(61f);
        Assert.Equal(0.45f, Host.Status(victim, Hunger), 3);
    }

    [Fact]
    public void SkeletonInjuryWaitsOutTheDelayThenRampsOverTheSporeTime()
    {
        Character victim = Host.Bite(Host.Spawn(1017));
        Assert.Equal(0.05f, Host.Status(victim, Curse), 3);
        Assert.Equal(0.1f, Host.Status(victim, Spores), 3);
        // At 1.8 s injury is still 0. At 12 s it lies between 0.17 and 0.18, and at 22 s it is at
        // 0.35, the full amount.
        Host.Run(1.8f);
        Assert.Equal(0f, Host.Status(victim, Injury));
        Host.Run(10.2f);
        Assert.InRange(Host.Status(victim, Injury), 0.17f, 0.18f);
        Host.Run(10f);
        Assert.Equal(0.35f, Host.Status(victim, Injury), 3);

        // With totalBiteSporesTime set to 0, the ramp must fall back to a longer span. Injury is
        // 0.17 to 0.18 at 32 s and 0.35 at 63 s.
        Character fallback = Host.Bite(Host.Spawn(1017, z => z.totalBiteSporesTime = 0f));
        Host.Run(32f);
        Assert.InRange(Host.Status(fallback, Injury), 0.17f, 0.18f);
        Host.Run(31f);
        Assert.Equal(0.35f, Host.Status(fallback, Injury), 3);
    }

    [Fact]
    public void ChubbyBiteTotalsAndNumbnessUntil120SecondsAfterTheLatestBite()
    {
        MushroomZombie zombie = Host.Spawn(1011);
        Character victim = Host.Bite(zombie);
        Assert.Equal(0.05f, Host.Status(victim, Hunger), 3);
        Assert.Equal(0.1f, Host.Status(victim, Poison), 3);
        Assert.Equal(0.1f, Host.Status(victim, Injury), 3);
        Assert.True(GUIManager.instance.numb);
        Host.Run(61f);
        Assert.Equal(0.55f, Host.Status(victim, Spores), 3);

        // The second bite lands at 100 s. Numbness must still hold at 219 s and be gone at 221 s,
        // so it lasts 120 s from the latest bite, not the first.
        Host.Run(39f);
        Host.Bite(zombie);
        Host.Run(119f);
        Assert.True(GUIManager.instance.numb);
        Host.Run(2f);
        Assert.False(GUIManager.instance.numb);
    }

    [Fact]
    public void UnmarkedZombieBitesAsTheGameDoes()
    {
        MushroomZombie zombie = Host.Spawn(1001);
        Character victim = Host.Bite(zombie);
        Assert.Equal(new[] { victim }, zombie.bitCharacters);
        // For a zombie with no special look, the bite must record the current time as the game's
        // own code does.
        Assert.Equal(Time.time, LastBite(zombie));
        Assert.Empty(victim.falls);
        Assert.Equal(0f, Host.Status(victim, Spores) + Host.Status(victim, Poison) + Host.Status(victim, Curse));
    }

    [Fact]
    public void MarkedZombieIgnoresBitesInCooldownRemoteVictimsAndStrayColliders()
    {
        MushroomZombie zombie = Host.Spawn(1009);
        Host.Bite(zombie);
        // 4 seconds after the first bite must still fall inside the cooldown, so the second bite
        // adds no poison and no fall.
        Host.Run(4f);
        Character early = Host.Bite(zombie);
        Assert.Equal(0f, Host.Status(early, Poison));
        Assert.Empty(early.falls);

        MushroomZombie fresh = Host.Spawn(1009);
        Character remote = Host.Bite(fresh, local: false);
        // The rock has a Collider but no Character, so this bite must be ignored like the one on
        // the remote player.
        fresh.GetComponentsInChildren<MushroomZombieBiteCollider>(true)[0].OnTriggerEnter(new GameObject("Rock").AddComponent<Collider>());
        Assert.Equal(0f, Host.Status(remote, Poison));
        Assert.Empty(fresh.bitCharacters);
        // Neither the remote victim nor the rock may touch the recorded bite time, which stays at
        // negative infinity.
        Assert.Equal(float.NegativeInfinity, LastBite(fresh));
        Assert.Equal(0.2f, Host.Status(Host.Bite(fresh), Poison), 3);
    }
}
