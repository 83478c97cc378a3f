/*
 * xUnit checks of MapItemsFactory: the rectangle's corner order, and that a circle around (0,0)
 * reaches one degree in each of the four compass directions.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Map;
using Jalterex.MapControl.Shapes;
using Xunit;

namespace Jalterex.MapControl.Tests {
    public class MapItemsFactoryTests {
        [Fact]
        public void RectangleHasTheDraggedCornersInOrder() {
            var rectangle = (MapPolygon)MapItemsFactory.GetMapRectangle(new GeoPoint(10, 20), new GeoPoint(11, 22));

            Assert.Equal(new[] { (10.0, 20.0), (10.0, 22.0), (11.0, 22.0), (11.0, 20.0) },
                rectangle.Points.Select(x => (x.Latitude, x.Longitude)));
        }

        [Fact]
        public void EllipseReachesItsRadiusInEveryDirection() {
            // This is about 111195 m, the arc of one degree on the factory's sphere, so the
            // angular radius is exactly π/180.
            var oneDegreeOfArc = 6371000 * Math.PI / 180;

            var ellipse = (MapPolygon)MapItemsFactory.GetMapEllipse(new GeoPoint(0, 0), oneDegreeOfArc);

            // Bearings 0, 90, 180 and 270 are among the 36 points, so the extremes fall on them
            // and match ±1 to within rounding.
            Assert.Equal(1, ellipse.Points.Max(x => x.Latitude), 0.001);
            Assert.Equal(-1, ellipse.Points.Min(x => x.Latitude), 0.001);
            Assert.Equal(1, ellipse.Points.Max(x => x.Longitude), 0.001);
            Assert.Equal(-1, ellipse.Points.Min(x => x.Longitude), 0.001);
        }
    }
}
