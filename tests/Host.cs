/*
 * Test fixture that joins the application service, configuration provider, layer data cache,
 * microscope and plug-in, then opens one project and moves the stage to Z 10 mm at tilt 0. Helpers
 * offer new layers to the plug-in, build positions from millimetres and degrees, and round-trip
 * values through DataContractSerializer without known types. Each test creates its own Host.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Cryo.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;

// SiteManager's limits are static and one test reads them anew from the settings file.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cryo.Manager.Tests
{
    /// <summary>
    /// The host's part, joined as the example joins it: stage at Z 10 mm, electron WD 5 mm, a project open.
    /// </summary>
    class Host
    {
        public readonly ApplicationService Application = new ApplicationService(new Version(3, 1));
        public readonly ConfigurationProvider Configuration;
        public readonly LayerDataCache<SiteParameters> Cache = new LayerDataCache<SiteParameters>();
        public readonly Microscope Microscope = new Microscope { IsConnected = true, MicroscopeModel = "model", MicroscopeVersion = new Version(2, 4) };
        public readonly CryoPlugin Plugin;
        public readonly Project Project = new Project();

        public Host()
        {
            // Assigned here rather than in a field initializer because it needs the Application
            // field, which an initializer cannot reference.
            Configuration = new ConfigurationProvider(Application);
            Microscope.SetWD(SemBeamType.Electron, Mm(5));
            // The plug-in is built before the project is opened, so the opening below reaches any
            // project-event handlers it attached.
            Plugin = new CryoPlugin(Application, Configuration, new LayersManagerService(Application), Cache, Microscope);
            Application.OpenProject(Project);
            // Runs after the plug-in registered its constraint, so even this starting move passes
            // through it.
            Microscope.MoveTo(At(10, 0));
        }

        public CryoProjectSettings Settings => Plugin.ProjectSettingsHolder.ProjectSettings;

        /// <summary>
        /// Each read deserialises a fresh copy from the configuration provider, so comparing it
        /// with Settings shows what was actually stored. It is null while nothing has been stored
        /// for the current project.
        /// </summary>
        public CryoProjectSettings Stored => Configuration.GetProjectData<CryoProjectSettings>(PluginGuidHolder.Guid, null);

        /// <summary>
        /// Offers a new layer to the plug-in and adds it to the project when accepted.
        /// </summary>
        public AnnotationLayer NewLayer(Length? originZ = null, Guid? pluginGuid = null)
        {
            var layer = new AnnotationLayer
            {
                PluginGuid = pluginGuid ?? Plugin.PluginDescriptor.PluginGuid,
                Origin = new Position(null, null, originZ, null, null, null)
            };
            if (Plugin.AnnotationManager.OnCreateNewAnnotationLayer(layer))
                Project.Layers.Add(layer);
            return layer;
        }

        /// <summary>
        /// Mm(2) passes 2000 micrometres, giving Millimeters 2.
        /// </summary>
        public static Length Mm(double millimeters) => Length.FromMicrometers(millimeters * 1000);

        /// <summary>
        /// X 1 mm, Y 2 mm and R 3 degrees are fixed non-zero values so that tests can check a
        /// constraint leaves them alone. A null argument gives that axis no value, and BT never has
        /// one.
        /// </summary>
        public static Position At(double? zMillimeters, double? tiltDegrees) => new Position(Mm(1), Mm(2),
            zMillimeters.HasValue ? Mm(zMillimeters.Value) : (Length?)null, Angle.FromDegrees(3),
            tiltDegrees.HasValue ? Angle.FromDegrees(tiltDegrees.Value) : (Angle?)null, null);

        public static string Write<T>(T value)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
            return text.ToString();
        }

        public static T Read<T>(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }
    }
}
