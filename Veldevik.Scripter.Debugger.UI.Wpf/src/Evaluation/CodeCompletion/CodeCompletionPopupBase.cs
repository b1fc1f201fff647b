/*
 * A WPF Popup that is shown at a point in its owner control's client coordinates and closes when
 * focus moves away, since StaysOpen is false. Show converts the point to device pixels and places
 * the popup there through a custom placement callback. It then opens the popup, or if it is
 * already open, moves it by calling Popup's non-public UpdatePosition method through reflection.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    [DesignTimeVisible(false)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ToolboxItem(false)]
    public class CodeCompletionPopupBase : Popup
    {
        /// <summary>
        /// Cached reflection handle for Popup.UpdatePosition, looked up on first use.
        /// </summary>
        private MethodInfo? updatePositionMethodInfo;

        public CodeCompletionPopupBase()
        {
            StaysOpen = false;
        }

        public bool Visible => IsOpen;

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Displays the popup window.
        /// </summary>
        /// <param name="ownerControl">The control that shows the popup.</param>
        /// <param name="position">
        /// The position in <paramref name="ownerControl"/> client coordinates
        /// where to show the popup.
        /// </param>
        public void Show(Control ownerControl, System.Windows.Point position)
        {
            var pixelPosition =
                Common.Wpf.DeviceTransformUtility.TransformToDevice(position, ownerControl);

            PlacementTarget = ownerControl;
            Placement = PlacementMode.Custom;

            // The callback always returns this single fixed point, whatever the popup or target
            // size.
            CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
            {
                var placement = new CustomPopupPlacement(pixelPosition, PopupPrimaryAxis.None);
                return new CustomPopupPlacement[] { placement };
            };

            if (!IsOpen)
            {
                IsOpen = true;
            }
            else
            {
                // Setting IsOpen to true while it is already true changes nothing, so a new
                // position on an open popup needs an explicit update.
                UpdatePositionWhenOpen();
            }
        }

        private void UpdatePositionWhenOpen()
        {
            if (updatePositionMethodInfo == null)
            {
                updatePositionMethodInfo = typeof(Popup).GetMethod(
                    "UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            updatePositionMethodInfo.Invoke(this, null);
        }
    }
}
