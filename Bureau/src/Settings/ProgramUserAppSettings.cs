namespace Bureau.Settings {
    using BureauServer.BusinessObjects;

    /// <summary>
    /// Maintains program plan information for the user
    /// </summary>
    internal class ProgramUserAppSettings : BureauServer.BusinessObjects.ProgramUserAppSettings {
        /// <summary>
        /// Laddar programuserappsettings
        /// </summary>
        internal bool Load() {
            // Fills the shared settings instance through the server API; always reports success
            // whatever the load does.
            App.BureauServerAPI.ProgramUserAppSettings.Load(App.ProgramUserAppSettings);
            return true;

        }
    }
}
