using System;

namespace K3Daten
{
    /// <summary>
    /// Arguments of DataSourceChangedEventHandler.
    /// </summary>
    public class DataSourceChangedEventArgs : EventArgs
    {
    }
}
