/*
 * Builds an axis-conversion matrix from a scene's file metadata. Axis indices, signs and a unit
 * scale factor are read from named entries. Missing entries fall back to Y up, Z front, X right,
 * positive signs and a scale of one. Each chosen axis becomes a scaled unit vector, and these
 * vectors form the rows of the result.
 */
using UnityEngine;

namespace Assimp
{
    public static class MetadataImporter
    {
        public static Matrix4x4? ImportRootMatrixTransform(AssimpModelContainer container, aiScene scene)
        {
            // A scene without metadata gives null rather than an identity matrix.
            if (!scene.Metadata.HasValue)
            {
                return null;
            }

            int upAxis = 1, upAxisSign = 1, frontAxis = 2, frontAxisSign = 1, coordAxis = 0, coordAxisSign = 1;
            double unitScaleFactor = 1.0;

            var keys = scene.Metadata.Value.Keys;
            var values = scene.Metadata.Value.Values;

            for (var i = 0; i < keys.Count; i++)
            {
                // Each key is compared against every name, so a key that appears twice lets the
                // later value win; values of the wrong type are ignored.
                var key = (string)keys[i];
                var value = values[i];

                if (key == "UpAxis" && value.TryGetIntValue(out var upAxisValue))
                {
                    upAxis = upAxisValue;
                }

                if (key == "UpAxisSign" && value.TryGetIntValue(out var upAxisSignValue))
                {
                    upAxisSign = upAxisSignValue;
                }

                if (key == "FrontAxis" && value.TryGetIntValue(out var frontAxisValue))
                {
                    frontAxis = frontAxisValue;
                }

                if (key == "FrontAxisSign" && value.TryGetIntValue(out var frontAxisSignValue))
                {
                    frontAxisSign = frontAxisSignValue;
                }

                if (key == "CoordAxis" && value.TryGetIntValue(out var coordAxisValue))
                {
                    coordAxis = coordAxisValue;
                }

                if (key == "CoordAxisSign")
                {
                    if (value.TryGetIntValue(out var coordAxisSignValue))
                    {
                        coordAxisSign = coordAxisSignValue;
                    }
                }

                if (key == "UnitScaleFactor" && value.TryGetFloatValue(out var unitScaleFactorValue))
                {
                    unitScaleFactor = unitScaleFactorValue;
                }
            }

            var upVector = Vector3.zero;
            var forwardVector = Vector3.zero;
            var rightVector = Vector3.zero;

            // An axis index outside 0 to 2 makes the Vector3 indexer throw; with the defaults the
            // result is the identity matrix.
            upVector[upAxis] = upAxisSign * (float) unitScaleFactor;
            forwardVector[frontAxis] = frontAxisSign * (float) unitScaleFactor;
            rightVector[coordAxis] = coordAxisSign * (float) unitScaleFactor;

            // The columns are assembled so the matrix rows are the right, up and forward vectors.
            // For example, UpAxis 2 with FrontAxis 1 and FrontAxisSign -1 gives rows (1,0,0),
            // (0,0,1) and (0,-1,0), mapping a point (x,y,z) to (x,z,-y). A UnitScaleFactor of 100
            // multiplies all three rows by 100.
            var column0 = new Vector4(rightVector.x, upVector.x, forwardVector.x, 0.0f);
            var column1 = new Vector4(rightVector.y, upVector.y, forwardVector.y, 0.0f);
            var column2 = new Vector4(rightVector.z, upVector.z, forwardVector.z, 0.0f);
            var column3 = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);

            return new Matrix4x4(column0, column1, column2, column3);
        }
    }
}
