/*
 * Plays the host's part: loads the plug-in as the mod loader does, then for each ViewID on the
 * command line spawns an NPC zombie, sets its outfit, reveals it, lets it bite a local player,
 * steps the frames until the timed effects are over, and lets the player eat it when it is a
 * chicken.
 */
using System;
using System.Linq;
using RandomZombieCosmetics;
using UnityEngine;

// Look reads Customization.Instance and the bite line reads GUIManager.instance, so the scene's
// singletons are filled before the plug-in is added and before any zombie is spawned.
Prefabs.LoadScene();
new GameObject("BepInEx").AddComponent<RandomZombieCosmeticsPlugin>();

foreach (string arg in args)
{
    // Each argument is taken as a ViewID; int.Parse throws on text that is not an integer, which
    // ends the run at that argument.
    MushroomZombie zombie = Prefabs.SpawnZombie(int.Parse(arg));
    // Both methods have empty bodies in the game stub, so whatever Look reports beyond the
    // prefab's defaults comes from the plug-in's patches on them.
    zombie.RPC_SetOutfit();
    zombie.FadeInRenderers();
    Console.WriteLine($"ViewID {arg}: {Look(zombie)}");
    // The as-cast gives null when the sash's first material has no such texture or it is not a
    // Texture2D, which prints none; otherwise each x in row 0 whose red channel is above 0.5 is
    // listed.
    Texture2D badges = zombie.GetComponent<CustomizationRefs>().sashRenderer.materials[0].GetTexture("BadgeUnlockTexture") as Texture2D;
    string lit = badges == null ? "none" : string.Join(" ", Enumerable.Range(0, badges.width).Where(x => badges.GetPixel(x, 0).r > 0.5f));
    Console.WriteLine("  badge columns lit: " + lit);

    Character player = Prefabs.SpawnPlayer(local: true);
    // The trigger is called directly instead of through physics. The true argument also finds an
    // inactive bite collider. The collider's last-bite time starts at negative infinity and the
    // player is local, so this first call passes the game's 5 s check.
    zombie.GetComponentsInChildren<MushroomZombieBiteCollider>(true)[0].OnTriggerEnter(player.GetComponent<Collider>());
    Console.WriteLine($"  bite: fell {player.falls.Count} time(s), numb {GUIManager.instance.numb}");
    // 1300 steps of 0.1 s cover 130 s, well past the 2 s spore delay plus 20 s of spores that the
    // prefab gives the zombie.
    for (int frame = 0; frame < 1300; frame++)
    {
        Engine.Step(0.1f);
    }

    Console.WriteLine($"  after the bite: {Statuses(player)}; numb {GUIManager.instance.numb}");
    CharacterInteractible food = zombie.GetComponent<CharacterInteractible>();
    // In the stub, IsCannibal and IsInteractible both return false. The zombie is eaten only when
    // it carries the chicken marker and patches on both methods return true.
    if (zombie.GetComponent<ChickenZombieMarker>() != null && food.IsCannibal() && food.IsInteractible(player))
    {
        food.GetEaten(player);
        Console.WriteLine("  after eating: " + Statuses(player));
    }

    UnityEngine.Object.Destroy(zombie.gameObject);
    UnityEngine.Object.Destroy(player.gameObject);
}

// Markers are checked in turn and the first one found wins, with no outfit details printed.
// Otherwise the fit is found by matching the body mesh reference. First throws if the skin color
// on the first player renderer equals no option's color exactly.
static string Look(MushroomZombie zombie)
{
    if (zombie.GetComponent<SkeletonZombieMarker>() != null) return "skeleton";
    if (zombie.GetComponent<ChubbyZombieMarker>() != null) return "chubby";
    if (zombie.GetComponent<ChickenZombieMarker>() != null) return "chicken";

    Customization options = Customization.Instance;
    CustomizationRefs refs = zombie.GetComponent<CustomizationRefs>();
    CustomizationOption fit = options.fits.FirstOrDefault(f => f.fitMesh == refs.mainRenderer.sharedMesh);
    if (fit == null) return "no look";

    // A hat name is printed only when exactly one hat object is active, and it relies on hat
    // option i belonging to playerHats[i].
    int[] hats = Enumerable.Range(0, refs.playerHats.Length).Where(i => refs.playerHats[i].gameObject.activeSelf).ToArray();
    string hat = hats.Length == 1 ? options.hats[hats[0]].name : "the fit's own";
    string accessory = refs.thirdEye.activeSelf ? "Third Eye" : refs.accessoryRenderer.material.GetTexture(CharacterCustomization.MainTex)?.name;
    Color skinColor = refs.PlayerRenderers[0].materials[0].GetColor("_SkinColor");
    string skin = options.skins.First(s => s.color.Equals(skinColor)).name;
    string mouth = refs.mouthRenderer.material.GetTexture(CharacterCustomization.MainTex)?.name;
    string medal = refs.medalRenderer.gameObject.activeSelf ? "shown" : "hidden";
    // Slot 1 of the sash is where the sash picker puts its chosen material, after the kept slot 0.
    string look = $"outfit: fit {fit.name}, hat {hat}, accessory {accessory}, sash {refs.sashRenderer.sharedMaterials[1].name}, medal {medal}, skin {skin}, mouth {mouth}";
    MaterialPropertyBlock block = new MaterialPropertyBlock();
    foreach (GameObject visual in zombie.mushroomVisuals)
    {
        visual.GetComponentsInChildren<Renderer>(true)[0].GetPropertyBlock(block);
        look += $"\n  {visual.name}: shell {block.GetColor("_BaseColor")}, spots {block.GetColor("_Color3")}";
    }

    return look;
}

static string Statuses(Character character)
{
    var statuses = Enum.GetValues<CharacterAfflictions.STATUSTYPE>()
        .Select(s => (s, value: character.refs.afflictions.GetStatus(s)))
        .Where(s => s.value > 0f)
        .Select(s => $"{s.s} {s.value:F3}");
    // DefaultIfEmpty yields none when no status is above zero; values print with three decimals,
    // e.g. Curse 0.100 after one eating.
    return string.Join(", ", statuses.DefaultIfEmpty("none"));
}
