/*
 * Reads and writes whole text files or single 1-based lines by path. ReadFile, ReadLine and
 * WriteLine read and rewrite with Encoding.Default, while WriteFile and Append use StreamWriter's
 * default UTF-8. Each call opens and closes its own reader or writer, so nothing is kept between
 * calls.
 */
using System;
using System.IO;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Utils;
using MailBee;
using static K3Daten.Data.centralTempDataStore;

namespace K3Daten.Data
{
    public class TextDatei
    {
        /// <summary>       beim Aufruf einer nicht vorhandenen Datei wird ""(kein Text) zurückgegeben</summary>
        public string ReadFile(string sFilename)
        {
            string sInhalt = "";

            if (File.Exists(sFilename)) // Datei vorhanden?
            {
                StreamReader txtIn = new StreamReader(sFilename, Encoding.Default);
                sInhalt = txtIn.ReadToEnd();
                txtIn.Close();
            }

            return sInhalt;
        }

        /// <summary>       Text in Datei schreiben</summary>
        public void WriteFile(string sFilename, string sLines)
        {
            StreamWriter txtOut = new StreamWriter(sFilename);
            txtOut.Write(sLines);
            txtOut.Close();
        }

        /// <summary>       Text am Ende der Datei einfügen bzw. neue Datei schreiben, falls nicht vorhanden</summary>
        public void Append(string sFilename, string sLines)
        {
            StreamWriter txtOut = new StreamWriter(sFilename, true);
            txtOut.Write(sLines);
            txtOut.Close();
        }

        /// <summary>       Zeile auslesen - beim Aufruf einer nicht vorhandenen Datei wird "" (kein Text) zurückgegeben</summary>
        public string ReadLine(string sFilename, int iLine)
        {
            string sInhalt = "";
            float lines = 0; 

            if (File.Exists(sFilename)) // Datei vorhanden?
            {
                StreamReader txtIn = new StreamReader(sFilename, Encoding.Default);
                // Reads at most iLine lines and keeps the last one read. For example, iLine 3 on a
                // two-line file stops at lines = 2, and the check after the loop then returns an
                // empty string; iLine 0 or less returns an empty string as well.
                while (txtIn.EndOfStream != true & lines < iLine)
                { 
                    lines = lines + 1;
                    sInhalt = txtIn.ReadLine();
                }
                txtIn.Close();

                if (lines < iLine) sInhalt = "";
            }

            return sInhalt;
        }

        /// <summary>       Zeile schreiben</summary>
        public void WriteLine(string sFilename, int iLine, string sLines, bool bReplace)
        {
            string sInhalt = "";
            string[] sArrLines = { "\r\n" };
            string[] mylines;

            if (File.Exists(sFilename))
            {
                StreamReader txtIn = new StreamReader(sFilename, Encoding.Default);
                sInhalt = txtIn.ReadToEnd();
                txtIn.Close();
            }

            // Splits on CRLF only. A missing or empty file gives one empty element, so
            // mylines.Length is always at least 1.
            mylines = sInhalt.Split(sArrLines, StringSplitOptions.None);

            // The target line exists, and iLine must be at least 1. sLines is inserted before that
            // line when bReplace is false, or replaces it when true, and the lines are then joined
            // with CRLF and no trailing separator. For example, "a\r\nb" with iLine 2 and inserted
            // "x" gives "a\r\nx\r\nb".
            if (mylines.Length >= iLine)
            { 
                if (bReplace == false)
                    mylines[iLine - 1] = sLines + "\r\n" + mylines[iLine - 1];
                else
                    mylines[iLine - 1] = sLines;

                sInhalt = "";
                for (int i = 0; i <= mylines.Length - 2; i++)
                {
                    sInhalt = sInhalt + mylines[i] + "\r\n";
                }
                sInhalt = sInhalt + mylines[mylines.Length - 1];
            }
            else
            { 
                for (int i = 0; i < (iLine - mylines.Length); i++) sInhalt = sInhalt + "\r\n";

                sInhalt = sInhalt + sLines;
            }
            // Overwrites the whole file with the rebuilt text in Encoding.Default.
            StreamWriter txtOut = new StreamWriter(sFilename, false, Encoding.Default);
            txtOut.Write(sInhalt); 
            txtOut.Close();
        }
    }
}
