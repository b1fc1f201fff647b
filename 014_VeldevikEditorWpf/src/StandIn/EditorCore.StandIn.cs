// Stand-in for the part of the Veldevik WPF editor core (not in this commit) that is bound to this library's own
// types: the rest of the TextEditor partial class, its view, layers and the completion box/list box/hint controls.
// Plain compile-only declarations of the members the editor libraries call; no rendering or editing behaviour.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    public partial class TextEditor
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class TextEditorView : FrameworkElement
    {
    }

    public class TextEditorContentArea : FrameworkElement
    {
    }

    public abstract class Layer : UIElement
    {
        protected Layer(TextEditorView view)
        {
            TextEditorView = view;
        }

        public TextEditorView TextEditorView { get; }

        public virtual void GetHitTest(double x, double y, IHitTestInfo hitTestInfo)
        {
        }
    }

    public class LineNumbersBackgroundVisual : DrawingVisual
    {
        public LineNumbersBackgroundVisual(TextEditorView view)
        {
        }
    }

    public class MinimapVisualItem : DrawingVisual
    {
    }

    public class CodeCompletionBox : ContentControl
    {
        public CodeCompletionBox(Control owner)
        {
        }

        protected virtual CodeCompletionList CreateCodeCompletionList() => new CodeCompletionList();

        protected virtual void DoShow(Point position)
        {
        }

        protected virtual void SetProvider(ICodeCompletionProvider provider)
        {
        }
    }

    public class CodeCompletionListBox : ListBox
    {
        public TextEditor Editor { get; set; }
    }

    public class CodeCompletionHintControl : Control
    {
        public Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize) =>
            throw StandIn.NotAvailable();
    }

    public class CodeCompletionHint : ContentControl
    {
        public CodeCompletionHint(Control owner)
        {
        }

        public virtual CodeCompletionHintControl InnerControl { get; }
    }
}
