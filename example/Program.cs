/*
 * Starts a WPF application whose window hosts a MapControlWpf and plays the caller's part through
 * commands. When the control raises Loaded, it receives two zones: zone 1 has a three-point
 * polygon tagged with an Id attribute, and zone 2 has no shape and is marked selected. Adding a
 * shape tags it with its zone's Id, and deleting clears a zone's shape; both then hand the same
 * collection back through the MapGeometryShapes setter. Selecting a zone writes its Id into the
 * window title.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Map;
using Jalterex.MapControl.MapControlWpf;
using Jalterex.MapControl.Shapes;

namespace Example {
    // hosts the control and does the caller's part: zones, saving, deleting and the selected zone
    public static class Program {
        /// <summary>
        /// WPF needs the thread that runs the UI to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main() {
            var window = new Window { Title = "Jalterex MapControl" };
            var map = new MapControlWpf { PolygonPointsCount = 5 };
            map.Loaded = new Command(_ => map.MapGeometryShapes = new ObservableCollection<MapGeometryItem> {
                new MapGeometryItem {
                    Id = 1,
                    Zoom = true,
                    MapShape = new MapPolygon {
                        Points = { new GeoPoint(52.10, 5.00), new GeoPoint(52.10, 5.20), new GeoPoint(52.00, 5.10) },
                        Attributes = { new MapItemAttribute { Name = "Id", Value = 1 } }
                    }
                },
                new MapGeometryItem { Id = 2, IsSelected = true }
            });
            map.ShapeAddedCommand = new Command(parameter => {
                var zone = (MapGeometryItem)parameter;
                zone.MapShape.Attributes.Add(new MapItemAttribute { Name = "Id", Value = zone.Id });
                map.MapGeometryShapes = map.MapGeometryShapes;
            });
            map.DeleteCommand = new Command(id => {
                // Throws if no zone has this Id, or if the parameter is not a boxed int.
                map.MapGeometryShapes.First(x => x.Id == (int)id).MapShape = null;
                map.MapGeometryShapes = map.MapGeometryShapes;
            });
            map.SelectedGeometry = new Command(zone => window.Title = $"Jalterex MapControl: zone {((MapGeometryItem)zone).Id}");
            window.Content = map;
            new Application().Run(window);
        }
    }

    /// <summary>
    /// It can always execute and never raises CanExecuteChanged, so controls bound to it stay
    /// enabled.
    /// </summary>
    public class Command : ICommand {
        private readonly Action<object> _execute;

        public Command(Action<object> execute) => _execute = execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
