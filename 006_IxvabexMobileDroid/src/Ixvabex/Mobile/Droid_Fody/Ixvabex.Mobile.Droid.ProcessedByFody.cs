/*
 * Internal marker class that holds one version-string constant.
 */
namespace Ixvabex.Mobile.Droid_Fody
{
    class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.0.0";
    }
}
