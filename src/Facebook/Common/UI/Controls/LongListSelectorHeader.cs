/*
 * Content control that looks up its default template style by its own type.
 */
using System.Windows.Controls;

namespace Facebook.Common.UI.Controls {
    public class LongListSelectorHeader : ContentControl {
        public LongListSelectorHeader() {
            DefaultStyleKey = typeof(LongListSelectorHeader);
        }
    }
}
