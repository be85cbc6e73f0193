using System;
using UIKit;

namespace Ixvabex.Mobile.iOS
{
    public static class Utils
    {
        /// <summary>
        /// A fresh UIColor is created on each read. Values are sRGB components from 0 to 1; for
        /// example, 0.137 × 255 ≈ 35 for red.
        /// </summary>
        public static UIColor SportsButtonBackground
        {
            get
            {
                /* NOTE:
                 * The colors this consumes are from the 'SportsStyleAdjustment' colors found in the AppResources.cs 
                 *  -> SportsButtonBackground
                 */
                return UIColor.FromRGBA(
                    (nfloat)0.13747096f,
                    (nfloat)0.8249346f,
                    (nfloat)1f,
                    (nfloat)1 // Alpha
                );
            }
        }


        /// <summary>
        /// Display P3 components, unlike the sRGB sports colour, so the same numbers give a
        /// different colour in sRGB.
        /// </summary>
        public static UIColor WorkforceButtonBackground
        {
            get
            {
                /* NOTE:
                 * The colors this consumes are from the 'WorkforceStyleAdjustment' colors found in the AppResources.cs
                 *  -> WorkforceButtonBackground
                 */
                return UIColor.FromDisplayP3(
                    (nfloat)0.5029034f,
                    (nfloat)0.7927478f,
                    (nfloat)0.745099f,
                    (nfloat)1 // Alpha
                );
            }
        }

        public static UIColor WorkforceButtonTint
        {
            get
            {
                /* NOTE:
                 * The colors this consumes are from the 'WorkforceStyleAdjustment' colors found in the AppResources.cs
                 *  -> WorkforceButtonTint
                 */
                return UIColor.FromDisplayP3(
                    (nfloat)0.17086056f,
                    (nfloat)0.56936824f,
                    (nfloat)0.50980353f,
                    (nfloat)1 // Alpha
                );
            }
        }
    }
}
