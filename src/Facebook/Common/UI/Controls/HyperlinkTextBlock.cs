/*
 * Renders post text in a templated control as a read-only RichTextBox whose paragraph mixes plain
 * runs, line breaks, hyperlinks and 16-pixel emoticon images. A change to Text or RichText resets
 * the size counters and rebuilds everything through ProcessText, which does nothing until
 * OnApplyTemplate has found the LayoutRoot panel. Plain Text is first parsed into a RichText with
 * a character limit and a trailing label. After layout, Control_SizeChanged measures where the
 * last character lands, lowers the limits to what fits under the height cap and rebuilds,
 * repeating until it fits or the height stops changing. Pointer handlers track vertical movement
 * so link clicks made while scrolling are dropped; other clicks raise LinkClick with the link's
 * Uri.
 */
namespace Facebook.Common.UI.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Facebook.Localization;
    using Facebook.Models;
    using Facebook.Services;

    /// <summary>
    /// Each render pass clears LayoutRoot and adds one freshly built RichTextBox, so no inline from
    /// an earlier pass is reused.
    /// </summary>
    public class HyperlinkTextBlock : Control
    {
        /// <summary>
        /// This property indicates what text to display when text is
        /// truncated and should show that... message...
        /// </summary>
        public static readonly DependencyProperty FullMessageTextTrimmingProperty =
            DependencyProperty.Register(
                "FullMessageTextTrimming",
                typeof(FullMessageTextTrimming),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(FullMessageTextTrimming.ContinueReadingHyperlink));

        /// <summary>
        /// This property is used to customize the presentation of Inline
        /// element Hyperlinks that are rendered when RichText is parsed as
        /// part of the message.
        /// </summary>
        public static readonly DependencyProperty LinkStyleProperty =
            DependencyProperty.Register("LinkStyle", typeof(Style), typeof(HyperlinkTextBlock), null);

        /// <summary>
        /// This property is used to customize the presentation of Inline
        /// element Runs that are rendered when RichText is parsed as
        /// part of the message.
        /// </summary>
        public static readonly DependencyProperty TextStyleProperty =
            DependencyProperty.Register("TextStyle", typeof(Style), typeof(HyperlinkTextBlock), null);

        /// <summary>
        /// Try to reduce usage of this as this results in inefficient resize
        /// logic executing at render-time. Move to the RichText property instead.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(HyperlinkTextBlock),
            new PropertyMetadata(OnTextOrRichTextChanged));

        /// <summary>
        /// Provides the ability to display RichText content in a similar way
        /// to and exceeding HyperlinkButton. Aceepts RichText model object that
        /// exposes text, dynamic text items (such as links and emoticons)
        /// </summary>
        public static readonly DependencyProperty RichTextProperty =
            DependencyProperty.Register(
                "RichText",
                typeof(RichText),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(OnTextOrRichTextChanged));

        /// <summary>
        /// This property is created to overcome the scrolling issue when the list is scrolling, user presses the clicks.
        /// We wants to make sure that, if the pointer has moved, we don't rewrite the hyper link.
        /// </summary>
        public static readonly DependencyProperty HyperlinkUriProperty =
            DependencyProperty.RegisterAttached(
            "Uri",
            typeof(Uri),
            typeof(HyperlinkTextBlock),
            null);

        /// <summary>
        /// Read by ResetHeightValues and ConfigureNextPassToRemoveThirdOfText; in the latter a
        /// value of zero means no cap, so the measured estimate is used as is.
        /// </summary>
        public static readonly DependencyProperty MaxCharactersToShowProperty =
            DependencyProperty.RegisterAttached(
            "MaxCharactersToShow",
            typeof(int),
            typeof(HyperlinkTextBlock),
            null);

        /// <summary>
        /// Passed to the RichText constructor only when the content comes from the Text property;
        /// content bound through RichText is rendered with the emoticon items it already has.
        /// </summary>
        public static readonly DependencyProperty ShowEmoticonsAsImagesProperty =
            DependencyProperty.Register(
                "ShowEmoticonsAsImages",
                typeof(bool),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(true));

        /// <summary>
        /// Used as both Foreground and MouseOverForeground for links whose NavigateUri is absolute.
        /// </summary>
        public static readonly DependencyProperty LinkForegroundProperty =
            DependencyProperty.Register(
                "LinkForeground",
                typeof(Brush),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(null));

        /// <summary>
        /// Applied to the RichTextBox only when not null, so by default the box keeps its own font
        /// family.
        /// </summary>
        public static readonly DependencyProperty TextFontFamilyProperty =
            DependencyProperty.Register(
                "TextFontFamily",
                typeof(FontFamily),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(null));

        /// <summary>
        /// Used for links whose NavigateUri is relative. The default brush instance is created once
        /// in the metadata and shared by every control that does not set its own.
        /// </summary>
        public static readonly DependencyProperty AlternateLinkForegroundProperty =
            DependencyProperty.Register(
                "AlternateLinkForeground",
            typeof(SolidColorBrush),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Font weight for links with a relative NavigateUri; absolute links use LinkFontWeight
        /// instead, which the constructor sets to Normal.
        /// </summary>
        public static readonly DependencyProperty AlternateLinkFontWeightProperty =
            DependencyProperty.Register(
                "AlternateLinkFontWeight",
                typeof(FontWeight),
                typeof(HyperlinkTextBlock),
                new PropertyMetadata(FontWeights.Bold));

        /// <summary>
        /// Trailing label handed to RichText when FullMessageTextTrimming is anything other than
        /// ContinueReadingHyperlink.
        /// </summary>
        public const string Ellipsis = "…";

        /// <summary>
        /// Pixel limits: the RichTextBox MaxHeight and the truncation threshold when MaximumHeight
        /// is NaN; 600 for a preview, 2000 when ShowFullMessage is true.
        /// </summary>
        private const int MaxPreviewMessageHeight = 600;
        private const int MaxMessageHeight = 2000;

        private const int DefaultMaxCharsToShow = 2000;

        /// <summary>
        /// Desired height recorded by the last truncation pass; a later pass that measures the same
        /// height stops the cycle. ResetHeightValues sets it back to 0.
        /// </summary>
        private double lastResizeHeight;

        /// <summary>
        /// Stores the panel that will be populated with the Inline RichTextItems
        /// </summary>
        private Panel layoutRoot;

        /// <summary>
        /// Character limit for preview parsing. It starts at 500 and only shrinks, through
        /// Math.Min, until ResetHeightValues restores 500.
        /// </summary>
        private int numberOfCharsInPreview = 500;

        /// <summary>
        /// Flag to indicate if long text block or non-container text block should be used.
        /// </summary>
        private bool useLongTextBlock = true;

        /// <summary>
        /// maxChars property value
        /// </summary>
        private int maxChars;

        /// <summary>
        /// This property supports resizing logic by ensuring logic that
        /// relies on MaxCharactersToShow dependency property value, uses the
        /// current actual value of how many characters to show given a maximum
        /// height.
        /// </summary>
        private int actualMaxCharactersToShow;

        /// <summary>
        /// Working copy of MaxChars that truncation passes may lower; used by ParseRichText in
        /// full-message mode when MaxChars is non-zero.
        /// </summary>
        private int actualMaxChars;

        /// <summary>
        /// This property supports resizing logic by ensuring logic that
        /// relies on Text or RichText dependency properties, uses the
        /// current actual value of the text to render.
        /// </summary>
        private string actualText;

        /// <summary>
        /// Stores state once a certain character length has been reached
        /// as measured by visual height. This is primarily to address
        /// problems decided computed measures based on manipulations of
        /// arbitrary character lengths.
        /// </summary>
        private bool maxSizeReached;

        /// <summary>
        /// Used to prevent gets from re-writing a hyperlink (used to fix list scroll issue)
        /// </summary>
        private bool shouldIgnoreHyperlinkClick;

        /// <summary>
        /// Set once OnApplyTemplate has run; ProcessText skips all work before that, so text
        /// assigned early is rendered when the template arrives.
        /// </summary>
        private bool gotTemplate;

        /// <summary>
        /// Vertical pointer position at press time, compared against later moves to tell a tap from
        /// a scroll.
        /// </summary>
        private double startPosition;

        /// <summary>
        /// Provides the ability to hook up to the LinkClick event
        /// </summary>
        private EventHandler<LinkClickEventArgs> linkClick;

        #region Properties

        /// <summary>
        /// Sets up defaults before any property callback can run.
        /// </summary>
        public HyperlinkTextBlock()
        {
            // Lets the platform find this control's default template, which must supply the
            // LayoutRoot panel.
            DefaultStyleKey = typeof(HyperlinkTextBlock);
            LinkFontWeight = FontWeights.Normal;
            // NaN means no caller-supplied cap, so Control_SizeChanged falls back to the 600 or
            // 2000 pixel constants.
            MaximumHeight = double.NaN;
            // Copies the current character limits into the working fields and clears the size
            // state.
            ResetHeightValues();
        }

        /// <summary>
        /// Event is raised when a user clicks a link.
        /// </summary>
        public event EventHandler<LinkClickEventArgs> LinkClick
        {
            // Handlers are kept in a private delegate field and invoked only from
            // InLineHyperlink_Click.
            add { this.linkClick += value; }
            remove { this.linkClick -= value; }
        }

        /// <summary>
        /// Gets or sets maximum characters to show in the text block.
        /// </summary>
        public int MaxCharactersToShow
        {
            get
            {
                return (int)GetValue(MaxCharactersToShowProperty);
            }

            set
            {
                SetValue(MaxCharactersToShowProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets width of the line break in inline text element.
        /// </summary>
        public double LineBreakElementWidth { get; set; }

        /// <summary>
        /// Gets or sets link style for hyperlink in the text.
        /// </summary>
        public Style LinkStyle
        {
            get
            {
                return (Style)GetValue(LinkStyleProperty);
            }

            set
            {
                SetValue(LinkStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets full message text trimming property.
        /// </summary>
        public FullMessageTextTrimming FullMessageTextTrimming
        {
            get { return (FullMessageTextTrimming)GetValue(FullMessageTextTrimmingProperty); }
            set { SetValue(FullMessageTextTrimmingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the text.
        /// </summary>
        public Style TextStyle
        {
            get
            {
                return (Style)GetValue(TextStyleProperty);
            }

            set
            {
                SetValue(TextStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Text value.
        /// </summary>
        [Obsolete("This results in inefficient resize logic executing at render-time. Bind to the RichText property instead.")]
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Rich Text object to display.
        /// </summary>
        public RichText RichText
        {
            get
            {
                return (RichText)GetValue(RichTextProperty);
            }

            set
            {
                SetValue(RichTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets flag to indicate if long text block or non-container text block should be used.
        /// </summary>
        public bool UseLongTextBlock
        {
            get
            {
                return useLongTextBlock;
            }

            set
            {
                useLongTextBlock = value;
            }
        }

        /// <summary>
        /// Gets or sets link font weight.
        /// </summary>
        public FontWeight LinkFontWeight { get; set; }

        /// <summary>
        /// Gets or sets the foregound color for links.
        /// </summary>
        public Brush LinkForeground
        {
            get
            {
                return (Brush)GetValue(LinkForegroundProperty);
            }

            set
            {
                SetValue(LinkForegroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the font family for the text.
        /// </summary>
        public FontFamily TextFontFamily
        {
            get
            {
                return (FontFamily)GetValue(TextFontFamilyProperty);
            }

            set
            {
                SetValue(TextFontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets maximum characters property value.
        /// </summary>
        public int MaxChars
        {
            get
            {
                return this.maxChars;
            }

            set
            {
                // Assigning the same value does nothing. A new value resets the working limits but
                // does not re-render; it takes effect on the next text change or template
                // application.
                if (value != this.maxChars)
                {
                    this.maxChars = value;
                    this.ResetHeightValues();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show emoticons as images.
        /// </summary>
        public bool ShowEmoticonsAsImages
        {
            get
            {
                return (bool)GetValue(ShowEmoticonsAsImagesProperty);
            }

            set
            {
                SetValue(ShowEmoticonsAsImagesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets alternative font weight for non-absolute links.
        /// </summary>
        public FontWeight AlternateLinkFontWeight
        {
            get
            {
                return (FontWeight)GetValue(AlternateLinkFontWeightProperty);
            }

            set
            {
                SetValue(AlternateLinkFontWeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets foreground for non-absolute links.
        /// </summary>
        public SolidColorBrush AlternateLinkForeground
        {
            get
            {
                return (SolidColorBrush)GetValue(AlternateLinkForegroundProperty);
            }

            set
            {
                SetValue(AlternateLinkForegroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show full message.
        /// </summary>
        public bool ShowFullMessage { get; set; }

        /// <summary>
        /// Gets or sets maximum height of the HyperlinkTextBlock.
        /// </summary>
        public double MaximumHeight { get; set; }

        #endregion Properties

        #region Methods
        #region Overrides

        /// <summary>
        /// Responsible for retrieving a reference to the panel contained in the visual tree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // If the template has no Panel named LayoutRoot this is null and ProcessTextInternal
            // returns without rendering.
            this.layoutRoot = this.GetTemplateChild("LayoutRoot") as Panel;
            this.gotTemplate = true;
            // Renders any Text or RichText that was set before the template existed, since those
            // earlier changes were skipped.
            this.ProcessText();
            base.OnApplyTemplate();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Every new press records the start Y and re-enables clicks, so a previous scroll
            // never blocks the next tap.
            this.startPosition = e.GetPosition(this).Y;
            this.shouldIgnoreHyperlinkClick = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            
            // Only vertical distance counts; horizontal movement never suppresses a click.
            double positionOffset = Math.Abs(this.startPosition - e.GetPosition(this).Y);
             
            // Some devices are more sensitive than others
            if (positionOffset > 5)
            {
                // Example: press at Y=100, move to Y=107, offset 7 exceeds 5, so clicks are
                // ignored.
                this.shouldIgnoreHyperlinkClick = true;
                return;
            }
            
            // Moving back within 5 pixels of the start clears the flag again, e.g. returning from
            // 107 to 103.
            this.shouldIgnoreHyperlinkClick = false;
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            
            // Clears the flag when the gesture ends so it does not carry into the next one.
            this.shouldIgnoreHyperlinkClick = false;
        }

        #endregion Overrides

        #region Dependency property changed handlers

        /// <summary>
        /// This handles the onTextPropertyChanged method and sends the call to the ProcessText method to be rendered.
        /// </summary>
        /// <param name="d">DependencyObject that owns the change</param>
        /// <param name="e">DependencyPropertyChangedEventArgs provides both OldValue & NewValue</param>
        private static void OnTextOrRichTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so d is expected to be a
            // HyperlinkTextBlock.
            HyperlinkTextBlock textBlock = d as HyperlinkTextBlock;
            // Limits are restored first so new content is not cut to counts measured for the old
            // text.
            textBlock.ResetHeightValues();
            textBlock.ProcessText();
        }

        #endregion Dependency property changed handlers
        #region Private Helpers

        /// <summary>
        /// Returns the bottom of the rectangle at the end of the content, i.e. where the last
        /// character sits. A NullReferenceException yields 0, which never exceeds a positive height
        /// cap, so no truncation follows.
        /// </summary>
        private static double BottomPositionOfLastCharacter(RichTextBox control)
        {
            try
            {
                Rect rect = control.ContentEnd.GetCharacterRect(LogicalDirection.Forward);
                return rect.Bottom;
            }
            catch (System.NullReferenceException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Restores the starting state for a new measuring cycle: preview limit 500, no recorded
        /// height, limits copied from the public properties, and no fixed height.
        /// </summary>
        private void ResetHeightValues()
        {
            this.numberOfCharsInPreview = 500;
            this.lastResizeHeight = 0;
            this.actualMaxCharactersToShow = MaxCharactersToShow;
            this.actualMaxChars = MaxChars;
            this.maxSizeReached = false;
        }

        private void AddTextItems(RichText text)
        {
            // A new read-only, non-focusable box is created on every pass; the negative horizontal
            // margin widens it by 12 pixels on each side.
            RichTextBox control = new RichTextBox
            {
                Margin = new Thickness(-12, 0, -12, 0),
                Foreground = Foreground,
                IsReadOnly = true,
                IsTabStop = false
            };

            if (TextFontFamily != null)
            {
                control.FontFamily = TextFontFamily;
            }

            var para = this.CreateParagraph(text);
            control.Blocks.Add(para);

            // The cap depends on ShowFullMessage; this bounds rendering but Control_SizeChanged
            // may measure against MaximumHeight instead.
            control.MaxHeight = ShowFullMessage ? MaxMessageHeight : MaxPreviewMessageHeight;
            if (this.maxSizeReached)
            {
                // After a truncation pass the box is pinned to its maximum height, keeping a
                // stable size while shorter text is re-rendered.
                control.Height = control.MaxHeight;
            }

            // Size-driven truncation runs only for content from the Text property; bound RichText
            // content is shown as given, limited only by MaxHeight.
            if (null == RichText)
            {
                TruncateText(control);
            }

            // Adding to the visual tree triggers layout, which raises SizeChanged and, for Text
            // content, starts the measuring cycle.
            this.layoutRoot.Children.Add(control);
        }

        private Paragraph CreateParagraph(RichText text)
        {
            var currentParagraph = new Paragraph();

            double lastItemEndIndex = 0;
            // Without items the whole text becomes a single Run with no HtmlDecode and no
            // splitting into LineBreaks.
            if (text.DynamicTextItems.Any())
            {
                foreach (var dynamicTextItem in text.DynamicTextItems)
                {
                    string prefix;

                    try
                    {
                        // The text before the item runs from the end of the previous item to this
                        // item's start.
                        prefix = text.Text.Substring((int)lastItemEndIndex, dynamicTextItem.StartIndex - (int)lastItemEndIndex);
                    }
                    catch (Exception)
                    {
                        // lets try and carry on - this gets called on other list item generation times
                        // and we may asked for > the max length of the string - default behaviour will
                        // be to ignore the Linking
                        continue;
                    }

                    // Set only after a successful Substring, so a skipped item leaves its text to
                    // be emitted as plain text within the next item's prefix.
                    lastItemEndIndex = dynamicTextItem.StartIndex + dynamicTextItem.Length;
                    // Splitting with None keeps empty entries so each newline becomes exactly one
                    // LineBreak, including a trailing or repeated one.
                    var lines = prefix.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    this.CreateTextInlines(lines, currentParagraph);

                    var link = dynamicTextItem as Link;
                    if (link != null)
                    {
                        this.InsertLinkInline(link, currentParagraph);
                    }

                    var emoticon = dynamicTextItem as Emoticon;
                    if (emoticon != null)
                    {
                        this.InsertEmoticonInline(emoticon, currentParagraph);
                    }
                }

                // Text after the last rendered item is taken from its end offset; if that offset
                // lies past the text, nothing remains to add.
                var remaining = lastItemEndIndex < text.Text.Length ? text.Text.Substring((int)lastItemEndIndex) : string.Empty;
                if (!string.IsNullOrEmpty(remaining))
                {
                    var lines = remaining.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    this.CreateTextInlines(lines, currentParagraph);
                }
            }
            else
            {
                currentParagraph.Inlines.Add(new Run() { Text = text.Text });
            }

            return currentParagraph;
        }

        /// <summary>
        /// Emoticons are drawn as fixed 16 by 16 images loaded from the item's ImageUri.
        /// </summary>
        private void InsertEmoticonInline(Emoticon emoticon, Paragraph currentParagraph)
        {
            InlineUIContainer container = new InlineUIContainer();
            Image image = new Image
                          {
                              Source = new BitmapImage(emoticon.ImageUri),
                              Height = 16,
                              Width = 16
                          };
            container.Child = image;
            currentParagraph.Inlines.Add(container);
        }

        /// <summary>
        /// Each space-separated word becomes its own Hyperlink, all pointing at the same Uri.
        /// Example: "foo bar" gives two links, "foo " and "bar".
        /// </summary>
        private void InsertLinkInline(Link link, Paragraph currentParagraph)
        {
            // RemoveEmptyEntries collapses runs of spaces; a link whose text is only spaces
            // produces no hyperlinks.
            var linkWords = link.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < linkWords.Length; i++)
            {
                bool lastWord = i == linkWords.Length - 1;

                // add space if we're breaking a "see more"/"continue reading" message into a hyperlink
                if (i == 0 && (link.Text.Equals(StringLibrary.LabelContinueReading) || link.Text.Equals(StringLibrary.LabelSeeMoreText)))
                {
                    Run spaceRun = new Run();
                    spaceRun.Text = " ";
                    currentParagraph.Inlines.Add(spaceRun);
                }

                var hyperlink = this.CreateLink(link, linkWords, i, lastWord);

                currentParagraph.Inlines.Add(hyperlink);
            }
        }

        /// <summary>
        /// Builds one Hyperlink for word i, storing the target in the attached Uri property so the
        /// click handler can read it later.
        /// </summary>
        private Hyperlink CreateLink(Link link, string[] linkWords, int i, bool isLastWord)
        {
            Hyperlink hyperlink = new Hyperlink();

            hyperlink.SetValue(HyperlinkUriProperty, link.NavigateUri);
            // Absolute URIs use LinkFontWeight and LinkForeground; relative ones use the alternate
            // weight and brush.
            hyperlink.FontWeight = link.NavigateUri.IsAbsoluteUri ? this.LinkFontWeight : this.AlternateLinkFontWeight;
            hyperlink.Foreground = link.NavigateUri.IsAbsoluteUri ? this.LinkForeground : this.AlternateLinkForeground;
            hyperlink.MouseOverForeground = link.NavigateUri.IsAbsoluteUri ? this.LinkForeground : this.AlternateLinkForeground;
            // Every link routes to the same handler, which checks the scroll flag before raising
            // LinkClick.
            hyperlink.Click += this.InLineHyperlink_Click;
            // Clearing TextDecorations on both the Hyperlink and its Run removes the underline.
            hyperlink.TextDecorations = null;

            var test = hyperlink.Inlines;

            Run run = new Run();

            // add space unless it's the last word in a line
            run.Text = HttpUtility.HtmlDecode(linkWords[i] + (!isLastWord ? " " : string.Empty));
            run.TextDecorations = null;

            test.Add(run);

            return hyperlink;
        }

        /// <summary>
        /// Emits one Run per line with a LineBreak between lines but not after the last. Example:
        /// ["a", "b"] gives Run "a", LineBreak, Run "b"; ["a", ""] gives Run "a", LineBreak, Run
        /// "".
        /// </summary>
        private void CreateTextInlines(string[] lines, Paragraph currentParagraph)
        {
            for (int j = 0; j < lines.Length; j++)
            {
                if (lines[j] != null)
                {
                    Run run = new Run()
                    {
                        Text = HttpUtility.HtmlDecode(lines[j]),                        
                    };

                    currentParagraph.Inlines.Add(run);
                }

                if (j != lines.Length - 1)
                {
                    currentParagraph.Inlines.Add(new LineBreak());
                }
            }
        }

        /// <summary>
        /// Truncation is deferred until layout: the work happens in Control_SizeChanged once the
        /// box has been measured.
        /// </summary>
        private void TruncateText(RichTextBox control)
        {
            if (control == null)
            {
                return;
            }

            control.SizeChanged += this.Control_SizeChanged;
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RichTextBox control = sender as RichTextBox;

            if (control == null)
            {
                return;
            }

            // The desired height is the value compared between passes to detect whether a pass
            // changed anything.
            double newHeight = control.DesiredSize.Height;
            double maxSize = this.ShowFullMessage ? MaxMessageHeight : MaxPreviewMessageHeight;

            // A caller-set MaximumHeight overrides both constants.
            if (!double.IsNaN(this.MaximumHeight))
            {
                maxSize = this.MaximumHeight;
            }

            // Truncation starts only when the last character's bottom lies below the cap; text
            // that already fits is left alone.
            if (BottomPositionOfLastCharacter(control) > maxSize)
            {
                // A pass whose height equals the one recorded by the previous pass ends the cycle
                // with the failure log instead of rebuilding again.
                if (WePreviouslyEffectedHeight(newHeight))//This was added to flag when the app was in an invalid state & required mitigation.
                {
                    this.maxSizeReached = true;
                    int estimatedMaxNumberOfCharacters = 0;
                    int charCount = 0;
                    var position = control.ContentStart;
                    // Steps through the content one position at a time from the start until a
                    // character's bottom reaches the cap or the end is hit.
                    while (position.GetCharacterRect(LogicalDirection.Forward).Bottom < maxSize && position != control.ContentEnd)
                    {
                        // estimatedMaxNumberOfCharacters grows only at insertion positions or
                        // where the next character of actualText is a newline; charCount counts
                        // every step, including element boundaries.
                        if (position.IsAtInsertionPosition || this.actualText[estimatedMaxNumberOfCharacters + 1] == '\n')
                        {
                            // if we are forcing newlines with charCounts here we need to allow for the newlines                                    

                            estimatedMaxNumberOfCharacters++;
                        }
                        
                        charCount++;

                        position = position.GetPositionAtOffset(1, LogicalDirection.Forward);
                    }

                    // Top of the character just before the stopping point, used as the reference
                    // for the backward walk.
                    var testTop = position.GetCharacterRect(LogicalDirection.Backward).Top;
                    Log.Write("Maximim adjusted characters {0}", estimatedMaxNumberOfCharacters);

                    //Its possible the font changes can mean that the rect certification geometry is marginally inaccurate. 
                    //Fix is to find the remaining not quite captured items.
                    while (position.GetCharacterRect(LogicalDirection.Backward).Bottom < testTop && position != control.ContentStart && (charCount != 0 && estimatedMaxNumberOfCharacters != 0))
                    {
                        estimatedMaxNumberOfCharacters--;
                        position = position.GetPositionAtOffset(1, LogicalDirection.Backward);
                    }

                    // newBottom is only written to the log.
                    Rect lastChar = position.GetCharacterRect(LogicalDirection.Backward);
                    double newBottom = lastChar.Bottom;
                    // Recording this height lets the next pass detect whether anything changed.
                    this.lastResizeHeight = newHeight;
                    // Lowers the working limits to the estimate before rebuilding.
                    this.ConfigureNextPassToRemoveThirdOfText(estimatedMaxNumberOfCharacters);

                    Log.Write("Adjusting height of HyperLinkTextBlock - too high with {0} pixels - new Bottom {1} - new chars {2} {3}", newHeight, newBottom, this.numberOfCharsInPreview, this.actualMaxCharactersToShow);
                    // Rebuilds with the lower limits; the new box raises SizeChanged again, so the
                    // cycle repeats until the text fits or the height stops changing. Example: a
                    // 900-pixel preview against a 600 cap might give an estimate of 320, so the
                    // next parse uses 320 characters.
                    this.ProcessText();
                }
                else
                {
                    Log.Write("Adjusting height of HyperLinkTextBlock - FAILED! Size unchanged!");
                }
            }
        }

        /// <summary>
        /// We need to be able to render the entire body of text so we know
        /// accurately where the bottom is.
        /// </summary>
        /// <param name="chars">
        /// The maximum amount of characters in our estimation that will fit.
        /// </param>
        private void ConfigureNextPassToRemoveThirdOfText(int chars)
        {
            // Zero means no caller cap, so the measured estimate is taken as is; otherwise the
            // smaller value wins. Example: cap 250 and estimate 320 give 250.
            if (this.MaxCharactersToShow == 0)
            {
                this.actualMaxCharactersToShow = chars;
            }
            else
            {
                this.actualMaxCharactersToShow = Math.Min(this.MaxCharactersToShow, chars);
            }

            // When MaxChars is zero actualMaxChars stays 0; ParseRichText then uses
            // actualMaxCharactersToShow instead.
            if (this.MaxChars != 0)
            {
                this.actualMaxChars = Math.Min(this.MaxChars, chars);
            }

            // The preview limit only shrinks: starting from 500 with an estimate of 320, it
            // becomes 320.
            this.numberOfCharsInPreview = Math.Min(this.numberOfCharsInPreview, chars);
        }

        /// <summary>
        /// True when the new height differs from the recorded one. After a reset the recorded value
        /// is 0, so the first pass counts as changed; if a pass records 900 and the rebuilt box
        /// also measures 900, this returns false.
        /// </summary>
        private bool WePreviouslyEffectedHeight(double newHeight)
        {
            // COP-1281 when we truncate the character set we add new lines, this means that new lines will always increase the 'original estimate'            
            // so we must remove this happenstance.
            return newHeight != this.lastResizeHeight;
        }

        private void InLineHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;

            // Clicks that end a scroll gesture, or that have no Hyperlink sender, are dropped
            // without raising LinkClick.
            if (hyperlink == null || this.shouldIgnoreHyperlinkClick)
            {
                return;
            }

            // The Uri comes from the attached property set in CreateLink; a Hyperlink without it
            // raises nothing.
            Uri uri = hyperlink.GetValue(HyperlinkUriProperty) as Uri;

            if (uri != null)
            {
                LinkClickEventArgs linkclickEventArgs = new LinkClickEventArgs();

                linkclickEventArgs.NavigateUri = uri;

                // The event is raised only when at least one handler is attached.
                if (this.linkClick != null)
                {
                    this.linkClick(this, linkclickEventArgs);
                }
            }
        }

        private void ProcessText()
        {
            try
            {
                // Before OnApplyTemplate there is nothing to render into, so changes are skipped
                // and picked up later.
                if (this.gotTemplate)
                {
                    this.ProcessTextInternal();
                }
            }
            catch (Exception ex)
            {
                // Any rendering exception is logged, together with the Text value when set, and
                // not rethrown, so the control may be left empty or partly filled.
                Log.Write("ProcessText exception: {0}", ex.ToString());

                if (this.Text != null)
                {
                    Log.Write("Text: {0}", this.Text);
                }
            }
        }

        private void ProcessTextInternal()
        {
            if (this.layoutRoot == null)
            {
                return;
            }

            // Removing the previous box discards all inlines from the last pass.
            this.layoutRoot.Children.Clear();
            RichText text = this.RichText;

            if (null == text)
            {
                // With no RichText and null or empty Text the control is left empty.
                if (string.IsNullOrEmpty(this.Text))
                {
                    return;
                }

                text = this.ParseRichText();
            }

            // Kept for the truncation walk, which looks up newline characters by index in this
            // string.
            this.actualText = text.Text;
            this.AddTextItems(text);
        }

        /// <summary>
        /// Builds a RichText from Text using the current character limit and a trailing label
        /// chosen by mode.
        /// </summary>
        private RichText ParseRichText()
        {
            // Full message with hyperlink trimming uses the continue-reading label, preview with
            // hyperlink trimming uses the see-more label, and every other case uses Ellipsis.
            string postFix = this.ShowFullMessage
                                 ? (this.FullMessageTextTrimming
                                    == FullMessageTextTrimming.ContinueReadingHyperlink
                                        ? StringLibrary.LabelContinueReading
                                        : Ellipsis)
                                 : (this.FullMessageTextTrimming
                                    == FullMessageTextTrimming.ContinueReadingHyperlink
                                        ? StringLibrary.LabelSeeMoreText
                                        : Ellipsis);

            int charCount;
            // Previews use the shrinking preview limit; full messages use
            // actualMaxCharactersToShow when MaxChars is zero, otherwise actualMaxChars.
            if (!this.ShowFullMessage)
            {
                charCount = this.numberOfCharsInPreview;
            }
            else
            {
                charCount = this.MaxChars == 0
                                ? this.actualMaxCharactersToShow
                                : this.actualMaxChars;
            }

            return new RichText(
                         this.Text,
                         postFix,
                         this.ShowEmoticonsAsImages,
                         charCount);
        }
        #endregion Private Helpers
        #endregion Methods
    }
}
