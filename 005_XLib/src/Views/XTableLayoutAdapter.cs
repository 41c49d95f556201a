using System;
using System.Collections.Generic;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	//
	// A generic adapter for XTableLayout to adapt views to a particular view container.
	//
	// This is used by XTableLayoutView as well as XTimelineView to implement their respective layouts
	//
	public class XTableLayoutAdapter<TContainer, TChild>
	{
		/// <summary>
		/// The adapter is a set of callbacks, so the generic layout never touches the container or
		/// child types directly; each field must be assigned before the layout uses it.
		/// </summary>
		public Action<XTableLayout<TContainer, TChild>, TContainer> OnAttach;
		public Func<TChild, Size, Size> Measure;
		public Action<TChild, Rectangle> Layout;
		public Action<TContainer> RequiresLayout;
		public Action<TContainer> SuspendLayout;
		public Action<TContainer> ResumeLayout;
		public Func<TChild, bool> IsVisibleOrRemainsWhenInvisible;
		public Func<TChild, TContainer> Parent;
		public Action<TContainer, TChild> AddChild;
		public Action<TContainer, TChild> RemoveChild;
		/// <summary>
		/// Returns a list the layout may iterate while children are added or removed, so an
		/// implementation should hand back a copy.
		/// </summary>
		public Func<TContainer, List<TChild>> Children;
		public Func<TChild, bool> ChildWidthFillParent;
		public Func<TChild, bool> ChildHeightFillParent;

		/// <summary>
		/// When true for a container, its children are made to fill it regardless of their own fill
		/// settings.
		/// </summary>
		public Func<TContainer, bool> ForceFillParent;
	}
}
