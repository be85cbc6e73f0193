using System;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Common.Libraries.TestData;

namespace Ixvabex.Common.Libraries.Extensions
{
    public static partial class MathExtensions
    {
        // TaitBryanAngleData, GetTaitBryanAngles(List...) and both GetEvenlySpacedData overloads
        // stood here a second time; the copies in MathExtensions.cs are the ones built.
    }
}
