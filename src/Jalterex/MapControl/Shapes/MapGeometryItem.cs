/*
 * Data record tying an int Id, selection and one-shot zoom flags to a map shape.
 */
using DevExpress.Xpf.Map;

namespace Jalterex.MapControl.Shapes {
    public class MapGeometryItem {
        public int Id { get; set; }
        public bool IsSelected { get; set; }
        public bool Zoom { get; set; }
        public MapShape MapShape { get; set; }
    }
}
