// Stand-in for Veldevik.Common.PropertyChangedEventArgs<T> (editor core, not in this commit): old and new value of a
// changed property.
using System;

namespace Veldevik.Common
{
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
