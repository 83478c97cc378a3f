// A plain stand-in for DevExpress's map items, written from this project's callers; it holds no WPF type.
using System.Collections.Generic;

namespace DevExpress.Xpf.Map {
    public class GeoPoint {
        public GeoPoint(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class MapItemAttribute {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public abstract class MapItem {
    }

    public class MapShape : MapItem {
        public List<MapItemAttribute> Attributes { get; } = new List<MapItemAttribute>();
    }

    public class MapPolygon : MapShape {
        public List<GeoPoint> Points { get; } = new List<GeoPoint>();
    }
}
