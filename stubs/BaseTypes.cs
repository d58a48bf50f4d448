// Stand-in for the host's base types (Rendario.Applications.Perseus.Base.Types): Angle, Length and Position
// with the members the plug-in uses, written for this project.
using System;
using System.Runtime.Serialization;

namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// An angle in degrees; Empty holds no value and equals only Empty.
    /// </summary>
    [DataContract]
    public struct Angle
    {
        [DataMember]
        double degrees;

        Angle(double degrees)
        {
            this.degrees = degrees;
        }

        public static readonly Angle Empty = new Angle(double.NaN);

        public static Angle FromDegrees(double degrees) => new Angle(degrees);

        public double Degrees => degrees;

        public static bool operator >(Angle a, Angle b) => a.degrees > b.degrees;
        public static bool operator <(Angle a, Angle b) => a.degrees < b.degrees;
        public static Angle operator -(Angle a, Angle b) => new Angle(a.degrees - b.degrees);
    }

    /// <summary>
    /// A length in millimetres; Empty holds no value and equals only Empty.
    /// </summary>
    [DataContract]
    public struct Length
    {
        [DataMember]
        double millimeters;

        Length(double millimeters)
        {
            this.millimeters = millimeters;
        }

        public static readonly Length Empty = new Length(double.NaN);

        public static Length FromMicrometers(double micrometers) => new Length(micrometers / 1000);

        public double Millimeters => millimeters;

        public static bool operator >(Length a, Length b) => a.millimeters > b.millimeters;
        public static bool operator <(Length a, Length b) => a.millimeters < b.millimeters;
        public static Length operator +(Length a, Length b) => new Length(a.millimeters + b.millimeters);
        public static Length operator -(Length a, Length b) => new Length(a.millimeters - b.millimeters);

        // double.Equals, unlike ==, holds NaN equal to NaN, so Empty equals Empty.
        public static bool operator ==(Length a, Length b) => a.millimeters.Equals(b.millimeters);
        public static bool operator !=(Length a, Length b) => !(a == b);
        public override bool Equals(object obj) => obj is Length other && this == other;
        public override int GetHashCode() => millimeters.GetHashCode();
    }

    /// <summary>
    /// A stage position; an axis without a value is null.
    /// </summary>
    [DataContract]
    public class Position
    {
        public Position(Length? x, Length? y, Length? z, Angle? r, Angle? at, Angle? bt)
        {
            X = x;
            Y = y;
            Z = z;
            R = r;
            AT = at;
            BT = bt;
        }

        [DataMember]
        public Length? X { get; private set; }

        [DataMember]
        public Length? Y { get; private set; }

        [DataMember]
        public Length? Z { get; private set; }

        [DataMember]
        public Angle? R { get; private set; }

        [DataMember]
        public Angle? AT { get; private set; }

        [DataMember]
        public Angle? BT { get; private set; }
    }
}
