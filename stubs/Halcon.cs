// Replacement of the HALCON calls made, computing for real. A function is its Y values at X = 0, 1, ...
using System;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    public class HalconException : Exception
    {
        public HalconException(string message) : base(message)
        {
        }
    }

    public class HObject : IDisposable
    {
        public double[,] Gray;
        public Rectangle Domain;

        public static HObject Image(Size size, Func<int, int, double> gray)
        {
            var image = new HObject { Gray = new double[size.Height, size.Width], Domain = new Rectangle(Point.Empty, size) };
            for (var i = 0; i < image.Gray.Length; i++)
                image.Gray[i / size.Width, i % size.Width] = gray(i / size.Width, i % size.Width);
            return image;
        }

        /// <summary>
        /// Does nothing in this stub, whereas HALCON's HObject.Dispose frees the native image
        /// object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class HTuple
    {
        public readonly double[] Values;

        public HTuple(params double[] values)
        {
            Values = values;
        }

        public HTuple this[int index]
        {
            get
            {
                if (index < 0 || index >= Values.Length)
                    throw new HalconException("tuple index out of range");
                return new HTuple(Values[index]);
            }
        }

        public static implicit operator HTuple(int value)
        {
            return new HTuple(value);
        }

        public static implicit operator int(HTuple tuple)
        {
            return (int)tuple.Values[0];
        }
    }

    public static class HOperatorSet
    {
        public static void GenRectangle1(out HObject rectangle, int row1, int column1, int row2, int column2)
        {
            rectangle = new HObject { Domain = Rectangle.FromLTRB(column1, row1, column2 + 1, row2 + 1) };
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            imageReduced = new HObject { Gray = image.Gray, Domain = Rectangle.Intersect(image.Domain, region.Domain) };
        }

        public static void CropDomain(HObject image, out HObject imagePart)
        {
            imagePart = HObject.Image(image.Domain.Size, (row, column) => image.Gray[image.Domain.Top + row, image.Domain.Left + column]);
        }

        public static void DiffOfGauss(HObject image, out HObject diffOfGauss, double sigma, double sigFactor)
        {
            var narrow = Smooth(image.Gray, sigma);
            var wide = Smooth(image.Gray, sigma * sigFactor);
            diffOfGauss = HObject.Image(image.Domain.Size, (row, column) => narrow[row, column] - wide[row, column]);
        }

        public static void Intensity(HObject regions, HObject image, out HTuple mean, out HTuple deviation)
        {
            HObject part;
            ReduceDomain(image, regions, out part);
            CropDomain(part, out part);
            var values = part.Gray.Cast<double>().DefaultIfEmpty().ToArray();
            var average = values.Average();
            mean = new HTuple(average);
            deviation = new HTuple(Math.Sqrt(values.Average(v => Math.Pow(v - average, 2))));
        }

        public static void TupleConcat(HTuple t1, HTuple t2, out HTuple concat)
        {
            concat = new HTuple(t1.Values.Concat(t2.Values).ToArray());
        }

        public static void CreateFunct1dArray(HTuple yValues, out HTuple function)
        {
            function = yValues;
        }

        public static void Funct1dToPairs(HTuple function, out HTuple xValues, out HTuple yValues)
        {
            xValues = new HTuple(Enumerable.Range(0, function.Values.Length).Select(x => (double)x).ToArray());
            yValues = function;
        }

        public static void TupleSortIndex(HTuple tuple, out HTuple indices)
        {
            indices = new HTuple(Enumerable.Range(0, tuple.Values.Length).OrderBy(i => tuple.Values[i]).Select(i => (double)i).ToArray());
        }

        public static void TupleLength(HTuple tuple, out HTuple length)
        {
            length = tuple.Values.Length;
        }

        // Each pass smooths the rows, edges continued, and turns the image.
        private static double[,] Smooth(double[,] gray, double sigma)
        {
            var radius = (int)Math.Ceiling(3 * sigma);
            var weights = Enumerable.Range(-radius, 2 * radius + 1).Select(k => Math.Exp(-k * k / (2 * sigma * sigma))).ToArray();
            var sum = weights.Sum();
            for (var pass = 0; pass < 2; pass++)
            {
                var rows = gray;
                gray = HObject.Image(new Size(rows.GetLength(0), rows.GetLength(1)), (row, column) =>
                    weights.Select((weight, k) => weight * rows[column, Math.Min(Math.Max(row + k - radius, 0), rows.GetLength(1) - 1)]).Sum() / sum).Gray;
            }
            return gray;
        }
    }
}
