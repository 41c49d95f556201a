/*
 * Tracks press and hover state for another view by listening to its UIEvent, and recolours that
 * view's BackColor from that state. Setting StyledView moves the event subscription from the old
 * view to the new one. Changes to Enabled, Pressed, Hover or NormalBackColor rerun UpdateStyles.
 * Dispose clears StyledView, so the subscription is dropped.
 */
using System;
using System.Drawing;


namespace XLib.Views;

public class XButtonBehaviourStyles: XObject, IDisposable
{
    public XButtonBehaviourStyles(XView styledView=null)
    {
        StyledView = styledView;
        Enabled = true;
        BindAndRunNow("StyledView", OnStyledViewChanged);
        Bind("Enabled", UpdateStyles);
        Bind("Pressed", UpdateStyles);
        Bind("Hover", UpdateStyles);
        Bind("NormalBackColor", UpdateStyles);
        NormalBackColor = Color.White;
    }

    public XView StyledView { get => Get<XView>(); set => Set(value); }

    public bool Enabled { get => GetBool(); set => Set(value); }

    public bool Pressed { get => GetBool(); set => Set(value); }

    public bool Hover { get => GetBool();  set => Set(value); }

    public Color NormalBackColor { get => Get(Color.White); set => Set(value); }

    /// <summary>
    /// This is recomputed on every read, so it follows NormalBackColor; it mixes NormalBackColor
    /// with the pressed colour at factor 0.25.
    /// </summary>
    private Color _backColorHover => NormalBackColor.Interpolate(_backColorPressed, 0.25);

    private Color _backColorPressed = Color.LightSteelBlue;

    /// <summary>
    /// This holds the view last subscribed to, kept apart from StyledView so the handler can still
    /// be removed from it after StyledView has changed.
    /// </summary>
    private XView _styledView;


    private void OnStyledViewChanged()
    {
        if(_styledView != null) {
            _styledView.UIEvent -= _styledView_UIEvent;
        }

        _styledView = StyledView;

        if(_styledView != null) {
            _styledView.UIEvent += _styledView_UIEvent;
        }
    }

    private void _styledView_UIEvent(object sender, XViewUIEventArgs e)
    {
        // Only the left button presses or releases; Cancel releases without touching Hover, and
        // other events are ignored.
        if(e.EventType == XViewUIEventType.MouseDown && e.Button == XMouseButton.Left) {
            Pressed = true;
        }
        else if (e.EventType == XViewUIEventType.MouseUp && e.Button == XMouseButton.Left) {
            Pressed = false;
        }
        else if(e.EventType == XViewUIEventType.MouseEnter) {
            Hover = true;
        }
        else if(e.EventType == XViewUIEventType.MouseLeave) {
            Hover = false;
        }
        else if(e.EventType == XViewUIEventType.Cancel) {
            Pressed = false;
        }
    }   

    /// <summary>
    /// Precedence is disabled, then pressed, then hover, then normal; a disabled view shows
    /// NormalBackColor whatever the mouse state.
    /// </summary>
    private void UpdateStyles()
    {
        if (_styledView == null) {
            return;
        }

        if (!Enabled) {
            _styledView.BackColor = NormalBackColor;
            return;
        }

        if (Pressed) {
            _styledView.BackColor = _backColorPressed;
        }
        else if (Hover) {
            _styledView.BackColor = _backColorHover;
        }
        else {
            _styledView.BackColor = NormalBackColor;
        }
    }

    public void Dispose()
    {
        StyledView = null;
    }
}
