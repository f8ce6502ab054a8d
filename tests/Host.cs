using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RandomZombieCosmetics;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the host's part, as the example does: loads the plug-in once, spawns zombies and players,
/// and steps frames.
/// </summary>
public static class Host
{
    public static string LoadLog { get; private set; }

    /// <summary>
    /// The runtime calls a module initializer once when the test assembly is loaded, before any
    /// test runs.
    /// </summary>
    [ModuleInitializer]
    internal static void LoadPlugin()
    {
        Prefabs.LoadScene();
        LoadLog = Capture(() => new GameObject("BepInEx").AddComponent<RandomZombieCosmeticsPlugin>());
    }

    public static string Capture(Action action)
    {
        // The stub's Debug writes to Console, so redirecting it captures the plug-in's log lines.
        // The old writer is put back in finally even when the action throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString();
    }

    public static MushroomZombie Spawn(int viewId, Action<MushroomZombie> prefab = null)
    {
        MushroomZombie zombie = Prefabs.SpawnZombie(viewId);
        // The callback can change the fresh zombie before RPC_SetOutfit picks its look.
        prefab?.Invoke(zombie);
        zombie.RPC_SetOutfit();
        return zombie;
    }

    public static MushroomZombie Reveal(int viewId, Action<MushroomZombie> prefab = null)
    {
        MushroomZombie zombie = Spawn(viewId, prefab);
        zombie.FadeInRenderers();
        return zombie;
    }

    public static CustomizationRefs Refs(MushroomZombie zombie) => zombie.GetComponent<CustomizationRefs>();

    public static Character Bite(MushroomZombie zombie, bool local = true)
    {
        Character player = Prefabs.SpawnPlayer(local);
        zombie.GetComponentsInChildren<MushroomZombieBiteCollider>(true)[0].OnTriggerEnter(player.GetComponent<Collider>());
        return player;
    }

    public static float Status(Character character, CharacterAfflictions.STATUSTYPE status) => character.refs.afflictions.GetStatus(status);

    /// <summary>
    /// The frame count is rounded, so 1.8 seconds gives 18 steps of 0.1 even if the float product
    /// falls just under 18; 61 gives 610.
    /// </summary>
    public static void Run(float seconds)
    {
        for (int frame = 0; frame < (int)Math.Round(seconds * 10f); frame++)
        {
            Engine.Step(0.1f);
        }
    }

    public static Color[] MushroomColors(MushroomZombie zombie)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        // For each renderer of each mushroom visual, inactive ones included, returns _BaseColor
        // then _Color3 from its property block. One block is reused, since GetPropertyBlock
        // replaces its values on every read.
        return zombie.mushroomVisuals.SelectMany(v => v.GetComponentsInChildren<Renderer>(true)).SelectMany(r =>
        {
            r.GetPropertyBlock(block);
            return new[] { block.GetColor("_BaseColor"), block.GetColor("_Color3") };
        }).ToArray();
    }
}
