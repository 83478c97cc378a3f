/*
 * Extends GeoPoint with the great-circle distance between two points, using the haversine formula
 * on a sphere with MapItemsFactory's Earth radius.
 */
using System;
using DevExpress.Xpf.Map;

namespace Jalterex.MapControl.Shapes {
    public static class GeoPointExtensions {
        // the great-circle distance in meters, on the sphere of MapItemsFactory
        public static double CalculateRadius(this GeoPoint start, GeoPoint end, VectorLayer layer) {
            var startLatitude = start.Latitude * Math.PI / 180;
            var endLatitude = end.Latitude * Math.PI / 180;
            var sinHalfLatitude = Math.Sin((endLatitude - startLatitude) / 2);
            // Dividing by 360 turns degrees into radians and halves them in one step.
            var sinHalfLongitude = Math.Sin((end.Longitude - start.Longitude) * Math.PI / 360);
            var haversine = sinHalfLatitude * sinHalfLatitude + Math.Cos(startLatitude) * Math.Cos(endLatitude) * sinHalfLongitude * sinHalfLongitude;
            // Min clamps rounding above 1, where Asin would give NaN; two points one degree apart
            // on the equator give about 111195 m.
            return 2 * MapItemsFactory.EarthRadiusInMeters * Math.Asin(Math.Sqrt(Math.Min(1, haversine)));
        }
    }
}
