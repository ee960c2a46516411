/*
 * Reads the DescriptionAttribute on an ExternalLinkKeyEnum member through reflection, returning
 * its text or an empty string when the member has none.
 */
using System.ComponentModel;

namespace Script.Services
{
    public static class ExternalLinkKeyEnumExtensions
    {
        public static string ToDescriptionString(this ExternalLinkKeyEnum val)
        {
            var attributes = (DescriptionAttribute[])val.GetType()
                .GetField(val.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            
            if (attributes.Length == 0)
                return string.Empty;
            
            return attributes[0].Description;
        }
    }
}
