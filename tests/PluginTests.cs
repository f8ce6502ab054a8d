/*
 * Checks that loading the plugin logged its load message and that Harmony patches under its owner
 * id sit on exactly the expected game methods.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadingThePluginPatchesTheGameAndLogs()
    {
        Assert.Contains("Random Zombie Cosmetics loaded!", Host.LoadLog);
        // Names are sorted, so the comparison ignores the order in which patches were applied.
        string[] patched = Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("com.local.RandomZombieCosmetics"))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        // Compares element by element, so any extra or missing patch fails.
        Assert.Equal(new[]
        {
            "CharacterAfflictions.AddStatus", "CharacterCustomization.OnPlayerDataChange",
            "CharacterInteractible.GetEaten", "CharacterInteractible.IsCannibal", "CharacterInteractible.IsInteractible",
            "MushroomZombie.FadeInRenderers", "MushroomZombie.RPC_SetOutfit", "MushroomZombieBiteCollider.OnTriggerEnter",
        }, patched);
    }
}
