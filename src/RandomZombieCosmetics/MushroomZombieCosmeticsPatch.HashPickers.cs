/*
 * Picks a zombie's fit, hat, accessory, sash, medal state, skin color and mouth from its ViewID,
 * with no randomness, and writes each pick onto the customization renderers. Except for the medal,
 * each picker first collects the indices of options that have the parts it needs, then hashes the
 * ViewID with its own salt in SelectIndex and uses the result as a position in that list, so the
 * same ViewID and option lists always give the same picks. The pickers share no state: the hat
 * picker repeats the fit picker's filter and salt to learn which fit was chosen. A missing
 * reference or an empty list makes a picker return and leaves that part as it was.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RandomZombieCosmetics
{
    public static partial class MushroomZombieCosmeticsPatch
    {
        private static void ApplyRandomFit(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (refs.mainRenderer == null || refs.mainRendererShadow == null || cosmetics.fits == null)
                return;

            // A fit counts only when its mesh, material and shoe material are set; its pants and
            // hat materials may be null and are assigned as they are.
            List<int> validIndices = new List<int>();
            for (int i = 0; i < cosmetics.fits.Length; i++)
            {
                var fit = cosmetics.fits[i];
                if (fit != null && fit.fitMesh != null && fit.fitMaterial != null && fit.fitMaterialShoes != null)
                {
                    validIndices.Add(i);
                }
            }

            if (validIndices.Count == 0)
                return;

            // SelectIndex gives a position in validIndices, not an option index: with five fits
            // where fit 2 lacks shoes, validIndices is 0, 1, 3, 4 and position 2 maps to fit 3.
            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 7919)];
            CustomizationOption chosenFit = cosmetics.fits[chosenIndex];

            refs.mainRenderer.sharedMesh = chosenFit.fitMesh;
            refs.mainRendererShadow.sharedMesh = chosenFit.fitMesh;

            // Slot 0 keeps the renderer's current first material, and slots 1 and 2 take the fit's
            // clothes and shoes.
            var mats = new List<Material>();
            mats.Add(refs.mainRenderer.materials[0]);
            mats.Add(chosenFit.fitMaterial);
            mats.Add(chosenFit.fitMaterialShoes);
            refs.mainRenderer.SetSharedMaterials(mats);

            // noPants is tested first, so a fit marked both noPants and isSkirt shows no pants.
            // Each branch switches a pants piece and its shadow together.
            if (chosenFit.noPants)
            {
                SetActive(refs.skirt, false);
                SetActive(refs.shorts, false);
                SetActive(refs.skirtShadow, false);
                SetActive(refs.shortsShadow, false);
            }
            else if (chosenFit.isSkirt)
            {
                SetActive(refs.skirt, true);
                SetActive(refs.shorts, false);
                SetActive(refs.skirtShadow, true);
                SetActive(refs.shortsShadow, false);

                if (refs.skirt != null)
                    refs.skirt.sharedMaterial = chosenFit.fitPantsMaterial;
            }
            else
            {
                SetActive(refs.skirt, false);
                SetActive(refs.shorts, true);
                SetActive(refs.skirtShadow, false);
                SetActive(refs.shortsShadow, true);

                if (refs.shorts != null)
                    refs.shorts.sharedMaterial = chosenFit.fitPantsMaterial;
            }

            if (refs.playerHats != null)
            {
                // Only the first two hat renderers take the fit's hat material, even when more
                // exist.
                for (int h = 0; h < refs.playerHats.Length && h < 2; h++)
                {
                    if (refs.playerHats[h] != null)
                        refs.playerHats[h].material = chosenFit.fitHatMaterial;
                }
            }

            Debug.Log("[RandomZombieCosmetics] Applied fit index " + chosenIndex + ", ViewID: " + viewId);
        }

        private static void ApplyRandomHat(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (cosmetics.hats == null || refs.playerHats == null || refs.playerHats.Length == 0)
                return;

            // If current fit has override hat, we retain it to keep visual consistency
            if (cosmetics.fits != null)
            {
                // This repeats ApplyRandomFit's filter and salt 7919, so it reaches the same fit
                // for this ViewID as long as the fit list is unchanged. When that fit has
                // overrideHat, the hats are left untouched.
                List<int> validFitIndices = new List<int>();
                for (int i = 0; i < cosmetics.fits.Length; i++)
                {
                    var fit = cosmetics.fits[i];
                    if (fit != null && fit.fitMesh != null && fit.fitMaterial != null && fit.fitMaterialShoes != null)
                    {
                        validFitIndices.Add(i);
                    }
                }
                if (validFitIndices.Count > 0)
                {
                    int fitIdx = validFitIndices[SelectIndex(viewId, validFitIndices.Count, 7919)];
                    if (cosmetics.fits[fitIdx].overrideHat)
                    {
                        Debug.Log("[RandomZombieCosmetics] Keeping outfit override hat. ViewID: " + viewId);
                        return;
                    }
                }
            }

            List<int> validIndices = new List<int>();
            for (int i = 0; i < cosmetics.hats.Length; i++)
            {
                // Indices at or past playerHats.Length are dropped, so the chosen option index can
                // also be used to index playerHats.
                if (cosmetics.hats[i] != null && i < refs.playerHats.Length)
                    validIndices.Add(i);
            }

            if (validIndices.Count == 0)
                return;

            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 104729)];

            // Every other hat object is switched off, so only the chosen one stays on.
            for (int h = 0; h < refs.playerHats.Length; h++)
            {
                if (refs.playerHats[h] != null)
                    refs.playerHats[h].gameObject.SetActive(h == chosenIndex);
            }

            // Update hat shadow mesh filter mesh and transform
            if (refs.hatShadowMeshFilter != null && refs.playerHats[chosenIndex] != null)
            {
                MeshFilter hatMeshFilter = refs.playerHats[chosenIndex].GetComponent<MeshFilter>();
                if (hatMeshFilter != null)
                {
                    refs.hatShadowMeshFilter.sharedMesh = hatMeshFilter.sharedMesh;
                    refs.hatShadowMeshFilter.transform.SetPositionAndRotation(hatMeshFilter.transform.position, hatMeshFilter.transform.rotation);
                    refs.hatShadowMeshFilter.transform.localScale = hatMeshFilter.transform.localScale;
                }
            }

            Debug.Log("[RandomZombieCosmetics] Applied hat index " + chosenIndex + ", ViewID: " + viewId);
        }

        private static void ApplyRandomAccessory(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (cosmetics.accessories == null || refs.accessoryRenderer == null)
                return;

            List<int> validIndices = new List<int>();
            for (int i = 0; i < cosmetics.accessories.Length; i++)
            {
                var acc = cosmetics.accessories[i];
                if (acc == null) continue;
                // An accessory is usable when it is the third eye or carries a texture; entries
                // with neither are never picked.
                if (acc.isThirdEye || acc.texture != null)
                    validIndices.Add(i);
            }

            if (validIndices.Count == 0)
                return;

            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 15485863)];
            var chosenAcc = cosmetics.accessories[chosenIndex];

            // The third eye turns accessoryEnabled off and shows the eye object, while a textured
            // accessory turns the flag on and hides the eye.
            if (chosenAcc.isThirdEye)
            {
                refs.accessoryEnabled = false;
                if (refs.thirdEye != null)
                    refs.thirdEye.SetActive(true);
            }
            else
            {
                if (chosenAcc.texture == null)
                    return;

                // Set texture property using CharacterCustomization static MainTex
                refs.accessoryRenderer.material.SetTexture(CharacterCustomization.MainTex, chosenAcc.texture);
                // Both queues lie in Unity's transparent range, which draws lower queues first, so
                // a drawUnderEye accessory at 3007 is drawn before one at 3009.
                refs.accessoryRenderer.material.renderQueue = chosenAcc.drawUnderEye ? 3007 : 3009;
                refs.accessoryEnabled = true;

                if (refs.thirdEye != null)
                    refs.thirdEye.SetActive(false);
            }

            Debug.Log("[RandomZombieCosmetics] Applied accessory index " + chosenIndex + ", ViewID: " + viewId);
        }

        private static void ApplyRandomSash(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (refs.sashRenderer == null || refs.sashAscentMaterials == null || refs.sashAscentMaterials.Length == 0 || cosmetics.sashes == null)
                return;

            List<int> validIndices = new List<int>();
            // Only indices present in both the sash options and sashAscentMaterials are
            // candidates, e.g. 5 options and 3 materials give 0 to 2.
            int sashesCount = Math.Min(cosmetics.sashes.Length, refs.sashAscentMaterials.Length);
            for (int i = 0; i < sashesCount; i++)
            {
                if (cosmetics.sashes[i] != null && refs.sashAscentMaterials[i] != null)
                    validIndices.Add(i);
            }

            if (validIndices.Count == 0)
                return;

            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 32452843)];

            // The first current material stays in slot 0 and the chosen ascent material goes into
            // slot 1; if the renderer had no materials, the ascent material becomes slot 0 alone.
            var sashMats = new List<Material>();
            Material[] currentMats = refs.sashRenderer.materials;
            if (currentMats != null && currentMats.Length > 0)
                sashMats.Add(currentMats[0]);
                
            sashMats.Add(refs.sashAscentMaterials[chosenIndex]);
            refs.sashRenderer.SetMaterials(sashMats);

            Debug.Log("[RandomZombieCosmetics] Applied sash index " + chosenIndex + ", ViewID: " + viewId);
        }

        private static void ApplyRandomMedal(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            // At least two medal options are required, but no option is read; only the medal
            // renderer's visibility is picked.
            if (refs.medalRenderer == null || cosmetics.medals == null || cosmetics.medals.Length <= 1)
                return;

            // 397 and this salt are both odd, so the hash's low bit is the opposite of the
            // ViewID's. With count 2, even ViewIDs show the medal and odd ones hide it, e.g. 1000
            // gives 1.
            int state = SelectIndex(viewId, 2, 49979687); // 0: hidden, 1: visible
            refs.medalRenderer.gameObject.SetActive(state == 1);

            Debug.Log("[RandomZombieCosmetics] Applied medal state " + state + ", ViewID: " + viewId);
        }

        private static void ApplyRandomSkinColor(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (refs.PlayerRenderers == null || cosmetics.skins == null || cosmetics.skins.Length == 0)
                return;

            List<int> validIndices = new List<int>();
            for (int i = 0; i < cosmetics.skins.Length; i++)
            {
                if (cosmetics.skins[i] != null)
                    validIndices.Add(i);
            }

            if (validIndices.Count == 0)
                return;

            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 86028121)];
            Color skinColor = cosmetics.skins[chosenIndex].color;

            // All materials of each player renderer get _SkinColor, not just the first; null
            // renderers and null materials are skipped.
            foreach (var renderer in refs.PlayerRenderers)
            {
                if (renderer == null) continue;
                foreach (var mat in renderer.materials)
                {
                    if (mat != null)
                        mat.SetColor("_SkinColor", skinColor);
                }
            }

            Debug.Log("[RandomZombieCosmetics] Applied skin color index " + chosenIndex + ", ViewID: " + viewId);
        }

        private static void ApplyRandomMouth(CustomizationRefs refs, Customization cosmetics, int viewId)
        {
            if (refs.mouthRenderer == null || cosmetics.mouths == null || cosmetics.mouths.Length == 0)
                return;

            List<int> validIndices = new List<int>();
            for (int i = 0; i < cosmetics.mouths.Length; i++)
            {
                // Mouths without a texture are skipped, so a textureless option is never chosen.
                if (cosmetics.mouths[i] != null && cosmetics.mouths[i].texture != null)
                    validIndices.Add(i);
            }

            if (validIndices.Count == 0)
                return;

            int chosenIndex = validIndices[SelectIndex(viewId, validIndices.Count, 982451653)];

            // Update mouth renderer material main texture
            refs.mouthRenderer.material.SetTexture(CharacterCustomization.MainTex, cosmetics.mouths[chosenIndex].texture);

            Debug.Log("[RandomZombieCosmetics] Applied mouth index " + chosenIndex + ", ViewID: " + viewId);
        }

        /// <summary>
        /// Maps a ViewID into the range 0 to count - 1. Multiplication binds tighter than XOR, so
        /// the salt is applied to the product. The product wraps in unchecked int arithmetic, and
        /// the cast to uint turns a negative result into a large positive one before the modulo.
        /// Example with viewId 1001, salt 7919, count 4: 1001 * 397 = 397397, XOR 7919 = 396986,
        /// and 396986 % 4 = 2.
        /// </summary>
        private static int SelectIndex(int viewId, int count, int salt)
        {
            // Every call in this file passes a count above zero, so this guard only keeps the
            // modulo from dividing by zero.
            if (count <= 0)
                return 0;

            uint hashedId = (uint)(viewId * 0x18D ^ salt);
            return (int)(hashedId % (uint)count);
        }
    }
}
