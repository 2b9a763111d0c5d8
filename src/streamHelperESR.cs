using KursOrganizer;
using System;
using System.Collections.Generic;
using System.Linq;
using K3.classes;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace K3Daten
{
    /// <summary>
    /// Builds the coded reference lines and account lines for orange payment slips. Every check
    /// digit on these lines comes from pz.
    /// </summary>
    public class streamHelperESR
    {
        /// <summary>
        /// Short reference line without a date key. The booking number is padded to 12 characters.
        /// The customer number plus zeros is padded to 14. Then one check digit is added.
        /// </summary>
        public static string ESRKurz(string Kundennummern, string buchungsnummer)
        {

            string returnString = string.Empty;
            string buchungsnummerConverted = buchungsnummerConverter(buchungsnummer);
            string kundennummerConverted = kundennummerConverter(Kundennummern);
            string oben = string.Empty;
            for (int i = kundennummerConverted.Length; i < 14; i++) oben += "0";
            string Referenzcode = buchungsnummerConverted + kundennummerConverted + oben;

            returnString = returnString + Referenzcode + pz(Referenzcode);

            string returnStringGeformatet = string.Empty;

            // Inserts a space before index 2, 7, 12, 17 and 22, which groups the line as 2
            // characters followed by blocks of 5. For example, a 27-character line becomes "12
            // 34567 89012 34567 89012 34567".
            for (int i = 0; i < returnString.Length; i++)
            {
                if (i == 2 | i == 7 | i == 12 | i == 17 | i == 22) returnStringGeformatet += " ";
                returnStringGeformatet += returnString.Substring(i, 1);
            }
            return returnStringGeformatet;

        }
        /// <summary>
        /// Maps a month to a two-digit quarter. January to March falls to the final else branch and
        /// gives "01".
        /// </summary>
        public static string GetQuarter(DateTime date)
        {
            if (date.Month >= 4 && date.Month <= 6) return "02";
            else if (date.Month >= 7 && date.Month <= 9) return "03";
            else if (date.Month >= 10 && date.Month <= 12) return "04";
            else return "01";
        }

        public static string GetYear(DateTime date)
        {
            // Takes the last two digits of the year, so 2023 gives "23". This assumes a four-digit
            // year.
            string strDat = date.Year.ToString().Substring(2, 2);
            return strDat;
        }

        /// <summary>
        /// Short reference line. If a new invoice number is given, it replaces the booking number.
        /// The alternative layout prefixes the configured constant. The default layout prefixes a
        /// date key instead.
        /// </summary>
        public static string ESRKurz(DateTime dateComponent, string Kundennummern, string buchungsnummer, string NeueRechnungsnummer)
        {
            string returnString = string.Empty;

            if (publicProperties.Instance().PropertiesClass.nutzeAlternativesESRErzeugungsverfahren == CProperties.boolVal._true)
            {
                string ZeileOben = string.Empty;
                string ESRKonstanteLocal = publicProperties.Instance().PropertiesClass.ESRKonstante;
                string kundennummerConverted = kundennummerConverterAlternativ(Kundennummern);
                string buchungsnummerConverted = string.Empty;
                // An empty or null new invoice number falls back to the original booking number.
                if (string.IsNullOrEmpty(NeueRechnungsnummer)) buchungsnummerConverted = buchungsnummerConverterAlternativ(buchungsnummer);
                else buchungsnummerConverted = buchungsnummerConverterAlternativ(NeueRechnungsnummer);

                // The check digit covers the constant, customer and booking parts together.
                // Changing the order of the parts changes the digit.
                ZeileOben = ESRKonstanteLocal + kundennummerConverted + buchungsnummerConverted + pz(ESRKonstanteLocal + kundennummerConverted + buchungsnummerConverted);

                for (int i = 0; i < ZeileOben.Length; i++)
                {
                    if (i == 2 | i == 7 | i == 12 | i == 17 | i == 22) returnString += " ";
                    returnString += ZeileOben.Substring(i, 1);
                }
            }
            else
            {
                string ZeileOben = string.Empty;
                string Nutzungsgrund = GetQuarter(dateComponent);
                string jahr = dateComponent.Year.ToString().Substring(2, 2);
                // Date key is "000" + year + quarter, always 7 characters. For example, 10 May
                // 2023 gives "0002302".
                string datumSchluessel = $"000{jahr}{Nutzungsgrund}";

                string buchungsnummerConverted = string.Empty;
                if (string.IsNullOrEmpty(NeueRechnungsnummer)) buchungsnummerConverted = buchungsnummerConverter(buchungsnummer, true);
                else buchungsnummerConverted = buchungsnummerConverter(NeueRechnungsnummer, true);
                string kundennummerConverted = kundennummerConverter(Kundennummern);
                string oben = string.Empty;
                // An 8-character booking number is kept as is, and the customer part is filled to
                // 11 characters. Shorter booking numbers are padded to 5, and the customer part is
                // filled to 14. The zero fill only counts up from the customer length, so a
                // customer part longer than its target gets no zeros.
                if (buchungsnummerConverted.Length == 8)
                    for (int i = kundennummerConverted.Length; i < 11; i++) oben += "0";
                else for (int i = kundennummerConverted.Length; i < 14; i++) oben += "0";
                ZeileOben = datumSchluessel + buchungsnummerConverted + kundennummerConverted + oben;

                returnString = returnString + ZeileOben + pz(ZeileOben);

                string returnStringGeformatet = string.Empty;

                for (int i = 0; i < returnString.Length; i++)
                {
                    if (i == 2 | i == 7 | i == 12 | i == 17 | i == 22) returnStringGeformatet += " ";
                    returnStringGeformatet += returnString.Substring(i, 1);
                }
                returnString = returnStringGeformatet;
            }

            return returnString;

        }

        /// <summary>
        /// Returns the slip's account line. The alternative layout returns the configured account
        /// number unchanged. Otherwise the result is the currency prefix, the reference and a check
        /// digit, joined by hyphens.
        /// </summary>
        public static string ESREigeneReferenznummer(string Referenznummer, Waehrung waehrung, bool b)
        {
            if (publicProperties.Instance().PropertiesClass.nutzeAlternativesESRErzeugungsverfahren == CProperties.boolVal._true) return publicProperties.Instance().PropertiesClass.ESRAlternativeKontoNummer;
            else
            {
                string returnString = string.Empty;
                string ReferenzVorderzeichen = string.Empty;
                if (waehrung == Waehrung._Franken)
                {
                    ReferenzVorderzeichen = "03";
                    returnString = "03";
                }
                else
                {
                    ReferenzVorderzeichen = "01";
                    returnString = "01";
                }
                // A 5-digit reference gets a leading zero before the check digit is computed.
                if (Referenznummer.Length == 5) Referenznummer = "0" + Referenznummer;
                ReferenzVorderzeichen = String.Format("{0}-{1}", ReferenzVorderzeichen, Referenznummer);
                // pz strips the hyphens, so the digit is computed over the prefix and the
                // reference only.
                ReferenzVorderzeichen = String.Format("{0}-{1}", ReferenzVorderzeichen, pz(ReferenzVorderzeichen));
                // Removes a leading zero directly after the first hyphen. For example,
                // "03-012345-d" becomes "03-12345-d". The check digit was computed with that
                // zero still present.
                if (ReferenzVorderzeichen[3] == '0') ReferenzVorderzeichen = ReferenzVorderzeichen.Remove(3, 1);
                return ReferenzVorderzeichen;
            }
        }

        /// <summary>
        /// Long coded line: currency prefix, amount, check digit and "&gt;", then the reference and
        /// its check digit, then "+ ", then the account part and "&gt;". If the amount is not
        /// numeric, Convert.ToDecimal throws a FormatException.
        /// </summary>
        public static string ESRLang(DateTime dateComponent, string Kundennummer, string buchungsnummer, string Betrag, Waehrung waehrung, string EigeneReferenz, string NeueRechnungsnummer)
        {
            string returnString = string.Empty;

            if (publicProperties.Instance().PropertiesClass.nutzeAlternativesESRErzeugungsverfahren == CProperties.boolVal._true)
            {
                if (!Betrag.Contains(".") | !Betrag.Contains(","))
                {
                    // F2 formatting fixes two decimals, so betragConverter can drop the separator
                    // and read the result in hundredths.
                    string doppeltGenauerBetrag = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                    Betrag = doppeltGenauerBetrag;
                }

                string vorderZeichenReferenzZeile0 = string.Empty;
                string vorderZeichenReferenz = string.Empty;
                if (waehrung == Waehrung._Franken)
                {
                    returnString = "03";
                    vorderZeichenReferenzZeile0 = "03";
                }
                else
                {
                    returnString = "01";
                    vorderZeichenReferenzZeile0 = "01";
                }

                returnString += betragConverter(Betrag);
                // The check digit covers the currency prefix together with the padded amount. The
                // ">" is appended only after the digit has been computed.
                returnString = string.Format("{0}{1}>", returnString, pz(betragConverter(returnString)));

                string referenzNummerCode = string.Empty;
                string ESRKonstanteLocal = publicProperties.Instance().PropertiesClass.ESRKonstante;
                string kundennummerConverted = kundennummerConverterAlternativ(Kundennummer);
                string buchungsnummerConverted = string.Empty;
                if (string.IsNullOrEmpty(NeueRechnungsnummer)) buchungsnummerConverted = buchungsnummerConverterAlternativ(buchungsnummer);
                else buchungsnummerConverted = buchungsnummerConverterAlternativ(NeueRechnungsnummer);

                referenzNummerCode = ESRKonstanteLocal + kundennummerConverted + buchungsnummerConverted + pz(ESRKonstanteLocal + kundennummerConverted + buchungsnummerConverted);
                returnString = returnString + referenzNummerCode;
                returnString = returnString + "+ ";
                // In the alternative layout, the configured account text is appended without any
                // check digit of its own.
                returnString = returnString + publicProperties.Instance().PropertiesClass.ESREigeneKontoNummerReferenzzeile;
                returnString = returnString + ">";
            }
            else
            {
                if (!Betrag.Contains(".") | !Betrag.Contains(","))
                {
                    string doppeltGenauerBetrag = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                    Betrag = doppeltGenauerBetrag;
                }

                string vorderZeichenReferenzZeile0 = string.Empty;
                string vorderZeichenReferenz = string.Empty;
                if (waehrung == Waehrung._Franken)
                {
                    returnString = "03";
                    vorderZeichenReferenzZeile0 = "03";
                }
                else
                {
                    returnString = "01";
                    vorderZeichenReferenzZeile0 = "01";
                }

                string Nutzungsgrund = GetQuarter(dateComponent);
                string jahr = dateComponent.Year.ToString().Substring(2, 2);
                string datumSchluessel = $"000{jahr}{Nutzungsgrund}";

                returnString += betragConverter(Betrag);
                // The amount must be appended before the check digit is taken. Otherwise the digit
                // would cover only the prefix.
                returnString = string.Format("{0}{1}>", returnString, pz(betragConverter(returnString)));

                string buchungsnummerSchluessel = string.Empty;

                if (string.IsNullOrEmpty(NeueRechnungsnummer)) buchungsnummerSchluessel = buchungsnummerConverter(buchungsnummer, true);
                else buchungsnummerSchluessel = buchungsnummerConverter(NeueRechnungsnummer, true);

                string kundenIdentifikationSchlüssel = kundennummerConverter(Kundennummer);

                string zusatzcodeSchluessel = string.Empty;

                if (buchungsnummerSchluessel.Length == 8)
                    for (int i = kundenIdentifikationSchlüssel.Length; i < 11; i++) zusatzcodeSchluessel += "0";
                else for (int i = kundenIdentifikationSchlüssel.Length; i < 14; i++) zusatzcodeSchluessel += "0";

                string referenzNummerCode = datumSchluessel + buchungsnummerSchluessel + kundenIdentifikationSchlüssel +
                                            zusatzcodeSchluessel;
                returnString = returnString + referenzNummerCode + pz(referenzNummerCode);
                returnString = returnString + "+ ";
                returnString = returnString + vorderZeichenReferenzZeile0;
                returnString = returnString + referenzConverter(EigeneReferenz);
                // The account check digit covers the currency prefix plus the reference padded to
                // 6 characters.
                returnString = returnString + pz(vorderZeichenReferenzZeile0 + referenzConverter(EigeneReferenz));
                returnString = returnString + ">";
            }
            return returnString;
        }

        /// <summary>
        /// Long coded line without a date key. Here the customer part is always filled to 14
        /// characters.
        /// </summary>
        public static string ESRLang(string Kundennummer, string buchungsnummer, string Betrag, Waehrung waehrung, string EigeneReferenz)
        {
            string returnString = string.Empty;

            if (!Betrag.Contains(".") | !Betrag.Contains(","))
            {
                string doppeltGenauerBetrag = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                Betrag = doppeltGenauerBetrag;
            }

            string vorderZeichenReferenzZeile0 = string.Empty;
            string vorderZeichenReferenz = string.Empty;

            if (waehrung == Waehrung._Franken)
            {
                returnString = "03";
                vorderZeichenReferenzZeile0 = "03";
            }
            else
            {
                returnString = "01";
                vorderZeichenReferenzZeile0 = "01";
            }

            returnString += betragConverter(Betrag);
            returnString = string.Format("{0}{1}>", returnString, pz(betragConverter(returnString)));


            // A single argument resolves to the one-parameter overload, which pads to 12. It does
            // not resolve to the overload with the optional bool.
            string buchungsnummerConverted = buchungsnummerConverter(buchungsnummer);
            string kundennummerConverted = kundennummerConverter(Kundennummer);
            string oben = string.Empty;
            for (int i = kundennummerConverted.Length; i < 14; i++) oben += "0";
            string Referenzcode = buchungsnummerConverted + kundennummerConverted + oben;
            returnString = returnString + Referenzcode + pz(Referenzcode);

            returnString = returnString + "+ ";
            returnString = returnString + vorderZeichenReferenzZeile0;
            returnString = returnString + referenzConverter(EigeneReferenz);
            returnString = returnString + pz(vorderZeichenReferenzZeile0 + referenzConverter(EigeneReferenz));
            returnString = returnString + ">";

            return returnString;
        }

        /// <summary>
        /// Left-pads to 6 characters with zeros. Longer input is returned unchanged.
        /// </summary>
        private static string referenzConverter(string referenz)
        {
            string oben = string.Empty;
            for (int i = referenz.Length, k = 0; k < 6 - i; k++)
            {
                oben = oben + "0";
            }
            return oben + referenz;
        }

        /// <summary>
        /// Left-pads to 12 characters with zeros. Longer input is returned unchanged.
        /// </summary>
        private static string buchungsnummerConverter(string buchungsnummer)
        {
            string oben = string.Empty;
            for (int i = buchungsnummer.Length, k = 0; k < 12 - i; k++)
            {
                oben = oben + "0";
            }
            return oben + buchungsnummer;
        }

        /// <summary>
        /// Left-pads to 10 characters with zeros. Longer input is returned unchanged.
        /// </summary>
        private static string buchungsnummerConverterAlternativ(string buchungsnummer)
        {
            string oben = string.Empty;
            for (int i = buchungsnummer.Length, k = 0; k < 10 - i; k++)
            {
                oben = oben + "0";
            }
            return oben + buchungsnummer;

        }

        /// <summary>
        /// An 8-character number is returned untouched. Any other number is left-padded to 5, and
        /// longer input stays unchanged. The flag is never read.
        /// </summary>
        private static string buchungsnummerConverter(string buchungsnummer, bool addendum = true)
        {
            string oben = string.Empty;
            var buchungsnummerLaenge = buchungsnummer.Length;
            if (buchungsnummerLaenge == 8) return buchungsnummer;

                for (int k = 0; k < 5 - buchungsnummerLaenge; k++)
            {
                oben = oben + "0";
            }

            return oben + buchungsnummer;
        }

        /// <summary>
        /// The zero count comes from the length of the input string, but the appended text is the
        /// absolute integer value. For example, "42" becomes "00042". Non-numeric input makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static string kundennummerConverter(string kundennummer)
        {

            string oben = string.Empty;
            for (int i = kundennummer.Length, k = 0; k < 5 - i; k++)
            {
                oben = oben + "0";
            }
            // Math.Abs throws an OverflowException for int.MinValue.
            return oben + Math.Abs(Convert.ToInt32(kundennummer)).ToString();
        }

        /// <summary>
        /// Same as kundennummerConverter, but pads to 10 characters.
        /// </summary>
        private static string kundennummerConverterAlternativ(string kundennummer)
        {

            string oben = string.Empty;
            for (int i = kundennummer.Length, k = 0; k < 10 - i; k++)
            {
                oben = oben + "0";
            }
            return oben + Math.Abs(Convert.ToInt32(kundennummer)).ToString();
        }

        /// <summary>
        /// Amount in hundredths, zero-padded to 10 characters. For example, "12.5" becomes "12.50",
        /// then "1250", then "0000001250". Input without a separator is not rescaled.
        /// </summary>
        private static string betragConverter(string betrag)
        {
            if (betrag.Contains(".") | betrag.Contains(","))
            {
                string doppeltGenauerBetrag = string.Format("{0:F2}", Convert.ToDecimal(betrag));
                betrag = doppeltGenauerBetrag;
            }
            betrag = betrag.Replace(",", "");
            betrag = betrag.Replace(".", "");
            string unten = string.Empty;
            int laenge = betrag.Length;
            for (int i = 0; i < 10 - laenge; i++)
            {
                unten = unten + "0";
            }
            return unten + betrag;
        }

        /// <summary>
        /// Check digit over the digits of the input, with hyphens ignored. The running value P is
        /// carried through the table once per digit, and the result is (10 - P) mod 10. Any other
        /// non-digit character makes Convert.ToInt32 throw. An empty input gives "0".
        /// </summary>
        internal static string pz(string ESR)
        {
            ESR = ESR.Replace("-", "");
            int[,] Tabelle = new int[10, 10];
            int P = 0;
            //Position 1
            Tabelle[0, 0] = 0;
            Tabelle[0, 1] = 9;
            Tabelle[0, 2] = 4;
            Tabelle[0, 3] = 6;
            Tabelle[0, 4] = 8;
            Tabelle[0, 5] = 2;
            Tabelle[0, 6] = 7;
            Tabelle[0, 7] = 1;
            Tabelle[0, 8] = 3;
            Tabelle[0, 9] = 5;
            //Position 2
            Tabelle[1, 0] = 9;
            Tabelle[1, 1] = 4;
            Tabelle[1, 2] = 6;
            Tabelle[1, 3] = 8;
            Tabelle[1, 4] = 2;
            Tabelle[1, 5] = 7;
            Tabelle[1, 6] = 1;
            Tabelle[1, 7] = 3;
            Tabelle[1, 8] = 5;
            Tabelle[1, 9] = 0;
            //Position 3
            Tabelle[2, 0] = 4;
            Tabelle[2, 1] = 6;
            Tabelle[2, 2] = 8;
            Tabelle[2, 3] = 2;
            Tabelle[2, 4] = 7;
            Tabelle[2, 5] = 1;
            Tabelle[2, 6] = 3;
            Tabelle[2, 7] = 5;
            Tabelle[2, 8] = 0;
            Tabelle[2, 9] = 9;
            //Position 4
            Tabelle[3, 0] = 6;
            Tabelle[3, 1] = 8;
            Tabelle[3, 2] = 2;
            Tabelle[3, 3] = 7;
            Tabelle[3, 4] = 1;
            Tabelle[3, 5] = 3;
            Tabelle[3, 6] = 5;
            Tabelle[3, 7] = 0;
            Tabelle[3, 8] = 9;
            Tabelle[3, 9] = 4;
            //Position 5 
            Tabelle[4, 0] = 8;
            Tabelle[4, 1] = 2;
            Tabelle[4, 2] = 7;
            Tabelle[4, 3] = 1;
            Tabelle[4, 4] = 3;
            Tabelle[4, 5] = 5;
            Tabelle[4, 6] = 0;
            Tabelle[4, 7] = 9;
            Tabelle[4, 8] = 4;
            Tabelle[4, 9] = 6;
            //Position 6
            Tabelle[5, 0] = 2;
            Tabelle[5, 1] = 7;
            Tabelle[5, 2] = 1;
            Tabelle[5, 3] = 3;
            Tabelle[5, 4] = 5;
            Tabelle[5, 5] = 0;
            Tabelle[5, 6] = 9;
            Tabelle[5, 7] = 4;
            Tabelle[5, 8] = 6;
            Tabelle[5, 9] = 8;
            //Position 7
            Tabelle[6, 0] = 7;
            Tabelle[6, 1] = 1;
            Tabelle[6, 2] = 3;
            Tabelle[6, 3] = 5;
            Tabelle[6, 4] = 0;
            Tabelle[6, 5] = 9;
            Tabelle[6, 6] = 4;
            Tabelle[6, 7] = 6;
            Tabelle[6, 8] = 8;
            Tabelle[6, 9] = 2;
            //Position 8
            Tabelle[7, 0] = 1;
            Tabelle[7, 1] = 3;
            Tabelle[7, 2] = 5;
            Tabelle[7, 3] = 0;
            Tabelle[7, 4] = 9;
            Tabelle[7, 5] = 4;
            Tabelle[7, 6] = 6;
            Tabelle[7, 7] = 8;
            Tabelle[7, 8] = 2;
            Tabelle[7, 9] = 7;
            //Position 9
            Tabelle[8, 0] = 3;
            Tabelle[8, 1] = 5;
            Tabelle[8, 2] = 0;
            Tabelle[8, 3] = 9;
            Tabelle[8, 4] = 4;
            Tabelle[8, 5] = 6;
            Tabelle[8, 6] = 8;
            Tabelle[8, 7] = 2;
            Tabelle[8, 8] = 7;
            Tabelle[8, 9] = 1;
            //Position 10
            Tabelle[9, 0] = 5;
            Tabelle[9, 1] = 0;
            Tabelle[9, 2] = 9;
            Tabelle[9, 3] = 4;
            Tabelle[9, 4] = 6;
            Tabelle[9, 5] = 8;
            Tabelle[9, 6] = 2;
            Tabelle[9, 7] = 7;
            Tabelle[9, 8] = 1;
            Tabelle[9, 9] = 3;
            char[] a = ESR.ToCharArray();
            for (int i = 0; i < ESR.Length; i++)
                P = Tabelle[Convert.ToInt32(a[i].ToString()), P];
            // A final P of 0 would give 10 here, so the next line maps it back to the single digit
            // 0.
            P = 10 - P;

            if (P == 10) P = 0;
            return P.ToString();
        }

    }
}
