/*
 * Xunit tests pin down the cryo plug-in's rules: default safe stage limits when no settings file
 * exists, the tilt guard on stage moves, mapping working distance and lock permissions on new
 * layers, sample plane records without a plane, and defaults restored when settings or site
 * parameters are read back. Most tests build a fresh Host, so they share no state. The first test
 * renames the settings file beside the assembly and re-runs SiteManager's static initializer, so
 * it touches files and static state that other tests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Maps.Plugins.DataTypes;
using Maps.Plugins.Services;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Cryo.Manager;

using Xunit;

namespace Cryo.Manager.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the plug-in's work rests on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SafeLimits_WithoutSettingsFile_Default()
        {
            // The settings file sits beside the assembly under the assembly's own path plus
            // ".config".
            string config = typeof(SiteManager).Assembly.Location + ".config";
            File.Move(config, config + ".moved");
            try
            {
                // Re-running the static initializer makes SiteManager load its limits again, now
                // without the renamed file.
                typeof(SiteManager).TypeInitializer.Invoke(null, null);
                Assert.Equal(35, SiteManager.SafeTilt.Degrees);
                Assert.Equal(1, SiteManager.SafeZ.Millimeters);
            }
            finally
            {
                File.Move(config + ".moved", config);
                // Running it again after the file is back lets later tests see the configured
                // limits.
                typeof(SiteManager).TypeInitializer.Invoke(null, null);
            }
        }

        /// <summary>
        /// Every row expects the tilt unchanged. In the last row a 40 degree stage tilt on a 10
        /// degree sample plane is 30 degrees in sample coordinates, which is within SafeTilt (35 by
        /// default).
        /// </summary>
        [Theory]
        [InlineData(0.5, 50.0, 0.0, 50.0)]      // below SafeZ
        [InlineData(2.0, 30.0, 0.0, 30.0)]      // within SafeTilt
        [InlineData(null, 50.0, 0.0, 50.0)]     // unknown Z
        [InlineData(2.0, null, 0.0, null)]      // unknown tilt
        [InlineData(2.0, 40.0, 10.0, 40.0)]     // 30 degrees in sample coordinates
        public void TiltGuard_JudgesInSampleCoordinatesAndPassesUnknowns(double? z, double? tilt, double samplePlaneTilt, double? expected)
        {
            var host = new Host();
            // Zero-tilt rows set no sample plane, so they test the guard without one.
            if (samplePlaneTilt != 0)
                host.Microscope.SetSamplePlane(Angle.FromDegrees(samplePlaneTilt));

            host.Microscope.MoveTo(Host.At(z, tilt));

            // A null tilt reads back as null, not as a number.
            Assert.Equal(expected, host.Microscope.CurrentStagePosition.AT?.Degrees);
        }

        [Fact]
        public void NewLayer_MappingWDWithoutOriginZOrMicroscope_AndOtherPluginsRefused()
        {
            var host = new Host();

            // A new layer without an origin Z gets a 15 mm mapping working distance, compared to 9
            // decimal places.
            Assert.Equal(15, host.Cache.GetOrCreateParameters(host.NewLayer()).MappingWD.Millimeters, 9);
            // A layer tagged with another plug-in's Guid is not added to the project.
            Assert.DoesNotContain(host.NewLayer(Host.Mm(2), Guid.NewGuid()), host.Project.Layers);
            host.Microscope.IsConnected = false;
            // With the microscope disconnected, the working distance stays empty even with a 2 mm
            // origin.
            Assert.Equal(Length.Empty, host.Cache.GetOrCreateParameters(host.NewLayer(Host.Mm(2))).MappingWD);
        }

        [Fact]
        public void ProjectLock_AppliesToNewLayersAndOnOpeningTheProject()
        {
            var host = new Host();
            AnnotationLayer layer = host.NewLayer();
            host.Settings.IsLocked = true;

            Assert.Equal(LayerPermission.None, host.NewLayer().Permissions);
            host.Application.OpenProject(new Project());
            // Making the layer modifiable between openings shows that the lock is applied again
            // when the project is opened.
            layer.Permissions = LayerPermission.Modifiable;
            host.Application.OpenProject(host.Project);
            Assert.Equal(LayerPermission.None, layer.Permissions);
        }

        [Fact]
        public void SamplePlaneRecord_WithoutSamplePlane_HasEmptyTiltAndIdentity()
        {
            var host = new Host();

            var record = new CryoSamplePlaneRecord(host.Application, host.Microscope);

            Assert.Equal(Angle.Empty, record.SampleTilt);
            Assert.True(record.StageToMechanicalMatrix.IsIdentity);
        }

        [Fact]
        public void SiteParameters_WithoutTimeline_LoadWithANotifyingEmptyOne()
        {
            XDocument xml = XDocument.Parse(Host.Write(new SiteParameters()));
            // Removing the timelineItems elements yields XML with no timeline at all.
            xml.Descendants().Where(element => element.Name.LocalName == "timelineItems").Remove();

            SiteParameters loaded = Host.Read<SiteParameters>(xml.ToString());

            Assert.Empty(loaded.TimelineItems);
            var changed = new List<string>();
            loaded.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            loaded.TimelineItems.Add(new SiteTimelineNote(DateTime.Now, "note"));
            // The single "TimelineItems.items" change proves the empty collection was wired to
            // PropertyChanged when it was loaded.
            Assert.Equal(new[] { "TimelineItems.items" }, changed);
        }

        [Fact]
        public void CryoSettings_WatchOffStopsImport_EnabledIsSetOnChange_EmptyImportDirectoryLoadsDefault()
        {
            var settings = new CryoSettings { WatchActive = true, AutomaticImport = true };

            settings.WatchActive = false;
            Assert.False(settings.AutomaticImport);
            settings.Enabled = false;
            Assert.False(settings.EnabledIsSet);
            settings.LeicaImportDefaultDirectory = "";
            // The settings are written and read back, and the empty import directory returns as
            // D:\.
            Assert.Equal(@"D:\", Host.Read<CryoSettings>(Host.Write(settings)).LeicaImportDefaultDirectory);
        }
    }
}
