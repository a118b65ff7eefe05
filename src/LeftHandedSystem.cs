/*
 * Reflects vectors, matrices and rotations through the plane x = 0, so positions, transforms and
 * rotations converted here stay consistent with one another.
 */
using UnityEngine;

namespace Assimp
{
    public static class LeftHandedSystem
    {
        public static Vector3 GetVector3(Vector3 source)
        {
           return new Vector3(-source.x,source.y,source.z);
        }

        public static Matrix4x4 GetMatrix(Matrix4x4 source)
        {
            // Negating column 0 and then row 0 gives S·M·S with S = diag(-1, 1, 1, 1); element
            // [0,0] is negated twice and keeps its sign.
            source.SetColumn(0, -source.GetColumn(0));
            source.SetRow(0, -source.GetRow(0));
            
            return source;
        }

        public static Quaternion GetQuaternion(Quaternion source)
        {
            return new Quaternion(source.x, -source.y, -source.z,source.w);
        }
    }
}
