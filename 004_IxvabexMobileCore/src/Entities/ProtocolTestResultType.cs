namespace Ixvabex.Mobile.Core.Entities
{
    /// <summary>
    /// How a measure's test result is reported; stored as an int in RegulationMeasure.TestResultTypeId.
    /// </summary>
    public enum ProtocolTestResultType
    {
    }
}
