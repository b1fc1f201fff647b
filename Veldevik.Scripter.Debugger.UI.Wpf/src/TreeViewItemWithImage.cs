/*
 * A tree item whose header is a horizontal panel with a 16-by-16 image followed by a text block.
 * Both are built in the constructor, so Image and Text can write straight through to them, and the
 * header should not be replaced.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	internal class TreeViewItemWithImage : TreeViewItem
	{
		private ImageSource? imageSource;
		private TextBlock? textBlock;
		private Image? image;

		public TreeViewItemWithImage()
			: base()
		{
			InitializeControls();
		}

		public ImageSource? Image
		{
			get => imageSource;
			set
			{
				imageSource = value;
				image!.Source = imageSource;
			}
		}

		public string Text
		{
			get => textBlock!.Text;
			set => textBlock!.Text = value;
		}

		private void InitializeControls()
		{
			// Init the label on the TreeViewItem:
			var panel = new StackPanel();
			panel.Orientation = Orientation.Horizontal;

			Header = panel;

			image = new Image();
			image.VerticalAlignment = VerticalAlignment.Center;
			// The right margin of 4 separates the icon from the text.
			image.Margin = new Thickness(0, 0, 4, 0);
			image.Width = 16;
			image.Height = 16;

			panel.Children.Add(image);

			textBlock = new TextBlock();
			textBlock.VerticalAlignment = VerticalAlignment.Center;

			panel.Children.Add(textBlock);
		}
	}
}
