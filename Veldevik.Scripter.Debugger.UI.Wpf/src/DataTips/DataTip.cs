namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips;

/// <summary>
/// Represents data tip static class.
/// </summary>
public class DataTip
{
    private static Painting.DataTipPainter?
        defaultPainter;

    /// <summary>
    /// Gets or sets default painter for all data tips.
    /// </summary>
    public static Painting.DataTipPainter DefaultPainter
    {
        get
        {
            // The painter is created on first read, so assigning null makes the next read build a
            // fresh default painter.
            if (defaultPainter is null)
            {
                defaultPainter = new Painting.DataTipPainter();
            }

            return defaultPainter;
        }

        set
        {
            // Skips the write when the same painter is assigned again.
            if (defaultPainter == value)
                return;
            defaultPainter = value!;
        }
    }

    /// <summary>
    /// Displays data tip.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    /// <returns>Tip.</returns>
    public static IDataTip Show(DataTipShowParameters parameters)
    {
        return new DataTipPopup(parameters);
    }
}
