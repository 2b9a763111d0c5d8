/*
 * Adds to the partial centralTempDataStore class an enum choosing Documents or eMails for a
 * drag-and-drop form.
 */
using System;
using System.ServiceModel.Channels;
using System.Windows.Forms;
using System.Xml.Serialization;
using K3Daten;
using DevExpress.Xpo;
using DevExpress.Utils;
using MailBee;

namespace K3Daten.Data
{
    public partial class centralTempDataStore: IDisposable
    {
        public enum projectSelectedDragDropForm { Documents, eMails }
    }
}
