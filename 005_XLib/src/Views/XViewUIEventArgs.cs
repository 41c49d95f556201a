using System;
using System.Drawing;             // Point
using XLib.Drawing;               // XDirection4Way etc.

namespace XLib.Views
{
   /// <summary>
   /// Event data for pointer, drag and key events on a view; which fields are filled depends on the
   /// constructor used.
   /// </summary>
   public class XViewUIEventArgs : EventArgs
   {
      bool _handled = false;

      /// <summary>
      ///   The contained <see cref="XView"/> which received the UI event.
      /// </summary>
      public XView View;

      /// <summary>
      ///   If event bubbling is used, then this property is the view where
      ///   the event originated. Otherwise it's the same as <see cref="View"/>.
      /// </summary>
      public XView OriginatingView;

      public XViewUIEventType EventType;
      public XMouseButton Button;       // MouseDown, MouseUp

      /// <summary>
      ///   If bubbling of UI events is used then this toggles to True once
      ///   I get set after being true.  The idea is to allow me to tell
      ///   my parents to stop bubbling after I got set.
      /// </summary>
      public bool HandledChanged = false;
      /// <summary>
      /// Any assignment marks HandledChanged, even setting the same value or false, so a parent can
      /// stop bubbling once a child has touched it.
      /// </summary>
      public bool Handled
      {
         get { return _handled; }
         set
         {
            _handled = value;
            HandledChanged = true;
         }
      }

      /// <summary>
      ///   X,Y coordinates for click
      ///   Supported by MouseDown, MouseUp, DragStart, DragMove, DragEnd, DragCancel, DoubleTap, Hover.
      /// </summary>
      public Point Location = Point.Empty;

      /// <summary>
      ///   The mouse down position for drag events.
      ///   Supported by DragStart, DragMove, DragEnd, DragCancel
      ///</summary>
      public Point DragStartLocation = Point.Empty;

      public XKeys Key = XKeys.None;  // Supported by "KeyDown", "KeyUp"

      public XViewUIEventArgs(XView view, XViewUIEventType eventType)
      {
         View = view;
         EventType = eventType;
         OriginatingView = view;
      }

      public XViewUIEventArgs(XView view, XViewUIEventType eventType, XMouseButton button, Point location)
      {
         View = view;
         EventType = eventType;
         OriginatingView = view;
         Button = button;
         Location = location;
      }

      public XViewUIEventArgs(XView view, XViewUIEventType eventType, XMouseButton button, Point location, Point dragStart)
      {
         View = view;
         EventType = eventType;
         OriginatingView = view;
         Button = button;
         Location = location;
         DragStartLocation = dragStart;
      }

      /// <summary>
      ///   For keyboard-relates events.
      /// </summary>
      /// <param name="view"></param>
      /// <param name="eventType"></param>
      /// <param name="key"></param>
      public XViewUIEventArgs(XView view, XViewUIEventType eventType, XKeys key)
      {
         View = view;
         EventType = eventType;
         OriginatingView = view;
         Key = key;
      }

      public override string ToString()
      {
         var str = "[";
         str += $"{EventType}, View={DebugViewName(View)}, OrigView={DebugViewName(OriginatingView)}";

         if (Button != XMouseButton.None)
            str += $", Button={Button}";

         // A location of (0,0) counts as empty and is left out of the string.
         if (!Location.IsEmpty)
            str += $", Location={Location}";

         str += "]";
         return str;
      }

      /// <summary>
      /// DragCancel is not counted here, so DragDirection4Way asserts and returns None for it.
      /// </summary>
      public bool IsDragEvent =>
         EventType == XViewUIEventType.DragStart ||
         EventType == XViewUIEventType.DragMove ||
         EventType == XViewUIEventType.DragEnd;

      /// <summary>
      /// Example: start (10,10), location (13,4) gives dx=3, dy=-6; |dy| &gt; |dx| so Top. When
      /// |dx| equals |dy| the horizontal branch wins.
      /// </summary>
      public XDirection4Way DragDirection4Way
      {
         get
         {
            if (!XLog.Assert(IsDragEvent))
               return XDirection4Way.None;

            // Determine in which of the four directions we are dragging
            var dx = Location.X - DragStartLocation.X;
            var dy = Location.Y - DragStartLocation.Y;

            // No movement since the drag started has no direction.
            if (dx == 0 && dy == 0)
               return XDirection4Way.None;

            if (Math.Abs(dy) > Math.Abs(dx))
            {
               if (dy < 0)
                  return XDirection4Way.Top;

               return XDirection4Way.Bottom;
            }

            // Horizontal
            if (dx < 0)
               return XDirection4Way.Left;

            return XDirection4Way.Right;
         }
      }
      
      /// <summary>
      /// Falls back to Text when Name is null or empty; Text itself may be empty.
      /// </summary>
      string DebugViewName(XView v)
      {
         if (v == null)
            return "(no view)";

         else if (!String.IsNullOrEmpty(v.Name))
            return v.Name;

         return v.Text;
      }
   }
}
