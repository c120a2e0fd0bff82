/*
 * Extends a toolbar button with a drop-down menu whose sub-items are given at construction and
 * exposed as the same sequence reference.
 */
using System.Collections;
using System.Collections.Generic;
using Ascon.Pilot.Theme.Controls;

namespace PdfStamper.SettingsToolbar
{
    public class ToolbarMenuButtonItem: ToolbarButtonItem, IToolbarMenuButtonItem
    {
        public ToolbarMenuButtonItem(string name, IEnumerable<IToolbarButtonItem> subItems) : base(name)
        {
            Menu = subItems;
        }

        public IEnumerable Menu { get; }
    }
}
