namespace K3Daten
{
    /// <summary>
    /// A writable property of a persistent class as listed for replication: its class, whether it
    /// is the key and whether it refers to another persistent class.
    /// </summary>
    public class fieldListXPOClasses
    {
        public replikationsStatus.propClass ClassName { get; set; }
        public string PropertyName { get; set; }
        public bool isKey { get; set; }
        public bool isGuidKey { get; set; }
        public bool isPrimitive { get; set; }
        public string ClassNameReference { get; set; }
    }
}
