/*
 * Builds map polygons: a rectangle from two opposite corners, and a circle with a radius in
 * meters, approximated by points on a sphere.
 */
using System;
using DevExpress.Xpf.Map;

namespace Jalterex.MapControl.Shapes {
    public static class MapItemsFactory {
        internal const double EarthRadiusInMeters = 6371000;

        /// <summary>
        /// The corners go start, then start's latitude at end's longitude, then end, then end's
        /// latitude at start's longitude, so the outline walks around the rectangle without
        /// crossing itself.
        /// </summary>
        public static MapShape GetMapRectangle(GeoPoint start, GeoPoint end) =>
            new MapPolygon { Points = { start, new GeoPoint(start.Latitude, end.Longitude), end, new GeoPoint(end.Latitude, start.Longitude) } };

        public static MapShape GetMapEllipse(GeoPoint center, double radiusInMeters) {
            var ellipse = new MapPolygon();
            var distance = radiusInMeters / EarthRadiusInMeters;
            var latitude = center.Latitude * Math.PI / 180;
            // Places one point every 10 degrees of bearing, 36 in all, starting due north and
            // turning east.
            for (var bearingInDegrees = 0; bearingInDegrees < 360; bearingInDegrees += 10) {
                var bearing = bearingInDegrees * Math.PI / 180;
                // This is the destination point from the center along the bearing; with center
                // (0,0) and a radius of one degree of arc, bearing 0 gives latitude 1 and bearing
                // 90 gives longitude 1.
                var pointLatitude = Math.Asin(Math.Sin(latitude) * Math.Cos(distance) + Math.Cos(latitude) * Math.Sin(distance) * Math.Cos(bearing));
                var longitudeOffset = Math.Atan2(Math.Sin(bearing) * Math.Sin(distance) * Math.Cos(latitude), Math.Cos(distance) - Math.Sin(latitude) * Math.Sin(pointLatitude));
                ellipse.Points.Add(new GeoPoint(pointLatitude * 180 / Math.PI, center.Longitude + longitudeOffset * 180 / Math.PI));
            }
            return ellipse;
        }
    }
}
