using System.Drawing;


namespace XLib.Views;

/// <summary>
/// View, used as a placeholder to display a single child view.
/// </summary>
public class XContentView: XLayoutView
{
    /// <summary>
    ///     Default constructor.
    /// </summary>
    /// <param name="name">Name of this view.</param>
    public XContentView(string name=null):base(name)
    {
        // Runs right away so content set before binding gets attached, and again each time Content
        // changes.
        BindAndRunNow("Content", OnContentChanged);
    }


    /// <summary>
    /// This content view child.
    /// </summary>
    public XView Content { 
        get => Get<XView>();
        set => Set(value); 
    }

    /// <summary>
    /// Layout this views content.
    /// Because this is a content view we will layout the <see cref="Content" /> view.
    /// </summary>
    /// <param name="layoutRect">Rectangle we can layout in.</param>
    /// <param name="returnIdealSizeOnly">If false, only layout this view, otherwise if true only call GetIdealSize() on this view.</param>
    /// <returns>The content size of this view.</returns>
    protected override Size LayoutChildViews(Rectangle layoutRect, bool returnIdealSizeOnly)
    {
        XView content = Content;
        if (returnIdealSizeOnly) {
            // A view with no content reports an empty ideal size.
            return content?.GetPreferredSize(layoutRect.Size) ?? Size.Empty;
        }

        if (content != null) {
            // The content fills the whole layout rectangle.
            content.ViewRect = layoutRect;
        }

        return layoutRect.Size;
    }


    /// <summary>
    /// Called when the content changed.
    /// </summary>
    protected virtual void OnContentChanged()
    {
        // The previous child is removed first so the view never holds more than one content child.
        if(_content != null) {
            Remove(_content);
        }

        _content = Content;

        if(_content != null) {
            ChildViews.Add(_content);
        }
    }

    private XView _content;
}
