/*
 * Runs a slice-locating plug-in over an image stack given on the command line and prints what it
 * reports. Main builds the shared SlicerData from the arguments, sets the plug-in's tuning values
 * and executes it. Main then reads the handed-back slice and the volumes of interest from that
 * same data object, and prints every tuning step with its overlays. Exit code 1 means the plug-in
 * threw AlgException, 0 otherwise.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media.Media3D;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Media3D;
using Cytatec.Common.Windows.Forms.Rendering;

namespace Cytatec.Example
{
    // The host's part: a folder of images is the volume; the plug-in is found by name and run.
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Arguments from the fourth on are the anchor tolerance, the offset, then the search
            // window's X, Y, width and height.
            var numbers = args.Skip(3).Select(int.Parse).ToArray();
            // Sorting by path gives the z order of the slices; args[1] is the voxel depth along Z.
            var data = new SlicerData { Volume = new Volume(Directory.GetFiles(args[0]).OrderBy(f => f).Select(f => new Bitmap(f)).ToArray(), new Vector3D(0, 0, double.Parse(args[1]))) };
            data.Reference.Distance = double.Parse(args[2]);
            // The plug-in type is found only at run time, so it is held as dynamic; First throws
            // when no type carries the attribute named ZLocSharpness.
            dynamic algorithm = Activator.CreateInstance(Assembly.Load("ZLocator").GetTypes().First(t => t.GetCustomAttribute<AlgorithmDescriptionAttribute>()?.Name == "ZLocSharpness"));
            algorithm.ExchangeData = data;
            algorithm.TuningParameters.ToleranceNumSlicesFindAnchor.Value = numbers[0];
            algorithm.TuningParameters.Offset.Value = numbers[1];
            algorithm.TuningParameters.SearchWindow.Value = new Rectangle(numbers[2], numbers[3], numbers[4], numbers[5]);
            try
            {
                algorithm.Execute();
            }
            catch (AlgException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            // VolumesOfInterest[0] throws if the run added none.
            Console.WriteLine($"Slice handed back: CenterZ {data.Slice?.Infos.CenterZ}; volume of interest: slice {data.VolumesOfInterest[0]}");
            foreach (TuningStep step in algorithm.CreateTuningSteps())
            {
                Console.WriteLine(step.Name + ": " + string.Join(", ", step.Parameters.Select(p => p.Name + " = " + ((dynamic)p).Value)));
                // Only multi-frame steps get per-slice overlays, each slice fetched as a box one
                // slice deep at z.
                for (var z = 0; step is MultiFrameTuningStep && z < data.Volume.ZSize; z++)
                    Print("  slice " + z, ((MultiFrameTuningStep)step).Overlays(data.Volume.GetSlices(new Rect3D(0, 0, z, 0, 0, 1), Quaternion.Identity, CancellationToken.None).First()));
            }
            Print("Summary overlay", algorithm.GetSummaryTuningOverlays());
            return 0;
        }

        private static void Print(string title, object[] overlays)
        {
            Console.WriteLine(title + ": " + string.Join(", ", overlays.Select(o => o is TextMarker t ? t.Color.Name + " " + t.Text : o is RectangleMarker r ? r.Color.Name + " " + r.Rectangle : o)));
        }
    }
}
