using System;
using DevExpress.Xpf.Grid;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// Column move in a result grid (old and new visible index).
    /// </summary>
    public class ColumnMoveEventArgs : EventArgs
    {
        public ColumnMoveEventArgs(GridColumn column, int oldIndex, int newIndex)
        {
            Column = column;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public GridColumn Column { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }
    }

    /// <summary>
    /// Table view of a result grid; reports column moves.
    /// </summary>
    public class TableViewEx : TableView
    {
        public event EventHandler<ColumnMoveEventArgs> OnColumnMove;

        internal void RaiseColumnMove(GridColumn column, int oldIndex, int newIndex)
        {
            if (oldIndex != newIndex)
            {
                OnColumnMove?.Invoke(this, new ColumnMoveEventArgs(column, oldIndex, newIndex));
            }
        }
    }
}
