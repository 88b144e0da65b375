/*
 * Holds the data for one context menu entry, with a nested separator subtype whose caption
 * defaults to "-"; Click runs the optional ClickAction.
 */
using System;

namespace Velnelor.Desktop.Core.Abstractions.Common
{
    public class ContextMenuItem
    {
        public class ContextMenuItemSeperator : ContextMenuItem
        {
            public ContextMenuItemSeperator()
                : this("-") { }

            public ContextMenuItemSeperator(string caption)
                : base(caption) { }
        }

        public ContextMenuItem(string caption)
        {
            Caption = caption;
            // Tag starts equal to the caption until it is set separately.
            Tag = caption;
            Enabled = true;
            Visible = true;
        }

        public string Caption { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public string Tag { get; set; }

        public Action ClickAction { get; set; }

        /// <summary>
        /// Has the EventHandler shape so it can be wired to a menu click event; a null ClickAction
        /// makes it do nothing.
        /// </summary>
        public void Click(object sender, EventArgs e)
        {
            if (ClickAction != null)
            {
                ClickAction();
            }
        }
    }
}
