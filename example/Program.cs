/*
 * Wires the host side together (application service, per-project configuration provider, layer
 * manager, a SiteParameters cache and a connected microscope with a 5 mm electron working
 * distance), then builds the plug-in from them and drives it. It opens a project, offers new
 * annotation layers and prints the mapping WD cached for each, and moves the stage to tilt 50
 * degrees at two heights to show which tilt the stage took. It then adds a sample-plane record,
 * reads it back through the configuration provider, and locks the project. Finally it switches
 * projects back and forth, printing layer permissions after each switch.
 */
using System;

using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Cryo.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;

/// <summary>
/// Plays the host application's part: creates its services and the stand-in microscope, starts the plug-in
/// and drives it.
/// </summary>
static class Program
{
    static void Main()
    {
        // Whatever version is given here is what the application service reports as Version.
        var application = new ApplicationService(new Version(3, 1));
        var configuration = new ConfigurationProvider(application);
        var layersManager = new LayersManagerService(application);
        // The same cache instance goes to the plug-in below and is read again at the end of the
        // layer loop. It is keyed by layer reference and creates a new SiteParameters on the first
        // request for a layer.
        var siteParametersCache = new LayerDataCache<SiteParameters>();
        var microscope = new Microscope { IsConnected = true, MicroscopeModel = "stand-in SEM", MicroscopeVersion = new Version(2, 4) };
        // FromMicrometers(5000) is 5 mm. GetWD returns it for Electron and Length.Empty for a beam
        // that was never set.
        microscope.SetWD(SemBeamType.Electron, Length.FromMicrometers(5000));
        var plugin = new CryoPlugin(application, configuration, layersManager, siteParametersCache, microscope);
        // These are the same static limits CryoPlugin's constructor passes to the position
        // constraint it adds to the stage.
        Console.WriteLine($"SafeTilt {SiteManager.SafeTilt.Degrees} deg, SafeZ {SiteManager.SafeZ.Millimeters} mm");

        var project = new Project();
        // OpenProject raises CurrentProjectChanging, switches CurrentProject, then raises
        // CurrentProjectChanged. The plug-in exists before this first opening, so any handler it
        // attached sees it. The configuration provider keys stored data by this project's Guid.
        application.OpenProject(project);
        // The constraint registered by the plug-in already applies: MoveTo passes the target
        // through every added constraint before the stage takes it.
        microscope.MoveTo(At(10, 0));
        Console.WriteLine("Stage at Z 10 mm, electron WD 5 mm");
        // One layer with an origin Z of 2 mm and one with no Z value at all (null, not
        // Length.Empty).
        foreach (Length? originZ in new Length?[] { Length.FromMicrometers(2000), null })
        {
            var layer = new AnnotationLayer
            {
                Name = plugin.AnnotationManager.AnnotationDefaultName,
                PluginGuid = plugin.PluginDescriptor.PluginGuid,
                Origin = new Position(null, null, originZ, null, null, null)
            };
            // Only accepted layers are added, and the layer manager lists layers from
            // Project.Layers, so a rejected layer is not listed.
            if (plugin.AnnotationManager.OnCreateNewAnnotationLayer(layer))
                project.Layers.Add(layer);
            // GetOrCreateParameters creates a fresh SiteParameters if the plug-in stored nothing
            // for this layer object, so a value is printed either way.
            Console.WriteLine($"New layer '{layer.Name}', origin Z {(originZ.HasValue ? originZ.Value.Millimeters + " mm" : "none")}: " +
                $"mapping WD {siteParametersCache.GetOrCreateParameters(layer).MappingWD.Millimeters} mm");
        }
        // Carries a new random GUID instead of the plug-in's. It is only offered, never added to
        // the project.
        var otherLayer = new AnnotationLayer { Name = "Other", PluginGuid = Guid.NewGuid() };
        Console.WriteLine($"Layer of another plug-in accepted: {plugin.AnnotationManager.OnCreateNewAnnotationLayer(otherLayer)}");

        // Both moves ask for tilt 50 degrees. Each constraint receives the current stage position
        // as the start, so the second move starts from whatever the first one took, not from Z 10
        // mm.
        foreach (double z in new[] { 2, 0.5 })
        {
            microscope.MoveTo(At(z, 50));
            Console.WriteLine($"Move to tilt 50 deg at Z {z} mm: the stage took {microscope.CurrentStagePosition.AT.Value.Degrees} deg");
        }

        // Must come before the record is built so that the record sees a 10 degree sample tilt and
        // a non-identity matrix.
        microscope.SetSamplePlane(Angle.FromDegrees(10));
        plugin.ProjectSettingsHolder.ProjectSettings.CryoSamplePlaneRecords.Add(new CryoSamplePlaneRecord(application, microscope));
        // Reads through the configuration provider rather than the in-memory settings, so this
        // shows what was serialised. Each call deserialises a new copy, and with no known types
        // passed.
        foreach (CryoSamplePlaneRecord record in configuration.GetProjectData<CryoProjectSettings>(plugin.PluginDescriptor.PluginGuid, null).CryoSamplePlaneRecords)
            Console.WriteLine($"Stored record: {record.DateTime} on {record.ComputerName}, application {record.ApplicationVersion}, " +
                $"{record.MicroscopeModel} {record.MicroscopeVersion}, sample tilt {record.SampleTilt.Degrees} deg, " +
                $"identity matrix: {record.StageToMechanicalMatrix.IsIdentity}");

        plugin.ProjectSettingsHolder.ProjectSettings.IsLocked = true;
        PrintPermissions("Locked", project);
        application.OpenProject(new Project());
        Console.WriteLine($"Other project opened, locked: {plugin.ProjectSettingsHolder.ProjectSettings.IsLocked}");
        // The project's layers come back as they were saved, modifiable; opening the locked project takes that off.
        foreach (AnnotationLayer layer in project.Layers)
            layer.Permissions |= Maps.Plugins.DataTypes.LayerPermission.Modifiable;
        PrintPermissions("Layers as saved", project);
        // The heading is built after this call, so it prints the lock state of the reopened
        // project.
        application.OpenProject(project);
        PrintPermissions($"Project opened again, locked: {plugin.ProjectSettingsHolder.ProjectSettings.IsLocked}", project);
    }

    /// <summary>
    /// Length has only FromMicrometers, so millimetres are multiplied by 1000. For example, 0.5 mm
    /// becomes 500 micrometres and reads back as 0.5 Millimeters. X, Y and R are zero and BT has no
    /// value.
    /// </summary>
    static Position At(double zMillimeters, double tiltDegrees) =>
        new Position(Length.FromMicrometers(0), Length.FromMicrometers(0), Length.FromMicrometers(zMillimeters * 1000), Angle.FromDegrees(0), Angle.FromDegrees(tiltDegrees), null);

    /// <summary>
    /// LayerPermission is a flags enum, so a value of 0 prints as "None".
    /// </summary>
    static void PrintPermissions(string heading, Project project)
    {
        Console.WriteLine(heading + ", layer permissions:");
        foreach (AnnotationLayer layer in project.Layers)
            Console.WriteLine($"  {layer.Name}: {layer.Permissions}");
    }
}
