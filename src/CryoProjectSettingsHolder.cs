/*
 * Lazily loads the current project's CryoSettings-style project data from the configuration
 * provider under the plugin GUID, and creates defaults when nothing is stored. The cached instance
 * is tied to the project it was loaded for. A project change clears it, and a project mismatch in
 * the getter reloads it. Any PropertyChanged on the cached settings writes them back through the
 * provider and then raises ProjectSettingsChanged.
 */
using System;

using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    public class CryoProjectSettingsHolder
    {
        readonly IApplicationService applicationService;
        readonly IConfigurationProvider configurationProvider;
        CryoProjectSettings projectSettings;
        Guid projectGuid = Guid.Empty;

        public CryoProjectSettingsHolder(IApplicationService applicationService, IConfigurationProvider configurationProvider)
        {
            this.applicationService = applicationService;
            this.configurationProvider = configurationProvider;
            applicationService.CurrentProjectChanging += ApplicationService_CurrentProjectChanging;
        }

        void ApplicationService_CurrentProjectChanging(object sender, EventArgs e)
        {
            // Clearing here makes the next read reload rather than return the previous project's
            // settings. Going through the setter also unsubscribes the old instance, so later
            // edits to it are no longer stored.
            projectGuid = Guid.Empty;
            ProjectSettings = null;
        }

        public CryoProjectSettings ProjectSettings
        {
            get
            {
                // Also reloads when the current project differs from the recorded one, which
                // covers a switch that did not pass through the clearing handler.
                if (projectSettings == null || projectGuid != (applicationService.CurrentProject?.Guid ?? Guid.Empty))
                {
                    // get new settings from the configuration provider
                    CryoProjectSettings projSettings = configurationProvider.GetProjectData<CryoProjectSettings>(PluginGuidHolder.Guid, null);

                    // if no settings are stored, use defaults
                    if (projSettings == null)
                        projSettings = new CryoProjectSettings();

                    // Assigning through the private setter, not the field, subscribes the new
                    // instance and records its project.
                    ProjectSettings = projSettings;
                }
                
                return projectSettings;
            }

            private set
            {
                if (projectSettings != null)
                {
                    // un-subscribe to projectSettings events before replacing it
                    projectSettings.PropertyChanged -= ProjectSettings_PropertyChanged;
                }

                projectSettings = value;
                // The project is recorded at assignment time, even when the value assigned is
                // null.
                projectGuid = applicationService.CurrentProject?.Guid ?? Guid.Empty;

                if (projectSettings != null)
                {
                    // subscribe to new projectSettings events
                    projectSettings.PropertyChanged += ProjectSettings_PropertyChanged;
                }
            }
        }

        void ProjectSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // persist project settings anytime the user updates them
            configurationProvider.StoreProjectData(PluginGuidHolder.Guid, ProjectSettings);
            // Listeners are notified only after the store call, so they see the saved state.
            ProjectSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ProjectSettingsChanged;
    }
}
