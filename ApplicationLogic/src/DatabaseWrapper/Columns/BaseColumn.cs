/*
 * Wraps an engine-side column handler behind a typed public column class, so the rest of the
 * application works only with these wrappers. Every instance method forwards to the handler in
 * _Column, which a subclass fills through CreateColumn or which CreateColumnWrapper assigns;
 * calling any other method first dereferences a null field. Reading and writing are bracketed:
 * StartReading comes before GetNext and StartWriting before WriteValue, and each is closed by its
 * Finish call. The I/O failures of the start calls become localized OAException messages that
 * carry the column name. The static helpers translate between wrapper types and handler types in
 * both directions.
 */
using System;
using System.Collections.Concurrent;


namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public abstract class BaseColumn
    {
        /// <summary>
        /// Assigned by the subclasses' CreateColumn and Clone or by CreateColumnWrapper's object
        /// initializer; internal, so those classes in this assembly can set it directly.
        /// </summary>
        internal Database.Columns.BaseColumnHandler _Column;

        public abstract void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true);

        public abstract BaseColumn Clone();

        public BaseColumn()
        {

        }

        public void SetFormat(string format)
        {
            _Column.DataFormat = format;
        }

        /// <summary>
        /// Reports the handler's current index without advancing it.
        /// </summary>
        public int GetNextValuePosition()
        {
            return _Column.GetCurrentIndex();
        }

        public int Count()
        {
            return _Column.Count();
        }

        public string GetName()
        {
            return _Column.Name;
        }

        public void SetName(string name)
        {
            _Column.Name = name;
        }

        public Type GetDataType()
        {
            return _Column.DataType;
        }

        public bool IsOriginal()
        {
            return _Column.IsOriginal;
        }

        public void IsOriginal(bool original)
        {
            _Column.IsOriginal = original;
        }

        public object GetNext()
        {
            return _Column.GetNextValue();
        }

        public object GetValueAt(int index)
        {
            return _Column.GetValueAt(index);
        }

        public string GetValueAt(int index, string formatString)
        {
            return _Column.GetValueAt(index, formatString);
        }

        public void StartReading()
        {
            DatabaseWrapper.DBLogger.Debug("Start Reading from Column '" + GetName() + "'");
            // FileNotFoundException is caught before IOException, from which it derives, so a
            // missing column file gets the not-found message rather than the in-use one. Every
            // catch calls FinishReading before throwing, so a failed start leaves no half-open
            // read, and the final catch rethrows any other exception unchanged.
            try
            {
                _Column.StartReading();
            }
            catch (System.IO.FileNotFoundException e)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnFileNotFound, GetName()), ApplicationLogic.Exceptions.OAStatusCode.UnknownError, e);
            }
            catch (System.IO.IOException e)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnInUse, GetName()), ApplicationLogic.Exceptions.OAStatusCode.UnknownError, e);
            }
            catch (NullReferenceException e)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_NoDataSet, GetName()), ApplicationLogic.Exceptions.OAStatusCode.UnknownError, e);
            }
            catch
            {
                _Column.FinishReading();
                throw;
            }
        }

        public void FinishReading()
        {
            DatabaseWrapper.DBLogger.Debug("Finish Reading from Column '" + GetName() + "'");
            _Column.FinishReading();
        }

        public string StartWriting(int buffersize = 1000)
        {
            DatabaseWrapper.DBLogger.Debug($"Start Writing to Column '{GetName()}', Buffersize {buffersize}");
            try
            {
                // Only IOException is translated here, as column in use, and unlike StartReading
                // no Finish call is made first; the returned string is whatever the handler
                // returns for the given buffer size, 1000 by default.
                return _Column.StartWriting(buffersize);
            }
            catch (System.IO.IOException e)
            {
                throw new ApplicationLogic.Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnInUse, GetName()), ApplicationLogic.Exceptions.OAStatusCode.UnknownError, e);
            }
        }

        public string FinishWriting(bool useResultAsNewDataSet = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Finish Writing to Column '{GetName()}', Use as new DataSet '{useResultAsNewDataSet}'");
            return _Column.FinishWriting(useResultAsNewDataSet);
        }

        public void WriteValue(object value)
        {
            _Column.WriteValue(value);
        }

        public void WriteValue(string value)
        {
            _Column.WriteValue(value);
        }

        /// <summary>
        /// The base default is the empty format string; date, time, long and decimal columns
        /// override it, guid returns the same empty string.
        /// </summary>
        public virtual string GetDefaultFormatString()
        {
            return "";
        }

        public void FillColumn(object value,int amount)
        {
            _Column.FillColumn(value, amount);
        }
        /// <summary>
        /// Picks the wrapper by the handler's runtime type, and the first matching case wins. The
        /// object initializer runs after the parameterless constructor, so for IndexColumn the
        /// handler its constructor creates is replaced by the given one. A null argument matches no
        /// type pattern and reaches the default, whose message then ends with an empty type name.
        /// </summary>
        public static BaseColumn CreateColumnWrapper(object? column)
        {
            switch (column)
            {
                case Database.Columns.LongColumnHandler col:
                    return new LongColumn { _Column = col };
                case Database.Columns.DecimalColumnHandler col:
                    return new DecimalColumn { _Column = col };
                case Database.Columns.StringColumnHandler col:
                    return new TextColumn { _Column = col };
                case Database.Columns.TimeColumnHandler col:
                    return new TimeColumn { _Column = col };
                case Database.Columns.DateColumnHandler col:
                    return new DateColumn { _Column = col };
                case Database.Columns.BoolColumnHandler col:
                    return new BoolColumn { _Column = col };
                case Database.Columns.GuidColumnHandler col:
                    return new GuidColumn { _Column = col };
                case Database.Columns.IndexColumnHandler col:
                    return new IndexColumn { _Column = col };
                default:
                    throw new ApplicationLogic.Exceptions.OAException("No Columnwrapper implemented for Column " + column?.GetType().Name, ApplicationLogic.Exceptions.OAStatusCode.ApplicationNotInitialized);
            }
        }


        /// <summary>
        /// Maps a wrapper type to the handler type its CreateColumn asks for, so TextColumn maps to
        /// CachedStrVariableColumnHandler. Any other type, BaseColumn itself included, throws.
        /// </summary>
        internal static Type ConvertFromWrapper(Type wrapperType)
        {
            if (wrapperType == typeof(LongColumn))
            {
                return typeof(Database.Columns.LongColumnHandler);
            }
            if (wrapperType == typeof(DecimalColumn))
            {
                return typeof(Database.Columns.DecimalColumnHandler);
            }
            if (wrapperType == typeof(TextColumn))
            {
                return typeof(Database.Columns.CachedStrVariableColumnHandler);
            }
            if (wrapperType == typeof(TimeColumn))
            {
                return typeof(Database.Columns.TimeColumnHandler);
            }
            if (wrapperType == typeof(DateColumn))
            {
                return typeof(Database.Columns.DateColumnHandler);
            }
            if (wrapperType == typeof(BoolColumn))
            {
                return typeof(Database.Columns.BoolColumnHandler);
            }
            if (wrapperType == typeof(GuidColumn))
            {
                return typeof(Database.Columns.GuidColumnHandler);
            }
            if (wrapperType == typeof(IndexColumn))
            {
                return typeof(Database.Columns.IndexColumnHandler);
            }
            throw new ApplicationLogic.Exceptions.OAException($"Wrapper type {wrapperType} not found");
        }
        /// <summary>
        /// The reverse mapping is not one-to-one: three string handler types all map to TextColumn,
        /// so converting Str16ColumnHandler to a wrapper and back yields
        /// CachedStrVariableColumnHandler. Unknown handler types throw.
        /// </summary>
        internal static Type ConvertToWrapper(Type internalType)
        {
            if (internalType == typeof(Database.Columns.LongColumnHandler))
            {
                return typeof(LongColumn);
            }
            if (internalType == typeof(Database.Columns.DecimalColumnHandler))
            {
                return typeof(DecimalColumn);
            }
            if (internalType == typeof(Database.Columns.CachedStrVariableColumnHandler))
            {
                return typeof(TextColumn);
            }
            if (internalType == typeof(Database.Columns.StrVariableColumnHandler))
            {
                return typeof(TextColumn);
            }
            if (internalType == typeof(Database.Columns.Str16ColumnHandler))
            {
                return typeof(TextColumn);
            }
            if (internalType == typeof(Database.Columns.TimeColumnHandler))
            {
                return typeof(TimeColumn);
            }
            if (internalType == typeof(Database.Columns.DateColumnHandler))
            {
                return typeof(DateColumn);
            }
            if (internalType == typeof(Database.Columns.BoolColumnHandler))
            {
                return typeof(BoolColumn);
            }
            if (internalType == typeof(Database.Columns.GuidColumnHandler))
            {
                return typeof(GuidColumn);
            }
            if (internalType == typeof(Database.Columns.IndexColumnHandler))
            {
                return typeof(IndexColumn);
            }
            throw new ApplicationLogic.Exceptions.OAException($"Wrapper type {internalType} not found");
        }
        /// <summary>
        /// Returns a wrapper type, not a handler type: the handler layer picks the handler type for
        /// dataType, then ConvertToWrapper maps it and throws if that handler type has no wrapper.
        /// </summary>
        internal static Type GetCorrespondingColumnHandler(Type dataType)
        {
            return BaseColumn.ConvertToWrapper(Database.Columns.BaseColumnHandler.GetCorrespondingColumnHandler(dataType));
        }
    }
    
}
