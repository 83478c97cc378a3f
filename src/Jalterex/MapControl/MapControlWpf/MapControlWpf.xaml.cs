/*
 * A WPF map control that lets the user draw an ellipse, a rectangle or a polygon on a drawing
 * layer, reshape it with the map editor, and hand the result to bound commands. Checking a tool
 * button sets _drawingMode, which turns off map scrolling and selection. Mouse down records a
 * start point and captures the mouse, mouse move redraws the ellipse or rectangle preview, and
 * mouse up finishes that shape or adds a polygon vertex. MapGeometryShapes feeds shapes into
 * VisibleItems, matched by their "Id" attribute. Selecting a shape on the map marks the matching
 * item and runs SelectedGeometry.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Map;
using DevExpress.Map;
using System.Globalization;
using System.Windows.Navigation;
using System.Reflection;
using Jalterex.MapControl.Shapes;

namespace Jalterex.MapControl.MapControlWpf {
    ///     Interaction logic for MapControlWpf.xaml
    public partial class MapControlWpf {
        /// <summary>
        /// True while a drawing tool is active; it gates the mouse handlers and makes selection
        /// changes be ignored. Mouse up clears it for ellipse and rectangle, but not for polygon.
        /// </summary>
        private bool _drawingMode;
        /// <summary>
        /// Set on mouse down and reset to null on mouse up; null means no drag is in progress, so
        /// mouse move and mouse up do nothing.
        /// </summary>
        private GeoPoint _startGeoPoint;
        private GeoPoint _endGeoPoint;
        /// <summary>
        /// Polygon under construction, created anew each time the polygon tool is checked; mouse up
        /// appends its vertices.
        /// </summary>
        private MapPolygon _mapPolygon;
        /// <summary>
        /// Counter shown in PointsLeftLabel. It starts at PolygonPointsCount, drops for each vertex
        /// added, and editor finish and discard events also adjust it.
        /// </summary>
        private int _polygonPointsLeft;
        /// <summary>
        /// Shapes shown for MapGeometryShapes; ShowMapGeometryItem keeps at most one per Id by
        /// replacing the old shape.
        /// </summary>
        public ObservableCollection<MapShape> VisibleItems { get; private set; }
        /// <summary>
        /// Holds the shape being drawn; ReDrawMapShape clears it before each add, so it never holds
        /// more than one.
        /// </summary>
        public ObservableCollection<MapShape> DrawingItems { get; private set; }

        /// <summary>
        /// Assigned as Editor.ActiveItems in the constructor, so clearing either one empties the
        /// same collection.
        /// </summary>
        public ObservableCollection<MapItem> EditorItems { get; }

        public MapControlWpf() {
            // Must run first so the named elements used below exist.
            InitializeComponent();
            DrawingItems = new ObservableCollection<MapShape>();
            VisibleItems = new ObservableCollection<MapShape>();
            EditorItems = new ObservableCollection<MapItem>();
            Editor.ActiveItems = EditorItems;
            // Lets bindings on the map resolve against this control's collections and properties.
            MapControl.DataContext = this;
            EllipseButton.Checked += EllipseButton_Checked;
            RectangleButton.Checked += RectangleButton_Checked;
            PolygonButton.Checked += PolygonButton_Checked;
            EditButton.Checked += EditButton_Checked;
            TransformButton.Checked += TransformButton_Checked;
            EllipseButton.Unchecked += EllipseButton_Unchecked;
            RectangleButton.Unchecked += RectangleButton_Unchecked;
            PolygonButton.Unchecked += PolygonButton_Unchecked;
            EditButton.Unchecked += EditButton_Unchecked;
            TransformButton.Unchecked += TransformButton_Unchecked;
            MapControl.MouseDown += MapControl_MouseDown;
            MapControl.MouseMove += MapControl_MouseMove;
            MapControl.MouseUp += MapControl_MouseUp;
            MapControl.SelectionChanged += MapControl_SelectionChanged;
        }

        private void ZoomToAllClicked(object sender, RoutedEventArgs e) {
            // Fits only the VisibleLayer items, so a shape still being drawn does not affect the
            // zoom.
            MapControl.ZoomToFitLayerItems(new[] { VisibleLayer });
        }

        /// <summary>
        /// Leaving the ellipse or rectangle tool restores panning and single selection, drops the
        /// preview and resets the editor mode.
        /// </summary>
        private void RectangleButton_Unchecked(object sender, RoutedEventArgs e) {
            _drawingMode = false;
            MapControl.EnableScrolling = true;
            MapControl.SelectionMode = ElementSelectionMode.Single;
            DrawingItems.Clear();
            Editor.ResetModeCommand.Execute(null);
        }

        /// <summary>
        /// Also restores the cursor and shows Edit and Transform again, which the polygon tool
        /// hides until two vertices exist.
        /// </summary>
        private void PolygonButton_Unchecked(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Arrow;
            TransformButton.Visibility = Visibility.Visible;
            EditButton.Visibility = Visibility.Visible;
            _drawingMode = false;
            MapControl.EnableScrolling = true;
            MapControl.SelectionMode = ElementSelectionMode.Single;
            DrawingItems.Clear();
            Editor.ResetModeCommand.Execute(null);
        }

        private void EllipseButton_Unchecked(object sender, RoutedEventArgs e) => RectangleButton_Unchecked(sender, e);

        private void EditButton_Unchecked(object sender, RoutedEventArgs e) => Editor.ResetModeCommand.Execute(null);

        private void TransformButton_Unchecked(object sender, RoutedEventArgs e) => Editor.ResetModeCommand.Execute(null);

        /// <summary>
        /// Ignored while drawing. Reads the first selected shape's "Id" attribute, compared
        /// case-insensitively, and parses it as an int; for example, attribute "7" matches the item
        /// with Id 7. A missing or non-numeric Id, no matching item, or an item that is already
        /// selected ends the handler. Otherwise every other item is deselected before
        /// SelectedGeometry receives the item.
        /// </summary>
        private void MapControl_SelectionChanged(object sender, MapItemSelectionChangedEventArgs e) {
            if (_drawingMode) return;
            if (!(e.Selection.FirstOrDefault() is MapShape mapShape)) return;
            var attribute = mapShape.Attributes.FirstOrDefault(x => String.Equals(x.Name, "Id", StringComparison.OrdinalIgnoreCase));
            if (attribute == null) return;

            if (!int.TryParse(attribute.Value.ToString(), out var id)) return;
            var result = MapGeometryShapes.FirstOrDefault(x => x.Id == id);
            if (result == null || result.IsSelected) return;

            MapGeometryShapes
                .Where(c => c.Id != id).ForEach(x => {
                    x.IsSelected = false;
                });
            result.IsSelected = true;
            SelectedGeometry?.Execute(result);
        }

        /// <summary>
        /// IsChecked is a nullable bool, and null counts as not checked.
        /// </summary>
        private bool IsDrawingEllipse => EllipseButton.IsChecked != null && EllipseButton.IsChecked.Value;

        private bool IsDrawingRectangle => RectangleButton.IsChecked != null && RectangleButton.IsChecked.Value;

        private bool IsDrawingPolygon => PolygonButton.IsChecked != null && PolygonButton.IsChecked.Value;

        private bool TransformActive => TransformButton.IsChecked != null && TransformButton.IsChecked.Value;

        private bool EditActive => EditButton.IsChecked != null && EditButton.IsChecked.Value;

        /// <summary>
        /// Clearing both collections before adding means each mouse move replaces the preview
        /// instead of stacking copies.
        /// </summary>
        private void ReDrawMapShape(MapShape mapShape) {
            Editor.ActiveItems.Clear();
            DrawingItems.Clear();
            DrawingItems.Add(mapShape);
            Editor.ActiveItems.Add(mapShape);
        }

        /// <summary>
        /// The drawn shape is stored only if some item is selected; otherwise it is discarded.
        /// Unchecking the tools afterwards runs their Unchecked handlers, which restore panning and
        /// selection.
        /// </summary>
        private void SaveClicked(object sender, RoutedEventArgs e) {
            var result = DrawingItems.FirstOrDefault();
            if (result != null) {
                var mapGeometryItem = MapGeometryShapes.FirstOrDefault(x => x.IsSelected);
                if (mapGeometryItem != null) {
                    mapGeometryItem.MapShape = result;
                    ShapeAddedCommand?.Execute(mapGeometryItem);
                }
            }
            DrawingItems.Clear();
            EditorItems.Clear();
            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
            PolygonButton.IsChecked = false;
            Editor.ResetModeCommand.Execute(null);
        }

        private void CancelClicked(object sender, RoutedEventArgs e) {
            // Unchecking the tools fires their Unchecked handlers, which also clear DrawingItems.
            Editor.ResetModeCommand.Execute(null);
            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
            PolygonButton.IsChecked = false;
        }

        /// <summary>
        /// Only the Id goes to DeleteCommand. The map drops the shape only when ShowMapGeometryItem
        /// later receives that item with a null MapShape.
        /// </summary>
        private void DeleteClicked(object sender, RoutedEventArgs e) {
            var mapGeometryItem = MapGeometryShapes.FirstOrDefault(x => x.IsSelected);
            if (mapGeometryItem?.MapShape == null) return;
            DeleteCommand?.Execute(mapGeometryItem.Id);
            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
            PolygonButton.IsChecked = false;
        }
        /// <summary>
        /// Unchecking the other tools keeps them mutually exclusive. Without scrolling a drag draws
        /// instead of panning, and selection None stops clicks from selecting existing shapes.
        /// </summary>
        private void EllipseButton_Checked(object sender, RoutedEventArgs e) {
            RectangleButton.IsChecked = false;
            PolygonButton.IsChecked = false;
            _drawingMode = true;
            MapControl.EnableScrolling = false;
            MapControl.SelectionMode = ElementSelectionMode.None;
        }

        private void RectangleButton_Checked(object sender, RoutedEventArgs e) {
            EllipseButton.IsChecked = false;
            PolygonButton.IsChecked = false;
            _drawingMode = true;
            MapControl.EnableScrolling = false;
            MapControl.SelectionMode = ElementSelectionMode.None;
        }

        /// <summary>
        /// Edit and Transform are unchecked because mouse up adds vertices only when both are off,
        /// and they are hidden until the second vertex exists. Each check starts a new polygon and
        /// resets the counter.
        /// </summary>
        private void PolygonButton_Checked(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Cross;
            TransformButton.Visibility = Visibility.Collapsed;
            EditButton.Visibility = Visibility.Collapsed;
            EllipseButton.IsChecked = false;
            RectangleButton.IsChecked = false;
            EditButton.IsChecked = false;
            TransformButton.IsChecked = false;
            _mapPolygon = new MapPolygon();
            _drawingMode = true;
            MapControl.EnableScrolling = false;
            MapControl.SelectionMode = ElementSelectionMode.None;
            _polygonPointsLeft = PolygonPointsCount;
            PointsLeftLabel.Content = $"Points left: {_polygonPointsLeft}";
        }

        /// <summary>
        /// Edit and Transform exclude each other; the mode applies to the first active item, which
        /// is null when nothing has been drawn.
        /// </summary>
        private void EditButton_Checked(object sender, RoutedEventArgs e) {
            TransformButton.IsChecked = false;
            Editor.SetEditModeCommand.Execute(Editor.ActiveItems.FirstOrDefault());
        }
        private void TransformButton_Checked(object sender, RoutedEventArgs e) {
            EditButton.IsChecked = false;
            Editor.SetTransformModeCommand.Execute(Editor.ActiveItems.FirstOrDefault());
        }

        /// <summary>
        /// Replaces any incoming ObservableCollection with a new copy of its items. The stored
        /// value is therefore always a new reference, so the changed callback runs on every set,
        /// even for the same source instance. Later adds or removes on the source collection are
        /// not seen.
        /// </summary>
        private static object OnCoerceMapGeometryShapes(DependencyObject d, object basevalue) {
            if (!(d is MapControlWpf)) {
                return basevalue;
            }

            var oldCollection = basevalue as ObservableCollection<MapGeometryItem>;
            if (oldCollection == null) {
                return basevalue;
            }

            var newCollection = new ObservableCollection<MapGeometryItem>();
            foreach (var item in oldCollection) {
                newCollection.Add(item);
            }

            return newCollection;
        }

        /// <summary>
        /// Binds two-way by default with a PropertyChanged trigger, so a binding needs no explicit
        /// mode.
        /// </summary>
        public static readonly DependencyProperty MapGeometryShapesProperty =
            DependencyProperty.Register("MapGeometryShapes", typeof(ObservableCollection<MapGeometryItem>), typeof(MapControlWpf),
                new FrameworkPropertyMetadata(null, OnMapGeometryShapesChanged, OnCoerceMapGeometryShapes)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        /// <summary>
        /// Shows each item of the new collection, and a null collection does nothing. Shapes are
        /// removed only when an item arrives with a null MapShape; an Id absent from the new
        /// collection keeps its shape.
        /// </summary>
        private static void OnMapGeometryShapesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (!(d is MapControlWpf mapControl)) return;
            var newValue = e.NewValue as ObservableCollection<MapGeometryItem>;
            if (newValue == null) return;
            foreach (var mapGeometryItem in newValue) {
                mapControl.ShowMapGeometryItem(mapGeometryItem);
            }
        }

        public ObservableCollection<MapGeometryItem> MapGeometryShapes {
            get => (ObservableCollection<MapGeometryItem>)GetValue(MapGeometryShapesProperty);
            set => SetValue(MapGeometryShapesProperty, value);
        }

        /// <summary>
        /// A shape without an "Id" attribute is skipped entirely, including selection. Matching
        /// uses the item's Id as an invariant string (Id 12 gives "12"), and the old shape is
        /// removed before the new one is added. Remove with no match changes nothing. Zoom acts
        /// once and is cleared after zooming.
        /// </summary>
        private void ShowMapGeometryItem(MapGeometryItem mapGeometryItem) {
            if (mapGeometryItem.MapShape != null) {
                if (mapGeometryItem.MapShape.Attributes.FirstOrDefault(x => String.Equals(x.Name, "Id", StringComparison.OrdinalIgnoreCase)) == null) return;
                var shape = VisibleItems.FirstOrDefault(x => x.Attributes.Where(a => String.Equals(a.Name, "Id", StringComparison.OrdinalIgnoreCase)).Any(a => String.Equals(a.Value.ToString(), mapGeometryItem.Id.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)));
                VisibleItems.Remove(shape);

                VisibleItems.Add(mapGeometryItem.MapShape);
                if (mapGeometryItem.Zoom) {

                    MapControl.ZoomToFit(new List<MapItem> { mapGeometryItem.MapShape });
                    mapGeometryItem.Zoom = false;
                }
            } else // remove shape from map when deleted
            {
                var shape = VisibleItems.FirstOrDefault(x => x.Attributes.Where(a => String.Equals(a.Name, "Id", StringComparison.OrdinalIgnoreCase)).Any(a => String.Equals(a.Value.ToString(), mapGeometryItem.Id.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)));
                VisibleItems.Remove(shape);
            }

            if (!mapGeometryItem.IsSelected) return;
            //no option to clear selection in API, action taken from source code github
            VisibleLayer.SelectedItem = null;
            // Setting null first makes the assignment take effect even when the same shape is
            // already selected.
            VisibleLayer.SelectedItem = mapGeometryItem.MapShape;

        }

        /// <summary>
        /// Executed with the selected item's int Id.
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(
            "DeleteCommand", typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        public ICommand DeleteCommand {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        /// <summary>
        /// Executed with the MapGeometryItem that just received the drawn shape.
        /// </summary>
        public static readonly DependencyProperty ShapeAddedCommandProperty = DependencyProperty.Register(
            "ShapeAddedCommand", typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        public ICommand ShapeAddedCommand {
            get => (ICommand)GetValue(ShapeAddedCommandProperty);
            set => SetValue(ShapeAddedCommandProperty, value);
        }

        /// <summary>
        /// Executed with null once the map has loaded.
        /// </summary>
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.Register(
            "Loaded", typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        public ICommand Loaded {
            get => (ICommand)GetValue(LoadedProperty);
            set => SetValue(LoadedProperty, value);
        }

        /// <summary>
        /// Registered as "SelectedGeometry"; executed with the newly selected MapGeometryItem.
        /// </summary>
        public static readonly DependencyProperty SelectedZoneProperty = DependencyProperty.Register(
            "SelectedGeometry", typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        public ICommand SelectedGeometry {
            get => (ICommand)GetValue(SelectedZoneProperty);
            set => SetValue(SelectedZoneProperty, value);
        }

        /// <summary>
        /// Maximum number of polygon vertices; the default is 0, which hides the polygon tool at
        /// load.
        /// </summary>
        public static readonly DependencyProperty PolygonPointsCountProperty = DependencyProperty.Register(
            "PolygonPointsCount", typeof(int), typeof(MapControlWpf),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        public int PolygonPointsCount {
            get => (int)GetValue(PolygonPointsCountProperty);
            set => SetValue(PolygonPointsCountProperty, value);
        }

        /// <summary>
        /// Checked only at load, so a later change to PolygonPointsCount does not show or hide the
        /// polygon button.
        /// </summary>
        private void MapControl_OnLoaded(object sender, RoutedEventArgs e) {
            if (PolygonPointsCount == 0) {
                PolygonButton.Visibility = Visibility.Collapsed;
            }
            Loaded?.Execute(null);
        }

        /// <summary>
        /// Polygons get no preview. The ellipse radius comes from the geo distance between the
        /// start point and the cursor.
        /// </summary>
        private void MapControl_MouseMove(object sender, MouseEventArgs e) {
            if (!_drawingMode || IsDrawingPolygon) return;
            if (_startGeoPoint == null) return;
            _endGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));
            if (IsDrawingEllipse) {
                var radiusInMeters = _startGeoPoint.CalculateRadius(_endGeoPoint, DrawingLayer);
                ReDrawMapShape(MapItemsFactory.GetMapEllipse(_startGeoPoint, radiusInMeters));
            } else if (IsDrawingRectangle) {
                ReDrawMapShape(MapItemsFactory.GetMapRectangle(_startGeoPoint, _endGeoPoint));
            }
        }

        /// <summary>
        /// For ellipse and rectangle, the final shape is drawn, switched to transform mode, and
        /// drawing mode ends so selection works again; the tool button stays checked. The polygon
        /// tool stays in drawing mode for more clicks.
        /// </summary>
        private void MapControl_MouseUp(object sender, MouseEventArgs e) {
            if (!_drawingMode) return;
            if (_startGeoPoint == null) return;
            _endGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));
            if (IsDrawingEllipse) {
                var radiusInMeters = _startGeoPoint.CalculateRadius(_endGeoPoint, DrawingLayer);
                // Caps the radius at uint.MaxValue (4294967295).
                radiusInMeters = radiusInMeters > uint.MaxValue ? uint.MaxValue : radiusInMeters;
                ReDrawMapShape(MapItemsFactory.GetMapEllipse(_startGeoPoint, radiusInMeters));

            }
            if (IsDrawingRectangle) {
                ReDrawMapShape(MapItemsFactory.GetMapRectangle(_startGeoPoint, _endGeoPoint));
            }
            // With PolygonPointsCount 4, successive clicks take the label from 4 to 3, 2, 1, 0,
            // and further clicks add nothing.
            if (IsDrawingPolygon && !EditActive && !TransformActive && _mapPolygon.Points.Count < PolygonPointsCount) {
                _mapPolygon.Points.Add(_endGeoPoint);
                _polygonPointsLeft--;
                PointsLeftLabel.Content = $"Points left: {_polygonPointsLeft}";
                ReDrawMapShape(_mapPolygon);
                if (_mapPolygon.Points.Count == 2) {
                    TransformButton.Visibility = Visibility.Visible;
                    EditButton.Visibility = Visibility.Visible;
                }
            }
            _startGeoPoint = null;
            _endGeoPoint = null;
            if (!IsDrawingPolygon) {
                Editor.SetTransformModeCommand.Execute(Editor.ActiveItems.FirstOrDefault());
                _drawingMode = false;
            }
            // Releases the capture taken in MouseDown.
            MapControl.ReleaseMouseCapture();
        }

        private void MapControl_MouseDown(object sender, MouseEventArgs e) {
            if (!_drawingMode) return;
            _startGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));
            MapControl.ReleaseMouseCapture();
            // Element capture keeps move and up events arriving even if the pointer leaves the map
            // during a drag.
            Mouse.Capture(MapControl, CaptureMode.Element);
        }

        /// <summary>
        /// Acts only for the polygon tool. If FinishDrawing leaves one point more than
        /// PolygonPointsCount (for example 4 with a count of 3), the extra last point is removed
        /// and the counter is left alone. Otherwise a finish decrements the counter and a discard
        /// increments it.
        /// </summary>
        private void Editor_OnMapItemEdited(object sender, MapItemEditedEventArgs e) {
            if (!IsDrawingPolygon) return;
            switch (e.Action) {
                case MapEditorAction.FinishDrawing:
                    if (_mapPolygon.Points.Count == PolygonPointsCount + 1) {
                        _mapPolygon.Points.RemoveAt(_mapPolygon.Points.Count - 1);
                        return;
                    }
                    _polygonPointsLeft--;
                    break;
                case MapEditorAction.DiscardDrawing:
                    _polygonPointsLeft++;
                    break;
            }
            PointsLeftLabel.Content = $"Points left: {_polygonPointsLeft}";
        }

        private void CopyRight_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // Opens the link through the shell; Handled stops the default navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Sets a fixed Referer and a User-Agent built from the entry assembly's name and version;
        /// both parts are empty when there is no entry assembly.
        /// </summary>
        private void MapImageDataProviderBase_OnWebRequest(object sender, MapWebRequestEventArgs e) {
            e.Referer = "http://www.openstreetmap.org/?";
            e.UserAgent = $@"Jalterex {Assembly.GetEntryAssembly()?.GetName().Name} {Assembly.GetEntryAssembly()?.GetName().Version}";
        }
    }
}
