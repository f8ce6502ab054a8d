/*
 * Tests the badge texture that a revealed zombie's sash material carries. Badges reads
 * "BadgeUnlockTexture" from the first material instance of the sash renderer, and Lit lists the x
 * positions on row 0 that are white. Zombies come from Host, so a view ID given to Host.Reveal
 * fixes which badges light. GUIManager.instance is shared by every test, so tests that swap
 * badgeData put it back in a finally block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BadgeTests
{
    /// <summary>
    /// Yields null when no texture is set under that name or when it is not a Texture2D. Reading
    /// materials makes the sash's own material instances in the stub, so every call sees the same
    /// instance.
    /// </summary>
    private static Texture2D Badges(MushroomZombie zombie) =>
        Host.Refs(zombie).sashRenderer.materials[0].GetTexture("BadgeUnlockTexture") as Texture2D;

    /// <summary>
    /// Compares whole Color structs field by field, so only pure white counts as lit; a 4-pixel row
    /// of white, black, white, black gives {0, 2}.
    /// </summary>
    private static int[] Lit(Texture2D texture) =>
        Enumerable.Range(0, texture.width).Where(x => texture.GetPixel(x, 0).Equals(Color.white)).ToArray();

    [Fact]
    public void RevealedZombiesSashShowsSeededBadges()
    {
        Texture2D texture = Badges(Host.Reveal(1001));
        Assert.Equal(GUIManager.instance.mainBadgeManager.badgeData.Length, texture.width);
        int[] lit = Lit(texture);
        Assert.InRange(lit.Length, 1, texture.width);
        // Together with the line above, this requires every pixel to be either white or black,
        // with no third value.
        Assert.Equal(texture.width - lit.Length, Enumerable.Range(0, texture.width).Count(x => texture.GetPixel(x, 0).Equals(Color.black)));
        // A second zombie with the same view ID must light the same badges, so the choice is
        // seeded by the view ID alone.
        Assert.Equal(lit, Lit(Badges(Host.Reveal(1001))));
    }

    [Fact]
    public void TextureIsCachedPerViewIdAndRebuiltWhenItChanges()
    {
        MushroomZombie zombie = Host.Reveal(1001);
        Texture2D first = Badges(zombie);
        ZombieRandomBadges.Apply(zombie);
        // Applying again with an unchanged view ID must reuse the texture rather than build a new
        // one.
        Assert.Same(first, Badges(zombie));

        zombie.photonView.ViewID = 1002;
        ZombieRandomBadges.Apply(zombie);
        Assert.NotSame(first, Badges(zombie));
        // Uses the stub's overloaded ==, which treats a destroyed object as null; the old texture
        // must have been destroyed when it was replaced.
        Assert.True(first == null);
        Assert.Equal(Lit(Badges(Host.Reveal(1002))), Lit(Badges(zombie)));
    }

    [Fact]
    public void NoViewIdNoSashMaterialsOrNoBadgeDataLeaveTheSashAlone()
    {
        Assert.Null(Badges(Host.Reveal(0)));

        // The callback runs inside Host.Spawn before RPC_SetOutfit, so the sash has no materials
        // when the outfit is set.
        MushroomZombie bare = Host.Reveal(1017, z => Host.Refs(z).sashRenderer.sharedMaterials = new Material[0]);
        Assert.Empty(Host.Refs(bare).sashRenderer.materials);
        Assert.Null(bare.GetComponent<ZombieRandomBadges>());

        BadgeData[] badgeData = GUIManager.instance.mainBadgeManager.badgeData;
        GUIManager.instance.mainBadgeManager.badgeData = null;
        // badgeData is restored in finally so that a failed assertion cannot leave null data for
        // later tests.
        try
        {
            Assert.Null(Badges(Host.Reveal(1001)));
        }
        finally
        {
            GUIManager.instance.mainBadgeManager.badgeData = badgeData;
        }
    }

    [Fact]
    public void NullEntriesStandForTheirIndexWhileRepeatedAndOutOfRangeIdsStayDark()
    {
        BadgeData[] badgeData = GUIManager.instance.mainBadgeManager.badgeData;
        // The texture is six pixels wide, one per entry. Lit pixels may only be 5 and 0 (the
        // visual IDs of entries 0 and 5) and 1 (the index of the null entry). The repeated 5 adds
        // nothing new, and 9 and -1 fall outside 0 to 5.
        GUIManager.instance.mainBadgeManager.badgeData = new[]
        {
            new BadgeData { visualID = 5 }, null, new BadgeData { visualID = 5 },
            new BadgeData { visualID = 9 }, new BadgeData { visualID = -1 }, new BadgeData { visualID = 0 },
        };
        try
        {
            // Takes the union of lit pixels over view IDs 1 to 40, so every entry that can light
            // gets a chance to show.
            int[] seen = Enumerable.Range(1, 40).SelectMany(viewId => Lit(Badges(Host.Reveal(viewId)))).Distinct().OrderBy(x => x).ToArray();
            Assert.Equal(new[] { 0, 1, 5 }, seen);
        }
        finally
        {
            GUIManager.instance.mainBadgeManager.badgeData = badgeData;
        }
    }

    [Fact]
    public void CustomizationChangesApplyBadgesAlsoFromAChildObject()
    {
        MushroomZombie zombie = Host.Spawn(1001);
        // Spawn without reveal must not set the badge texture; the customization callback below
        // must set it.
        Assert.Null(Badges(zombie));
        zombie.GetComponent<CharacterCustomization>().OnPlayerDataChange();
        Assert.NotNull(Badges(zombie));

        MushroomZombie parent = Host.Spawn(1001);
        GameObject child = new GameObject("Customization child");
        // The customization sits on a child object, so finding the zombie has to walk up the
        // parent chain.
        child.transform.parent = parent.transform;
        child.AddComponent<CharacterCustomization>().OnPlayerDataChange();
        Assert.Equal(Lit(Badges(zombie)), Lit(Badges(parent)));
    }

    [Fact]
    public void DestroyingTheZombieDestroysItsTexture()
    {
        MushroomZombie zombie = Host.Reveal(1001);
        Texture2D texture = Badges(zombie);
        Object.Destroy(zombie.gameObject);
        // The stub destroys at once, so the texture can be checked straight after the zombie is
        // destroyed.
        Assert.True(texture == null);
    }
}
