/*
 * Checks the shared flora helpers one by one on a fresh component: bilinear sampling of plain and
 * layered maps, frustum planes taken from a matrix or a camera, the sphere test against those
 * planes, and GetAlpha's choice of map by source type.
 */
using System;
using UnityEngine;
using Xunit;
using ZenneDor.Flora;

namespace GameGraphics.Tests
{
    public class CommonFloraDataTests
    {
        private readonly CoreCommonFloraData m_flora = new GameObject("Flora").AddComponent<CoreCommonFloraData>();

        [Fact]
        public void BilinearSampleBlendsTheFourNeighboursAndTheLayeredFormGivesZeroOffTheMap()
        {
            var map = new float[,] { { 0, 4 }, { 8, 12 } };
            // The 0.25 weighs the step along the first index and the 0.5 the step along the
            // second. Rows 0 and 1 at 0.5 give 2 and 10, and 0.25 of the way between them gives 4.
            Assert.Equal(4f, m_flora.BilinearSample(ref map, 0.25f, 0.5f, 0, 0), 5);

            var layers = new float[2, 2, 2];
            layers[1, 1, 1] = 10;
            // Only corner [1, 1] of layer 1 is set, and its weight is 0.25 * 0.5, which gives 10 *
            // 0.125 = 1.25.
            Assert.Equal(1.25f, m_flora.BilinearSample(ref layers, 0.25f, 0.5f, 0, 0, 1), 5);
            Assert.Equal(0f, m_flora.BilinearSample(ref layers, 0.25f, 0.5f, 0, 0));
            // At base (1, 0) the layered form gives 0, while the 2D form below throws because the
            // neighbour lies past the 2 x 2 map.
            Assert.Equal(0f, m_flora.BilinearSample(ref layers, 0.5f, 0.5f, 1, 0, 1));
            Assert.Throws<IndexOutOfRangeException>(() => m_flora.BilinearSample(ref map, 0.5f, 0.5f, 1, 0));
        }

        [Fact]
        public void CalculateFrustumPlanesReadsTheSixPlanesOfAMatrixAndRefusesAShortArray()
        {
            Assert.Throws<ArgumentNullException>(() => m_flora.CalculateFrustumPlanes(null, Matrix4x4.identity));
            Assert.Throws<ArgumentException>(() => m_flora.CalculateFrustumPlanes(new Plane[5], Matrix4x4.identity));

            // The identity matrix keeps the unit cube: left x >= -1, ..., far z <= 1.
            var planes = new Plane[6];
            m_flora.CalculateFrustumPlanes(planes, Matrix4x4.identity);
            // The planes come in the order left, right, bottom, top, near, far, as Unity's
            // GeometryUtility returns them.
            var normals = new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) };
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(normals[i], planes[i].normal);
                Assert.Equal(1f, planes[i].distance, 5);
            }
        }

        [Fact]
        public void CalculateFrustumPlanesFromACameraBoundsWhatItSeesAndANullCameraChangesNothing()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            // The camera keeps its default rotation and looks along +z, so (0, 0, 10) lies 20
            // ahead. Planes 1, 4 and 5 are the right, near and far planes.
            camera.transform.position = new Vector3(0, 0, -10);
            var planes = new Plane[6];
            m_flora.CalculateFrustumPlanes(planes, camera);

            Assert.All(planes, plane => Assert.True(plane.GetDistanceToPoint(new Vector3(0, 0, 10)) > 0));
            Assert.True(planes[1].GetDistanceToPoint(new Vector3(100, 0, 10)) < 0);
            Assert.True(planes[4].GetDistanceToPoint(new Vector3(0, 0, -20)) < 0);
            Assert.True(planes[5].GetDistanceToPoint(new Vector3(0, 0, 2000)) < 0);

            var before = (Plane[])planes.Clone();
            // The cast selects the camera overload, and a null camera must leave the planes as
            // they were.
            m_flora.CalculateFrustumPlanes(planes, (Camera)null);
            Assert.Equal(before, planes);
        }

        [Fact]
        public void FrustumSphereTestCullsASphereWhollyBehindASidePlaneAndIgnoresNearAndFar()
        {
            var planes = new Plane[6];
            m_flora.CalculateFrustumPlanes(planes, Matrix4x4.identity);

            // Against the unit cube, the right plane gives the sphere at x = 1.5 a distance of
            // -1.5 + 1 = -0.5. That keeps a 0.6 radius and culls a 0.4 radius. At z = 50 the
            // sphere is 49 past the far plane but stays, because near and far are not tested.
            Assert.True(m_flora.FrustumSphereTest(planes, Vector3.zero, 0.1f));
            Assert.True(m_flora.FrustumSphereTest(planes, new Vector3(1.5f, 0, 0), 0.6f));
            Assert.False(m_flora.FrustumSphereTest(planes, new Vector3(1.5f, 0, 0), 0.4f));
            Assert.False(m_flora.FrustumSphereTest(planes, new Vector3(0, -3, 0), 1f));
            Assert.True(m_flora.FrustumSphereTest(planes, new Vector3(0, 0, 50), 0.1f));
        }

        [Fact]
        public void GetAlphaHandsBackTheDetailMapsForDetailAndTheSplatMapsOtherwise()
        {
            var data = new CoreFloraTerrainData { Detail = new float[1, 1, 1], Splat = new float[2, 2, 1] };
            Assert.Same(data.Detail, m_flora.GetAlpha(ref data, CoreCommonFloraData.SourceDataType.Detail));
            Assert.Same(data.Splat, m_flora.GetAlpha(ref data, CoreCommonFloraData.SourceDataType.Tree));

            var replacement = new float[3, 3, 1];
            // GetAlpha returns a reference, so assigning through it replaces the Splat field
            // itself.
            m_flora.GetAlpha(ref data, CoreCommonFloraData.SourceDataType.Splat) = replacement;
            Assert.Same(replacement, data.Splat);
        }
    }
}
