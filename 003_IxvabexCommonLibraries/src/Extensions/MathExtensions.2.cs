/*
 * Converts quaternion components into Tait-Bryan angles, and fills sensor sample series with extra
 * samples wherever neighbouring timestamps are more than a given step apart. GetTaitBryanAngles
 * works element by element over four parallel component lists. The two GetEvenlySpacedData
 * overloads follow the same path. They copy each input sample in order and insert fillers built
 * from ListofeElements inside wide gaps. After the last sample they pad the output towards
 * testEnd. Both overloads expect input sorted by ascending SensorTimestampMs.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// One rotation in radians as returned by GetTaitBryanAngles; phi is either ±π/2 or comes
        /// from Asin, so it lies in [-π/2, π/2], while theta and psi come from Atan2 in the regular
        /// case.
        /// </summary>
        public class TaitBryanAngleData
        {
            public double theta { get; set; }
            public double psi { get; set; }
            public double phi { get; set; }
        }

        public static List<TaitBryanAngleData> GetTaitBryanAngles(List<double> W, List<double> X, List<double> Y, List<double> Z)
        {
            // Index i is read from all four lists, so they must match in length; empty lists pass
            // this check and yield an empty result.
            if (W.Count != X.Count || W.Count != Y.Count || W.Count != Z.Count)
            {
                throw new ArgumentException("Array lengths should be same");
            }

            List<TaitBryanAngleData> returnVal = new List<TaitBryanAngleData>();

            for (int i = 0; i < W.Count; i++)
            {
                double w = W[i], x = X[i], y = Y[i], z = Z[i];

                double sqw = w * w;
                double sqx = x * x;
                double sqy = y * y;
                double sqz = z * z;
                // unit is the squared norm of the quaternion, which lets the formulas below accept
                // quaternions that are not normalised; for w=1, x=y=z=0 it gives unit=1, test=0
                // and all three angles come out 0.
                double unit = sqx + sqy + sqz + sqw;
                // phi is later taken as Asin(2*test/unit), so test decides both pitch and which
                // branch runs.
                double test = x * z + y * w;

                // Past 0.499*unit the Asin argument would exceed 0.998, near gimbal lock where
                // theta and psi can no longer be told apart; phi is pinned to π/2, psi set to 0
                // and the remaining rotation folded into theta.
                if (test > 0.499 * unit)
                { // singularity at north pole
                    returnVal.Add(new TaitBryanAngleData()
                    {
                        theta = 2 * Math.Atan2(x, w),
                        phi = Math.PI / 2,
                        psi = 0
                    });
                }
                else if (test < -0.499 * unit)
                { // singularity at south pole
                    // Mirror of the branch above for phi near -π/2, with theta negated.
                    returnVal.Add(new TaitBryanAngleData()
                    {
                        theta = -2 * Math.Atan2(x, w),
                        phi = -Math.PI / 2,
                        psi = 0

                    });
                }
                else
                {
                    // Regular case: here 2*test/unit stays within [-0.998, 0.998], so Asin always
                    // gets an argument in range.
                    returnVal.Add(new TaitBryanAngleData()
                    {
                        theta = Math.Atan2(2 * x * w - 2 * y * z, sqx - sqy - sqz + sqw),
                        phi = Math.Asin(2 * test / unit),
                        psi = Math.Atan2(2 * y * w - 2 * x * z, -sqx + sqy - sqz + sqw)
                    });
                }
            }

            return returnVal;
        }

        /// <summary>
        /// isMG picks the channel carried to the output: true copies the Acceleration fields, false
        /// the Rotation fields, and the other channel is not set on any output sample. A timestamp
        /// that goes backwards gives a negative difference and never triggers filling. An empty
        /// list returns an empty result.
        /// </summary>
        public static List<MotionData> GetEvenlySpacedData(List<MotionData> motionData, double maxGap, double testStart, double testEnd, bool isMG = true)
        {
            List<MotionData> returnVal = new List<MotionData>();

            for (int i = 0; i < motionData.Count; i++)
            {
                if (isMG)
                {
                    returnVal.Add(new MotionData()
                    {
                        AccelerationX = motionData[i].AccelerationX,
                        AccelerationY = motionData[i].AccelerationY,
                        AccelerationZ = motionData[i].AccelerationZ,
                        OccurredOn = motionData[i].OccurredOn,
                        SensorTimestampMs = motionData[i].SensorTimestampMs
                    });

                    // The i < Count - 1 check keeps motionData[i + 1] in range on the last pass.
                    if (i < motionData.Count - 1 && (motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) > maxGap)
                    {
                        // Convert.ToInt32 rounds to nearest with halves to even: timestamps 0 and
                        // 60 with maxGap 20 give nBetween 3, while 0 and 50 give 2.5, which
                        // becomes 2.
                        int nBetween = Convert.ToInt32((motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) / maxGap);

                        var xBetween = ListofeElements(motionData[i].AccelerationX, motionData[i + 1].AccelerationX, nBetween);
                        var yBetween = ListofeElements(motionData[i].AccelerationY, motionData[i + 1].AccelerationY, nBetween);
                        var zBetween = ListofeElements(motionData[i].AccelerationZ, motionData[i + 1].AccelerationZ, nBetween);

                        // Only nBetween - 1 fillers are added, at maxGap steps after sample i; for
                        // 0 and 60 with maxGap 20 that means fillers at 20 and 40, and sample i+1
                        // at 60 is appended on the next pass. Fillers take OccurredOn from the
                        // later sample.
                        for (int j = 0; j < nBetween - 1; j++)
                        {
                            returnVal.Add(new MotionData()
                            {
                                AccelerationX = xBetween[j],
                                AccelerationY = yBetween[j],
                                AccelerationZ = zBetween[j],
                                OccurredOn = motionData[i + 1].OccurredOn,
                                SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                            });
                        }
                    }

                    // Runs only on the last pass, right after the last input sample has been
                    // appended, so Enumerable.Last(returnVal) is that copy and both
                    // ListofeElements arguments below carry the last sample's values.
                    if (i == motionData.Count - 1 && motionData[motionData.Count - 1].SensorTimestampMs < testEnd && Enumerable.Last(returnVal) != null)
                    {
                        // Example: last timestamp 100, testEnd 170, maxGap 20 gives Ceiling(3.5) -
                        // 1 = 3, so the loop below adds two samples, at 120 and 140; a last
                        // timestamp already at or past testEnd skips padding.
                        int nBetween = Convert.ToInt32(Math.Ceiling((testEnd - Enumerable.Last(returnVal).SensorTimestampMs) / maxGap)) - 1;

                        var xBetween = ListofeElements(motionData[motionData.Count - 1].AccelerationX, Enumerable.Last(returnVal).AccelerationX, nBetween);
                        var yBetween = ListofeElements(motionData[motionData.Count - 1].AccelerationY, Enumerable.Last(returnVal).AccelerationY, nBetween);
                        var zBetween = ListofeElements(motionData[motionData.Count - 1].AccelerationZ, Enumerable.Last(returnVal).AccelerationZ, nBetween);

                        for (int j = 0; j < nBetween - 1; j++)
                        {
                            // Padding samples reuse the last input sample's OccurredOn and step
                            // forward from its timestamp.
                            returnVal.Add(new MotionData()
                            {
                                AccelerationX = xBetween[j],
                                AccelerationY = yBetween[j],
                                AccelerationZ = zBetween[j],
                                OccurredOn = motionData[i].OccurredOn,
                                SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                            });
                        }
                    }
                }
                else
                {
                    // Rotation branch repeats the acceleration steps above for RotationX,
                    // RotationY and RotationZ.
                    returnVal.Add(new MotionData()
                    {
                        RotationX = motionData[i].RotationX,
                        RotationY = motionData[i].RotationY,
                        RotationZ = motionData[i].RotationZ,
                        OccurredOn = motionData[i].OccurredOn,
                        SensorTimestampMs = motionData[i].SensorTimestampMs
                    });

                    if (i < motionData.Count - 1 && (motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) > maxGap)
                    {
                        // Same rounding as the acceleration branch: the gap divided by maxGap,
                        // rounded to nearest with halves to even.
                        int nBetween = Convert.ToInt32((motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) / maxGap);

                        var xBetween = ListofeElements(motionData[i].RotationX, motionData[i + 1].RotationX, nBetween);
                        var yBetween = ListofeElements(motionData[i].RotationY, motionData[i + 1].RotationY, nBetween);
                        var zBetween = ListofeElements(motionData[i].RotationZ, motionData[i + 1].RotationZ, nBetween);

                        for (int j = 0; j < nBetween - 1; j++)
                        {
                            returnVal.Add(new MotionData()
                            {
                                RotationX = xBetween[j],
                                RotationY = yBetween[j],
                                RotationZ = zBetween[j],
                                OccurredOn = motionData[i + 1].OccurredOn,
                                SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                            });
                        }
                    }

                    if (i == motionData.Count - 1 && motionData[motionData.Count - 1].SensorTimestampMs < testEnd && Enumerable.Last(returnVal) != null)
                    {
                        // Rounding Ceiling's whole-number result after subtracting 1 gives the
                        // same count as the acceleration branch.
                        int nBetween = Convert.ToInt32(Math.Ceiling((testEnd - Enumerable.Last(returnVal).SensorTimestampMs) / maxGap) - 1);

                        var xBetween = ListofeElements(motionData[motionData.Count - 1].RotationX, Enumerable.Last(returnVal).RotationX, nBetween);
                        var yBetween = ListofeElements(motionData[motionData.Count - 1].RotationY, Enumerable.Last(returnVal).RotationY, nBetween);
                        var zBetween = ListofeElements(motionData[motionData.Count - 1].RotationZ, Enumerable.Last(returnVal).RotationZ, nBetween);

                        for (int j = 0; j < nBetween - 1; j++)
                        {
                            returnVal.Add(new MotionData()
                            {
                                RotationX = xBetween[j],
                                RotationY = yBetween[j],
                                RotationZ = zBetween[j],
                                OccurredOn = motionData[i].OccurredOn,
                                SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                            });
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Quaternion counterpart of the method above, with no channel switch: QW, QX, QY and QZ
        /// are all copied. Gaps wider than maxGap get nBetween - 1 fillers, each component taken
        /// from its own ListofeElements result. The tail is padded towards testEnd in the same way.
        /// testStart plays no part in the result.
        /// </summary>
        public static List<QuaternionData> GetEvenlySpacedData(List<QuaternionData> motionData, double maxGap, double testStart, double testEnd)
        {
            List<QuaternionData> returnVal = new List<QuaternionData>();

            for (int i = 0; i < motionData.Count; i++)
            {
                returnVal.Add(new QuaternionData()
                {
                    QW = motionData[i].QW,
                    QX = motionData[i].QX,
                    QY = motionData[i].QY,
                    QZ = motionData[i].QZ,
                    OccurredOn = motionData[i].OccurredOn,
                    SensorTimestampMs = motionData[i].SensorTimestampMs
                });

                // Guard and gap test match the MotionData version, so the same sorted-input
                // precondition applies.
                if (i < motionData.Count - 1 && (motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) > maxGap)
                {
                    // Gap divided by maxGap, rounded to nearest with halves to even; 0 and 60 with
                    // maxGap 20 give 3.
                    int nBetween = Convert.ToInt32((motionData[i + 1].SensorTimestampMs - motionData[i].SensorTimestampMs) / maxGap);

                    var qxBetween = ListofeElements(motionData[i].QX, motionData[i + 1].QX, nBetween);
                    var qyBetween = ListofeElements(motionData[i].QY, motionData[i + 1].QY, nBetween);
                    var qzBetween = ListofeElements(motionData[i].QZ, motionData[i + 1].QZ, nBetween);
                    var qwBetween = ListofeElements(motionData[i].QW, motionData[i + 1].QW, nBetween);

                    // All four component lists are indexed with the same j, so each filler
                    // combines values from one position of every list.
                    for (int j = 0; j < nBetween - 1; j++)
                    {
                        returnVal.Add(new QuaternionData()
                        {
                            QX = qxBetween[j],
                            QY = qyBetween[j],
                            QZ = qzBetween[j],
                            QW = qwBetween[j],

                            OccurredOn = motionData[i + 1].OccurredOn,
                            SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                        });
                    }
                }

                // Last pass only; Enumerable.Last(returnVal) is the copy just appended, so start
                // and end values passed to ListofeElements come from the same sample.
                if (i == motionData.Count - 1 && motionData[motionData.Count - 1].SensorTimestampMs < testEnd && Enumerable.Last(returnVal) != null)
                {
                    // Same count as the MotionData overload: last timestamp 100, testEnd 170,
                    // maxGap 20 gives 3, and the loop adds samples at 120 and 140.
                    int nBetween = Convert.ToInt32(Math.Ceiling((testEnd - Enumerable.Last(returnVal).SensorTimestampMs) / maxGap)) - 1;

                    var xBetween = ListofeElements(motionData[motionData.Count - 1].QX, Enumerable.Last(returnVal).QX, nBetween);
                    var yBetween = ListofeElements(motionData[motionData.Count - 1].QY, Enumerable.Last(returnVal).QY, nBetween);
                    var zBetween = ListofeElements(motionData[motionData.Count - 1].QZ, Enumerable.Last(returnVal).QZ, nBetween);
                    var qwBetween = ListofeElements(motionData[motionData.Count - 1].QW, Enumerable.Last(returnVal).QW, nBetween);

                    for (int j = 0; j < nBetween - 1; j++)
                    {
                        // Tail samples keep the last input sample's OccurredOn and step from its
                        // SensorTimestampMs.
                        returnVal.Add(new QuaternionData()
                        {
                            QX = xBetween[j],
                            QY = yBetween[j],
                            QZ = zBetween[j],
                            QW = qwBetween[j],
                            OccurredOn = motionData[i].OccurredOn,
                            SensorTimestampMs = motionData[i].SensorTimestampMs + (j + 1) * maxGap
                        });
                    }
                }
            }

            return returnVal;
        }
    }
}
