namespace Ixvabex.Mobile.Core.Sports_Fody
{
    /// <summary>
    /// Indicates to Fody that it has run and processed with a specific version.
    /// </summary>
    /// <remarks>
    /// Information about this file in Fody Docs Under 'Add-ins / Logging'
    /// https://github.com/Fody/Home/blob/master/pages/addins.md#logging
    /// </remarks>
    class ProcessedByFody
    {
        /// <summary>
        /// The version number found in FodyWeavers.xml
        /// </summary>
        internal const string FodyVersion = "6.1.0.0";

        /// <summary>
        /// The version number found in FodyWeavers.xml
        /// </summary>
        internal const string Realm = "4.3.0.0";
    }
}
