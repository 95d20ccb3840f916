/*
 * A RichTextBox whose content comes from a bindable FBBlock. FBBlock.BlockAdapter converts the
 * source into blocks that replace the box's Blocks whenever the BlockSource property changes.
 */
using System.Windows;
using System.Windows.Controls;
using Facebook.Common.UI.Controls.RichTextModels;
namespace Facebook.Common.UI.Controls
{
    public class BindableRichTextBox : RichTextBox
    {
        /// <summary>
        /// The change callback rebuilds the content when the new value is non-null and clears it
        /// when the value is null.
        /// </summary>
        public static readonly DependencyProperty BlockSourceProperty =
            DependencyProperty.Register("BlockSource", typeof (FBBlock), typeof (BindableRichTextBox),
                new PropertyMetadata(OnTextRichTextChanged));


        public FBBlock BlockSource
        {
            get { return (FBBlock) GetValue(BlockSourceProperty); }
            set
            {
                SetValue(BlockSourceProperty, value);
                // Bindings and styles set the value without calling this setter, so for them the
                // change callback is what refreshes the content.
                UpdateControl();
            }
        }

        void UpdateControl()
        {
            var blocks = this.BlockSource;
            // Clearing first makes each update replace the content instead of appending to it.
            Blocks.Clear();
            var res = FBBlock.BlockAdapter(blocks);
            foreach (var block in res)
            {
                Blocks.Add(block);
            }
        }

        private static void OnTextRichTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindableRichTextBox textBox = d as BindableRichTextBox;
            if (textBox != null)
            {
                FBBlock blockSource= e.NewValue as FBBlock;
                if (blockSource != null)
                {
                    textBox.UpdateControl();
                }
                else
                {
                    textBox.Blocks.Clear();
                }
            }
        }
    }
}
