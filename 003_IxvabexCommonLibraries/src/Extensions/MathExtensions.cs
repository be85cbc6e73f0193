/*
 * Static helpers for numeric lists and sensor records: summary statistics, moving averages and
 * moving variance, least-squares and polynomial fits, resampling onto fixed time steps,
 * differencing and running sums, and conversion of quaternions to Tait-Bryan angles. The class has
 * no fields, so the methods share no state, and none changes its input except AddOrSet, which
 * grows and writes the list it is given. The resampling methods walk a time-ordered record list
 * with one forward index and pass each bracketing pair of records to the shared GetPointOnLine for
 * linear interpolation. The 1 ms overloads forward to the interval overloads, and LinearDetrend
 * builds on LinearRegression.
 */
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using Ixvabex.Common.Libraries.TestData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvabex.Common.Libraries.Extensions
{
    public static class MathExtensions
    {
        public static double StdDev(this IEnumerable<int> values)
        {
            // Widens each int to double so both overloads share one sample standard deviation.
            return StdDev(values.Select(x => (double)x));
        }
        /// <summary>
        /// Sample standard deviation, dividing by n - 1. For example, {2,4,4,4,5,5,7,9} has mean 5
        /// and squared deviations summing to 32, giving sqrt(32 / 7) ≈ 2.138. The input is
        /// enumerated several times, so a lazy sequence is evaluated again on each pass.
        /// </summary>
        public static double StdDev(this IEnumerable<double> values)
        {
            double ret = 0;
            // With zero or one value the n - 1 divisor would be zero or negative, so those cases
            // return 0 instead.
            if (values.Count() > 1)
            {
                //Compute the Average      
                double avg = values.Average();
                //Perform the Sum of (value-avg)_2_2      
                double sum = values.Sum(d => Math.Pow(d - avg, 2));
                //Put it all together      
                ret = Math.Sqrt((sum) / (values.Count() - 1));
            }
            return ret;
        }

        public static double Median(this IEnumerable<double> values)
        {
            // Sorts a copy; the caller's sequence keeps its order.
            var valueList = values.OrderBy(x => x).ToList();
            // An even count averages the two middle values, so {3,1,2,4} sorts to 1,2,3,4 and
            // gives (2 + 3) / 2 = 2.5. An empty input takes this branch and indexes position -1,
            // which throws.
            if (valueList.Count % 2 == 0)
                return (valueList[(valueList.Count / 2) - 1] + valueList[valueList.Count / 2]) / 2;
            else
                return valueList[valueList.Count / 2];
        }

        /// <summary>
        /// Returns records values from first to last inclusive with equal steps, for example (0,
        /// 10, 5) gives 0, 2.5, 5, 7.5, 10.
        /// </summary>
        public static List<double> GetLinearlySpacedData(double first, double last, int records)
        {
            List<double> newList = new List<double>();

            // Dividing by records - 1 rather than records is what makes the last value land
            // exactly on last.
            double spacing = (last - first) / (records - 1);
            for (int i = 0; i < records; i++)
            {
                newList.Add(first + spacing * i);
            }

            return newList;
        }

        /// <summary>
        /// Calculates the moving average of a stream of values
        /// </summary>
        /// <param name="values"></param>
        /// <param name="windowSize"></param>
        /// <returns></returns>
        public static List<double> MovMean(this IEnumerable<double> values, int windowSize)
        {
            // The window holds windowSize + 1 values, that is the current value plus windowSize
            // values before it.
            windowSize = windowSize + 1;
            double total = 0;
            // Trailing average: the sum is updated by adding the new value and subtracting the one
            // leaving, so each step costs O(1). With windowSize 2 and values 1,2,3,4 the output is
            // 1, 1.5, 2, 3, the last being the mean of 2,3,4.
            Queue<double> window = new Queue<double>(windowSize);
            List<double> averagesList = new List<double>();
            foreach (var value in values)
            {
                if (window.Count == windowSize)
                {
                    total -= window.Dequeue();
                }
                total += value;
                window.Enqueue(value);
                // Dividing by window.Count rather than the full size means early outputs average
                // only the values seen so far instead of padding with zeros.
                averagesList.Add(total / window.Count);
            }
            return averagesList;
        }

        /// <summary>
        /// Calculates the moving average of a data set. The window size is centered on a given point so that it amounts to 
        /// an equal number of records before and after it. WindowSize should be odd in these cases
        /// </summary>
        /// <param name="values"></param>
        /// <param name="windowSize"></param>
        /// <returns></returns>
        public static List<double> MovMean2(this List<double> values, int windowSize)
        {
            // An even size is raised by one so the window has the same number of values on each
            // side of the centre, for example 4 becomes 5 with two on each side.
            if (windowSize % 2 == 0) windowSize = windowSize + 1;
            int windowSizeHalved = windowSize / 2;
            double total = 0;
            Queue<double> window = new Queue<double>(windowSize);
            List<double> averagesList = new List<double>();
            // Preloads the values before the first look-ahead; the list must hold at least
            // windowSizeHalved values or this indexing throws.
            for (int i = 0; i < windowSizeHalved; i++)
            {
                total += values[i];
                window.Enqueue(values[i]);
            }
            // At each index i the window should span i - windowSizeHalved to i + windowSizeHalved,
            // clipped to the list. With size 5 and six values, outputs average indices 0-2, 0-3,
            // 0-4, 1-5, 2-5 and 3-5.
            for (int i = 0; i < values.Count; i++)
            {
                int lookAheadIndex = i + windowSizeHalved;
                if (lookAheadIndex < values.Count)
                {
                    // The dequeue before adding keeps the count at windowSize once full; near the
                    // start the window is allowed to grow, which gives the narrower leading
                    // averages.
                    if (window.Count == windowSize)
                    {
                        total -= window.Dequeue();
                    }
                    total += values[lookAheadIndex];
                    window.Enqueue(values[lookAheadIndex]);
                }
                else
                {
                    // Past the end nothing is added, and the oldest value is dropped only once it
                    // falls behind the window. This keeps the averages centered until the last point.
                    if (i > windowSizeHalved) total -= window.Dequeue();
                }
                averagesList.Add(total / window.Count);
            }
            return averagesList;
        }

        /// <summary>
        /// Calculates the moving average of a stream of values, with a defined look ahead and look behind window Size
        /// from the current point.  This allows the current point to be completely dependent and centered on the dataset.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="lookAhead"></param>
        /// <param name="lookBehind"></param>
        /// <returns></returns>
        public static List<double> MovMean3(this List<double> values, int lookAhead, int lookBehind)
        {
            // Same scheme as MovMean2 but with separate look-ahead and look-behind counts, so the
            // centre can be offset. With lookAhead 1 and lookBehind 2 the window holds 4 values: i
            // - 2 to i + 1.
            int windowSize = lookAhead + 1 + lookBehind;
            double total = 0;
            Queue<double> window = new Queue<double>(windowSize);
            List<double> averagesList = new List<double>();
            // Preloads the first lookAhead values; the list needs at least that many entries.
            for (int i = 0; i < lookAhead; i++)
            {
                total += values[i];
                window.Enqueue(values[i]);
            }
            for (int i = 0; i < values.Count; i++)
            {
                int lookAheadIndex = i + lookAhead;
                if (lookAheadIndex < values.Count)
                {
                    if (window.Count == windowSize)
                    {
                        total -= window.Dequeue();
                    }
                    total += values[lookAheadIndex];
                    window.Enqueue(values[lookAheadIndex]);
                }
                else
                {
                    // Once no value is ahead, the oldest value is dropped only after it has fallen
                    // more than lookBehind places behind, mirroring the shrinking window of
                    // MovMean2.
                    if (i > lookBehind) total -= window.Dequeue();
                }
                averagesList.Add(total / window.Count);
            }
            return averagesList;
        }

        /// <summary>
        /// Same windowing as MovMean3, but each output is MathNet's population variance (divisor n)
        /// of the values in the window rather than their mean, so no running total is kept.
        /// </summary>
        public static List<double> MovVariance(this List<double> values, int lookAhead, int lookBehind)
        {
            int windowSize = lookAhead + 1 + lookBehind;
            // A window larger than the list is replaced by one that preloads every value: the
            // first output is the variance of the whole list, and each later step drops one value
            // from the front.
            if(windowSize > values.Count)
            {
                windowSize = values.Count;
                lookAhead = values.Count;
                lookBehind = 0;
            }

            Queue<double> window = new Queue<double>(windowSize);
            List<double> averagesList = new List<double>();
            for (int i = 0; i < lookAhead; i++)
            {
                window.Enqueue(values[i]);
            }
            for (int i = 0; i < values.Count; i++)
            {
                int lookAheadIndex = i + lookAhead;
                if (lookAheadIndex < values.Count)
                {
                    if (window.Count == windowSize)
                    {
                        window.Dequeue();
                    }
                    window.Enqueue(values[lookAheadIndex]);
                }
                else
                {
                    if (i > lookBehind) window.Dequeue();
                }
                // PopulationVariance is recomputed over the whole queue every step, so each output
                // costs time proportional to the window size.
                averagesList.Add(Statistics.PopulationVariance(window));
            }
            return averagesList;
        }

        /// <summary>
        /// Gets a new dataset that has points evenly spaced apart by a defined interval. New data points are linearly
        /// interpolated between the surrounding records.
        /// </summary>
        /// <param name="realData"></param>
        /// <param name="interval"></param>
        /// <param name="tFirst"></param>
        /// <param name="tLast"></param>
        /// <returns></returns>
        public static List<MotionData> GetEvenlySpacedData(this List<MotionData> realData, double interval, double tFirst, double tLast, bool isAccel = true)
        {
            // Records must be in ascending SensorTimestampMs order; the inner loop only moves
            // forward. Samples are produced at tFirst, tFirst + interval, ... while below tLast,
            // so tLast itself is not emitted.
            var data = new List<MotionData>();
            if (realData.Count < 2) return data;
            var t = tFirst;
            // Starting at 1 lets record1 be index currentIndex - 1 without a lower bound check.
            var currentIndex = 1;
            while (t < tLast)
            {
                // Advances to the first record later than t, so record1 and record2 bracket t.
                // tLast must not exceed the last record's timestamp or the index runs past the end
                // and throws.
                while (realData[currentIndex].SensorTimestampMs <= t)
                {
                    currentIndex++;
                }
                var record1 = realData[currentIndex - 1];
                var record2 = realData[currentIndex];
                // Every sample gets a timestamp; only the acceleration or the rotation axes are
                // interpolated, chosen by isAccel, and a sample whose bracketing records lack the
                // chosen data keeps only its timestamp.
                var point = new MotionData { SensorTimestampMs = t };
                // The check on the Json X property of both neighbours guards all three axes
                // together.
                if (isAccel && record1.JsonAccelerationX != null && record2.JsonAccelerationX != null)
                {
                    point.AccelerationX = GetPointOnLine(t, record1.AccelerationX, record1.SensorTimestampMs, record2.AccelerationX, record2.SensorTimestampMs);
                    point.AccelerationY = GetPointOnLine(t, record1.AccelerationY, record1.SensorTimestampMs, record2.AccelerationY, record2.SensorTimestampMs);
                    point.AccelerationZ = GetPointOnLine(t, record1.AccelerationZ, record1.SensorTimestampMs, record2.AccelerationZ, record2.SensorTimestampMs);
                }
                if (!isAccel && record1.JsonRotationX != null && record2.JsonRotationX != null)
                {
                    point.RotationX = GetPointOnLine(t, record1.RotationX, record1.SensorTimestampMs, record2.RotationX, record2.SensorTimestampMs);
                    point.RotationY = GetPointOnLine(t, record1.RotationY, record1.SensorTimestampMs, record2.RotationY, record2.SensorTimestampMs);
                    point.RotationZ = GetPointOnLine(t, record1.RotationZ, record1.SensorTimestampMs, record2.RotationZ, record2.SensorTimestampMs);
                }

                data.Add(point);
                t = t + interval;
            }
            return data;
        }

        /// <summary>
        /// Gets a new dataset that has points evenly spaced apart by a defined interval. New data points are linearly
        /// interpolated between the surrounding records.
        /// </summary>
        /// <param name="realData"></param>
        /// <param name="interval"></param>
        /// <param name="tFirst"></param>
        /// <param name="tLast"></param>
        /// <returns></returns>
        public static List<QuaternionData> GetEvenlySpacedData(this List<QuaternionData> realData, double interval, double tFirst, double tLast)
        {
            var data = new List<QuaternionData>();
            // Unlike the MotionData version, two records are treated as too few here and return an
            // empty list.
            if (realData.Count <= 2) return data;
            var t = tFirst;
            var currentIndex = 1;
            while (t < tLast)
            {
                while (realData[currentIndex].SensorTimestampMs <= t)
                {
                    currentIndex++;
                }
                var record1 = realData[currentIndex - 1];
                var record2 = realData[currentIndex];
                var point = new QuaternionData { SensorTimestampMs = t };
                // Each quaternion component is interpolated independently, so results between
                // records are generally not unit length.
                point.QW = GetPointOnLine(t, record1.QW, record1.SensorTimestampMs, record2.QW, record2.SensorTimestampMs);
                point.QX = GetPointOnLine(t, record1.QX, record1.SensorTimestampMs, record2.QX, record2.SensorTimestampMs);
                point.QY = GetPointOnLine(t, record1.QY, record1.SensorTimestampMs, record2.QY, record2.SensorTimestampMs);
                point.QZ = GetPointOnLine(t, record1.QZ, record1.SensorTimestampMs, record2.QZ, record2.SensorTimestampMs);


                data.Add(point);
                t = t + interval;
            }
            return data;
        }

        /// <summary>
        /// Resamples a short window of records at 1 ms steps strictly between startTicks and
        /// endTimeStamp, so consecutive windows that start at the previous last point join
        /// without repeats.
        /// </summary>
        public static List<MotionData> GetEvenlySpacedData(this List<MotionData> realData, double startTicks, double endTimeStamp, bool isAccel = true)
        {
            // For example startTicks 100 and endTimeStamp 105 gives samples at 101, 102, 103 and
            // 104.
            return realData.GetEvenlySpacedData(1, startTicks + 1, endTimeStamp, isAccel);
        }

        /// <summary>
        /// Quaternion form of the windowed resampling above.
        /// </summary>
        public static List<QuaternionData> GetEvenlySpacedData(this List<QuaternionData> realData, double startTicks, double endTimeStamp)
        {
            return realData.GetEvenlySpacedData(1, startTicks + 1, endTimeStamp);
        }

        /// <summary>
        /// Gets a new dataset that has points evenly spaced apart by a defined interval. New data points are linearly
        /// interpolated between the surrounding records. OccurredOn Version
        /// </summary>
        /// <param name="realData"></param>
        /// <param name="interval"></param>
        /// <param name="testStartedDate"></param>
        /// <param name="isAccel"></param>
        /// <returns></returns>
        public static List<MotionData> GetEvenlySpacedData_OccurredOn(this List<MotionData> realData, double interval, DateTime testStartedDate, bool isAccel)
        {
            // Same walk as GetEvenlySpacedData, but times come from OccurredOn expressed through
            // GetMsSince relative to testStartedDate, and the range is the first and last record
            // of the list.
            var data = new List<MotionData>();
            if (realData.Count <= 2) return data;
            var tFirst = realData.First().OccurredOn.GetMsSince(testStartedDate);
            var tLast = realData.Last().OccurredOn.GetMsSince(testStartedDate);
            var t = tFirst;
            var currentIndex = 1;
            while (t < tLast)
            {
                while (realData[currentIndex].OccurredOn.GetMsSince(testStartedDate) <= t)
                {
                    currentIndex++;
                }
                var record1 = realData[currentIndex - 1];
                var record2 = realData[currentIndex];
                // The resampled time is turned back into a DateTime by adding the offset to
                // testStartedDate.
                var point = new MotionData { OccurredOn = testStartedDate.AddMilliseconds(t) };
                if (isAccel && record1.JsonAccelerationX != null && record2.JsonAccelerationX != null)
                {
                    point.AccelerationX = GetPointOnLine(t, record1.AccelerationX, record1.OccurredOn.GetMsSince(testStartedDate), record2.AccelerationX, record2.OccurredOn.GetMsSince(testStartedDate));
                    point.AccelerationY = GetPointOnLine(t, record1.AccelerationY, record1.OccurredOn.GetMsSince(testStartedDate), record2.AccelerationY, record2.OccurredOn.GetMsSince(testStartedDate));
                    point.AccelerationZ = GetPointOnLine(t, record1.AccelerationZ, record1.OccurredOn.GetMsSince(testStartedDate), record2.AccelerationZ, record2.OccurredOn.GetMsSince(testStartedDate));
                }
                if (!isAccel && record1.JsonRotationX != null && record2.JsonRotationX != null)
                {
                    point.RotationX = GetPointOnLine(t, record1.RotationX, record1.OccurredOn.GetMsSince(testStartedDate), record2.RotationX, record2.OccurredOn.GetMsSince(testStartedDate));
                    point.RotationY = GetPointOnLine(t, record1.RotationY, record1.OccurredOn.GetMsSince(testStartedDate), record2.RotationY, record2.OccurredOn.GetMsSince(testStartedDate));
                    point.RotationZ = GetPointOnLine(t, record1.RotationZ, record1.OccurredOn.GetMsSince(testStartedDate), record2.RotationZ, record2.OccurredOn.GetMsSince(testStartedDate));
                }

                data.Add(point);
                t = t + interval;
            }
            // After the loop t is at or past tLast. When the steps land exactly on tLast and a
            // record sits at that offset, that first matching record is appended as it is, so the
            // series ends on the final real point; the exact equality test means fractional
            // intervals that drift by rounding skip this.
            if (t == tLast && realData.Any(x => x.OccurredOn.GetMsSince(testStartedDate) == t))
            {
                var lastPoint = realData.FirstOrDefault(x => x.OccurredOn.GetMsSince(testStartedDate) == t);
                if (lastPoint != null)
                    data.Add(lastPoint);
            }

            return data;
        }

        /// <summary>
        /// Gets a new dataset that has points evenly spaced apart by a defined interval. New data points are linearly
        /// interpolated between the surrounding records. OccurredOn Version
        /// </summary>
        /// <param name="realData"></param>
        /// <param name="interval"></param>
        /// <param name="testStartedDate"></param>
        /// <returns></returns>
        public static List<QuaternionData> GetEvenlySpacedData_OccurredOn(this List<QuaternionData> realData, double interval, DateTime testStartedDate)
        {
            var data = new List<QuaternionData>();
            if (realData.Count <= 2) return data;
            var tFirst = realData.First().OccurredOn.GetMsSince(testStartedDate);
            var tLast = realData.Last().OccurredOn.GetMsSince(testStartedDate);
            var t = tFirst;
            // Starting at 0 still works because the first record's offset equals tFirst, so the
            // inner loop always advances at least once before currentIndex - 1 is read.
            var currentIndex = 0;
            while (t < tLast)
            {
                while (realData[currentIndex].OccurredOn.GetMsSince(testStartedDate) <= t)
                {
                    currentIndex++;
                }
                var record1 = realData[currentIndex - 1];
                var record2 = realData[currentIndex];
                var point = new QuaternionData { OccurredOn = testStartedDate.AddMilliseconds(t) };
                point.QW = GetPointOnLine(t, record1.QW, record1.OccurredOn.GetMsSince(testStartedDate), record2.QW, record2.OccurredOn.GetMsSince(testStartedDate));
                point.QX = GetPointOnLine(t, record1.QX, record1.OccurredOn.GetMsSince(testStartedDate), record2.QX, record2.OccurredOn.GetMsSince(testStartedDate));
                point.QY = GetPointOnLine(t, record1.QY, record1.OccurredOn.GetMsSince(testStartedDate), record2.QY, record2.OccurredOn.GetMsSince(testStartedDate));
                point.QZ = GetPointOnLine(t, record1.QZ, record1.OccurredOn.GetMsSince(testStartedDate), record2.QZ, record2.OccurredOn.GetMsSince(testStartedDate));

                data.Add(point);
                t = t + interval;
            }
            if (t == tLast && realData.Any(x => x.OccurredOn.GetMsSince(testStartedDate) == t))
            {
                // The appended element is the record object itself, not a copy, so it is shared
                // with realData.
                var lastPoint = realData.FirstOrDefault(x => x.OccurredOn.GetMsSince(testStartedDate) == t);
                if (lastPoint != null)
                    data.Add(lastPoint);
            }

            return data;
        }

        /// <summary>
        /// Straight-line value at t through (t1, x1) and (t2, x2). For example x1 10 at t1 0 and x2
        /// 20 at t2 4 give 12.5 at t 1. Values of t outside t1..t2 extrapolate along the same line.
        /// </summary>
        private static double GetPointOnLine(double t, double x1, double t1, double x2, double t2)
        {
            return x1 + (t - t1) * (x2 - x1) / (t2 - t1);
        }

        /// <summary>
        /// Uses each value's position 0, 1, 2, ... as x, fits a least-squares line and returns the
        /// residuals. For y = 1,3,5 the fit is 1 + 2x, so every residual is 0.
        /// </summary>
        public static List<double> LinearDetrend(this List<double> yVals)
        {
            double intercept, slope, rsq;
            var xVals = yVals.Select((v, i) => (double)i).ToArray();
            LinearRegression(xVals, yVals.ToArray(), 0, xVals.Count(), out rsq, out intercept, out slope);
            List<double> yTrends = new List<double>();
            List<double> linearFitYs = xVals.Select(x => intercept + slope * x).ToList();
            for (int i = 0; i < xVals.Length; i++)
            {
                yTrends.Add(yVals[i] - linearFitYs[i]);
            }
            return yTrends;
        }

        /// <summary>
        /// Fits a second order polynomial to the data and returns its coefficients
        /// </summary>
        /// <param name="xdata"></param>
        /// <param name="ydata"></param>
        /// <returns></returns>
        public static double[] QuadraticRegression(double[] xdata, double[] ydata)
        {
            // Least-squares fit of degree 2 by QR; MathNet returns coefficients in ascending power
            // order, constant first.
            var parameters = MathNet.Numerics.Fit.Polynomial(
                xdata,
                ydata,
                2,
                MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
            return parameters;
        }

        /// <summary>
        /// Degree 3 form of QuadraticRegression, with the same coefficient order.
        /// </summary>
        public static double[] CubicRegression(double[] xdata, double[] ydata)
        {
            var parameters = MathNet.Numerics.Fit.Polynomial(
                xdata,
                ydata,
                3,
                MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
            return parameters;
        }


        //y = (x^T x)^-1 x^T y
        public static double[] Polyfit(double[] x, double[] y, int degree)
        {
            // Vandermonde matrix: row i holds 1, x[i], x[i]^2, ..., x[i]^degree, so the result's
            // coefficients are in ascending power order.
            var M = new DenseMatrix(x.Length, (degree + 1));
            for (int i = 0; i < M.RowCount; i++)
            {
                for (var j = 0; j <= degree; j++)
                    M[i, j] = Math.Pow(x[i], j);
            }

            var b = new DenseVector(y).ToColumnMatrix();
            // Thin QR of M gives an upper-triangular square R.
            var qr = M.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin);
            var A = qr.R.SubMatrix(0, degree + 1, 0, degree + 1);
            // M times the inverse of R reproduces the orthonormal Q factor.
            var Qt = M.Multiply(A.Inverse());
            // Solves R c = Q^T y, the least-squares coefficients, without forming M^T M.
            var D = A.Inverse().Multiply(Qt.TransposeThisAndMultiply(b));
            return D.Column(0).ToArray();
        }

        public static List<double> CubicSplineInterpolate(IEnumerable<double> xdata, IEnumerable<double> ydata, IEnumerable<double> newPoints)
        {
            // Builds one MathNet cubic spline through the (xdata, ydata) pairs and evaluates it at
            // each requested point in order.
            var interp = MathNet.Numerics.Interpolate.CubicSpline(xdata, ydata);
            var newValues = new List<double>();
            foreach (var newPoint in newPoints)
            {
                newValues.Add(interp.Interpolate(newPoint));
            }
            return newValues;
        }

        /// <summary>
        /// Creates a new data set of a given size using a linear sampling of a given data set
        /// </summary>
        /// <param name="realData"></param>
        /// <param name="newPoints"></param>
        /// <returns></returns>
        public static List<double> LinearResample(this List<double> realData, int newPoints)
        {
            // Treats each value's index as its time and samples newPoints values at steps of Count
            // / newPoints, starting with the first value copied as it is. With four values and
            // newPoints 2, the step is 2 and the output is values[0] and values[2].
            var data = new List<double>();
            // Lists of two or fewer values return empty.
            if (realData.Count <= 2) return data;
            var indices = realData.Select((x, n) => n).ToList();
            var spacing = (double)realData.Count / (double)newPoints;
            data.Add(realData[0]);
            int newPointIndex = 1;
            double adjustedTime = indices[0] + spacing * newPointIndex;
            int currentIndex = 1;
            while (newPointIndex < newPoints)
            {
                // The bound on currentIndex stops at the last pair, so sample positions past the
                // final index are extrapolated from the last two values.
                while (indices[currentIndex] < adjustedTime && currentIndex < indices.Count - 1)
                {
                    currentIndex++;
                }
                var value1 = realData[currentIndex - 1];
                var value2 = realData[currentIndex];
                var newValue = GetPointOnLine(adjustedTime, value1, currentIndex - 1, value2, currentIndex);
                data.Add(newValue);
                newPointIndex++;
                // Positions are recomputed from the index rather than accumulated, so rounding
                // error does not build up across samples.
                adjustedTime = newPointIndex * spacing;
            }
            return data;
        }

        /// <summary>
        /// Ordinary least-squares line over the range from inclusiveStart up to but not including
        /// exclusiveEnd, from running sums. For x 0,1,2 and y 1,3,5: Σx 3, Σy 9, Σxy 13, Σx² 5, so
        /// sCo = 13 - 27/3 = 4, ssX = 5 - 9/3 = 2, slope 2, intercept 3 - 2·1 = 1, and r² = 1.
        /// </summary>
        public static void LinearRegression(double[] xVals, double[] yVals,
                                              int inclusiveStart, int exclusiveEnd,
                                              out double rsquared, out double yintercept,
                                              out double slope)
        {
            double sumOfX = 0;
            double sumOfY = 0;
            double sumOfXSq = 0;
            double sumOfYSq = 0;
            double ssX = 0;
            double ssY = 0;
            double sumCodeviates = 0;
            double sCo = 0;
            double count = exclusiveEnd - inclusiveStart;

            for (var ctr = inclusiveStart; ctr < exclusiveEnd; ctr++)
            {
                double x = xVals[ctr];
                double y = yVals[ctr];
                sumCodeviates += x * y;
                sumOfX += x;
                sumOfY += y;
                sumOfXSq += x * x;
                sumOfYSq += y * y;
            }
            ssX = sumOfXSq - ((sumOfX * sumOfX) / count);
            ssY = sumOfYSq - ((sumOfY * sumOfY) / count);
            // Pearson r numerator and denominator in raw-sum form, squared below to give r².
            double RNumerator = (count * sumCodeviates) - (sumOfX * sumOfY);
            double RDenom = (count * sumOfXSq - (sumOfX * sumOfX))
             * (count * sumOfYSq - (sumOfY * sumOfY));
            sCo = sumCodeviates - ((sumOfX * sumOfY) / count);

            double meanX = sumOfX / count;
            double meanY = sumOfY / count;
            double dblR = RNumerator / Math.Sqrt(RDenom);
            rsquared = dblR * dblR;
            // The fitted line passes through the mean point, so the intercept follows from the
            // slope and the two means.
            yintercept = meanY - ((sCo / ssX) * meanX);
            slope = sCo / ssX;
        }


        /// <summary>
        /// Running total, each value scaled before adding. For example 1,2,3 with scalingFactor 0.5
        /// gives 0.5, 1.5, 3.
        /// </summary>
        public static List<double> CumulativeSum(this IEnumerable<double> values, double scalingFactor = 1)
        {
            var newList = new List<double>();
            double total = 0;
            foreach (var val in values)
            {
                total = total + (val * scalingFactor);
                newList.Add(total);
            }
            return newList;
        }

        /// <summary>
        /// Differences between neighbours, one fewer than the input, so 1,4,9 gives 3,5; empty and
        /// single-item lists give an empty result.
        /// </summary>
        public static List<double> GetChangeBetweenItems(this List<double> values)
        {
            var returnList = new List<double>();
            for (int i = 1; i < values.Count; i++)
            {
                returnList.Add(values[i] - values[i - 1]);
            }
            return returnList;
        }

        public static List<int> GetChangeBetweenItems(this List<int> values)
        {
            var returnList = new List<int>();
            for (int i = 1; i < values.Count; i++)
            {
                returnList.Add(values[i] - values[i - 1]);
            }
            return returnList;
        }

        /// <summary>
        /// Marks non-matching items with -1 and filters them out, returning the matching positions
        /// in ascending order; for example values 5,8,5 with x == 5 give 0 and 2.
        /// </summary>
        public static int[] FindAllIndexof<T>(this IEnumerable<T> values, Func<T, bool> func) =>
            values.Select((b, i) => func(b) ? i : -1).Where(i => i != -1).ToArray();

        /// <summary>
        /// Does a piecewise operation on two lists of doubles.  If one does not extend to the other,
        /// then it extends the shorter list by the proper number of zeros to perform the operations
        /// ex. 
        ///   If opertion is add and list1.Count == 10, and list2.Count == 8, then the new list would be 
        ///   { l1[1]+l2[1], l1[2]+l2[2], l1[3]+l2[3], l1[4]+l2[4], l1[5]+l2[5], l1[6]+l2[6], l1[7]+l2[7], l1[8], l1[9] }
        /// </summary>
        /// <param name="values1"></param>
        /// <param name="values2"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static List<double> DoPiecewiseOperation(this List<double> values1, List<double> values2, Func<double, double, double> operation)
        {
            var returnList = new List<double>();
            var maxCount = Math.Max(values1.Count, values2.Count);
            for (int i = 0; i < maxCount; i++)
            {
                // Past the end of the shorter list 0 stands in for its value, so with subtraction
                // a longer second list contributes 0 - values2[i].
                returnList.Add(operation(i < values1.Count ? values1[i] : 0, i < values2.Count ? values2[i] : 0));
            }
            
            return returnList;
        }

        /// <summary>
        /// Pads with default(T) until the index exists, then writes it. For example an empty
        /// List&lt;int&gt; with index 2 and value 5 becomes 0, 0, 5. A negative index skips the
        /// loop and the assignment throws.
        /// </summary>
        public static void AddOrSet<T>(this List<T> list, int index, T value)
        {
            while (index + 1 > list.Count)
            {
                list.Add(default(T));
            }
            list[index] = value;
        }

        /// <summary>
        /// Enumerable.Average throws on an empty sequence, so the Any check returns 0 in that case.
        /// </summary>
        public static double AverageOrZero(this IEnumerable<double> list) =>
            !list.Any() ? 0 : list.Average();

        public class TaitBryanAngleData
        {
            public double phi { get; set; }
            public double theta { get; set; }
            public double psi { get; set; }

            public double ts { get; set; }
        }

        /// <summary>
        /// Converts a quaternion to Z-Y-X Tait-Bryan angles in radians: psi about z, theta about y,
        /// phi about x. The identity (1,0,0,0) gives all zeros; a 90° turn about z (qw = qz ≈
        /// 0.7071) gives psi = atan2(1, 0) = π/2 with theta and phi 0.
        /// </summary>
        public static TaitBryanAngleData GetTaitBryanAngles(double qw, double qx, double qy, double qz)
        {
            // Equals the sine of theta for a unit quaternion.
            var e3e2 = -2 * (qx * qz - qw * qy);

            //Due to slight floating point error sometimes we end up with angle values > 90deg for theta.  
            //This leads to an undefined angle indeterminate  value of NaN.  Clamp the value to avoid the error.
            if (e3e2 < -1) e3e2 = -1; if (e3e2 > 1) e3e2 = 1;

            var z3x = new TaitBryanAngleData
            {
                psi = Math.Atan2(2 * (qx * qy + qw * qz), ((qw * qw) + (qx * qx) - (qy * qy) - (qz * qz))),
                theta = Math.Asin(e3e2),
                phi = Math.Atan2(2 * (qy * qz + qw * qx), qw * qw - qx * qx - qy * qy + qz * qz)
            };
          
            return z3x;
        }

        /// <summary>
        /// Converts parallel component lists element by element; the count comes from qw, so qx, qy
        /// and qz must be at least as long.
        /// </summary>
        public static List<TaitBryanAngleData> GetTaitBryanAngles(List<double> qw, List<double> qx, List<double> qy, List<double> qz)
        {
            List<TaitBryanAngleData> returnedList = new List<TaitBryanAngleData>();
            for (int i = 0; i < qw.Count; i++)
            {
                returnedList.Add(GetTaitBryanAngles(qw[i], qx[i], qy[i], qz[i]));
            }
            return returnedList;
        }

        /// <summary>
        /// Null passes through; any other value gets the double overload's wrapping.
        /// </summary>
        public static double? NormalizeAngle(this double? angle)
        {
            if (angle == null) return null;
            else return NormalizeAngle(angle.Value);
        }

        /// <summary>
        /// Wraps an angle in radians into [0, 2π) by repeated whole turns, for example -π/2 becomes
        /// 3π/2 and 5π becomes π; each loop runs once per full turn outside the range.
        /// </summary>
        public static double NormalizeAngle(this double angle)
        {
            while (angle >= 2 * Math.PI)
            {
                angle = angle - 2 * Math.PI;
            }
            while (angle < 0)
            {
                angle = angle + 2 * Math.PI;
            }
            return angle;
        }
    }
}
