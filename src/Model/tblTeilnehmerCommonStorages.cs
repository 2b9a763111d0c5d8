using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A form filled in for a contact (survey, custom data); the answers are in ClassStorage.
    /// </summary>
    public class tblTeilnehmerCommonStorages : XPCustomObject
    {
        public tblTeilnehmerCommonStorages(Session session) : base(session) { }
        public tblTeilnehmerCommonStorages() : base() { }

        [Key(true)]
        public int id { get; set; }
        public tblTeilnehmer RefTotblTeilnehmer { get; set; }
        public string Description { get; set; }
        public DateTime DateCreated { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ClassStorage { get; set; }
        public string repGuid { get; set; }

        public CustomDataExtensionListWithWorkFlow getClassStorage(string storage)
        {
            return XmlText<CustomDataExtensionListWithWorkFlow>.Read(storage);
        }
    }
}
