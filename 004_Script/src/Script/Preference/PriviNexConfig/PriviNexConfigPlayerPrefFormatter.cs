/*
 * Converts the config data to and from one comma-separated string holding the user id, the
 * keep-logged-in flag and the port, in that order.
 */
using System;

namespace Script.Preference.PriviNexConfig
{
    public class PriviNexConfigPlayerPrefFormatter : BaseConfigSettingFormatter<PriviNexConfigData>
    {
        public override PriviNexConfigData ParseSettingsValues(string settingValues)
        {
	        // Each setting is separated by "," comma.
	        var settings = settingValues.Split (',');
	        
	        // Exactly three pieces are required, so a user id that contains a comma splits into
	        // extra pieces and makes this throw.
	        if (settings.Length != 3)
	        {
		        throw new Exception(InvalidParsedTokensMessage);
	        }
	        
	        // bool.Parse and int.Parse throw on malformed pieces, such as "yes" or "61a0".
	        return new PriviNexConfigData(settings[0], bool.Parse(settings[1]), int.Parse(settings[2]));
        }

        public override string WriteToString(PriviNexConfigData configData)
        {
	        // Results Ex: tester,True,6177
	        string configValueAsString = $"{configData.UserId},{configData.KeepLoggedIn},{configData.LastUsedPortNumberForBuildTogether}";
	        return configValueAsString;
        }
    }
}
