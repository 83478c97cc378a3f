// A plain stand-in for DevExpress's WPF map control and its layers, written from this project's callers.
// It keeps the visible area, maps screen points onto it and raises selection; it draws no map and fetches no tiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/map", "DevExpress.Xpf.Map")]

namespace DevExpress.Xpf.Map {
    public enum ElementSelectionMode { None, Single }

    public class MapItemSelectionChangedEventArgs : EventArgs {
        public MapItemSelectionChangedEventArgs(IList<object> selection) => Selection = selection;

        public IList<object> Selection { get; }
    }

    public class MapWebRequestEventArgs : EventArgs {
        public string Referer { get; set; }
        public string UserAgent { get; set; }
    }

    public class MapControl : Grid {
        // the visible area, the whole world at start
        internal GeoPoint NorthWest = new GeoPoint(90, -180);
        internal GeoPoint SouthEast = new GeoPoint(-90, 180);

        public MapControl() => Background = Brushes.Transparent;

        public MapEditor MapEditor { get; set; }
        public bool EnableScrolling { get; set; } = true;
        public ElementSelectionMode SelectionMode { get; set; } = ElementSelectionMode.Single;

        public event EventHandler<MapItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// This stub bounds only the points of MapPolygon items and sets the visible corners
        /// directly, whereas DevExpress's ZoomToFit changes the zoom level and center to fit all
        /// the given items.
        /// </summary>
        public void ZoomToFit(IEnumerable<MapItem> items) {
            var points = items.OfType<MapPolygon>().SelectMany(x => x.Points).ToList();
            if (points.Count == 0) return;
            NorthWest = new GeoPoint(points.Max(x => x.Latitude), points.Min(x => x.Longitude));
            SouthEast = new GeoPoint(points.Min(x => x.Latitude), points.Max(x => x.Longitude));
        }

        public void ZoomToFitLayerItems(IEnumerable<VectorLayer> layers) =>
            ZoomToFit(layers.Select(x => (x.Child as ListSourceDataAdapter)?.DataSource).OfType<IEnumerable>().SelectMany(x => x.OfType<MapItem>()));

        internal void OnSelectionChanged(object item) =>
            SelectionChanged?.Invoke(this, new MapItemSelectionChangedEventArgs(item == null ? new object[0] : new[] { item }));
    }

    [ContentProperty(nameof(DataProvider))]
    public class ImageLayer : FrameworkElement {
        public OpenStreetMapDataProvider DataProvider { get; set; }
    }

    public class OpenStreetMapDataProvider {
        // raised by a tile request; this stand-in fetches none
        public event EventHandler<MapWebRequestEventArgs> WebRequest;
    }

    public class VectorLayer : Decorator {
        private object _selectedItem;

        public object SelectedItem {
            get => _selectedItem;
            set {
                _selectedItem = value;
                (Parent as MapControl)?.OnSelectionChanged(value);
            }
        }

        /// <summary>
        /// This stub maps screen pixels linearly onto latitude and longitude, whereas DevExpress
        /// projects through the map's coordinate system, spherical Mercator by default, so
        /// latitudes here do not match a real map's.
        /// </summary>
        public GeoPoint ScreenToGeoPoint(Point point) {
            var map = (MapControl)Parent;
            return new GeoPoint(
                map.NorthWest.Latitude + (map.SouthEast.Latitude - map.NorthWest.Latitude) * point.Y / ActualHeight,
                map.NorthWest.Longitude + (map.SouthEast.Longitude - map.NorthWest.Longitude) * point.X / ActualWidth);
        }
    }

    public class ListSourceDataAdapter : FrameworkElement {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(ListSourceDataAdapter));

        public object DataSource {
            get => GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }
    }
}
