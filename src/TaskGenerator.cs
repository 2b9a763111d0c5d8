/*
 * Copies the internal participants when the type initialises and picks a contact by list index.
 */
namespace K3Daten {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using K3Daten.Data;

  public class TaskGenerator {

    public static int CustomerCount = 10;
    
    static Random rndGenerator = new Random();

    private static List<tblTeilnehmer> customers = centralTempDataStore.Instance().xpTeilnehmerIntern.ToList();
    public static List<tblTeilnehmer> Customers
    {
      get { return customers; }
    }

    /// <summary>
    /// Returns the contact at index only if it has picture bytes and is not in customers by ==;
    /// otherwise null.
    /// </summary>
    private static tblTeilnehmer GetCustomer(int index, List<tblTeilnehmer> customers, List<tblTeilnehmer> contacts) {
      tblTeilnehmer contact = contacts[index];
      if(contact.PassbildByte == null)
          return null;

      foreach(tblTeilnehmer currentcustomer in customers)
        if (currentcustomer == contact)
          return null;

      return contact;
    }
  }
}
