/*
 * Renders a string as one TextBlock per space-separated word, added in order to mainPanel, and
 * wires every word to shared hover and click handlers so the words act as a single unit. SetText
 * builds the blocks, and Children lets callers reach the panel's elements directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zallenia.Lucene;

namespace Zallenia.Balloons
{
    /// <summary>
    /// Interaction logic for WrappedText.xaml
    /// </summary>
    public partial class WrappedText : UserControl
    {
        /// <summary>
        /// Blocks created by SetText; the hover handlers recolour every entry here, not only the
        /// block under the mouse.
        /// </summary>
        List<TextBlock> tokensTextBlocks = new List<TextBlock>();

        public WrappedText ()
        {
            InitializeComponent();
        }

        public UIElementCollection Children
        {
            get
            {
                return mainPanel.Children;
            }
        }

        public void SetText(string text, Style style, System.Action onClick)
        {
            tokensTextBlocks.Clear();
            // Splitting on single spaces yields an empty token for each doubled space, and that
            // token still becomes a block holding just a space.
            string[] tokens = text.Split(' ');
            foreach (string token in tokens)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = token + " ";
                textBlock.Style = style;

                textBlock.MouseDown += delegate(object sender, MouseButtonEventArgs e)
                {
                    if (onClick != null)
                        onClick();
                };
                textBlock.MouseEnter += delegate
                {
                    foreach (TextBlock block in tokensTextBlocks)
                        block.Foreground = new SolidColorBrush(Colors.White);
                };
                textBlock.MouseLeave += delegate
                {
                    foreach (TextBlock block in tokensTextBlocks)
                        block.Foreground = new SolidColorBrush(Colors.AliceBlue);    
                };

                mainPanel.Children.Add(textBlock);
                tokensTextBlocks.Add(textBlock);
            }
        }
    }
}
