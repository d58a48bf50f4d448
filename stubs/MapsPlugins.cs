// Stand-in for the host application's plug-in interfaces (Maps.Plugins.*) and plain working stand-ins of its
// services: projects, layers, per-project plug-in data and the layer data cache. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.DataTypes
{
    [Flags]
    public enum LayerPermission
    {
        None = 0,
        Modifiable = 1
    }
}

namespace Maps.Plugins.Interfaces
{
    public interface IProject
    {
        Guid Guid { get; }
    }

    public interface ILayer
    {
    }

    public interface IAnnotationLayer : ILayer
    {
        Guid PluginGuid { get; }
        LayerPermission Permissions { get; set; }
        Position Origin { get; }
    }

    public interface IAnnotationManager
    {
        bool CanServe(IAnnotationLayer layer);
        bool OnCreateNewAnnotationLayer(IAnnotationLayer layer);
        string AnnotationDefaultName { get; }
    }

    public interface IPluginDescriptor
    {
        string DisplayName { get; }
        Guid PluginGuid { get; }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface IApplicationService
    {
        IProject CurrentProject { get; }
        Version Version { get; }
        event EventHandler CurrentProjectChanging;
        event EventHandler CurrentProjectChanged;
    }

    /// <summary>
    /// Keeps each plug-in's data with the current project.
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <returns>null when the plug-in has stored nothing in the current project</returns>
        T GetProjectData<T>(Guid pluginGuid, IEnumerable<Type> knownTypes) where T : class;
        void StoreProjectData<T>(Guid pluginGuid, T data);
    }

    public interface ILayersManagerService
    {
        IEnumerable<ILayer> GetAllLayers();
    }
}

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T>
    {
        T GetOrCreateParameters(ILayer layer);
    }

    public class LayerDataCache<T> : ILayerDataCache<T> where T : new()
    {
        readonly Dictionary<ILayer, T> parameters = new Dictionary<ILayer, T>();

        public T GetOrCreateParameters(ILayer layer)
        {
            if (!parameters.TryGetValue(layer, out T value))
                parameters[layer] = value = new T();
            return value;
        }
    }
}

namespace Maps.Plugins.Services
{
    public class Project : IProject
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public List<ILayer> Layers { get; } = new List<ILayer>();
    }

    public class AnnotationLayer : IAnnotationLayer
    {
        public string Name { get; set; }
        public Guid PluginGuid { get; set; }
        public LayerPermission Permissions { get; set; } = LayerPermission.Modifiable;
        public Position Origin { get; set; } = new Position(null, null, null, null, null, null);
    }

    public class ApplicationService : IApplicationService
    {
        public ApplicationService(Version version)
        {
            Version = version;
        }

        public IProject CurrentProject { get; private set; }
        public Version Version { get; }
        public event EventHandler CurrentProjectChanging;
        public event EventHandler CurrentProjectChanged;

        public void OpenProject(IProject project)
        {
            CurrentProjectChanging?.Invoke(this, EventArgs.Empty);
            CurrentProject = project;
            CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LayersManagerService : ILayersManagerService
    {
        readonly IApplicationService applicationService;

        public LayersManagerService(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        public IEnumerable<ILayer> GetAllLayers() =>
            (applicationService.CurrentProject as Project)?.Layers ?? Enumerable.Empty<ILayer>();
    }

    /// <summary>
    /// Keeps the data serialised with DataContractSerializer, per project and plug-in; every read returns a
    /// new copy.
    /// </summary>
    public class ConfigurationProvider : IConfigurationProvider
    {
        readonly IApplicationService applicationService;
        readonly Dictionary<(Guid, Guid), string> stored = new Dictionary<(Guid, Guid), string>();

        public ConfigurationProvider(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        (Guid, Guid) Key(Guid pluginGuid) => (applicationService.CurrentProject?.Guid ?? Guid.Empty, pluginGuid);

        public T GetProjectData<T>(Guid pluginGuid, IEnumerable<Type> knownTypes) where T : class
        {
            if (!stored.TryGetValue(Key(pluginGuid), out string xml))
                return null;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                return (T)new DataContractSerializer(typeof(T), knownTypes).ReadObject(reader);
        }

        public void StoreProjectData<T>(Guid pluginGuid, T data)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                new DataContractSerializer(typeof(T)).WriteObject(writer, data);
            stored[Key(pluginGuid)] = text.ToString();
        }
    }
}
