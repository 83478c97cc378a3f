// A plain stand-in for DevExpress's map editor and DevExpress.Mvvm's ForEach, written from this project's callers.
// The editor keeps its mode and the item it applies to; it draws no handles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Map;

namespace DevExpress.Map {
    public enum MapEditorAction { FinishDrawing, DiscardDrawing }
}

namespace DevExpress.Xpf.Map {
    public class MapItemEditedEventArgs : EventArgs {
        public MapEditorAction Action { get; }
    }

    public class MapEditor {
        private enum Mode { None, Edit, Transform }

        private Mode _mode;
        private object _modeItem;

        public MapEditor() {
            ResetModeCommand = new ModeCommand(this, Mode.None);
            SetEditModeCommand = new ModeCommand(this, Mode.Edit);
            SetTransformModeCommand = new ModeCommand(this, Mode.Transform);
        }

        public ObservableCollection<MapItem> ActiveItems { get; set; }
        public ICommand ResetModeCommand { get; }
        public ICommand SetEditModeCommand { get; }
        public ICommand SetTransformModeCommand { get; }

        // raised by the editor's own drawing on the map; this stand-in draws none
        public event EventHandler<MapItemEditedEventArgs> MapItemEdited;

        private class ModeCommand : ICommand {
            private readonly MapEditor _editor;
            private readonly Mode _mode;

            public ModeCommand(MapEditor editor, Mode mode) {
                _editor = editor;
                _mode = mode;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) {
                _editor._mode = _mode;
                _editor._modeItem = _mode == Mode.None ? null : parameter;
            }
        }
    }
}

namespace DevExpress.Mvvm.Native {
    public static class EnumerableExtensions {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
            foreach (var item in source) action(item);
        }
    }
}
