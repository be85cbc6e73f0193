/*
 * Declares an internal class whose only member is a constant version string.
 */
namespace Ixvabex.Mobile.iOS.Sports_Fody
{
    internal class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.0.0";
    }
}
