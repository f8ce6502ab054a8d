/*
 * Tests the look chosen for a zombie from its view ID. 1017 gets the skeleton, 1011 the chubby
 * mushroom man, 1009 the chicken, and 1001 a player outfit with mushroom colours. Other tests
 * cover the cases that are left alone and missing assets, and check that outfit picks are valid.
 * Two spawns with one view ID stand for two clients, which must agree on every pick and colour.
 * Reveal must also restore a look without an outfit call first.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LookTests
{
    [Fact]
    public void FourViewIdsGetTheirFourLooks()
    {
        MushroomZombie skeleton = Host.Spawn(1017);
        Assert.NotNull(skeleton.GetComponent<SkeletonZombieMarker>());
        Assert.True(Host.Refs(skeleton).skeletonActive);
        // The skeleton look must hide every mushroom visual.
        Assert.All(skeleton.mushroomVisuals, v => Assert.False(v.activeSelf));

        MushroomZombie chubby = Host.Spawn(1011);
        CustomizationRefs refs = Host.Refs(chubby);
        Assert.NotNull(chubby.GetComponent<ChubbyZombieMarker>());
        Assert.True(refs.mushroomManActive);
        Assert.Equal("MushroomMan", chubby.GetComponent<Animator>().runtimeAnimatorController.name);
        Assert.All(refs.skeletonRenderer.materials, m => Assert.Equal(1f, m.GetFloat("_Opacity")));
        Assert.All(chubby.mushroomVisuals, v => Assert.False(v.activeSelf));

        MushroomZombie chicken = Host.Spawn(1009);
        Assert.NotNull(chicken.GetComponent<ChickenZombieMarker>());
        Assert.True(chicken.GetComponent<CharacterCustomization>().isChicken);

        MushroomZombie outfit = Host.Spawn(1001);
        // The main body mesh must be one of the fit meshes offered by Customization.
        Assert.Contains(Customization.Instance.fits, f => f.fitMesh == Host.Refs(outfit).mainRenderer.sharedMesh);
        // None of the colours may be the default all-zero Color, so every mushroom renderer was
        // given colours.
        Assert.All(Host.MushroomColors(outfit), c => Assert.NotEqual(default, c));
        Assert.Null(outfit.GetComponent<SkeletonZombieMarker>());
    }

    [Fact]
    public void PlayersZombieMushroomManAndViewIdZeroAreLeftAsTheyAre()
    {
        // Three cases that must stay untouched: a zombie with isNPCZombie false, one already set
        // as a mushroom man, and view ID 0.
        MushroomZombie[] zombies =
        {
            Host.Reveal(1017, z => z.isNPCZombie = false),
            Host.Reveal(1017, z => z.isMushroomMan = true),
            Host.Reveal(0),
        };
        foreach (MushroomZombie zombie in zombies)
        {
            Assert.Null(zombie.GetComponent<SkeletonZombieMarker>());
            Assert.False(Host.Refs(zombie).skeletonActive);
            // The body mesh must still be the one named "Default body", so no outfit was applied.
            Assert.Equal("Default body", Host.Refs(zombie).mainRenderer.sharedMesh.name);
            Assert.All(Host.MushroomColors(zombie), c => Assert.Equal(default, c));
        }
    }

    [Fact]
    public void MissingAssetsLeaveTheSpecialLooksOut()
    {
        MushroomZombie skeleton = Host.Spawn(1017, z => Host.Refs(z).skeletonThirdPersonMat = null);
        Assert.Null(skeleton.GetComponent<SkeletonZombieMarker>());
        Assert.False(Host.Refs(skeleton).skeletonActive);

        MushroomZombie chubby = null;
        // The warning text includes the "Warning: " prefix that the stub's Debug.LogWarning adds.
        string log = Host.Capture(() => chubby = Host.Spawn(1011, z => Host.Refs(z).mushroomManMesh = null));
        Assert.Contains("Warning: [RandomZombieCosmetics] Mushroom Chubby model or material is missing! ViewID: 1011", log);
        Assert.Null(chubby.GetComponent<ChubbyZombieMarker>());
        Assert.False(Host.Refs(chubby).mushroomManActive);
        // When the chubby look falls back, the animator keeps no controller and the mushroom
        // visuals stay shown.
        Assert.Null(chubby.GetComponent<Animator>().runtimeAnimatorController);
        Assert.All(chubby.mushroomVisuals, v => Assert.True(v.activeSelf));
    }

    [Fact]
    public void OutfitsPickOnlyValidOptionsAndKeepAnOverridingFitsHats()
    {
        Customization options = Customization.Instance;
        int outfits = 0;
        bool sawOverride = false;
        // Counts view IDs upward until 60 zombies wear a fit; zombies whose body mesh is not a
        // fit, such as those with special looks, are skipped.
        for (int viewId = 1; outfits < 60; viewId++)
        {
            MushroomZombie zombie = Host.Spawn(viewId);
            CustomizationRefs refs = Host.Refs(zombie);
            CustomizationOption fit = options.fits.FirstOrDefault(f => f.fitMesh == refs.mainRenderer.sharedMesh);
            if (fit == null)
            {
                continue;
            }

            outfits++;
            // The fit named "Torn" must never be picked.
            Assert.NotEqual("Torn", fit.name);
            Renderer[] shown = refs.playerHats.Where(h => h.gameObject.activeSelf).ToArray();
            // A fit that overrides hats shows every player hat and clears the hat shadow mesh. Any
            // other fit shows exactly one hat, and the shadow takes that hat's mesh.
            if (fit.overrideHat)
            {
                sawOverride = true;
                Assert.Equal(refs.playerHats, shown);
                Assert.Null(refs.hatShadowMeshFilter.sharedMesh);
            }
            else
            {
                Assert.Same(Assert.Single(shown).GetComponent<MeshFilter>().sharedMesh, refs.hatShadowMeshFilter.sharedMesh);
            }

            // The mouth texture must be a non-null texture from one of the mouth options.
            Texture mouth = refs.mouthRenderer.material.GetTexture(CharacterCustomization.MainTex);
            Assert.Contains(options.mouths, m => m.texture != null && m.texture == mouth);
        }

        Assert.True(sawOverride);
    }

    [Fact]
    public void TwoClientsGiveTheSameZombieTheSamePicksAndColours()
    {
        // Two spawns with one view ID stand for the same zombie on two clients.
        MushroomZombie first = Host.Spawn(1001);
        MushroomZombie second = Host.Spawn(1001);
        CustomizationRefs a = Host.Refs(first), b = Host.Refs(second);
        Assert.Same(a.mainRenderer.sharedMesh, b.mainRenderer.sharedMesh);
        Assert.Equal(a.playerHats.Select(h => h.gameObject.activeSelf), b.playerHats.Select(h => h.gameObject.activeSelf));
        Assert.Equal(a.accessoryRenderer.material.GetTexture("_MainTex"), b.accessoryRenderer.material.GetTexture("_MainTex"));
        Assert.Equal(a.sashRenderer.sharedMaterials[1].name, b.sashRenderer.sharedMaterials[1].name);
        Assert.Equal(a.medalRenderer.gameObject.activeSelf, b.medalRenderer.gameObject.activeSelf);
        Assert.Equal(a.PlayerRenderers[1].material.GetColor("_SkinColor"), b.PlayerRenderers[1].material.GetColor("_SkinColor"));
        Assert.Equal(a.mouthRenderer.material.GetTexture("_MainTex"), b.mouthRenderer.material.GetTexture("_MainTex"));

        Color[] colours = Host.MushroomColors(first);
        Assert.Equal(colours, Host.MushroomColors(second));
        // colours holds _BaseColor then _Color3 for each renderer. Index 1 is the first cap
        // renderer's _Color3, with alpha 0.341. Indices 0 and 2 are the two cap renderers' base
        // colours, and 4 is the shoulder's.
        Assert.Equal(0.341f, colours[1].a, 3);
        // Cap has two renderers, then Shoulder one: each keeps its own mushroom's colours.
        Assert.Equal(colours[0], colours[2]);
        Assert.NotEqual(colours[0], colours[4]);
        // Colours go to property blocks, so the shared material's _BaseColor is left at its
        // default.
        Assert.Equal(default, first.mushroomVisuals[0].GetComponentsInChildren<Renderer>(true)[0].sharedMaterial.GetColor("_BaseColor"));
    }

    [Fact]
    public void RevealRestoresTheSpecialLookAndHidesAChickensHumanParts()
    {
        // These zombies skip RPC_SetOutfit, so the reveal alone must switch the special look on.
        Assert.True(Host.Refs(Reveal(1017)).skeletonActive);
        Assert.True(Host.Refs(Reveal(1011)).mushroomManActive);

        MushroomZombie chicken = Reveal(1009);
        CustomizationRefs refs = Host.Refs(chicken);
        Assert.True(chicken.GetComponent<CharacterCustomization>().isChicken);
        Assert.NotNull(chicken.GetComponent<ChickenZombieMarker>());
        Assert.All(Host.MushroomColors(chicken), c => Assert.NotEqual(default, c));
        // The chicken must have its body, sash, mouth and hat renderers switched off, and only the
        // chicken renderer shown.
        Assert.All(new[] { refs.mainRenderer, refs.sashRenderer, refs.mouthRenderer }.Concat(refs.playerHats), r => Assert.False(r.enabled));
        Assert.True(refs.chickenRenderer.enabled);

        // The look comes back on reveal even when nothing was set with the outfit.
        static MushroomZombie Reveal(int viewId)
        {
            MushroomZombie zombie = Prefabs.SpawnZombie(viewId);
            zombie.FadeInRenderers();
            return zombie;
        }
    }
}
