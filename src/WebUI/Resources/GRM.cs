using System;
using System.Resources;

namespace talnerex.SPS.WebUI.Resources
{
    /// <summary>
    /// Reads the localized strings embedded beside a type.
    /// </summary>
    public static class GRM
    {
        public static string GetString(Type type, string id)
        {
            return new ResourceManager(type).GetString(id);
        }
    }
}
