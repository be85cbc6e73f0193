/*
 * Three answer positions numbered 0 to 2, so Left is the zero default.
 */
namespace Ixvabex.Common.Libraries.TestData
{
    public enum CuedStroopAnswer
    {
        Left = 0,
        Top = 1,
        Right = 2
    }
}
