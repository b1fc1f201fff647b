/*
 * Customizes a DevExpress flow layout so that editors can be dragged from one lane to another.
 * CustomFlowLayoutControl uses CustomFlowLayoutController, which turns off auto-scrolling and
 * creates the custom drag controller. On each drag step, that controller hit-tests from the root
 * element, ignoring the source control itself, and records the flow layout control under the
 * mouse. If the drop lands on such a control inside a ColumnMappingEditorDialog, the editor is
 * moved there, or copied there when Ctrl is held. Empty lanes are then removed, and an empty lane
 * is appended if the last lane has items.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using Framework.GUI.Controls.DataObjectEditors;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Framework.GUI.Dialogs
{
  public class CustomFlowLayoutControl : FlowLayoutControl
  {
    protected override DevExpress.Xpf.Core.PanelControllerBase CreateController()
    {
      return new CustomFlowLayoutController(this);
    }

    /// <summary>
    /// Returns a hit for any point regardless of content, so empty gaps in the panel still count as
    /// part of it.
    /// </summary>
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      Point p = hitTestParameters.HitPoint;
      return new PointHitTestResult(this, p);
    }
  }

  public class CustomFlowLayoutController : FlowLayoutController
  {
    public CustomFlowLayoutController(IFlowLayoutControl control) : base(control)
    {
      AllowAutoScrolling = false;
    }

    protected override DevExpress.Xpf.Core.DragAndDropController CreateItemDragAndDropControler(Point startDragPoint, FrameworkElement dragControl)
    {
      return new CustomFlowLayoutItemDragAndDropController(this, startDragPoint, dragControl);
    }
  }

  public class CustomFlowLayoutItemDragAndDropController : FlowLayoutItemDragAndDropController
  {
    public FlowLayoutControl Control => Controller.Control as FlowLayoutControl;
    public FrameworkElement RootControl => ((FrameworkElement)Control).GetRootParent();
    public FlowLayoutControl NewControl { get; set; }

    public CustomFlowLayoutItemDragAndDropController(DevExpress.Xpf.Core.Controller controller, Point startDragPoint, FrameworkElement dragControl) : base(controller, startDragPoint, dragControl)
    {
    }

    public override void DragAndDrop(Point p)
    {
      base.DragAndDrop(p);

      // The hit test uses the mouse position relative to the root rather than p, so the search
      // covers every lane in the window.
      VisualTreeHelper.HitTest(RootControl, CustomHitTestFilter, CustomHitTestResult,
          new PointHitTestParameters(Mouse.GetPosition(RootControl)));
    }

    public HitTestFilterBehavior CustomHitTestFilter(DependencyObject obj)
    {
      // ContinueSkipSelf drops only the source control from the results while still testing its
      // children, so the lane being dragged from is not picked as the target.
      if ((obj as FrameworkElement) == Control)
      {
        return HitTestFilterBehavior.ContinueSkipSelf;
      }

      return HitTestFilterBehavior.Continue;
    }

    public HitTestResultBehavior CustomHitTestResult(HitTestResult result)
    {
      // Each result overwrites NewControl, so it stays null unless a flow layout control is hit
      // and stops the test.
      NewControl = result.VisualHit as FlowLayoutControl;

      if (NewControl != null)
      {
        return HitTestResultBehavior.Stop;
      }

      return HitTestResultBehavior.Continue;
    }

    public override void EndDragAndDrop(bool accept)
    {
      if (NewControl == null)
      {
        base.EndDragAndDrop(accept);
      }
      else
      {
        // The base drop is ended without accepting, and the move is done by editing the
        // ItemsSource lists below.
        base.EndDragAndDrop(false);

        if (RootControl is ColumnMappingEditorDialog dialog)
        {
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
          {
            Controls.DataObjectEditors.ColumnMappingEditor currentEditor = null;

            // The old settings are kept in c and restored after UpdateSettings, so the copy gets
            // the updated settings and the dragged editor keeps its previous ones.
            var c = DragControl.Settings.Clone();

            DragControl.UpdateSettings();

            if (DragControl.Token != null)
            {
              currentEditor = new(DragControl.Token, DragControl.Settings.Clone(), dialog, false);
            }
            else
            {
              currentEditor = new(DragControl.Settings.Clone(), dialog);
            }

            ((IList)NewControl.ItemsSource).Add(currentEditor);

            DragControl.SetSettings(c);
          }
          else
          {
            ((IList)Control.ItemsSource).Remove(DragControl);
            ((IList)NewControl.ItemsSource).Add(DragControl);
          }

          // Iterating backwards keeps the indices of lanes not yet visited valid while lanes are
          // removed.
          for (int i = dialog.ColumnLanes.Count - 1; i >= 0; i--)
          {
            if (dialog.ColumnLanes[i].Count == 0)
            {
              dialog.RemoveLane(dialog.ColumnLanes[i]);
            }
          }

          var lane = dialog.ColumnLanes;

          // Appending a lane when the last one has items keeps an empty lane at the end as a drop
          // target.
          if (lane[^1].Count > 0)
          {
            dialog.AddLane(new ObservableCollection<ColumnMappingEditor>());
          }
        }
      }
    }

    /// <summary>
    /// Casts the base drag control so that ColumnMappingEditor members are reachable; any other
    /// element type fails the cast.
    /// </summary>
    protected new Controls.DataObjectEditors.ColumnMappingEditor DragControl => (Controls.DataObjectEditors.ColumnMappingEditor)base.DragControl;
  }
}
