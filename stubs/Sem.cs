// Stand-in for the microscope's interface (Rendario.Applications.Perseus.Plugin.SEM.Interoperability) and a
// plain stand-in microscope: the device itself is not rebuilt. Written for this project.
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Interoperability
{
    public enum SemBeamType
    {
        Electron
    }

    public interface ISemPositionConstraint
    {
        Position LimitMovement(Position mechanicalStartPos, Position mechanicalEndPos);
    }

    public interface ISemStage
    {
        Position MechanicalToStage(Position mechanicalPosition);
        Length GetWD(SemBeamType beamType);
        bool IsSamplePlaneSet { get; }
        Angle SamplePlaneTilt { get; }
        Matrix3D StageToMechanicalMatrix { get; }
        void AddPositionConstraint(ISemPositionConstraint constraint);
    }

    public interface ISemManager
    {
        ISemStage Stage { get; }
        bool IsConnected { get; }
        Position CurrentStagePosition { get; }
        string MicroscopeModel { get; }
        Version MicroscopeVersion { get; }
    }

    /// <summary>
    /// A plain microscope and its stage. The sample plane is tilted about the stage's X axis; a move passes
    /// the target through every registered constraint and the stage takes the result.
    /// </summary>
    public class Microscope : ISemManager, ISemStage
    {
        readonly List<ISemPositionConstraint> constraints = new List<ISemPositionConstraint>();
        readonly Dictionary<SemBeamType, Length> workingDistances = new Dictionary<SemBeamType, Length>();

        public ISemStage Stage => this;
        public bool IsConnected { get; set; }
        public string MicroscopeModel { get; set; }
        public Version MicroscopeVersion { get; set; }
        public Position CurrentStagePosition { get; private set; } = new Position(null, null, null, null, null, null);
        public bool IsSamplePlaneSet { get; private set; }
        public Angle SamplePlaneTilt { get; private set; } = Angle.Empty;
        public Matrix3D StageToMechanicalMatrix { get; private set; }

        public void SetWD(SemBeamType beamType, Length workingDistance) => workingDistances[beamType] = workingDistance;

        public Length GetWD(SemBeamType beamType) =>
            workingDistances.TryGetValue(beamType, out Length workingDistance) ? workingDistance : Length.Empty;

        public void SetSamplePlane(Angle tilt)
        {
            double cos = Math.Cos(tilt.Degrees * Math.PI / 180), sin = Math.Sin(tilt.Degrees * Math.PI / 180);
            IsSamplePlaneSet = true;
            SamplePlaneTilt = tilt;
            StageToMechanicalMatrix = new Matrix3D(1, 0, 0, 0, 0, cos, sin, 0, 0, -sin, cos, 0, 0, 0, 0, 1);
        }

        /// <summary>
        /// Sample coordinates: the sample plane's tilt is taken off the tilt.
        /// </summary>
        public Position MechanicalToStage(Position mechanicalPosition)
        {
            if (!IsSamplePlaneSet || !mechanicalPosition.AT.HasValue)
                return mechanicalPosition;
            Position p = mechanicalPosition;
            return new Position(p.X, p.Y, p.Z, p.R, p.AT.Value - SamplePlaneTilt, p.BT);
        }

        public void AddPositionConstraint(ISemPositionConstraint constraint) => constraints.Add(constraint);

        public void MoveTo(Position mechanicalTarget)
        {
            foreach (ISemPositionConstraint constraint in constraints)
                mechanicalTarget = constraint.LimitMovement(CurrentStagePosition, mechanicalTarget);
            CurrentStagePosition = mechanicalTarget;
        }
    }
}
