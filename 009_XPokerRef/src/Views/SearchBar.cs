namespace XPokerRef.Views
{
    using System;
    using System.Drawing;
    using XLib;
    using XLib.Drawing;
    using XLib.Views;

    /// <summary>
    /// A left edit box input of search text w/ a right search icon button inside a flexible width space.
    /// </summary>
    public class SearchBar : XTableLayoutView
    {
        private XTextEditView _editSearchText;
        private XBitmapView _image;
        private XBitmap _iconClear;
        private XBitmap _iconSearch;
        private XDelayedTask _delayedSearchTextChanged;

        public event Action SearchTextChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchBar"/> class.
        /// </summary>
        public SearchBar()
        {
            WidthFillParent = true;
            BorderColor = Color.Gray;

            // We use a text edit as an interactive outlined container so we can use its 'empty message' capabilities
            _editSearchText = new XTextEditView();
            _editSearchText.SingleLine = true;
            _editSearchText.InputType = XTextEditInputType.Text;
            // The edit box has no right border and the icon has no left border, so the two read as
            // one outlined box.
            _editSearchText.Borders = new XThickness(1, 1, 0, 1);
            _editSearchText.PaddingAll = 8;
            _editSearchText.TextChanged += (s, e) =>
            {
                OnSearchTextChanged();
            };

            _iconClear = XBitmap.FromResource(GetType().Assembly, "ic_clear_black_36dp.png");
            _iconSearch = XBitmap.FromResource(GetType().Assembly, "ic_search_black_36dp.png");

            // The flexible width - the user sees a search icon as a button, or a clear icon while text
            // remains in the edit box; pressing it clears the search text and focuses the edit box.
            _image = new XBitmapView(_iconSearch);
            // Copying the edit box's colours makes the icon look like part of the same field.
            _image.BackColor = _editSearchText.BackColor;
            _image.Borders = new XThickness(0, 1, 1, 1);
            _image.BorderColor = _editSearchText.BorderColor;
            _image.PaddingAll = 8;
            _image.Click += (s, e) => OnImageClicked();

            // Set cell views
            SetCellView(0, 0, _editSearchText);
            SetCellView(0, 1, _image);

            SetColumnWidths(new[] {-2f, -1f});

            // Rather than fire the event several times as the user types, we provide a event
            // that is delayed and batched up.
            _delayedSearchTextChanged = new XDelayedTask(() =>
            {
                // Runs through the delayed task (500 ms), so a burst of typing raises one event
                // instead of one per keystroke.
                SearchTextChanged?.Invoke();
            }, 500, true, true);

            // Sets the starting icon and also schedules one initial SearchTextChanged.
            OnSearchTextChanged();
        }

        /// <summary>
        /// Focuses keyboard input to this search bar so the user may start typing. 
        /// 
        /// Input is actually focused to the EditText subview so the user may proceed
        /// to start typing after this call.
        /// </summary>
        public override void Focus()
        {
            base.Focus();
            _editSearchText.Focus();
        }

        /// <summary>
        /// Sets or gets the search text.
        /// </summary>
        public override string Text
        {
            // Falls back to "" when the edit view or its text is null, so callers such as
            // OnSearchTextChanged can read Length safely.
            get => _editSearchText?.Text ?? "";
            set => _editSearchText.Text = value;
        }

        /// <summary>
        /// Sets or gets the search for the message shown in the edit box when empty.
        /// </summary>
        public string EmptyTextMessage
        {
            get => _editSearchText.EmptyTextMessage;
            set => _editSearchText.EmptyTextMessage = value;
        }

        private void OnSearchTextChanged()
        {
            // The icon shows search while the box is empty and clear while it holds text, so a
            // click on it always means "clear".
            if (Text.Length == 0)
            {
                _image.Image = _iconSearch;
            }
            else
            {
                _image.Image = _iconClear;
            }

            // Restarted on every change, so the event fires only after typing pauses.
            _delayedSearchTextChanged.Start();
        }

        private void OnImageClicked()
        {
            // Assigning Text raises TextChanged, which swaps the icon back to search and schedules
            // the search event.
            Text = "";
            _editSearchText.Focus();
        }
    }
}
