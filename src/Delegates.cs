/*
 * Event signatures through which child views report that program data changed.
 */
using System;

namespace CalraVia.TelveRix
{
    public delegate void NotifyChangeHandler(Object sender, EventArgs e);

    public delegate void NotifyChangeHandlerZone(Object sender, System.EventArgs e);
}
