namespace VisMobileUpdate.Model
{
    /// <summary>
    /// The updated app's settings, kept across its update.
    /// </summary>
    public class clsVisSettingsXML
    {
        public string visServerName { get; set; }
        public string visServerDataName { get; set; }
        public string visSqlName { get; set; }
        public string visSqlPassword { get; set; }
        public string visIntSecurity { get; set; }
        public string visUserName { get; set; }
    }
}
