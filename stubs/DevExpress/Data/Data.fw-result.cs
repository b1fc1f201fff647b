// Stand-in for DevExpress.Xpf.Data.InfiniteAsyncSource (DevExpress WPF virtual row source): it asks its
// FetchRows handler for row blocks and keeps the rows fetched so far. No drawing, no scrolling logic.
using System.Collections;
using System.ComponentModel;

namespace DevExpress.Xpf.Data
{
    public enum FetchMode
    {
        Default,
        ParallelRequestsOnly,
        SerialRequestsOnly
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
        public FetchRowsAsyncEventArgs(int skip, int take, CancellationToken token)
        {
            Skip = skip;
            Take = take;
            CancellationToken = token;
        }

        public int Skip { get; }
        public int Take { get; }
        public CancellationToken CancellationToken { get; }
        public Task<FetchRowsResult> Result { get; set; }
    }

    public partial class InfiniteAsyncSource : ITypedList, IDisposable
    {
        private readonly ArrayList _rows = new();
        private bool _hasMoreRows = true;

        public FetchMode FetchMode { get; set; }
        public PropertyDescriptorCollection CustomProperties { get; set; }
        public event EventHandler<FetchRowsAsyncEventArgs> FetchRows;
        public bool IsDisposed { get; private set; }

        /// <summary>Rows fetched so far, in order.</summary>
        public IList LoadedRows => _rows;

        /// <summary>Fetches the next block of <paramref name="take"/> rows through the FetchRows handler.</summary>
        public async Task<bool> LoadMoreRowsAsync(int take, CancellationToken token = default)
        {
            if (IsDisposed || !_hasMoreRows || FetchRows == null) return false;
            var args = new FetchRowsAsyncEventArgs(_rows.Count, take, token);
            FetchRows(this, args);
            if (args.Result == null) return false;
            FetchRowsResult result = await args.Result;
            _rows.AddRange(result.Rows);
            _hasMoreRows = result.HasMoreRows;
            return result.Rows.Length > 0;
        }

        public void RefreshRows()
        {
            _rows.Clear();
            _hasMoreRows = true;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) =>
            CustomProperties ?? PropertyDescriptorCollection.Empty;

        public string GetListName(PropertyDescriptor[] listAccessors) => string.Empty;

        public void Dispose()
        {
            IsDisposed = true;
            _rows.Clear();
        }
    }
}
