/*
 * Captures a fixed snapshot when a sample plane record is made: local time, machine name,
 * application and microscope versions, and stage sample plane data. All setters are private, so
 * the record cannot change after construction apart from deserialization.
 */
using System;
using System.Runtime.Serialization;

using Rendario.Applications.Perseus.Base.Types;

using Maps.Plugins.Interfaces.Services;

using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;
using System.Windows.Media.Media3D;


namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    [DataContract(IsReference = true)]
    public class CryoSamplePlaneRecord
    {
        public CryoSamplePlaneRecord(IApplicationService appService, ISemManager semManager)
        {
            DateTime = DateTime.Now;
            ComputerName = Environment.MachineName;
            ApplicationVersion = appService.Version;

            MicroscopeModel = semManager.MicroscopeModel;
            MicroscopeVersion = semManager.MicroscopeVersion;

            // When the stage has no sample plane set, tilt is Angle.Empty and the matrix is a
            // default Matrix3D, which is the identity.
            if (semManager.Stage.IsSamplePlaneSet)
            {
                SampleTilt = semManager.Stage.SamplePlaneTilt;
                StageToMechanicalMatrix = semManager.Stage.StageToMechanicalMatrix;
            }
            else
            {
                SampleTilt = Angle.Empty;
                StageToMechanicalMatrix = new Matrix3D();
            }
        }

        [DataMember]
        public DateTime DateTime { get; private set; }

        [DataMember]
        public string ComputerName { get; private set; }

        [DataMember]
        public Version ApplicationVersion { get; private set; }

        [DataMember]
        public string MicroscopeModel { get; private set; }

        [DataMember]
        public Version MicroscopeVersion { get; private set; }

        [DataMember]
        public Angle SampleTilt { get; private set; }

        [DataMember]
        public Matrix3D StageToMechanicalMatrix { get; private set; }                
    }
}
