namespace Database
{
    /// <summary>
    /// The value types a database column can hold, as chosen in import mappings.
    /// </summary>
    public static class DatabaseDataModel
    {
        public enum DataType
        {
            Text,
            WholeNumber,
            RealNumber,
            Bool,
            Date,
            Time,
            Guid
        }
    }
}
