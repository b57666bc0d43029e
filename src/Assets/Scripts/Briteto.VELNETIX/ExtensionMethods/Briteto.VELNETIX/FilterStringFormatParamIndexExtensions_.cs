/*
 * Turns a filter string parameter enum value into a composite format placeholder.
 */
namespace Briteto.VELNETIX
{
    public static class FilterStringFormatParamIndexExtensions
    {
        public static string GetFormatString(this FilterFormData.FilterStringParams index)
        {
            // The enum's integer value picks the slot, so 3 yields "{3}".
            return "{" + (int)index + "}";
        }
    }
}
