/*
 * Checks the ZLocSharpness plug-in through the example host. Run points Main at the slices folder
 * with voxel depth 0.5, reference distance 0.5, offset 1 and a 10 by 10 window at (10, 10),
 * captures the console, and returns what was printed for regex checks. The other facts build the
 * plug-in directly to check its errors and parameter defaults.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Media3D;
using Cytatec.Example;
using Xunit;

namespace Cytatec.ZLocator.Tests
{
    // Through the example host, on 4 slices: contrast rises with z in the search window, falls left of it.
    public class ZLocSharpnessTests
    {
        [Theory]
        // searched: slices 4 / 2 - 0.5 / 0.5 - 2 = -1 (outside) to 3
        [InlineData("^Slice handed back: CenterZ 0.25; volume of interest: slice 2\n")]
        [InlineData("\nSlice Extraction: YGamma = 0, XBeta = 0\nFind Anchor Slice: SearchWindow = .*, ToleranceNumSlicesFindAnchor = 2\n(.*\n)*Inspection Slices: Offset = 1\n")]
        // magenta: CenterZ = (z - 1.5) * 0.5 within 0.5 +- 2 * 0.5
        [InlineData("slice 0: Red .*\n.*1: Magenta .*}\n.*2: Magenta .*, Green Anchor Slice\n.*3: Magenta .*}\n(.*\n)*Summary overlay: Red {X=10,Y=10,Width=10,Height=10}\n$")]
        public void ShowsWhatTheRunFound(string expected)
        {
            Assert.Matches(expected, Run("2"));
        }

        [Fact]
        public void RefusesAnEmptySearchRangeACancelledRunAndNoVolume()
        {
            // Tolerance 0 must still exit with 0, which Run asserts.
            Run("0");
            Assert.StartsWith("Couldn't find anchor slice - ", Run("-1"));
            // With no Volume set, Execute throws ArgumentException.
            var algorithm = new ZLocSharpness { ExchangeData = new SlicerData() };
            Assert.Throws<ArgumentException>(() => algorithm.Execute());
            algorithm.TuningParameters.ToleranceNumSlicesFindAnchor.Value = 1;
            // A token that is already cancelled makes Execute throw OperationCanceledException.
            algorithm.ExchangeData = new SlicerData { Volume = new Volume(new[] { new Bitmap(1, 1) }, new Vector3D()), CancellationToken = new CancellationToken(true) };
            Assert.Throws<OperationCanceledException>(() => algorithm.Execute());
        }

        [Fact]
        public void ListsSixParametersWithTheirDefaults()
        {
            Assert.Equal("ZAlpha0 XBeta0 YGamma0 ToleranceNumSlicesFindAnchor0 SearchWindow{X=10,Y=10,Width=10,Height=10} Offset0",
                string.Join(" ", new ZLocSharpnessTuningParameters().Parameters.Select(p => p.Name + ((dynamic)p).Value)));
        }

        private string Run(string tolerance)
        {
            var output = new StringWriter();
            // Console output is redirected for the rest of the process and is not restored.
            Console.SetOut(output);
            // Only tolerance -1 is expected to fail, with exit code 1.
            Assert.Equal(tolerance == "-1" ? 1 : 0, Program.Main(new[] { "../../../slices", "0.5", "0.5", tolerance, "1", "10", "10", "10", "10" }));
            return output.ToString();
        }
    }
}
