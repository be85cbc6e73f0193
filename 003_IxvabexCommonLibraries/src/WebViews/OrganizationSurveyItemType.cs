/*
 * Three survey item kinds numbered 1 to 3. The default value 0 has no name.
 */
namespace Ixvabex.Common.Libraries.WebViews
{
    public enum OrganizationSurveyItemType
    {
        MultipleChoice = 1,
        TwoOptions = 2,
        FreeForm = 3
    }
}
