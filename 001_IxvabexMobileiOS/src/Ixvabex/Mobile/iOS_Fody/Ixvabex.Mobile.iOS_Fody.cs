/*
 * Declares an internal marker class holding a Fody version constant.
 */
namespace Ixvabex.Mobile.iOS_Fody
{
    #pragma warning disable

    class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.0.0";
    }
}
