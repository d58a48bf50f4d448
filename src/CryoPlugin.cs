/*
 * Builds the plug-in's parts from the host services when constructed. A project-settings holder is
 * built over the application and configuration provider, and a SiteManager is given that holder.
 * The SiteManager object is handed out as both the annotation manager and the plug-in descriptor.
 * A position constraint built from SiteManager's static safe tilt and safe Z is added to the
 * microscope's stage.
 */
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;

using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    /// <summary>
    /// Start of the plug-in: the host creates it with its services, then takes the annotation manager, its
    /// descriptor and the project settings from it.
    /// </summary>
    public class CryoPlugin
    {
        public CryoPlugin(IApplicationService applicationService,
            IConfigurationProvider configurationProvider,
            ILayersManagerService layersManagerService,
            ILayerDataCache<SiteParameters> siteParametersCache,
            ISemManager semManager)
        {
            // Created first because SiteManager takes the holder as an argument.
            ProjectSettingsHolder = new CryoProjectSettingsHolder(applicationService, configurationProvider);
            var siteManager = new SiteManager(applicationService, layersManagerService, siteParametersCache, semManager, ProjectSettingsHolder);
            AnnotationManager = siteManager;
            PluginDescriptor = siteManager;
            // With the microscope class shown, every later MoveTo passes its target through this
            // constraint. Building another plug-in on the same microscope would add a second one.
            semManager.Stage.AddPositionConstraint(new CryoPositionConstraint(semManager, SiteManager.SafeTilt, SiteManager.SafeZ));
        }

        public IAnnotationManager AnnotationManager { get; }

        public IPluginDescriptor PluginDescriptor { get; }

        public CryoProjectSettingsHolder ProjectSettingsHolder { get; }
    }
}
