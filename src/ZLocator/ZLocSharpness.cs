/*
 * Picks one slice of a volume to inspect by looking for the sharpest slice near an expected depth.
 * ExecuteCore derives a starting index from the volume's Z size and the reference distance.
 * FindAnchorSlice scans a band of slices around that index and scores each one by the spread of a
 * difference-of-Gaussians response inside the search window. The inspection slice is the winning
 * slice shifted by Offset, and it is extracted, registered as a VOI and passed on through
 * OnSliceReady. The tuning overlays reuse the same window, the same tolerance and the stored
 * inspection index, so they reflect the last execution.
 */
using System.Collections.Generic;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Media3D;
using Cytatec.Imaging.Rendering;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Linq;
using Cytatec.Common;
using System.Drawing;
using Cytatec.GraphicsProcessing.Imaging;
using HalconDotNet;
using Cytatec.Algorithms.Halcon;
using System;
using Cytatec.Common.Windows.Forms.Rendering;
using Control = System.Windows.Forms.Control;

namespace Cytatec.ZLocator
{
    /// <summary>
    /// Slicer algorithm whose per-run result is the slice index kept in inspectionSliceIndex.
    /// </summary>
    [AlgorithmDescription("ZLocSharpness", "Sharpness ZLocator", typeof(ISlicerData), true, 2, 1, 0, 3, Hidden = false)]
    public class ZLocSharpness : AlgorithmBase<ISlicerData, ZLocSharpnessTuningParameters>, ISlicerAlgorithm
    {
        /// <summary>
        /// Sharpest slice found by the last ExecuteCore; Offset is measured from here.
        /// </summary>
        private int anchorSliceIndex;
        /// <summary>
        /// Slice emitted by the last run; it holds -1 until ExecuteCore has run, so no in-volume
        /// slice matches it in the overlay before then.
        /// </summary>
        private int inspectionSliceIndex = -1;

        /// <summary>
        /// Groups the parameters into three stages; only the anchor stage draws per-frame overlays,
        /// and the other two show none.
        /// </summary>
        protected override IList<TuningStep> GetTuningSteps()
        {
            return new TuningStep[]
            {
                new TuningStep(this, "Slice Extraction", new TuningParameter[]{ TuningParameters.YGamma, TuningParameters.XBeta }, () => EmptyOverlays),
                new MultiFrameTuningStep(this, "Find Anchor Slice", new TuningParameter[]{ TuningParameters.SearchWindow, TuningParameters.ToleranceNumSlicesFindAnchor }, GetFindAnchorOverlay),
                new TuningStep(this, "Inspection Slices", new TuningParameter[]{ TuningParameters.Offset }, () => EmptyOverlays),
            };
        }

        /// <summary>
        /// Colours the search window magenta when the frame's centre Z lies within the tolerance
        /// band around the reference distance, red otherwise, and labels the frame whose index
        /// equals the stored inspection slice.
        /// </summary>
        public IRenderingItem[] GetFindAnchorOverlay(Frame f)
        {
            var overlay = new List<IRenderingItem>();
            var searchRect = TuningParameters.SearchWindow.Value;

            // Tolerance is counted in slices, so it is scaled by voxel depth to compare with
            // CenterZ; for example 3 slices at 0.5 gives ±1.5.
            var eps = TuningParameters.ToleranceNumSlicesFindAnchor.Value * ExchangeData.Volume.VoxelSize.Z;
            if ((ExchangeData.Reference.Distance - eps) <= f.Infos.CenterZ && f.Infos.CenterZ <= (ExchangeData.Reference.Distance + eps))
                overlay.Add(new RectangleMarker(searchRect, Color.Magenta));
            else
                overlay.Add(new RectangleMarker(searchRect, Color.Red));

            // Converts the frame's centre Z back into a slice index; the (int) cast below
            // truncates any fraction before the comparison.
            var voxPos = ExchangeData.Volume.ZSize + f.Infos.CenterZ / ExchangeData.Volume.VoxelSize.Z - (ExchangeData.Volume.ZSize - 1) / 2 - 1;
            if ((int)voxPos == inspectionSliceIndex)
            {
                Font font = new Font(Control.DefaultFont.FontFamily, 36);
                overlay.Add(new TextMarker("Anchor Slice", new PointF(15, 30), font, Color.Green));
            }
            return overlay.ToArray();
        }

        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Requires a bound volume; cancellation raised during the scan propagates out of this
        /// method.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (ExchangeData.Volume == null)
                throw new ArgumentException("no volume bound to ZLocator");

            // Starting point: at the middle of the ROI
            anchorSliceIndex = (int)(ExchangeData.Volume.ZSize / 2) -
                (int)(ExchangeData.Reference.Distance / ExchangeData.Volume.VoxelSize.Z);

            // Find the anchor slice
            anchorSliceIndex = FindAnchorSlice(anchorSliceIndex);
            // A positive Offset moves to lower indices. Example: ZSize 100, distance 5 and voxel Z
            // 0.5 give a start of 50 - 10 = 40; a tolerance of 3 scans 37..43; if slice 41 scores
            // highest and Offset is 2, the inspection slice is 39.
            inspectionSliceIndex = anchorSliceIndex - TuningParameters.Offset.Value;

            // Single-slice box across the full X and Y extent at the chosen index, read without a
            // cancellation token.
            var f = ExchangeData.Volume.GetSlices(new Rect3D(0, 0, inspectionSliceIndex, ExchangeData.Volume.XSize, ExchangeData.Volume.YSize, 1),
                 Quaternion.Identity, CancellationToken.None).FirstOrDefault();

            // The VOI is registered before OnSliceReady fires.
            SlicerDataUtils.AddVOI(ExchangeData, inspectionSliceIndex);
            ExchangeData.OnSliceReady(f);
        }

        /// <summary>
        /// Scores every index from start−tol to start+tol, one entry per index, and returns the
        /// index with the highest score; with tolerance 0 it returns the start index.
        /// </summary>
        private int FindAnchorSlice(int startSliceIndex)
        {
            int anchorSliceIndex = startSliceIndex;

            var toleranceNumSlices = TuningParameters.ToleranceNumSlicesFindAnchor.Value;
            // The band may run past either end of the volume; such indices score 0 instead of
            // being skipped, which keeps tuple position i−firstSliceIndex aligned with slice i.
            int firstSliceIndex = anchorSliceIndex - toleranceNumSlices;
            int lastSliceIndex = anchorSliceIndex + toleranceNumSlices;

            HObject centerSlice = null;
            HObject searchWindow = null;
            HObject reducedSlice = null;
            HObject croppedSlice = null;
            HObject diffOfGauss = null;
            try
            {
                HTuple sharpness = new HTuple();
                // Halcon rectangles take rows before columns, hence the order Top, Left, Bottom,
                // Right.
                HOperatorSet.GenRectangle1(out searchWindow,
                    TuningParameters.SearchWindow.Value.Top, TuningParameters.SearchWindow.Value.Left,
                    TuningParameters.SearchWindow.Value.Bottom, TuningParameters.SearchWindow.Value.Right);
                for (int i = firstSliceIndex; i <= lastSliceIndex; ++i)
                {
                    // Checked once per slice so that a long scan stops promptly.
                    ExchangeData.CancellationToken.ThrowIfCancellationRequested();

                    if (i >= 0 && i < ExchangeData.Volume.ZSize)
                    {
                        using (Frame f = ExchangeData.Volume.GetSlices(new Rect3D(0, 0, i, ExchangeData.Volume.XSize, ExchangeData.Volume.YSize, 1),
                            Quaternion.Identity, ExchangeData.CancellationToken).FirstOrDefault())
                        {
                            if (f != null)
                            {
                                // Convert frame to Halcon image
                                centerSlice = Tools.ToHObject(f, false);

                                // The previous iteration's image is released before the out
                                // parameter replaces the reference; the finally block frees the
                                // last ones.
                                if (reducedSlice != null)
                                    reducedSlice.Dispose();
                                HOperatorSet.ReduceDomain(centerSlice, searchWindow, out reducedSlice);
                                if (croppedSlice != null)
                                    croppedSlice.Dispose();
                                // Cropping to the domain makes the filter run only on the window
                                // pixels.
                                HOperatorSet.CropDomain(reducedSlice, out croppedSlice);
                                if (diffOfGauss != null)
                                    diffOfGauss.Dispose();
                                // Difference of Gaussians with sigma 3.0 and ratio 1.6 is a
                                // band-pass filter; the standard deviation of its response is used
                                // as the sharpness score.
                                HOperatorSet.DiffOfGauss(croppedSlice, out diffOfGauss, 3.0, 1.6);
                                HTuple mean, deviation;
                                // The filtered image serves as its own region, so the deviation
                                // covers the whole cropped window.
                                HOperatorSet.Intensity(diffOfGauss, diffOfGauss, out mean, out deviation);
                                HOperatorSet.TupleConcat(sharpness, deviation, out sharpness);

                                if (centerSlice != null)
                                    centerSlice.Dispose();
                            }
                            else
                            {
                                // A missing frame scores 0 so that tuple positions stay aligned
                                // with slice indices.
                                HOperatorSet.TupleConcat(sharpness, 0, out sharpness);
                            }
                        }
                    }
                    else
                    {
                        HOperatorSet.TupleConcat(sharpness, 0, out sharpness);
                    }
                }

                HTuple F, X, Y, T, N;
                // Sorting the indices in ascending order puts the highest score last, so T[N−1] is
                // the sharpest slice's offset within the band; for example, scores 2,5,9,4
                // starting at 37 give offset 2 and index 39.
                HOperatorSet.CreateFunct1dArray(sharpness, out F);
                HOperatorSet.Funct1dToPairs(F, out X, out Y);
                HOperatorSet.TupleSortIndex(Y, out T);
                HOperatorSet.TupleLength(T, out N);
                anchorSliceIndex = firstSliceIndex + T[N - 1];
            }
            catch (HalconException e)
            {
                // Halcon failures are rethrown as AlgException carrying the Halcon message;
                // cancellation is not caught here.
                throw new AlgException($"Couldn't find anchor slice - {e.Message}");
            }
            finally
            {
                // Frees images left over from an early exit, such as cancellation or a Halcon
                // error in the middle of the loop.
                if (centerSlice != null)
                    centerSlice.Dispose();
                if (searchWindow != null)
                    searchWindow.Dispose();
                if (reducedSlice != null)
                    reducedSlice.Dispose();
                if (croppedSlice != null)
                    croppedSlice.Dispose();
                if (diffOfGauss != null)
                    diffOfGauss.Dispose();
            }

            return anchorSliceIndex;
        }

        protected override void OnExchangeDataChanged()
        {
        }

        /// <summary>
        /// The summary view marks only the search window in red, with no per-frame tolerance check.
        /// </summary>
        public IRenderingItem[] GetSummaryTuningOverlays()
        {
            Rectangle searchRect = TuningParameters.SearchWindow.Value;
            return new IRenderingItem[]
            {
                    new RectangleMarker(searchRect, Color.Red),
            };
        }
    }
}
