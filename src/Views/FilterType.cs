/*
 * Distinguishes a filtering mode from a multi-select mode for views.
 */
namespace FDMon.Views
{
    public enum FilterType
    {
        Filtering,
        MultiSelect
    }
}
