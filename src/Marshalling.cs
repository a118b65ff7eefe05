/*
 * Declares managed structs whose field order follows the native scene structures, so
 * Marshal.PtrToStructure can copy them directly from the pointers the native importer returns.
 * Read-only properties on each struct follow child pointers through the static Marshalling helpers
 * and convert native vectors, matrices, quaternions and strings into Unity types. Every list
 * property pairs a native count field with its pointer. It returns null, not an empty list, when
 * either is zero. Each property read copies from native memory again and builds fresh lists. These
 * types never free native memory.
 */
using Assimp;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Assimp
{
    /// <summary>
    /// Field order and sizes must match the native scene struct exactly, because PtrToStructure
    /// copies fields in sequence; inserting, dropping or reordering a field shifts every field
    /// after it.
    /// </summary>
    public struct aiScene
    {
#pragma warning disable 414, 169
        uint mFlags;
        IntPtr mRootNode;

        uint mNumMeshes;
        IntPtr mMeshes;

        uint mNumMaterials;
        IntPtr mMaterials;

        uint mNumAnimations;
        IntPtr mAnimations;

        uint mNumTextures;
        IntPtr mTextures;

        uint mNumLights;
        IntPtr mLights;

        uint mNumCameras;
        IntPtr mCameras;

        IntPtr mMetaData;

        aiString mName;

        uint mNumSkeletons;
        IntPtr mSkeletons;

#pragma warning restore 414, 169
        #region ManagedData

        // Get managed data from native properties
        public aiNode? RootNode => Marshalling.GetValue<aiNode>(mRootNode);
        public string Name => mName;

        /// <summary>
        /// mMeshes points to an array of mesh pointers, so the pointer-following list is used; each
        /// read builds a new list of copies, so a loop should read it once rather than index it
        /// repeatedly.
        /// </summary>
        public List<aiMesh> Meshes => Marshalling.GetPointerableList<aiMesh>(mMeshes, (int)mNumMeshes);

        public List<aiMaterial> Materials => Marshalling.GetPointerableList<aiMaterial>(mMaterials, (int)mNumMaterials);
        
        /// <summary>
        /// Reads the same pointer array as Materials but returns the addresses themselves instead
        /// of dereferencing them.
        /// </summary>
        public List<IntPtr> NativeMaterials => Marshalling.GetList<IntPtr>(mMaterials, (int)mNumMaterials);

        public List<aiAnimation> Animations => Marshalling.GetPointerableList<aiAnimation>(mAnimations, (int)mNumAnimations);

        public List<aiSkeleton> Skeletons => Marshalling.GetPointerableList<aiSkeleton>(mSkeletons, (int)mNumSkeletons);

        public List<aiTexture> Textures => Marshalling.GetPointerableList<aiTexture>(mTextures, (int)mNumTextures);
        /// <summary>
        /// Same addresses that Textures dereferences; TextureImporter reads entry i from this list
        /// and dereferences it itself.
        /// </summary>
        public List<IntPtr> NativeTextures => Marshalling.GetList<IntPtr>(mTextures, (int)mNumTextures);

        /// <summary>
        /// Null when reading mMetaData fails, since GetValue turns any marshalling exception into
        /// null.
        /// </summary>
        public aiMetadata? Metadata => Marshalling.GetValue<aiMetadata>(mMetaData);

        #endregion
    }


    /// <summary>
    /// Layout must match the native mesh struct field for field, including the three eight-slot
    /// arrays, which are copied inline rather than through pointers.
    /// </summary>
    public struct aiMesh
    {
#pragma warning disable 414, 169
        uint mPrimitiveTypes;
        uint mNumVertices;
        uint mNumFaces;

        IntPtr mVertices;
        IntPtr mNormals;
        IntPtr mTangents;
        IntPtr mBitangents;

        // Colors and texture coords
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]

        IntPtr[] mColors;

        /// <summary>
        /// Eight per-channel pointers; a zero pointer in a channel makes GetUV return null for it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        IntPtr[] mTextureCoords;

        /// <summary>
        /// Per-channel component counts; GetUV does not consult them and reads three floats per
        /// vertex whatever the count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        uint[] mNumUVComponents;
        IntPtr mFaces;

        uint mNumBones;
        IntPtr mBones;

        // Material in assimp is index in scene
        uint mMaterialIndex;

        aiString mName;

        uint mNumAnimMeshes;
        IntPtr mAnimMeshes;

        aiMorphingMethod mMethod;
        aiAABB mAABB;

        IntPtr mTextureCoordsNames;
#pragma warning restore 414, 169

        /// <summary>
        /// The native vertex and normal arrays, for callers that need addresses rather than copied
        /// lists.
        /// </summary>
        public IntPtr VerticesPtr => mVertices;
        public IntPtr NormalsPtr => mNormals;
        
        public string Name => mName;
        
        /// <summary>
        /// Vertices and Normals both use the vertex count, so the normal array is read as one
        /// 12-byte vector per vertex.
        /// </summary>
        public List<aiVector3D> Vertices => Marshalling.GetList<aiVector3D>(mVertices, (int)mNumVertices);
        public List<aiVector3D> Normals => Marshalling.GetList<aiVector3D>(mNormals, (int)mNumVertices);


        /// <summary>
        /// Faces are stored inline, each with its own index count and pointer to its indices.
        /// </summary>
        public List<aiFace> Faces => Marshalling.GetList<aiFace>(mFaces, (int)mNumFaces);

        public List<aiBone> Bones => Marshalling.GetPointerableList<aiBone>(mBones, (int)mNumBones);

        public aiMorphingMethod MorphingMethod => mMethod;


        /// <summary>
        /// channel must be 0 to 7, the length of mTextureCoords, or the array access throws; each
        /// vertex yields one Vector3, whose three floats line up with one native coordinate.
        /// </summary>
        public List<Vector3> GetUV(int channel) => Marshalling.GetList<Vector3>(mTextureCoords[channel], (int) mNumVertices);
        /// <summary>
        /// Reads four floats per vertex from colour channel 0 to 7; a zero channel pointer yields
        /// null.
        /// </summary>
        public List<aiColor4D> GetColors( int channel) => Marshalling.GetList<aiColor4D>(mColors[channel], (int)mNumVertices);

        /// <summary>
        /// Index into the scene's material list, which is why RendererImporter looks materials up
        /// by this value.
        /// </summary>
        public int MaterialIndex => (int)mMaterialIndex;
    }

    public struct aiAABB
    {
#pragma warning disable 414, 169
        aiVector3D mMin;
        aiVector3D mMax;
#pragma warning restore 414, 169
    }

    public enum aiMorphingMethod
    {
        aiMorphingMethod_VERTEX_BLEND = 0x1,
        aiMorphingMethod_MORPH_NORMALIZED = 0x2,
        aiMorphingMethod_MORPH_RELATIVE = 0x3
    }

    /// <summary>
    /// Four floats in r, g, b, a order, matching Unity's Color component for component.
    /// </summary>
    public struct aiColor4D
    {
#pragma warning disable 414, 169
        float r, g, b, a;
#pragma warning restore 414, 169

        public static implicit operator Color(aiColor4D color)
        {
            return new Color(color.r, color.g, color.b, color.a);
        }
    }

    /// <summary>
    /// Three packed floats, 12 bytes, which is the element stride GetList uses for positions and
    /// normals.
    /// </summary>
    public struct aiVector3D
    {
#pragma warning disable 414, 169
        float x, y, z;
#pragma warning restore 414, 169

        public static implicit operator Vector3(aiVector3D vector)
        {
            return new Vector3(vector.x, vector.y, vector.z);
        }
    }

    /// <summary>
    /// A length and a fixed buffer of 1024 bytes holding UTF-8 text.
    /// </summary>
    public struct aiString
    {
#pragma warning disable 414, 169
        /// <summary>
        /// Count of UTF-8 bytes used in data; the conversion decodes only this many and ignores the
        /// rest of the 1024-byte buffer.
        /// </summary>
        uint length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        byte[] data;
#pragma warning restore 414, 169

        public static implicit operator string(aiString value)
        {
            return Encoding.UTF8.GetString(value.data, 0, (int)value.length);
        }
    }
    /// <summary>
    /// An index count and a pointer to that many 32-bit indices; Indices copies them into a new int
    /// array, or gives null for an empty face.
    /// </summary>
    public struct aiFace
    {
#pragma warning disable 414, 169
        uint mNumIndices;
        IntPtr mIndices;
#pragma warning restore 414, 169

        public IntPtr NativePtr => mIndices;
        public int NativeSize => (int)mNumIndices;

        public int[] Indices => Marshalling.GetInts(mIndices, (int)mNumIndices);
    }


    public struct aiMaterial
    {
#pragma warning disable 414, 169
        IntPtr mProperties;
        uint mNumProperties;
        uint mNumAllocated;
#pragma warning restore 414, 169

        /// <summary>
        /// Each access re-reads and copies every property from native memory.
        /// </summary>
        public List<aiMaterialProperty> Properties => Marshalling.GetPointerableList<aiMaterialProperty>(mProperties, (int)mNumProperties);

        // Helper function directly to get a texture property directly
        public aiMaterialProperty? GetTextureProperty(aiTextureType textureType)
        {
            // Properties is read twice here, once for the null check and once for the loop, and
            // each read is a full copy of the property list.
            if (Properties == null)
            {
                return null;
            }

            foreach (var p in Properties)
            {
                // The first property whose semantic equals textureType wins, so a type with
                // several properties yields whichever comes first in native order; semantic 0
                // properties match aiTextureType_NONE.
                if (p.TextureType == textureType)
                {
                    return p;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Semantic and index qualify texture properties; mData points to mDataLength bytes, whose
    /// format the getters below assume rather than read from mType.
    /// </summary>
    public struct aiMaterialProperty
    {
#pragma warning disable 414, 169
        aiString mKey;
        uint mSemantic;
        uint mIndex;
        uint mDataLength;

        aiPropertyTypeInfo mType;

        IntPtr mData;
#pragma warning restore 414, 169

        public string Key => mKey;

        public IntPtr NativeValue => mData;

        public uint NativeValueLength => mDataLength;

        /// <summary>
        /// Which texture of the given type this property refers to.
        /// </summary>
        public int TextureIndex => (int) mIndex;

        // Semantics === aiTextureType
        public aiTextureType TextureType => (aiTextureType)mSemantic;

        /// <summary>
        /// Copies an aiString from mData and converts it to a managed string; null only when that
        /// copy fails.
        /// </summary>
        public string GetStringValue()
        {
            var value = Marshalling.GetValue<aiString>(mData);
            if (!value.HasValue)
            {
                return null;
            }
            return value.Value;
        }

        /// <summary>
        /// A colour stored as three floats (12 bytes) gets an alpha of 1.
        /// </summary>
        public Color? GetColorValue()
        {
            // 12 bytes means three 4-byte floats; any other length, for example 16, falls through
            // to the four-float aiColor4D read.
            if (mDataLength == 12)
            {
                var rgb = Marshalling.GetList<float>(mData, 3);
                return new Color(rgb[0], rgb[1], rgb[2], 1f);
            }

            // The aiColor4D result converts to Color through its implicit operator, lifted into
            // Color?, so a failed read still gives null.
            return Marshalling.GetValue<aiColor4D>(mData);
        }

        public float? GetFloatValue()
        {
            // Reads the first four bytes at mData as a float whatever the property's stored type.
            return Marshalling.GetValue<float>(mData);
        }

        /// <summary>
        /// The value is a one-byte bool when it is one byte long, else a 4-byte BOOL.
        /// </summary>
        public bool? GetBoolValue()
        {
            if (mDataLength == 1)
            {
                return Marshalling.GetValue<byte>(mData) != 0;
            }

            return Marshalling.GetValue<bool>(mData);
        }

    }


    public enum aiPropertyTypeInfo
    {
        aiPTI_Float = 0x1,
        aiPTI_Double = 0x2,
        aiPTI_String = 0x3,
        aiPTI_Integer = 0x4,
        aiPTI_Buffer = 0x5
    }

    /// <summary>
    /// Values are compared against aiMaterialProperty's semantic field after a direct cast, so they
    /// must keep the native numbering.
    /// </summary>
    public enum aiTextureType
    {
        aiTextureType_NONE = 0,
        aiTextureType_DIFFUSE = 1,
        aiTextureType_SPECULAR = 2,
        aiTextureType_AMBIENT = 3,
        aiTextureType_EMISSIVE = 4,
        aiTextureType_HEIGHT = 5,
        aiTextureType_NORMALS = 6,
        aiTextureType_SHININESS = 7,
        aiTextureType_OPACITY = 8,
        aiTextureType_DISPLACEMENT = 9,
        aiTextureType_LIGHTMAP = 10,
        aiTextureType_REFLECTION = 11,
        aiTextureType_BASE_COLOR = 12,
        aiTextureType_NORMAL_CAMERA = 13,
        aiTextureType_EMISSION_COLOR = 14,
        aiTextureType_METALNESS = 15,
        aiTextureType_DIFFUSE_ROUGHNESS = 16,
        aiTextureType_AMBIENT_OCCLUSION = 17,
        aiTextureType_UNKNOWN = 18,
        aiTextureType_SHEEN = 19,
        aiTextureType_CLEARCOAT = 20,
        aiTextureType_TRANSMISSION = 21
    }

    public enum aiShadingMode
    {
        aiShadingMode_Flat = 0x1,
        aiShadingMode_Gouraud = 0x2,
        aiShadingMode_Phong = 0x3,
        aiShadingMode_Blinn = 0x4,
        aiShadingMode_Toon = 0x5,
        aiShadingMode_OrenNayar = 0x6,
        aiShadingMode_Minnaert = 0x7,
        aiShadingMode_CookTorrance = 0x8,
        aiShadingMode_NoShading = 0x9,
        aiShadingMode_Fresnel = 0xa,
        aiShadingMode_PBR_BRDF = 0xb
    }

    /// <summary>
    /// An embedded texture. A height of 0 means pcData holds the compressed file, mWidth bytes long;
    /// otherwise it holds mWidth by mHeight texels of 4 bytes each.
    /// </summary>
    public struct aiTexture
    {
#pragma warning disable 414, 169
        uint mWidth;
        uint mHeight;

        /// <summary>
        /// The nine inline bytes are part of the layout; changing SizeConst moves pcData and
        /// mFilename.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        byte[] achFormatHint;

        IntPtr pcData;

        aiString mFilename;
#pragma warning restore 414, 169

        public string FileName => mFilename;

        public IntPtr NativePtr => pcData;

        /// <summary>
        /// For example a raw 256 by 128 texture gives 256 * 128 * 4 = 131072 bytes, while a
        /// compressed one with mWidth 5000 and mHeight 0 gives 5000.
        /// </summary>
        public uint NativeDataSize => mHeight == 0 ? mWidth : mWidth * mHeight * 4;
    }

    /// <summary>
    /// The native matrix is stored row by row: a1 to a4 is the first row, b1 to b4 the second, and
    /// so on.
    /// </summary>
    public struct aiMatrix4x4
    {
#pragma warning disable 414, 169
        float a1, a2, a3, a4;
        float b1, b2, b3, b4;
        float c1, c2, c3, c4;
        float d1, d2, d3, d4;
#pragma warning restore 414, 169

        public static implicit operator Matrix4x4(aiMatrix4x4 sourceMatrix)
        {
            // Each Unity column takes the same column index from every native row, so element (row
            // r, column c) keeps its place; the translation a4, b4, c4 ends up in column 3.
            var column0 = new Vector4(sourceMatrix.a1, sourceMatrix.b1, sourceMatrix.c1, sourceMatrix.d1);
            var column1 = new Vector4(sourceMatrix.a2, sourceMatrix.b2, sourceMatrix.c2, sourceMatrix.d2);
            var column2 = new Vector4(sourceMatrix.a3, sourceMatrix.b3, sourceMatrix.c3, sourceMatrix.d3);
            var column3 = new Vector4(sourceMatrix.a4, sourceMatrix.b4, sourceMatrix.c4, sourceMatrix.d4);
            return new Matrix4x4(column0, column1, column2, column3);
        }
    }


    /// <summary>
    /// Native order is w, x, y, z; the conversion reorders into Unity's x, y, z, w constructor.
    /// </summary>
    public struct aiQuaternion
    {
#pragma warning disable 414, 169
        float w, x, y, z;
#pragma warning restore 414, 169

        public static implicit operator Quaternion(aiQuaternion sourceVector)
        {
            return new Quaternion(sourceVector.x, sourceVector.y, sourceVector.z, sourceVector.w);
        }
    }

    /// <summary>
    /// Children follow an array of child pointers; MeshesIndices are indices into the scene's mesh
    /// list, not pointers; mParent and mMetaData have no accessor here.
    /// </summary>
    public struct aiNode
    {
#pragma warning disable 414, 169
        aiString mName;

        aiMatrix4x4 mTransformation;

        IntPtr mParent;

        uint mNumChildren;
        IntPtr mChildren;

        uint mNumMeshes;
        IntPtr mMeshes;

        IntPtr mMetaData;
#pragma warning restore 414, 169
        public string Name => mName;

        public List<aiNode> Children => Marshalling.GetPointerableList<aiNode>(mChildren, (int)mNumChildren);
        public List<uint> MeshesIndices => Marshalling.GetList<uint>(mMeshes, (int) mNumMeshes);

        /// <summary>
        /// Converted through aiMatrix4x4's operator only; LeftHandedSystem is not applied here.
        /// </summary>
        public Matrix4x4 Transform => mTransformation;
    }


    /// <summary>
    /// Keys and Values are parallel arrays of mNumProperties items, so entry i of Values belongs to
    /// key i.
    /// </summary>
    public struct aiMetadata
    {
#pragma warning disable 414, 169
        uint mNumProperties;
        IntPtr mKeys;
        IntPtr mValues;
#pragma warning restore 414, 169

        public List<aiString> Keys => Marshalling.GetList<aiString>(mKeys, (int)mNumProperties);
        /// <summary>
        /// Entries are stored inline as a type plus a data pointer, so GetList is used rather than
        /// the pointer-following variant.
        /// </summary>
        public List<aiMetadataEntry> Values => Marshalling.GetList<aiMetadataEntry>(mValues, (int)mNumProperties);
    }

    public enum aiMetadataType
    {
        AI_BOOL = 0,
        AI_INT32 = 1,
        AI_UINT64 = 2,
        AI_FLOAT = 3,
        AI_DOUBLE = 4,
        AI_AISTRING = 5,
        AI_AIVECTOR3D = 6,
        AI_AIMETADATA = 7,
        AI_META_MAX = 8
    }

    /// <summary>
    /// Each getter reads mData as the requested type without consulting mType, so the caller must
    /// choose the getter that matches the entry's type.
    /// </summary>
    public struct aiMetadataEntry
    {
#pragma warning disable 414, 169
        aiMetadataType mType;
        IntPtr mData;
#pragma warning restore 414, 169

        public float? GetFloatValue()
        {
            return Marshalling.GetValue<float>(mData);
        }

        public double? GetDoubleValue()
        {
            return Marshalling.GetValue<double>(mData);
        }

        public int? GetIntValue()
        {
            return Marshalling.GetValue<int>(mData);
        }

        public aiVector3D? GetVectorValue()
        {
            return Marshalling.GetValue<aiVector3D>(mData);
        }

        public aiString? GetStringValue()
        {
            return Marshalling.GetValue<aiString>(mData);
        }


        /// <summary>
        /// Returns false only when GetIntValue gave null, that is when the read at mData threw, and
        /// then sets value to 0; the double and float variants below behave the same way.
        /// </summary>
        public bool TryGetIntValue(out int value)
        {
            var intValue = GetIntValue();
            if (intValue.HasValue)
            {
                value = intValue.Value;
                return true;
            }

            value = 0;
            return false;
        }

        public bool TryGetDoubleValue(out double value)
        {
            var doubleValue = GetDoubleValue();
            if (doubleValue.HasValue)
            {
                value = doubleValue.Value;
                return true;
            }

            value = 0;
            return false;
        }

        public bool TryGetFloatValue(out float value)
        {
            var floatValue = GetFloatValue();
            if (floatValue.HasValue)
            {
                value = floatValue.Value;
                return true;
            }

            value = 0;
            return false;
        }
    }


    /// <summary>
    /// Duration and TicksPerSeconds together give the clip length in seconds as Duration /
    /// TicksPerSeconds; for example 50 ticks at 25 per second last 2 seconds.
    /// </summary>
    public struct aiAnimation
    {
#pragma warning disable 414, 169
        aiString mName;

        // Duration and ticks per second in ticks
        double mDuration;
        double mTicksPerSecond;

        uint mNumChannels;
        IntPtr mChannels;

        uint mNumMeshChannels;
        IntPtr mMeshChannels;

        uint mNumMorphMeshChannels;
        IntPtr mMorphMeshChannels;
#pragma warning restore 414, 169
        public string Name => mName;

        /// <summary>
        /// Channels follow an array of per-node channel pointers; mesh and morph channels have no
        /// accessor.
        /// </summary>
        public List<aiNodeAnim> Channels => Marshalling.GetPointerableList<aiNodeAnim>(mChannels, (int)mNumChannels);

        // Duration in ticks
        public double Duration => mDuration;

        // Ticks per second. Files that give none report 0, and 25 a second is assumed then.
        public double TicksPerSeconds => mTicksPerSecond != 0 ? mTicksPerSecond : 25;
    }

    public enum aiAnimBehaviour
    {
        aiAnimBehaviour_DEFAULT = 0x0,
        aiAnimBehaviour_CONSTANT = 0x1,
        aiAnimBehaviour_LINEAR = 0x2,
        aiAnimBehaviour_REPEAT = 0x3
    }

    /// <summary>
    /// Each channel animates the node named mNodeName, with separate position, rotation and scale
    /// key arrays whose counts are independent.
    /// </summary>
    public struct aiNodeAnim
    {
#pragma warning disable 414, 169
        aiString mNodeName;

        uint mNumPositionKeys;
        IntPtr mPositionKeys;

        uint mNumRotationKeys;
        IntPtr mRotationKeys;

        uint mNumScalingKeys;
        IntPtr mScalingKeys;

        aiAnimBehaviour mPreState, mPostState;
#pragma warning restore 414, 169
        public string Name => mNodeName;

        /// <summary>
        /// Keys are stored inline, each a time in ticks plus a value, and each is converted to a
        /// Unity type as it is read.
        /// </summary>
        public List<aiVectorKey> PositionKeys => Marshalling.GetList<aiVectorKey>(mPositionKeys, (int) mNumPositionKeys);
        public List<aiQuatKey> RotationKeys => Marshalling.GetList<aiQuatKey>(mRotationKeys, (int)mNumRotationKeys);
        public List<aiVectorKey> ScaleKeys => Marshalling.GetList<aiVectorKey>(mScalingKeys, (int)mNumScalingKeys);
    }

    public struct aiVectorKey
    {
#pragma warning disable 414, 169
        double mTime;
        aiVector3D mValue;
#pragma warning restore 414, 169
        public double Time => mTime;
        public Vector3 Value => mValue;
    }

    public struct aiQuatKey
    {
#pragma warning disable 414, 169
        double mTime;
        aiQuaternion mValue;
#pragma warning restore 414, 169
        public double Time => mTime;
        public Quaternion Value => mValue;
    }

    /// <summary>
    /// VertexId indexes the owning mesh's own vertex array, not a combined one, which is why
    /// RendererImporter adds a per-mesh offset.
    /// </summary>
    public struct aiVertexWeight
    {
#pragma warning disable 414, 169
        uint mVertexId;
        float mWeight;
#pragma warning restore 414, 169
        public int VertexId => (int)mVertexId;
        public float Weight => mWeight;
    }

    /// <summary>
    /// mArmature and mNode point to nodes; Armature and Node dereference them and give null when
    /// the read fails.
    /// </summary>
    public struct aiBone
    {
#pragma warning disable 414, 169
        aiString mName;
        uint mNumWeights;
        IntPtr mArmature;
        IntPtr mNode;
        IntPtr mWeights;

        aiMatrix4x4 mOffsetMatrix;
#pragma warning restore 414, 169
        public string Name => mName;

        public aiNode? Armature => Marshalling.GetValue<aiNode>(mArmature);
        public aiNode? Node => Marshalling.GetValue<aiNode>(mNode);

        public List<aiVertexWeight> Weights => Marshalling.GetList<aiVertexWeight>(mWeights, (int) mNumWeights);

        /// <summary>
        /// Converted but not mirrored; RendererImporter passes it through
        /// LeftHandedSystem.GetMatrix before using it as a bind pose.
        /// </summary>
        public Matrix4x4 OffsetMatrix => mOffsetMatrix;
    }

    /// <summary>
    /// Skeleton bones are read through a pointer array, each copied whole into aiSkeletonBone.
    /// </summary>
    public struct aiSkeleton
    {
#pragma warning disable 414, 169
        aiString mName;
        uint mNumBones;
        IntPtr mBones;
#pragma warning restore 414, 169

        public string Name => mName;
        public List<aiSkeletonBone> SkeletonBones => Marshalling.GetPointerableList<aiSkeletonBone>(mBones, (int)mNumBones);
    }

    /// <summary>
    /// Declares the native skeleton-bone layout so SkeletonBones can copy entries; it offers no
    /// accessors.
    /// </summary>
    public struct aiSkeletonBone
    {
#pragma warning disable 414, 169
        int mParent;
        IntPtr mArmature;
        IntPtr mNode;
        uint mNumnWeights;
        IntPtr mMeshId;
        IntPtr mWeights;
        aiMatrix4x4 mOffsetMatrix;
        aiMatrix4x4 mLocalMatrix;
#pragma warning restore 414, 169
    }

    /// <summary>
    /// Copies native arrays into managed lists and arrays; the list and array methods return null,
    /// not an empty result, when the count is 0 or the pointer is zero, so callers must check for
    /// null before using Count.
    /// </summary>
    public static class Marshalling
    {
        public static List<T> GetList<T>(IntPtr ptr, int size) where T : struct
        {
            if (size == 0 || ptr == IntPtr.Zero) return null;

            var list = new List<T>();
            for (int i = 0; i < size; ++i)
            {
                // Element i sits at ptr plus i times the marshalled size of T; for aiVector3D, 12
                // bytes, element 3 starts at ptr + 36.
                var value = Marshal.PtrToStructure<T>(ptr + (Marshal.SizeOf<T>() * i));
                list.Add(value);
            }

            return list;
        }

        public static byte[] GetBytes(IntPtr ptr, int size)
        {
            if (size == 0 || ptr == IntPtr.Zero) return null;

            var buffer = new byte[size];
            Marshal.Copy(ptr, buffer, 0, size);

            return buffer;
        }

        /// <summary>
        /// size counts ints, so 4 * size bytes are copied; for example a triangle's 3 indices copy
        /// 12 bytes.
        /// </summary>
        public static int[] GetInts(IntPtr ptr, int size)
        {
            if (size == 0 || ptr == IntPtr.Zero) return null;

            var buffer = new int[size];
            Marshal.Copy(ptr, buffer, 0, size);

            return buffer;
        }

        public static List<T> GetPointerableList<T>(IntPtr ptr, int size) where T : struct
        {
            if (size == 0 || ptr == IntPtr.Zero) return null;

            var list = new List<T>();
            for (int i = 0; i < size; ++i)
            {
                // Two-level read for pointer arrays: slot i is read as a pointer at ptr + i *
                // IntPtr.Size, then the struct it addresses is copied; in a 64-bit process slot 2
                // sits at ptr + 16.
                var value = Marshal.PtrToStructure<T>(Marshal.PtrToStructure<IntPtr>(ptr + (Marshal.SizeOf<IntPtr>() * i)));
                list.Add(value);
            }

            return list;
        }
        
        // Get a value from a pointer
        public static T? GetValue<T>(IntPtr ptr) where T : struct
        {
            try
            {
                // Any exception from the copy becomes null instead of propagating.
                return Marshal.PtrToStructure<T>(ptr);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
