/*
 * Provides shared helpers for flora placement: bilinear interpolation over 2D and layered 3D float
 * grids, camera frustum plane extraction, a sphere-against-planes visibility test, and a choice of
 * which terrain alpha array to read. Frustum planes go into a caller-supplied array through a
 * delegate that is bound once by reflection and cached in a static field shared by every instance.
 * The nested enums and data holders describe the source kinds and the custom texture settings.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ZenneDor.Flora
{
    public class CoreCommonFloraData : MonoBehaviour
    {
        public enum SourceDataType
        {
            Splat = 0,
            Detail,
            Tree,
            TransformList
        }
        
        public enum TransformListType
        {
            Parent = 0,
            Prefab,
            ScriptableObject
        }

        public enum CellDensity
        {
            /// <summary>
            /// Each member's value equals its count, so casting to int gives 2 through 64 directly.
            /// </summary>
            Two = 2, 
            Four = 4,
            Eight = 8, 
            Sixteen = 16, 
            ThirtyTwo = 32, 
            SixtyFour = 64
        }

        public struct SceneData
        {
            private float validation;
        }

        public float BilinearSample(ref float[,] data, float fractionX,
            float fractionY, int integerX, int integerY)
        {
            // Each of the four neighbours is weighted by the area opposite it; with fractionX 0.25
            // and fractionY 0.5 the weights for [x,y], [x,y+1], [x+1,y] and [x+1,y+1] are 0.375,
            // 0.375, 0.125 and 0.125. The caller must keep integerX+1 and integerY+1 inside the
            // array.
            return (1 - fractionX) * ((1 - fractionY) * data[integerX, integerY] +
                                      fractionY * data[integerX, integerY + 1]) +
                   fractionX * ((1 - fractionY) * data[integerX + 1, integerY] +
                                fractionY * data[integerX + 1, integerY + 1]);
        }

        public float BilinearSample(ref float[,,] data, float fractionX, float fractionY,
            int integerX, int integerY, int layer = 0)
        {
            // Any exception, such as an index past the last row or column, returns 0 instead of
            // propagating.
            try
            {
                return (1 - fractionX) * ((1 - fractionY) * data[integerX, integerY, layer] +
                                          fractionY * data[integerX, integerY + 1, layer]) +
                       fractionX * ((1 - fractionY) * data[integerX + 1, integerY, layer] +
                                    fractionY * data[integerX + 1, integerY + 1, layer]);
            }
            catch (Exception)
            {
                return 0f;
            }
        }

        public bool FrustumSphereTest(Plane[] planes, Vector3 point, float fRadius)
        {
            bool inside = true;
            int tests = 0;
            // Only planes 0 to 3 are tested, which in Unity's plane order are left, right, bottom
            // and top, so near and far never reject. The loop stops at the first plane the sphere
            // lies wholly behind.
            while (inside && tests < 4)
            {
                float distance = planes[tests].GetDistanceToPoint(point);

                // A sphere is outside only when its centre is farther behind the plane than its
                // radius; with radius 2, a distance of -1.5 still counts as inside.
                if (distance < -fRadius)
                {
                    inside = false;
                }
                tests++;
            }
            return inside;
        }
        
        /// <summary>
        /// Static, so the reflected binding is shared by all instances and resolved once per
        /// domain.
        /// </summary>
        private static Action<Plane[], Matrix4x4> _calculateFrustumPlanes_Imp = null;
         
         /// <summary>
         /// Non-Alloc replacement for GeometryUtility.CalculateFrustumPlanes
         /// </summary>
         /// <param name="planes">Unallocated 6 length Plane array. Fill with frustum information.</param>
         /// <param name="worldToProjectMatrix">Camera to render perspective from</param>
         public void CalculateFrustumPlanes(Plane[] planes, Matrix4x4 worldToProjectMatrix)
         {
             if (null == planes) throw new ArgumentNullException("planes");
             if (planes.Length < 6) throw new ArgumentException("Output array must be at least 6 in length.", "planes");
         
             // Lazy init
             if (null == _calculateFrustumPlanes_Imp)
             {
                 // Reflect
                 MethodInfo internal_ExtractPlanesMethod = typeof(GeometryUtility).GetMethod("Internal_ExtractPlanes", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Plane[]), typeof(Matrix4x4) }, null);
                 // The lookup matches the exact name and parameter types; if it throws here, the
                 // cache stays null and the next call tries again.
                 if (null == internal_ExtractPlanesMethod) throw new Exception("Failed to reflect internal method. Your Unity version may not contain the presumed named method in GeometryUtility.");
             
                 // Create delegate
                 _calculateFrustumPlanes_Imp = (Action<Plane[], Matrix4x4>)Delegate.CreateDelegate(typeof(Action<Plane[], Matrix4x4>), internal_ExtractPlanesMethod);
                 if (null == _calculateFrustumPlanes_Imp) throw new Exception("Failed to reflect internal method. Your Unity version may not contain the presumed named method in GeometryUtility.");
             }
         
             // Invoke
             _calculateFrustumPlanes_Imp.Invoke(planes, worldToProjectMatrix);
         }
         
         public void CalculateFrustumPlanes(Plane[] planes, Camera camera)
         {
             // A null camera leaves the planes array untouched without any error.
             if (null != camera)
             {
                 // Projection times world-to-camera gives the world-to-clip matrix; reversing the
                 // order would produce wrong planes.
                 CalculateFrustumPlanes(planes, camera.projectionMatrix * camera.worldToCameraMatrix);
             }
         }

        /// <summary>
        /// Returns a reference to the field itself, so writes through the result change terrainData
        /// directly.
        /// </summary>
        public ref float[,,] GetAlpha(ref CoreFloraTerrainData terrainData, CoreCommonFloraData.SourceDataType type)
        {
            switch (type)
            {
                case CoreCommonFloraData.SourceDataType.Detail:
                    return ref terrainData.Detail;
                // Tree, TransformList and Splat all read the splat array.
                default:
                    return ref terrainData.Splat;
            }
        }
        
        public class TransformListData
        {
            public TransformListType listTargetType;
            public bool selectTargetsByName = false;
            public string listTargetName = "";
            public UnityEngine.Object listDataObject;
        }
        
        public struct CustomTextureData
        {
            public Vector4 CustomTextureTransforms;
            public int CustomTextureWidth;
            public int CustomTextureHeight;
            public int CustomTargetChannel;
            public float[,] Custom;
        }
    }
}
