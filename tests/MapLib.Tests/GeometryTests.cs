/*
 * Checks the map geometry helpers in Utils and two related calls. These cover the Mercator pixel
 * plane and its inverse, tile indices, tile folder paths, geodesic distance and azimuth, planar
 * and spherical polygon area, geodesic triangle and polygon area, and the China offset in
 * GMapDownLoader.transform. Distances and areas are compared in metres against these two
 * per-degree constants, with tolerances of tens of metres or one percent.
 */
using System;
using System.Collections;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;
using Xunit;

namespace MapLib.Tests
{
    public class GeometryTests
    {
        private const double DegreeOfLatitude = 110574;
        private const double DegreeOfLongitudeAtEquator = 111319.5;

        [Fact]
        public void MercatorPixelsTilesAndTilePaths()
        {
            // At zoom 1 the plane is 256·2 = 512 pixels wide, so longitude 0, latitude 0 lies at
            // its centre, 256,256.
            Pixel p = Utils.LonlatToProjectPixelPoint(new LonLat(0, 0), 1);
            Assert.Equal(new[] { 256, 256 }, new[] { p.X, p.Y });

            LonLat beijing = new LonLat(116.39, 39.91);
            LonLat back = Utils.ProjectPixelPointToLonLat(Utils.LonlatToProjectPixelPoint(beijing, 10), 10);
            // At zoom 10 the world is 262144 pixels wide, so one pixel spans about 0.00137°. The
            // round trip must land west and north of the start by less than that, that is, on the
            // pixel's top-left corner.
            double degreesPerPixel = 360.0 / (256 * 1024);
            Assert.InRange(beijing.Lon - back.Lon, 0, degreesPerPixel);
            Assert.InRange(back.Lat - beijing.Lat, 0, degreesPerPixel);
            LonLat viaMaps = GoogleMapLab.Maps.ProjectPixelPointToLonLat(new Pixel(256, 256), 1);
            Assert.Equal(0, viaMaps.Lon, 9);
            Assert.Equal(0, viaMaps.Lat, 9);

            // Tile indices are floored: pixel -1 gives tile -1, not 0, and pixel 300 gives tile 1.
            Assert.Equal(new[] { -1, 1 }, Utils.coord_to_tile(new Pixel(-1, 300)));
            // For the x tile, (116.39 + 180) / 360 · 1024 ≈ 843.07, which floors to 843.
            Assert.Equal(new[] { 843, 387 }, new GoogleMap(GoogleMap.TileType.Normal).coord_to_tile(beijing, 10));

            // The expected paths put the first argument plus the first character of the second
            // into one folder, then the rest into a second folder, each ending with a backslash.
            Assert.Equal("123\\456\\", Utils.GetTilePath("12", "3456"));
            Assert.Equal("123\\4\\", Utils.GetTilePath("12", "34"));
        }

        [Fact]
        public void GeodesicLinesAlongMeridianAndEquator()
        {
            double dist = 0, angle = 0;
            Utils.GeodesicLine(new LonLat(0, 0), new LonLat(0, 1), ref dist, ref angle);
            Assert.InRange(dist, DegreeOfLatitude - 50, DegreeOfLatitude + 50);
            // Due north gives azimuth 0 and due west gives -π/2, so the azimuth is in radians from
            // north, negative towards the west.
            Assert.Equal(0, angle, 6);

            Utils.GeodesicLine(new LonLat(0, 0), new LonLat(-1, 0), ref dist, ref angle);
            Assert.InRange(dist, DegreeOfLongitudeAtEquator - 50, DegreeOfLongitudeAtEquator + 50);
            Assert.Equal(-Math.PI / 2, angle, 6);
            // The radian overload gives the same east-west arc.
            Utils.GeodesicLine(0, 0, 0, -Math.PI / 180, ref dist, ref angle);
            Assert.InRange(dist, DegreeOfLongitudeAtEquator - 50, DegreeOfLongitudeAtEquator + 50);

            double length = 0;
            Utils.GeodesicLine(new[] { new LonLat(0, 0), new LonLat(1, 0), new LonLat(2, 0) }, ref length);
            Assert.InRange(length, 2 * DegreeOfLongitudeAtEquator - 100, 2 * DegreeOfLongitudeAtEquator + 100);
            // A single point gives length 0, overwriting the value left by the previous call
            // rather than adding to it.
            Utils.GeodesicLine(new[] { new LonLat(0, 0) }, ref length);
            Assert.Equal(0, length);
        }

        [Fact]
        public void CalcAreaPlanarKeepsTheWindingSign()
        {
            LonLat[] square = { new LonLat(0, 0), new LonLat(2, 0), new LonLat(2, 2), new LonLat(0, 2) };
            // With "METERS", coordinates are used as they stand. The counter-clockwise 2×2 square
            // gives +4, and its reverse gives -4.
            Assert.Equal(4, Utils.calcArea(square, "METERS"));
            Array.Reverse(square);
            Assert.Equal(-4, Utils.calcArea(square, "METERS"));
            // The ArrayList overload takes x and y values as separate lists. Two points enclose no
            // area.
            Assert.Equal(0, Utils.calcArea(new ArrayList { 0.0, 1.0 }, new ArrayList { 0.0, 1.0 }, "DEGREES"));
        }

        [Fact]
        public void CalcAreaInDegreesIsTheSphericalAreaForEitherWinding()
        {
            // One degree by one degree on the equator of a sphere of radius 6378137 m.
            double r = 6378137, d = Math.PI / 180;
            // This is the zone between latitudes 0 and 1 over one degree of longitude, r²·Δλ·(sin
            // 1° − sin 0°), about 1.239e10 m².
            double expected = r * r * d * Math.Sin(d);
            LonLat[] square = { new LonLat(0, 0), new LonLat(1, 0), new LonLat(1, 1), new LonLat(0, 1) };
            Assert.InRange(Utils.calcArea(square, "DEGREES"), expected * 0.99, expected * 1.01);
            Array.Reverse(square);
            // Unlike "METERS", reversing the winding leaves the sign positive.
            Assert.InRange(Utils.calcArea(square, "DEGREES"), expected * 0.99, expected * 1.01);
        }

        [Fact]
        public void GeodesicAreaOfTriangleAndFan()
        {
            // A 1°×1° rectangle at the equator is about 1.231e10 m², and the right triangle is
            // expected to be half of it.
            double flat = DegreeOfLatitude * DegreeOfLongitudeAtEquator;
            double area = 0;
            Utils.GeodesicArea(new LonLat(0, 0), new LonLat(1, 0), new LonLat(0, 1), ref area);
            Assert.InRange(area, flat / 2 * 0.99, flat / 2 * 1.01);

            Utils.GeodesicArea(new[] { new LonLat(0, 0), new LonLat(1, 0), new LonLat(1, 1), new LonLat(0, 1) }, ref area);
            Assert.InRange(area, flat * 0.99, flat * 1.01);
            // Two points form no polygon, so the area is 0.
            Utils.GeodesicArea(new[] { new LonLat(0, 0), new LonLat(1, 0) }, ref area);
            Assert.Equal(0, area);
        }

        [Fact]
        public void TransformShiftsPointsInChinaOnly()
        {
            // A point outside China comes back exactly unchanged.
            LonLat outside = GMapDownLoader.transform(2.35, 48.85);
            Assert.Equal(2.35, outside.Lon);
            Assert.Equal(48.85, outside.Lat);

            LonLat beijing = GMapDownLoader.transform(116.39, 39.91);
            // Inside China the point is moved east by 0.004 to 0.008° and north by 0.0005 to
            // 0.003°.
            Assert.InRange(beijing.Lon - 116.39, 0.004, 0.008);
            Assert.InRange(beijing.Lat - 39.91, 0.0005, 0.003);
        }
    }
}
