// Stand-in for DevExpress.Xpf.Data.InfiniteAsyncSource (DevExpress WPF virtual row source): keeps its options and
// the FetchRows handler the result view sets; compile-only, it asks for no rows (nothing scrolls).
using System.ComponentModel;

namespace DevExpress.Xpf.Data
{
    public enum FetchMode
    {
        ParallelRequestsOnly
    }

    public partial class FetchRowsResult
    {
        public FetchRowsResult(object[] rows, bool hasMoreRows = true)
        {
            Rows = rows ?? Array.Empty<object>();
            HasMoreRows = hasMoreRows;
        }

        public object[] Rows { get; }
        public bool HasMoreRows { get; }
    }

    public partial class FetchRowsAsyncEventArgs : EventArgs
    {
        public int Skip { get; }
        public int? Take { get; }
        public CancellationToken CancellationToken { get; }
        public Task<FetchRowsResult> Result { get; set; }
    }

    public partial class InfiniteAsyncSource : IDisposable
    {
        public FetchMode FetchMode { get; set; }
        public PropertyDescriptorCollection CustomProperties { get; set; }
        public int Count { get; }
        public bool AreRowsFetching { get; }
        public Exception FetchRowsException { get; }
        public event EventHandler<FetchRowsAsyncEventArgs> FetchRows;

        public void FetchMoreRows() { }

        public void Dispose() { }
    }
}
