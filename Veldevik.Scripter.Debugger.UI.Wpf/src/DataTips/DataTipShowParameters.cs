/*
 * Holds the settings for showing a data tip or code completion popup: the editor control that owns
 * it, the debugger, the expression, the position in client coordinates, and the evaluation mode.
 * Optional parts are the owning data tip, a custom painter, and two callbacks. All values are set
 * once in the constructor and cannot be changed later. A value tip is created with the default
 * Value mode and no owner. A tip that lists children uses Children mode and gives the tip it was
 * opened from as OwnerDataTip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    /// <summary>
    /// Paramters for <see cref="DataTipPopup"/> or
    /// <see cref="CodeCompletion.CodeCompletionPopup"/> control.
    /// </summary>
    public class DataTipShowParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTipShowParameters"/> class.
        /// </summary>
        public DataTipShowParameters(
            Control ownerEditControl,
            IScriptDebuggerBase? debugger,
            string? expression,
            Point popupClientPosition,
            DataTipEvaluationMode evaluationMode = DataTipEvaluationMode.Value,
            IDataTip? ownerDataTip = null,
            DataTipPainter? customPainter = null,
            Action? popupShownCallback = null,
            Func<bool>? confirmPopupDisplayCallback = null)
        {
            OwnerEditControl = ownerEditControl;
            Debugger = debugger;
            Expression = expression;
            PopupClientPosition = popupClientPosition;
            EvaluationMode = evaluationMode;
            OwnerDataTip = ownerDataTip;
            CustomPainter = customPainter;
            PopupShownCallback = popupShownCallback;
            ConfirmPopupDisplayCallback = confirmPopupDisplayCallback;
        }

        public Control OwnerEditControl { get; private set; }

        public IScriptDebuggerBase? Debugger { get; private set; }

        public string? Expression { get; private set; }

        public Point PopupClientPosition { get; private set; }

        public DataTipEvaluationMode EvaluationMode { get; private set; }

        /// <summary>
        /// For Children-mode tips, this is the tip this one was opened from. Following it upward
        /// leads to the tip that receives add-watch requests.
        /// </summary>
        public IDataTip? OwnerDataTip { get; private set; }

        public DataTipPainter? CustomPainter { get; private set; }

        public Action? PopupShownCallback { get; private set; }

        public Func<bool>? ConfirmPopupDisplayCallback { get; private set; }
    }
}
