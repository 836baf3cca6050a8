// Stand-in for the types of Cytatec's inspection host and of WPF's Media3D: the members called.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Media.Media3D;
using Cytatec.Algorithms.Media3D;
using Cytatec.Common;
using Cytatec.GraphicsProcessing.Imaging;
using Cytatec.Imaging.Rendering;
using HalconDotNet;

namespace Cytatec.Common
{
    public class TuningParameter
    {
        public string Name;
    }

    public class TuningParameter<T> : TuningParameter
    {
        public T Value;
    }

    public class TuningDoubleParameter : TuningParameter<double>
    {
        public TuningDoubleParameter(string name, double value, double min, double max, double step)
        {
            Name = name;
            Value = value;
        }
    }

    public class TuningIntParameter : TuningParameter<int>
    {
        public TuningIntParameter(string name, int value, int min, int max, int step)
        {
            Name = name;
            Value = value;
        }
    }

    public class TuningRectangleParameter : TuningParameter<Rectangle>
    {
        public TuningRectangleParameter(string name, int x, int y, int width, int height)
        {
            Name = name;
            Value = new Rectangle(x, y, width, height);
        }
    }
}

namespace Cytatec.Algorithms
{
    public interface ITuningParameters
    {
        TuningParameter[] Parameters { get; }
    }

    public class AlgorithmDescriptionAttribute : Attribute
    {
        public string Name;
        public bool Hidden;

        public AlgorithmDescriptionAttribute(string name, string displayName, Type dataType, bool tunable, params int[] version)
        {
            Name = name;
        }
    }

    public abstract class AlgorithmBase<TData, TParams> where TParams : ITuningParameters, new()
    {
        protected static readonly IRenderingItem[] EmptyOverlays = new IRenderingItem[0];
        public readonly TParams TuningParameters = new TParams();
        private TData exchangeData;

        public TData ExchangeData
        {
            get
            {
                return exchangeData;
            }
            set
            {
                exchangeData = value;
                OnExchangeDataChanged();
            }
        }

        public IList<TuningStep> CreateTuningSteps()
        {
            return GetTuningSteps();
        }

        public void Execute()
        {
            ExecuteCore();
            CleanUp();
        }

        protected abstract IList<TuningStep> GetTuningSteps();
        protected abstract void CleanUp();
        protected abstract void ExecuteCore();
        protected abstract void OnExchangeDataChanged();
    }

    public interface ISlicerAlgorithm
    {
        IRenderingItem[] GetSummaryTuningOverlays();
    }

    public interface ISlicerData
    {
        Volume Volume { get; }
        SlicerReference Reference { get; }
        CancellationToken CancellationToken { get; }
        IList<int> VolumesOfInterest { get; }
        void OnSliceReady(Frame slice);
    }

    public class SlicerReference
    {
        public double Distance;
    }

    public class SlicerData : ISlicerData
    {
        public Frame Slice;
        public Volume Volume { get; set; }
        public SlicerReference Reference { get; } = new SlicerReference();
        public CancellationToken CancellationToken { get; set; }
        public IList<int> VolumesOfInterest { get; } = new List<int>();

        public void OnSliceReady(Frame slice)
        {
            Slice = slice;
        }
    }

    public static class SlicerDataUtils
    {
        public static void AddVOI(ISlicerData data, int sliceIndex)
        {
            data.VolumesOfInterest.Add(sliceIndex);
        }
    }

    public class TuningStep
    {
        public string Name;
        public TuningParameter[] Parameters;

        public TuningStep(object algorithm, string name, TuningParameter[] parameters, Func<IRenderingItem[]> overlays)
        {
            Name = name;
            Parameters = parameters;
        }
    }

    public class MultiFrameTuningStep : TuningStep
    {
        public Func<Frame, IRenderingItem[]> Overlays;

        public MultiFrameTuningStep(object algorithm, string name, TuningParameter[] parameters, Func<Frame, IRenderingItem[]> overlays)
            : base(algorithm, name, parameters, null)
        {
            Overlays = overlays;
        }
    }

    public class AlgException : Exception
    {
        public AlgException(string message) : base(message)
        {
        }
    }
}

namespace Cytatec.Algorithms.Media3D
{
    public class Volume
    {
        public readonly int XSize, YSize, ZSize;
        public readonly Vector3D VoxelSize;
        private readonly Bitmap[] slices;

        public Volume(Bitmap[] slices, Vector3D voxelSize)
        {
            this.slices = slices;
            XSize = slices[0].Width;
            YSize = slices[0].Height;
            ZSize = slices.Length;
            VoxelSize = voxelSize;
        }

        public IEnumerable<Frame> GetSlices(Rect3D box, Quaternion rotation, CancellationToken cancellationToken)
        {
            for (var z = Math.Max((int)box.Z, 0); z < Math.Min(box.Z + box.SizeZ, ZSize); z++)
                yield return new Frame { Image = slices[z], Infos = { CenterZ = (z - (ZSize - 1) / 2.0) * VoxelSize.Z } };
        }
    }
}

namespace Cytatec.GraphicsProcessing.Imaging
{
    public class FrameInfos
    {
        public double CenterZ;
    }

    public class Frame : IDisposable
    {
        public Bitmap Image;
        public readonly FrameInfos Infos = new FrameInfos();

        public void Dispose()
        {
        }
    }
}

namespace Cytatec.Imaging.Rendering
{
    public interface IRenderingItem
    {
    }
}

namespace Cytatec.Common.Windows.Forms.Rendering
{
    public class RectangleMarker : IRenderingItem
    {
        public Rectangle Rectangle;
        public Color Color;

        public RectangleMarker(Rectangle rectangle, Color color)
        {
            Rectangle = rectangle;
            Color = color;
        }
    }

    public class TextMarker : IRenderingItem
    {
        public string Text;
        public Color Color;

        public TextMarker(string text, PointF location, Font font, Color color)
        {
            Text = text;
            Color = color;
        }
    }
}

namespace Cytatec.Algorithms.Halcon
{
    public static class Tools
    {
        public static HObject ToHObject(Frame frame, bool copy)
        {
            return HObject.Image(frame.Image.Size, (row, column) => frame.Image.GetPixel(column, row).R);
        }
    }
}

namespace System.Windows.Media.Media3D
{
    public struct Rect3D
    {
        public readonly double Z, SizeZ;

        /// <summary>
        /// Keeps only Z and SizeZ, whereas WPF's Rect3D also keeps X, Y, SizeX and SizeY.
        /// </summary>
        public Rect3D(double x, double y, double z, double sizeX, double sizeY, double sizeZ)
        {
            Z = z;
            SizeZ = sizeZ;
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion Identity;
    }

    public struct Vector3D
    {
        public readonly double Z;

        /// <summary>
        /// Keeps only Z, whereas WPF's Vector3D also keeps X and Y.
        /// </summary>
        public Vector3D(double x, double y, double z)
        {
            Z = z;
        }
    }
}
