/*
 * Recolours a zombie's mushroom growths with seeded random colours. Apply walks each object in
 * mushroomVisuals and draws one shell colour and one spot colour per object from the two tables.
 * It writes them into every child renderer through a MaterialPropertyBlock, leaving shared
 * materials untouched. A separate union-find routine counts the connected triangle groups of a
 * mesh from its index data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MushroomZombieColorizer
{
    /// <summary>
    /// One entry is drawn per mushroom object, so adding or removing entries changes which colour
    /// every existing seed picks.
    /// </summary>
    private static readonly Color32[] MushroomColors =
    {
        new Color32(220, 35,  35,  255),
        new Color32(45,  170, 65,  255),
        new Color32(240, 195, 35,  255),
        new Color32(235, 115, 25,  255),
        new Color32(145, 75,  190, 255),
        new Color32(45,  165, 190, 255)
    };

    private static readonly Color32[] MushroomSpotColors =
    {
        new Color32(255, 255, 255, 255),
        new Color32(255, 235, 190, 255),
        new Color32(255, 220, 70,  255),
        new Color32(255, 170, 190, 255),
        new Color32(190, 130, 80,  255),
        new Color32(190, 220, 255, 255)
    };

    public static void Apply(MushroomZombie zombie, int seed)
    {
        if (zombie == null || zombie.mushroomVisuals == null)
            return;

        // The same seed gives the same colours. The caller passes the ViewID, so every client
        // colours a given zombie alike.
        System.Random random = new System.Random(seed);

        MaterialPropertyBlock block =
            new MaterialPropertyBlock();

        foreach (GameObject island in zombie.mushroomVisuals)
        {
            // Skipped objects and objects without renderers draw no random numbers, so the colours
            // later objects get depend on which earlier ones exist.
            if (island == null)
                continue;

            Renderer[] renderers =
                island.GetComponentsInChildren<Renderer>(true);

            if (renderers.Length == 0)
                continue;

            Color32 shell =
                MushroomColors[
                    random.Next(MushroomColors.Length)];
            Color32 spots =
                MushroomSpotColors[
                    random.Next(MushroomSpotColors.Length)];

            // Spot alpha is fixed at 0.341 whatever colour is picked; only RGB comes from the
            // table.
            Color spotColor =
                new Color(
                    spots.r / 255f,
                    spots.g / 255f,
                    spots.b / 255f,
                    0.341f);

            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                {
                    continue;
                }

                foreach (Material mat in renderer.sharedMaterials)
                {
                    InspectShader(mat);
                }

                // Reading the renderer's current block first keeps any overrides already on it.
                // The two colours then apply to this renderer only, and shared materials used by
                // other zombies are not modified.
                renderer.GetPropertyBlock(block);
                // The Color32 shell converts implicitly to a 0-1 Color here.
                block.SetColor(
                    "_BaseColor",
                    shell);
                block.SetColor(
                    "_Color3",
                    spotColor);
                renderer.SetPropertyBlock(block);
            }
        }
    }

    /// <summary>
    /// Counts connected groups of triangles (islands) in a mesh with union-find over vertex
    /// indices; only vertices used by a valid triangle are counted. Example: triangles (0,1,2) and
    /// (3,4,5) leave roots 0 and 3, so the result is 2.
    /// </summary>
    private static int CountMeshIslands(
        Mesh mesh,
        System.Random random)
    {
        if (mesh == null ||
            mesh.vertexCount == 0)
            return 0;

        int vertexCount =
            mesh.vertexCount;

        // parents[i] == i marks a root, and every vertex starts as its own group.
        int[] parents =
            new int[vertexCount];

        bool[] touched =
            new bool[vertexCount];

        for (int i = 0; i < vertexCount; i++)
            parents[i] = i;

        int triangleCount = 0;

        // The read-only mesh data must be disposed, which the using block does once the loop ends.
        using (
            Mesh.MeshDataArray meshDataArray =
                Mesh.AcquireReadOnlyMeshData(mesh))
        {
            Mesh.MeshData data =
                meshDataArray[0];

            for (
                int submesh = 0;
                submesh < mesh.subMeshCount;
                submesh++)
            {
                var descriptor =
                    data.GetSubMesh(submesh);

                if (descriptor.topology !=
                    MeshTopology.Triangles)
                    continue;

                // indexStart is an offset into the whole index buffer, and baseVertex is added to
                // each index to get the vertex number.
                int start =
                    descriptor.indexStart;

                int count =
                    descriptor.indexCount;

                int baseVertex =
                    descriptor.baseVertex;

                if (mesh.indexFormat ==
                    UnityEngine.Rendering.IndexFormat.UInt16)
                {
                    var indices =
                        data.GetIndexData<ushort>();

                    for (int i = 0;
                         i + 2 < count;
                         i += 3)
                    {
                        int a =
                            indices[start + i]
                            + baseVertex;
                        int b =
                            indices[start + i + 1]
                            + baseVertex;
                        int c =
                            indices[start + i + 2]
                            + baseVertex;

                        // Triangles that point outside the vertex range are skipped rather than
                        // indexing past the arrays.
                        if (a < 0 || b < 0 || c < 0 ||
                            a >= vertexCount ||
                            b >= vertexCount ||
                            c >= vertexCount)
                            continue;

                        Union(parents, a, b);
                        Union(parents, b, c);
                        touched[a] = true;
                        touched[b] = true;
                        touched[c] = true;
                        triangleCount++;
                    }
                }
                else
                {
                    var indices =
                        data.GetIndexData<uint>();

                    for (int i = 0;
                         i + 2 < count;
                         i += 3)
                    {
                        // uint plus int is computed as long, so large 32-bit indices cannot wrap
                        // before the range check.
                        long rawA =
                            indices[start + i]
                            + baseVertex;
                        long rawB =
                            indices[start + i + 1]
                            + baseVertex;
                        long rawC =
                            indices[start + i + 2]
                            + baseVertex;

                        if (rawA < 0 || rawB < 0 || rawC < 0 ||
                            rawA >= vertexCount ||
                            rawB >= vertexCount ||
                            rawC >= vertexCount)
                            continue;

                        int a = (int)rawA;
                        int b = (int)rawB;
                        int c = (int)rawC;

                        Union(parents, a, b);
                        Union(parents, b, c);
                        touched[a] = true;
                        touched[b] = true;
                        touched[c] = true;
                        triangleCount++;
                    }
                }
            }
        }

        // Non-triangle topologies or all-invalid indices leave nothing to count, and a warning
        // names the mesh.
        if (triangleCount == 0)
        {
            Debug.LogWarning(
                "[MushroomZombieColorizer] " +
                "No readable triangle data: " +
                mesh.name);

            return 0;
        }

        var roots =
            new HashSet<int>();

        for (int i = 0; i < vertexCount; i++)
        {
            if (!touched[i])
                continue;

            roots.Add(
                Find(parents, i));
        }

        return roots.Count;
    }

    /// <summary>
    /// Recursive find with path compression: each node visited is re-pointed straight at the root,
    /// so later lookups on the same chain take one step.
    /// </summary>
    private static int Find(
        int[] parents,
        int x)
    {
        if (parents[x] != x)
            parents[x] =
                Find(
                    parents,
                    parents[x]);

        return parents[x];
    }

    /// <summary>
    /// Joins two groups by pointing b's root at a's root; vertices already in the same group are
    /// left as they are.
    /// </summary>
    private static void Union(
        int[] parents,
        int a,
        int b)
    {
        int rootA = Find(parents, a);

        int rootB = Find(parents, b);

        if (rootA != rootB)
            parents[rootB] = rootA;
    }

    private static void InspectShader(
        Material material)
    {
        if (material == null ||
            material.shader == null)
            return;

        Shader shader =
            material.shader;

        for (int i = 0;
             i < shader.GetPropertyCount();
             i++)
        {
            string propertyName =
                shader.GetPropertyName(i);

            var propertyType =
                shader.GetPropertyType(i);

            string value =
                "";

            if (propertyType ==
                UnityEngine.Rendering.ShaderPropertyType.Color)
            {
                value =
                    " | Color=" +
                    material.GetColor(
                        propertyName);
            }
            else if (
                propertyType ==
                UnityEngine.Rendering.ShaderPropertyType.Texture)
            {
                Texture texture =
                    material.GetTexture(
                        propertyName);

                value =
                    " | Texture=" +
                    (texture != null ? texture.name : "NULL");
            }

        }
    }
}
