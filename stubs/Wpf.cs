// Stand-in for WPF's value types Color, Colors and Matrix3D (System.Windows.Media and
// System.Windows.Media.Media3D), which do not run on Mono; written for this project, not WPF's code.
using System;
using System.Runtime.Serialization;

namespace System.Windows.Media
{
    [DataContract]
    public struct Color
    {
        [DataMember]
        public byte A { get; set; }

        [DataMember]
        public byte R { get; set; }

        [DataMember]
        public byte G { get; set; }

        [DataMember]
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static bool operator ==(Color a, Color b) => a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object obj) => obj is Color other && this == other;
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public static class Colors
    {
        public static Color Cyan => Color.FromArgb(255, 0, 255, 255);
    }
}

namespace System.Windows.Media.Media3D
{
    /// <summary>
    /// A 4x4 matrix; the default value is the identity.
    /// </summary>
    [DataContract]
    public struct Matrix3D
    {
        // Each element is kept as its difference from the identity's, so that default(Matrix3D) is the
        // identity; null means no difference.
        [DataMember]
        double[] difference;

        /// <summary>
        /// Takes the 16 elements row by row.
        /// </summary>
        public Matrix3D(params double[] elements)
        {
            difference = new double[16];
            for (int i = 0; i < 16; i++)
                difference[i] = elements[i] - (i % 5 == 0 ? 1 : 0);
        }

        public bool IsIdentity => difference == null || Array.TrueForAll(difference, d => d == 0);
    }
}
