using System;
using System.Configuration;

using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;

using Maps.Common.Utils;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    /// <summary>
    /// Serves annotation layers tagged with this plugin's GUID and keeps their Modifiable
    /// permission in step with the project lock.
    /// </summary>
    public class SiteManager : IAnnotationManager, IPluginDescriptor
    {
        readonly IApplicationService applicationService;
        readonly ILayersManagerService layersManagerService;
        readonly ILayerDataCache<SiteParameters> siteParametersCache;
        readonly ISemManager semManager;
        readonly CryoProjectSettingsHolder projectSettingsHolder;

        public static Angle SafeTilt { get; private set; }
        public static Length SafeZ { get; private set; }

        /// <summary>
        /// Reads safety limits once per process from this assembly's own config file; invariant
        /// culture makes "35.5" parse the same on every locale.
        /// </summary>
        static SiteManager()
        {
            using (CultureBlock.UseInvariantCulture())
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(SiteManager).Assembly.Location);
                AppSettingsSection section = (AppSettingsSection)config.GetSection("appSettings");

                if (!string.IsNullOrEmpty(section.Settings["SafeTilt"]?.Value))
                {
                    // A value that is not a valid number throws here and fails the type
                    // initializer, making SiteManager unusable.
                    float tilt = float.Parse(section.Settings["SafeTilt"].Value);
                    SafeTilt = Angle.FromDegrees(tilt);
                }
                else
                {
                    // Default safe tilt when no setting is present.
                    SafeTilt = Angle.FromDegrees(35d);
                }

                if (!string.IsNullOrEmpty(section.Settings["SafeZ"]?.Value))
                {
                    float safeZ = float.Parse(section.Settings["SafeZ"].Value);
                    // SafeZ is configured in millimetres; for example 1.5 becomes 1500
                    // micrometres. The default is 1000 micrometres, that is 1 mm.
                    SafeZ = Length.FromMicrometers(safeZ * 1000);
                }
                else
                {
                    SafeZ = Length.FromMicrometers(1000);
                }
            }
        }

        public SiteManager(IApplicationService applicationService, 
            ILayersManagerService layersManagerService,
            ILayerDataCache<SiteParameters> siteParametersCache,
            ISemManager xtManager,
            CryoProjectSettingsHolder projectSettingsHolder)
        {
            this.applicationService = applicationService;
            this.layersManagerService = layersManagerService;
            this.siteParametersCache = siteParametersCache;
            this.semManager = xtManager;
            this.projectSettingsHolder = projectSettingsHolder;

            applicationService.CurrentProjectChanged += ApplicationService_CurrentProjectChanged;
            projectSettingsHolder.ProjectSettingsChanged += ProjectSettingsHolder_ProjectSettingsChanged;
        }

        /// <summary>
        /// Reapplies the lock to every served layer whenever any project setting changes, removing
        /// or restoring Modifiable.
        /// </summary>
        private void ProjectSettingsHolder_ProjectSettingsChanged(object sender, EventArgs e)
        {
            if (applicationService.CurrentProject != null)
            {
                var allLayers = layersManagerService.GetAllLayers();
                foreach (var layer in allLayers)
                {
                    IAnnotationLayer annotationLayer = layer as IAnnotationLayer;
                    if (annotationLayer != null && annotationLayer.PluginGuid == this.PluginGuid &&
                        this.CanServe(annotationLayer))
                    {
                        if (projectSettingsHolder.ProjectSettings.IsLocked)
                            annotationLayer.Permissions = annotationLayer.Permissions & ~LayerPermission.Modifiable;
                        else
                            annotationLayer.Permissions |= LayerPermission.Modifiable;
                    }
                }
            }
        }

        /// <summary>
        /// Only removes Modifiable on load; unlocked projects keep whatever permissions their
        /// layers were saved with.
        /// </summary>
        void ApplicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (applicationService.CurrentProject != null && projectSettingsHolder.ProjectSettings.IsLocked)
            {
                // enumerate current project layers and mark Lamella layers as non-modifiable
                var allLayers = layersManagerService.GetAllLayers();
                foreach (var layer in allLayers)
                {
                    IAnnotationLayer annotationLayer = layer as IAnnotationLayer;
                    // the layer plugin should not change while loading the project, but we add check here anyway
                    if (annotationLayer != null && annotationLayer.PluginGuid == this.PluginGuid && 
                        this.CanServe(annotationLayer) )
                    {
                        annotationLayer.Permissions = annotationLayer.Permissions & ~LayerPermission.Modifiable;
                    }
                }
            }
        }

        #region IAnnotationManager Members

        public bool CanServe(IAnnotationLayer layer)
        {
            return layer.PluginGuid == PluginGuid;
        }

        public bool OnCreateNewAnnotationLayer(IAnnotationLayer layer)
        {
            // this method will be called when the user selects to create a new Lamella layer.
            // This is our opportunitiy to add layer parameters to be maintained by the layer.

            if (!CanServe(layer))
                return false;

            // Parameters are created when missing, so each served layer has one SiteParameters
            // entry.
            SiteParameters siteParameters = siteParametersCache.GetOrCreateParameters(layer);
                        
            // Save the current absolute WD as a layer parameter so that
            // it can be used later to set absolute focus while imaging a layer.
            // The absolute WD, rather than the relative WD stored in the layer,
            // will be needed because the Z stage position may be adjusted (e.g. during eucentric
            // alignment), while the optimal WD typically remains the same.
            if (semManager != null && semManager.IsConnected)
            {
                // store the mapping WD
                var deltaWD = semManager.Stage.GetWD(SemBeamType.Electron);
                // Example: Z 10 mm, beam WD 5 mm, layer origin Z 2 mm gives a mapping WD of 13 mm.
                // Without an origin Z the origin is treated as 0.
                var curZ = semManager.CurrentStagePosition.Z.Value;
                // mapping WD = current stage WD - layer WD
                if (layer.Origin.Z.HasValue)
                    siteParameters.MappingWD = curZ + deltaWD - layer.Origin.Z.Value;
                else
                    siteParameters.MappingWD = curZ + deltaWD;
            }
            else
            {
                // Without a connected microscope no WD can be measured, so the value is left empty
                // rather than guessed.
                siteParameters.MappingWD = Length.Empty;
            }


            // disable modifications to auto-parameters if project is locked for this plugin
            if (projectSettingsHolder.ProjectSettings.IsLocked)
                layer.Permissions = layer.Permissions & ~LayerPermission.Modifiable;

            return true;
        }

        public string AnnotationDefaultName => "Lamella";

        #endregion

        #region IPluginDescriptor Members

        public string DisplayName => "SiteManager";

        public Guid PluginGuid => PluginGuidHolder.Guid;

        #endregion
    }

    public static class PluginGuidHolder
    {
        public static readonly Guid Guid = new Guid("{3AE61712-0AEC-4271-A1A6-EAfAB9D9F1B3}");
    }
}
