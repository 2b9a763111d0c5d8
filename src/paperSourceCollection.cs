/*
 * Pairs a printer name with a public, directly mutable list of paper sources that starts empty.
 */
using System.Collections.Generic;
using System.Drawing.Printing;

namespace K3Daten;
public class paperSourceCollection
{
    public List<PaperSource> internalList = new List<PaperSource>();
    public string PrinterName
    {
        get; set;
    }

    public paperSourceCollection()
    {

    }
}
