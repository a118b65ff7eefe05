// Stand-in for the Unity engine, which can't run here: the vector, rotation, matrix and colour maths the importer uses.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException("Invalid Vector3 index!") };
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new IndexOutOfRangeException("Invalid Vector4 index!") };
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector4 index!");
                }
            }
        }

        internal static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Vector4 operator -(Vector4 a) => new Vector4(-a.x, -a.y, -a.z, -a.w);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        internal static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        /// <summary>
        /// The angle in degrees between two rotations; rotations whose dot product is within 1e-6 of
        /// one count as equal and give 0.
        /// </summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            var dot = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
            return dot > 1f - 0.000001f ? 0f : MathF.Acos(dot) * 2f * 180f / MathF.PI;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }

    /// <summary>
    /// Column-major, as the engine's: the constructor takes columns.
    /// </summary>
    public struct Matrix4x4
    {
        private Vector4 _column0, _column1, _column2, _column3;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            _column0 = column0;
            _column1 = column1;
            _column2 = column2;
            _column3 = column3;
        }

        public static Matrix4x4 identity => new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f));

        public Vector4 GetColumn(int index)
        {
            return index switch { 0 => _column0, 1 => _column1, 2 => _column2, 3 => _column3, _ => throw new IndexOutOfRangeException("Invalid column index!") };
        }

        public void SetColumn(int index, Vector4 column)
        {
            switch (index)
            {
                case 0: _column0 = column; break;
                case 1: _column1 = column; break;
                case 2: _column2 = column; break;
                case 3: _column3 = column; break;
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        public Vector4 GetRow(int index)
        {
            return new Vector4(_column0[index], _column1[index], _column2[index], _column3[index]);
        }

        public void SetRow(int index, Vector4 row)
        {
            for (var column = 0; column < 4; column++)
            {
                var values = GetColumn(column);
                values[index] = row[column];
                SetColumn(column, values);
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            var result = new Matrix4x4();
            for (var column = 0; column < 4; column++)
            {
                var values = new Vector4();
                for (var row = 0; row < 4; row++)
                {
                    values[row] = Vector4.Dot(lhs.GetRow(row), rhs.GetColumn(column));
                }

                result.SetColumn(column, values);
            }

            return result;
        }

        public Vector3 GetPosition()
        {
            return new Vector3(_column3.x, _column3.y, _column3.z);
        }

        /// <summary>
        /// The length of each axis column; shear is lost.
        /// </summary>
        public Vector3 lossyScale => new Vector3(Axis(0).magnitude, Axis(1).magnitude, Axis(2).magnitude);

        /// <summary>
        /// The rotation of the axis columns once the scale is divided out.
        /// </summary>
        public Quaternion rotation
        {
            get
            {
                var scale = lossyScale;
                var right = Axis(0) / scale.x;
                var up = Axis(1) / scale.y;
                var forward = Axis(2) / scale.z;
                var trace = right.x + up.y + forward.z;
                if (trace > 0f)
                {
                    var s = MathF.Sqrt(trace + 1f) * 2f;
                    return new Quaternion((up.z - forward.y) / s, (forward.x - right.z) / s, (right.y - up.x) / s, 0.25f * s);
                }

                if (right.x > up.y && right.x > forward.z)
                {
                    var s = MathF.Sqrt(1f + right.x - up.y - forward.z) * 2f;
                    return new Quaternion(0.25f * s, (up.x + right.y) / s, (forward.x + right.z) / s, (up.z - forward.y) / s);
                }

                if (up.y > forward.z)
                {
                    var s = MathF.Sqrt(1f + up.y - right.x - forward.z) * 2f;
                    return new Quaternion((up.x + right.y) / s, 0.25f * s, (forward.y + up.z) / s, (forward.x - right.z) / s);
                }

                var t = MathF.Sqrt(1f + forward.z - right.x - up.y) * 2f;
                return new Quaternion((forward.x + right.z) / t, (forward.y + up.z) / t, 0.25f * t, (right.y - up.x) / t);
            }
        }

        private Vector3 Axis(int index)
        {
            var column = GetColumn(index);
            return new Vector3(column.x, column.y, column.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// This stub always uses the smallest denormal float. Unity uses the smallest normal float
        /// instead on platforms that flush denormals to zero.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }
}
