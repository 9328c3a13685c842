using System;

/// <summary>Tells listeners, such as the ribbon, that the DMS connection came or went.</summary>
internal static class DmsOnOffProvider
{
    internal static event EventHandler Update;

    internal static void RaiseUpdateEvent()
    {
        EventHandler handler = Update;
        if (handler != null)
        {
            handler(null, EventArgs.Empty);
        }
    }
}
