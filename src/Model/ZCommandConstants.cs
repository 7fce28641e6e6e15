/*
 * Holds fixed display strings: a dash placeholder, a dashed detail pattern, a comma separator and
 * a no-error label.
 */
namespace WelmeTor.Model
{
    public static class ZCommandConstants
    {
        public const string DISPLAY_STR_FOR_ZCMD_NOT_SUPPORT_OR_LOADING_FAILED = "-";
        public const string LOAD_FAILED_DETAIL_ERROR_STR = "-h-min / - / -times";
        public const string DISPLAY_COMMA = ", ";
        public const string DISPLAY_STR_NO_ERROR = "No Error";
    }
}
