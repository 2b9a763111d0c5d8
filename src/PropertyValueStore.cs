/*
 * Stores XPO member metadata paired with values as an ordered list that allows duplicate members.
 */
using System.Collections.Generic;
using DevExpress.Xpo.Metadata;

namespace K3Daten;
public class PropertyValueStore : List<KeyValuePair<XPMemberInfo, object>>
{
    public PropertyValueStore()
    {
    }
}
