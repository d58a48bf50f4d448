/*
 * xUnit tests that each build a new Host and exercise the plug-in through CryoPlugin's properties,
 * the microscope and the configuration provider. They cover the start-up wiring and tilt
 * constraint, and safe limits reloaded under a comma-decimal culture. They also cover the mapping
 * WD of a new layer, locking and its effect on layer permissions, and per-project loading and
 * storing of settings. The rest cover sample-plane records, SiteParameters change notification and
 * serialisation, and CryoSettings defaults and notification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Media;

using Maps.Plugins.DataTypes;
using Maps.Plugins.Services;

using Plugin.Cryo.AutoTemBridge.Interfaces;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Cryo.Manager;

using Xunit;

namespace Cryo.Manager.Tests
{
    /// <summary>
    /// One test for each thing the plug-in does, through its start class with the stand-in host and microscope.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void Start_HandsSiteManagerToHostAndRegistersTiltGuard()
        {
            var host = new Host();

            Assert.IsType<SiteManager>(host.Plugin.AnnotationManager);
            Assert.Same(host.Plugin.AnnotationManager, host.Plugin.PluginDescriptor);
            Assert.Equal(PluginGuidHolder.Guid, host.Plugin.PluginDescriptor.PluginGuid);
            // From Z 10 mm at tilt 0 to Z 2 mm at tilt 50: the expected 35 degrees is the safe
            // tilt the next test expects.
            host.Microscope.MoveTo(Host.At(2, 50));
            Assert.Equal(35, host.Microscope.CurrentStagePosition.AT.Value.Degrees);
        }

        [Fact]
        public void SafeLimits_ReadFromPluginSettingsFileInInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Reruns SiteManager's static initialiser under de-DE, where the comma is the
                // decimal separator. The 1.5 mm asserted below therefore holds only if the limits
                // are read independent of the thread culture. The finally block restores the
                // culture for later tests.
                typeof(SiteManager).TypeInitializer.Invoke(null, null);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(35, SiteManager.SafeTilt.Degrees);
            Assert.Equal(1.5, SiteManager.SafeZ.Millimeters);
            var host = new Host();
            // Z 1.2 mm is below the 1.5 mm safe Z, so the full 50 degrees is expected.
            host.Microscope.MoveTo(Host.At(1.2, 50));
            Assert.Equal(50, host.Microscope.CurrentStagePosition.AT.Value.Degrees);
        }

        [Fact]
        public void TiltGuard_ClampsOnlyTheTiltAboveSafeZ()
        {
            var host = new Host();

            // Z 2 mm is above the 1.5 mm safe Z, so tilt 50 is expected to be cut to 35.
            host.Microscope.MoveTo(Host.At(2, 50));

            Position taken = host.Microscope.CurrentStagePosition;
            Assert.Equal(35, taken.AT.Value.Degrees);
            // Length overrides Equals, so these nullable lengths compare by value. The taken Z is
            // expected to be the requested 2 mm.
            Assert.Equal(new Length?[] { Host.Mm(1), Host.Mm(2), Host.Mm(2) }, new[] { taken.X, taken.Y, taken.Z });
            Assert.Equal(3, taken.R.Value.Degrees);
        }

        [Fact]
        public void NewLamellaLayer_StoresMappingWD()
        {
            var host = new Host();

            AnnotationLayer layer = host.NewLayer(Host.Mm(2));

            Assert.Contains(layer, host.Project.Layers);
            // The expected 13 mm equals the host's stage Z of 10 mm plus its electron WD of 5 mm,
            // minus the origin Z of 2 mm. A precision of 9 decimals allows for rounding from the
            // micrometre conversions.
            Assert.Equal(13, host.Cache.GetOrCreateParameters(layer).MappingWD.Millimeters, 9);
            Assert.Equal(LayerPermission.Modifiable, layer.Permissions);
            Assert.Equal("Lamella", host.Plugin.AnnotationManager.AnnotationDefaultName);
        }

        [Fact]
        public void ProjectLock_IsStoredAndTogglesModifiableOnOwnLayers()
        {
            var host = new Host();
            AnnotationLayer own = host.NewLayer();
            // A layer with a foreign GUID is added straight to the project without being offered,
            // to show that locking leaves it alone.
            var foreign = new AnnotationLayer { PluginGuid = Guid.NewGuid() };
            host.Project.Layers.Add(foreign);

            host.Settings.IsLocked = true;
            // Stored deserialises from the provider, so this checks that setting IsLocked alone
            // writes the settings.
            Assert.True(host.Stored.IsLocked);
            Assert.Equal(LayerPermission.None, own.Permissions);
            Assert.Equal(LayerPermission.Modifiable, foreign.Permissions);

            host.Settings.IsLocked = false;
            Assert.False(host.Stored.IsLocked);
            Assert.Equal(LayerPermission.Modifiable, own.Permissions);
        }

        [Fact]
        public void ProjectSettings_LoadedPerProjectAndStoredOnEveryChange()
        {
            // Before any change nothing has been stored for the new project, yet Settings already
            // yields unlocked settings with no records.
            var host = new Host();
            Assert.False(host.Settings.IsLocked);
            Assert.Empty(host.Settings.CryoSamplePlaneRecords);
            Assert.Null(host.Stored);

            host.Settings.IsLocked = true;
            // Opening an unrelated project yields its own unlocked settings, and reopening the
            // first one brings back the stored lock.
            host.Application.OpenProject(new Project());
            Assert.False(host.Settings.IsLocked);
            host.Application.OpenProject(host.Project);
            CryoProjectSettings loaded = host.Settings;
            Assert.True(loaded.IsLocked);
            // Repeated reads give the same object while the project stays open.
            Assert.Same(loaded, host.Settings);

            // Adding to and clearing the record list each reach the stored copy, so collection
            // changes are written as well as property sets.
            loaded.CryoSamplePlaneRecords.Add(new CryoSamplePlaneRecord(host.Application, host.Microscope));
            Assert.Single(host.Stored.CryoSamplePlaneRecords);
            loaded.CryoSamplePlaneRecords.Clear();
            Assert.Empty(host.Stored.CryoSamplePlaneRecords);
        }

        [Fact]
        public void SamplePlaneRecord_CapturesTheStateAndIsStoredWithTheProject()
        {
            var host = new Host();
            // Set before the record is built so that the record captures a 10 degree tilt and a
            // non-identity matrix.
            host.Microscope.SetSamplePlane(Angle.FromDegrees(10));

            host.Settings.CryoSamplePlaneRecords.Add(new CryoSamplePlaneRecord(host.Application, host.Microscope));

            CryoSamplePlaneRecord record = Assert.Single(host.Stored.CryoSamplePlaneRecords);
            // The upper bound is read after the record was made, so the record's time must lie
            // within the minute before it.
            Assert.InRange(record.DateTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(Environment.MachineName, record.ComputerName);
            Assert.Equal(new Version(3, 1), record.ApplicationVersion);
            Assert.Equal("model", record.MicroscopeModel);
            Assert.Equal(new Version(2, 4), record.MicroscopeVersion);
            Assert.Equal(10, record.SampleTilt.Degrees);
            Assert.False(record.StageToMechanicalMatrix.IsIdentity);
        }

        [Fact]
        public void SiteParameters_NotifyEveryChangeAndKeepTheTimelineThroughDataContract()
        {
            var host = new Host();
            SiteParameters site = host.Cache.GetOrCreateParameters(host.NewLayer());
            var changed = new List<string>();
            site.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            site.MappingWD = Host.Mm(7);
            site.EucentricPosition = Host.At(1, 0);
            site.EucentricWD = Host.Mm(4);
            site.LamellaPosition = Host.At(2, 0);
            site.LamellaWD = Host.Mm(6);
            site.TimelineItems.Add(new SiteTimelineNote(DateTime.Now, "note"));
            site.TimelineItems.Add(new SiteTimelineFile(DateTime.Now, "image.png"));

            // Each timeline addition is reported under the single name "TimelineItems.items", once
            // per change.
            Assert.Equal(new[] { "MappingWD", "EucentricPosition", "EucentricWD", "LamellaPosition", "LamellaWD",
                "TimelineItems.items", "TimelineItems.items" }, changed);
            // DataContractSerializer creates objects without running their constructors, so the
            // rest checks that a loaded copy still raises both property and timeline
            // notifications.
            SiteParameters loaded = Host.Read<SiteParameters>(Host.Write(site));
            Assert.Equal(Host.Mm(7), loaded.MappingWD);
            Assert.Equal("note", Assert.IsType<SiteTimelineNote>(loaded.TimelineItems[0]).Note);
            Assert.Equal("image.png", Assert.IsType<SiteTimelineFile>(loaded.TimelineItems[1]).PathInProject);
            changed.Clear();
            loaded.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The cast gives a value other than None, the enum's only named member.
            loaded.LamellaStatus = (ELamellaStatus)1;
            loaded.TimelineItems.RemoveAt(0);
            Assert.Equal(new[] { "LamellaStatus", "TimelineItems.items" }, changed);
        }

        [Fact]
        public void CryoSettings_DefaultToCyanAndNotifyEachChange()
        {
            var settings = new CryoSettings();
            // Colors.Cyan is ARGB 255, 0, 255, 255.
            Assert.Equal(Colors.Cyan, settings.DefaultSiteColor);
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            settings.DefaultSiteColor = Color.FromArgb(255, 255, 0, 0);
            settings.WatchActive = true;
            settings.AutomaticImport = true;
            settings.WatchedDirectory = "watched";
            settings.LeicaImportDefaultDirectory = "import";
            settings.Enabled = true;

            // One notification per setter, in the order set, each under its property's name.
            Assert.Equal(new[] { "DefaultSiteColor", "WatchActive", "AutomaticImport", "WatchedDirectory",
                "LeicaImportDefaultDirectory", "Enabled" }, changed);
            // Setting Enabled is expected to also mark EnabledIsSet.
            Assert.True(settings.EnabledIsSet);
        }
    }
}
