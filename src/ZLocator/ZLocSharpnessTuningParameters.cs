/*
 * Holds the tunable values for the sharpness Z locator and exposes them together through
 * Parameters for generic tuning code.
 */
using Cytatec.Algorithms;
using Cytatec.Common;

namespace Cytatec.ZLocator
{
    public class ZLocSharpnessTuningParameters : ITuningParameters
    {
        public TuningDoubleParameter ZAlpha;
        public TuningDoubleParameter XBeta;
        public TuningDoubleParameter YGamma;
        /// <summary>
        /// Image rectangle inside which slices are scored, also drawn in the overlays.
        /// </summary>
        public TuningRectangleParameter SearchWindow;
        /// <summary>
        /// Half-width of the scanned band in slices; a value of 0 scores only the start slice.
        /// </summary>
        public TuningIntParameter ToleranceNumSlicesFindAnchor;
        /// <summary>
        /// Subtracted from the anchor index, so positive values pick lower slice indices.
        /// </summary>
        public TuningIntParameter Offset;

        public TuningParameter[] Parameters { get; private set; }

        public ZLocSharpnessTuningParameters()
        {
            ZAlpha = new TuningDoubleParameter(nameof(ZAlpha), 0, -180, 180, 0.1);
            XBeta = new TuningDoubleParameter(nameof(XBeta), 0, -180, 180, 0.1);
            YGamma = new TuningDoubleParameter(nameof(YGamma), 0, -180, 180, 0.1);
            SearchWindow = new TuningRectangleParameter(nameof(SearchWindow), 10, 10, 10, 10);
            ToleranceNumSlicesFindAnchor = new TuningIntParameter(nameof(ToleranceNumSlicesFindAnchor), 0, 0, 100, 1);
            Offset = new TuningIntParameter(nameof(Offset), 0, -200, 200, 1);

            // Lists all six fields; the order here differs from the declaration order.
            Parameters = new TuningParameter[]
            {
                ZAlpha,
                XBeta,
                YGamma,
                ToleranceNumSlicesFindAnchor,
                SearchWindow,
                Offset
            };
        }
    }
}
