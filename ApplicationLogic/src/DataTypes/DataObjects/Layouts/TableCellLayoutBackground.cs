namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    /// <summary>
    /// Background of a formatted table cell: the column's default, or the layout's own colour.
    /// </summary>
    public enum TableCellLayoutBackground
    {
        SetDefault,
        SetColor
    }
}
