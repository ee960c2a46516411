/*
 * Imports a set by placing each of its parts as separate bricks in the scene, laid out in a grid.
 * ImportSetAsync first swaps in replacements keyed by BLItemNumber, sets aside parts with no LDraw
 * number, and sorts the rest. It then waits for each model to load before adding its copies
 * through BelleMexWrapper, reporting progress as it goes. It returns the parts it could not place.
 */
using Cysharp.Threading.Tasks;
using Script.Supports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
#pragma warning disable org1

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportMethodLooseParts : ILEGOSetImportMethod
    {
        /// <summary>
        /// Gap in scene units left between neighbouring bricks and between rows.
        /// </summary>
        private const int k_PartSpacing = 10;

        private readonly BelleMexWrapper _belleMexWrapper;
        private readonly IBrickMetaInfoManager _brickMetaInfoManager;

        public string DisplayName => "As parts";

        public LEGOSetImportMethodLooseParts(
            BelleMexWrapper belleMexWrapper,
            IBrickMetaInfoManager brickMetaInfoManager)
        {
            _belleMexWrapper = belleMexWrapper;
            _brickMetaInfoManager = brickMetaInfoManager;
        }

        /// <summary>
        /// This method accepts every set.
        /// </summary>
        public UniTask<bool> CanImportSetAsync(LEGOSetInfo setNumber)
        {
            return UniTask.FromResult(true);
        }

        public async UniTask<List<LEGOSetPartInfo>> ImportSetAsync(
            LEGOSetInfo info,
            IReadOnlyList<LEGOSetPartInfo> parts,
            Dictionary<string, LEGOSetPartInfo> replacementDict,
            CancellationToken cancellationToken,
            IProgress<BasicProgressData> progressUpdate = null)
        {
            var notImportedParts = new List<LEGOSetPartInfo>();
            var importedParts = new List<LEGOSetPartInfo>();

            foreach (var part in parts)
            {
                var replaceable = part;
                bool foundReplacement = false;
                if (replacementDict != null)
                {
                    if (replacementDict.TryGetValue(part.BLItemNumber, out var newInfo))
                    {
                        foundReplacement = true;
                        replaceable = newInfo;
                    }
                }

                // A part, or its replacement, with no LDraw number cannot be built, so it goes to
                // the returned list; the error is logged only when no replacement entry was found.
                if (string.IsNullOrEmpty(replaceable.LDrawItemNumber))
                {
                    if (!foundReplacement)
                    {
                        Debug.LogError($"A missing part BLItemNumber: {part.BLItemNumber}, without an LDrawItemNumber, was being imported without having a replacement part or user selecting to skip its replacement.");
                    }
                    
                    notImportedParts.Add(replaceable);
                    continue;
                }

                importedParts.Add(replaceable);
            }

            // Sort parts by (1) weight, (2) color ID
            importedParts.Sort((x, y) =>
            {
                // Weights come from the meta info manager and are compared through
                // Vertex.FastCompare with 1 as its last argument. The result is negated, which
                // reverses that order, and equal weights fall back to ascending LDraw color ID.
                int weightDiff = Vertex.FastCompare((float)_brickMetaInfoManager.GetWeightInfo(x.BLItemNumber), (float)_brickMetaInfoManager.GetWeightInfo(y.BLItemNumber), 1f);
                return weightDiff != 0 ? weightDiff * -1 : x.LDrawColorID - y.LDrawColorID;
            });

            // Progress counts single bricks by summing Quantity over the entries, so it starts at
            // 0 of that total.
            int totalBrickCount = importedParts.Sum(p => p.Quantity);
            progressUpdate?.Report(new BasicProgressData(totalBrickCount, 0, ""));

            foreach (var part in importedParts)
            {
                if (string.IsNullOrEmpty(part.LDrawItemNumber))
                {
                    notImportedParts.Add(part);
                }
                else if (ModelLibrary.Instance.IsModelOptimized(part.LDrawItemNumber))
                {
                    // For each optimized model, the property is read and its value discarded
                    // before the placement loop waits on the same property.
                    _ = ModelLibrary.Instance.getModelForFileName(part.LDrawItemNumber, false).IsFullyLoadedWithMetaInfo;
                }
            }

            var addedBricks = new List<LDrawPart>();
            // Each row holds floor(sqrt(total)) bricks, so 50 bricks give rows of 7. The minimum
            // of 1 keeps the modulo below from dividing by zero.
            int columnCount = Mathf.Max(1, (int)Mathf.Sqrt(totalBrickCount));
            int addedBrickCount = 0;
            int posX = 0;
            int posZ = 0;
            int maxPosX = 0;
            foreach (var part in importedParts)
            {
                // When cancellation is requested, the bricks added so far are removed and an empty
                // list is returned, so the parts set aside earlier are not reported.
                while (cancellationToken.IsCancellationRequested)
                {
                    _belleMexWrapper.removeBricks(addedBricks, false, true, true);
                    return new List<LEGOSetPartInfo>();
                }

                // Each part waits, one frame at a time, until its model is loaded with its meta info,
                // since the bounds used below rely on it.
                while (!ModelLibrary.Instance.isModelLoaded(part.LDrawItemNumber) || !ModelLibrary.Instance.getModelForFileName(part.LDrawItemNumber, false).IsFullyLoadedWithMetaInfo)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _belleMexWrapper.removeBricks(addedBricks, false, true, true);
                        return new List<LEGOSetPartInfo>();
                    }
                    await UniTask.Yield();
                }

                for (int i = 0; i < part.Quantity; i++)
                {
                    var newLDPart = new LDrawPart(part.LDrawItemNumber);
                    if (newLDPart.Model.isNullModel)
                    {
                        newLDPart.Model.ModelName = part.LDrawItemNumber;
                        newLDPart.Model.Description = part.PartDescription;
                    }
                    newLDPart.ColorCode = part.LDrawColorID;
                    // Offsets the brick by its left-top-near corner so that corner lands at (posX,
                    // posZ), and by its right-bottom-far y so that corner sits at height zero.
                    newLDPart.Position = new Vector3(posX - newLDPart.getLeftTopNearCorner().x,
                                                     -newLDPart.getRightBottomFarCorner().y,
                                                     posZ - newLDPart.getLeftTopNearCorner().z);

                    if (maxPosX < newLDPart.getRightBottomFarCorner().x)
                    {
                        maxPosX = (int)newLDPart.getRightBottomFarCorner().x;
                    }

                    // The next brick in the row starts past this one's far z edge plus the
                    // spacing, while maxPosX tracks the widest x edge in the row.
                    posZ = (int)newLDPart.getRightBottomFarCorner().z + k_PartSpacing;

                    _belleMexWrapper.addBrick(newLDPart);
                    addedBricks.Add(newLDPart);

                    ++addedBrickCount;

                    // After every columnCount bricks the row ends: z resets, and the next row
                    // starts past the widest x edge of the row just finished.
                    if (addedBrickCount != 0 && addedBrickCount % columnCount == 0)
                    {
                        posZ = 0;
                        posX = maxPosX + k_PartSpacing;
                        maxPosX = 0;
                    }
                }

                // Progress is reported once per part entry, after all of its copies are added.
                progressUpdate?.Report(new BasicProgressData(totalBrickCount, addedBrickCount, ""));
            }

            ViewportsManager.Instance.CurrentViewport.zoomToFit(false);
            return notImportedParts;
        }
    }
}
