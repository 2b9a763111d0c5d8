/*
 * Declares the handler signature for events that report a data source change.
 */
namespace K3Daten
{
    public delegate void DataSourceChangedEventHandler(object sender, DataSourceChangedEventArgs e);
}
