// Stand-in for DevExpress XPO, which no registry serves here: the data layer interface.
using System;

namespace DevExpress.Xpo
{
    public enum AutoCreateOption { None, SchemaAlreadyExists, DatabaseAndSchema }

    public interface IDataLayer : IDisposable
    {
        AutoCreateOption AutoCreateOption { get; }
    }
}
