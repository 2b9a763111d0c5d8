/*
 * Holds an ID, URL and title, and builds a query-string suffix that carries an escaped validation
 * code, looked up for a contract and product through the given XPO session.
 */
using System;
using K3Daten;

namespace K3Daten;

public class PDFDetails
{
    private int iD;
    private string uRL;
    private string description;

    /// <summary>
    /// The result begins with '?', so it forms a valid query only when placed after a URL that has
    /// none yet.
    /// </summary>
    public string validationCode(string ContractIDRepGuid, string productID, DevExpress.Xpo.Session ses)
    {
        string rueck = HelperClassStreamHelper.GetVideoValidationCode(validationSource.Contract, ContractIDRepGuid, productID, ses);
        // Escaping keeps characters such as '&', '+' or '=' in the code from breaking the AuthCode
        // parameter.
        return "?AuthCode=" + Uri.EscapeDataString(rueck);
    }

    /// <summary>
    /// Title reads and writes the description field.
    /// </summary>
    public string Title
    {
        get
        {
            return description;
        }
        set
        {
            description = value;
        }
    }

    public string URL
    {
        get
        {
            return uRL;
        }
        set
        {
            uRL = value;
        }
    }

    public int ID
    {
        get
        {
            return iD;
        }
        set
        {
            iD = value;
        }
    }
}
