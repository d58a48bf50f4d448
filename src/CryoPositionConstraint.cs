/*
 * Keeps a requested stage move within a tilt limit at high sample Z. It converts the mechanical
 * end position to stage coordinates with semManager. If the converted Z is above safeSampleZ and
 * the converted tilt is above safeTilt, it returns the mechanical end position with safeTilt in
 * the tilt slot. Otherwise the end position passes through unchanged.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;
using Maps.Logging;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    public class CryoPositionConstraint : ISemPositionConstraint
    {
        readonly ISemManager semManager;

        readonly Angle safeTilt;
        readonly Length safeSampleZ;

        public CryoPositionConstraint(ISemManager xtManager, Angle safeTilt, Length safeSampleZ)
        {
            this.semManager = xtManager;

            this.safeTilt = safeTilt;
            this.safeSampleZ = safeSampleZ;

            Log.Write($"CryoPositionConstraint created;   safeTilt: {safeTilt.Degrees}deg   safeSampleZ: {safeSampleZ.Millimeters}mm", LogSeverity.Debug, "Developer2", "CryoPositionConstraint");
        }

        #region ISemPositionConstraint Members

        public Position LimitMovement(Position mechanicalStartPos, Position mechanicalEndPos)
        {
            // The limits are compared against stage coordinates, not raw mechanical values. The
            // start position plays no part in the decision.
            Position sampleEndPos = semManager.Stage.MechanicalToStage(mechanicalEndPos);

            Log.Write($"CryoPositionConstraint.LimitMovement:   sampleEndPos.T: {sampleEndPos.AT?.Degrees ?? double.NaN}deg   sampleEndPos.Z: {(sampleEndPos.Z.HasValue? sampleEndPos.Z.Value.Millimeters:double.NaN)}mm", LogSeverity.Debug, "Developer2", "CryoPositionConstraint");

            //if we are going to tilt beyond the safe angle and some Z that we can't fit the grid under the pole piece,
            // the safe tilt may before clamped 
            if (sampleEndPos.Z.HasValue && sampleEndPos.Z.Value > safeSampleZ)
            {
                // Example with safeSampleZ 1 mm and safeTilt 35°: an end at Z 2 mm and tilt 40° is
                // clamped to 35°. Z 0.5 mm at 40° passes unchanged, and so does a position missing
                // Z or tilt.
                if (sampleEndPos.AT.HasValue && sampleEndPos.AT.Value > safeTilt)
                {
                    // X, Y, Z and R are copied from the mechanical end position, safeTilt goes in
                    // as given, and the sixth coordinate is null.
                    return new Position(
                        mechanicalEndPos.X,
                        mechanicalEndPos.Y,
                        mechanicalEndPos.Z,
                        mechanicalEndPos.R,
                        safeTilt,
                        null);
                }
            }

            return mechanicalEndPos;
        }

        #endregion
    }
}
