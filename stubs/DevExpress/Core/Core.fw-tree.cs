// Stand-in for the drag-and-drop event data of DevExpress.Xpf.Core (DevExpress WPF) that the project tree
// (011 Framework.GUI.TreeView) reads: DragRecordOverEventArgs, DropRecordEventArgs, DropPosition and RecordDragDropData.
// Plain data holders.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Raised while records are dragged over a row of a grid or tree list.
    /// </summary>
    public partial class DragRecordOverEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; }

        public object TargetRecord { get; }

        public DragDropEffects Effects { get; set; }

        public DragRecordOverEventArgs(IDataObject data, object targetRecord)
        {
            Data = data;
            TargetRecord = targetRecord;
        }
    }

    /// <summary>
    /// Raised when records are dropped on a row of a grid or tree list.
    /// </summary>
    public sealed partial class DropRecordEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; }

        public object TargetRecord { get; }

        public DropPosition DropPosition { get; }
    }

    /// <summary>
    /// Where dropped records are placed relative to the target record.
    /// </summary>
    public enum DropPosition
    {
        Before,
        After
    }

    /// <summary>
    /// The records a grid or tree list drags (found in the drag data under its own type).
    /// </summary>
    public partial class RecordDragDropData
    {
        public object[] Records { get; }

        public RecordDragDropData(object[] records)
        {
            Records = records ?? Array.Empty<object>();
        }
    }
}
