using Script.Preference.PriviNexConfig;

/// <summary>
/// The marketplace account preferences: the last user, whether to stay signed in, and the port
/// last used to host Build Together.
/// </summary>
public class PriviNexConfig : BasePlayerPrefConfig<PriviNexConfigData>
{
    private static readonly PriviNexConfigPlayerPrefFormatter s_formatter = new PriviNexConfigPlayerPrefFormatter();

    public override string PlayerPrefSettingKeyName => "PriviNexConfig";

    protected override PriviNexConfigData Data { get; set; }

    protected override BaseConfigSettingFormatter<PriviNexConfigData> Formatter => s_formatter;

    public int LastlyUsedPortNumberForBuildTogether
    {
        get => Data.LastUsedPortNumberForBuildTogether;
        set => Data.LastUsedPortNumberForBuildTogether = value;
    }

    public override void SetDefaultConfigValues()
    {
        Data = new PriviNexConfigData();
    }
}
