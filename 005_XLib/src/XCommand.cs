namespace XLib;

public class XCommand : XObject
{
    private static int _lastCommandNumber = 0;
    /// <summary>
    /// Field initializers run before the constructor body, so ids start at 1 and rise in
    /// construction order within the process.
    /// </summary>
    private readonly int _commandNumber = ++_lastCommandNumber;

    /// <summary>
    /// Derived classes set this; while it is null, Execute does nothing.
    /// </summary>
    protected System.Action? _action = null;

    public XCommand()
    {
    }

    /// <summary>
    /// Command id unique to this command of this session.
    /// </summary>
    public int CommandId { get { return _commandNumber; } }

    /// <summary>
    /// Collection name for this command. Null will create an anonymous collection.
    /// </summary>
    public string? CommandGroupName { get { return Get<string?>(null); } set { Set(value); } }

    /// <summary>
    /// Text to be used in UI representing this command.
    /// </summary>
    public string? Text { get { return Get<string?>(null); } set { Set(value); } }

    /// <summary>
    /// Keys to be used ass shortcut keys for the command.
    /// </summary>
    public XKeys ShortcutKeys { get { return Get(XKeys.None); } set { Set(value); } }

    /// <summary>
    /// Icon to be displayed in UI representing this command.
    /// </summary>
    public XLib.Drawing.XBitmap? Icon { get { return Get<XLib.Drawing.XBitmap?>(null); } set { Set(value); } }

    /// <summary>
    /// Command data.
    /// </summary>
    public object? CommandData { get { return Get<object?>(null); } set { Set(value); } }

    /// <summary>
    /// Description of this command suitable for a tooltip.
    /// </summary>
    public string? Description { get { return Get<string?>(null); } set { Set(value); } }

    /// <summary>
    /// True if this command is enabled.
    /// </summary>
    public bool Enabled { get { return Get(true); } set { Set(value); } }

    /// <summary>
    /// True if this command is checked.
    /// </summary>
    public bool Checked { get { return Get(false); } set { Set(value); } }

    /// <summary>
    /// Executes the current command.
    /// </summary>
    public void Execute(bool wait = false)
    {
        XLog.Assert(Enabled);
        // Exceptions that reach this call are logged and not rethrown.
        try
        {
            if (_action is not null)
                XObject.RunOnUIThread(_action, wait);
        }
        catch (System.Exception e)
        {
            XLog.Error(e.ToString());
        }
    }
}
