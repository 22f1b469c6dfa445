namespace talnerex.SPS.Utility
{
    public static class ConvertHelper
    {
        /// <summary>
        /// The value's text; null gives an empty string.
        /// </summary>
        public static string ParseString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
