/*
 * Keeps per-user login and password entries, each keyed by a symbol, in one file encrypted with
 * AES under a key derived from the user name. Every public operation reads the whole file through
 * LoadAll, changes the list in memory and writes it all back through SaveAll. SaveAll writes a
 * temporary file and swaps it in. Symbols are compared with null treated as empty, and a list with
 * a repeated symbol is refused. The static ListOfSymbolsAndNames acts as the filter for the
 * well-known load and save.
 */
using CydaRio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CydaRio
{
    public class UserProtectedBox
    {
        public const string SAP_SYMBOL = "SAP";
        private const string FILE_NAME = "UserProtectedBox.bin";

        private string UserName;

        //Returns Key/Pasword as a byte array
        private byte[] GetPas()
        {
            // The key is the SHA-256 hash of the lower-cased user name wrapped in fixed text,
            // which gives 32 bytes and so an AES-256 key. Names differing only in letter case
            // yield the same key, and other names give a different one.
            ArgumentNullException.ThrowIfNull(UserName, "this.UserName");

            var pass = "UserBox" + UserName.ToLower() + "SALT_PLACEHOLDER";
            using var hashSha256 = SHA256.Create();
            return hashSha256.ComputeHash(Encoding.UTF8.GetBytes(pass));
        }

        //login is the username
        public UserProtectedBox(string userName)
        {
            UserName = userName;
        }

        /// <summary>
        /// Returns the entry whose symbol matches, with null and empty treated as equal. Returns
        /// null when nothing matches or no file exists.
        /// </summary>
        public Row Load(string Symbol)
        {
            var lAll = LoadAll();
            foreach (var row in lAll)
            {
                if ((row.Symbol ?? "") == (Symbol ?? ""))
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Replaces the entry with the same symbol, moving it to the end, or adds a new one, then
        /// rewrites the file and returns the list as saved. The break matters because the list is
        /// changed inside the foreach, and continuing the loop would throw.
        /// </summary>
        public List<Row> Save(Row r)
        {
            var l = LoadAll();
            foreach (var row in l)
            {
                if ((row.Symbol ?? "") == (r.Symbol ?? ""))
                {
                    l.Remove(row);
                    break;
                }
            }
            l.Add(r);
            SaveAll(l);

            return l;
        }


        public class SymbolAndName
        {

            private string m_Symbol;
            private string m_Name;

            public string Symbol
            {
                get { return m_Symbol; }
                set { m_Symbol = value; }
            }

            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            public SymbolAndName(string symbol, string name)
            {
                m_Symbol = symbol;
                m_Name = name;
            }

            public override string ToString()
            {
                // Lets instances display their name directly when bound to a list.
                return Name;
            }
        }
        //-----------------------------------------
        //Load boxes wich are defined in defined in ListOfSymbolsAndNames
        public List<Row> LoadAllWellKnown()
        {
            // Keeps only rows whose symbol appears in ListOfSymbolsAndNames. The loop walks
            // backwards so RemoveAt does not shift entries still to be checked.
            var l = LoadAll();

            //Remove items which are not in ListOfSymbolsAndNames
            for (var i = l.Count - 1; i >= 0; i--)
            {
                var found = false;
                var item = l[i];
                //find it in ListOfSymbolsAndNames
                foreach (var known in ListOfSymbolsAndNames)
                {
                    if ((known.Symbol??"") ==(item.Symbol??""))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    l.RemoveAt(i);
            }

            return l;
        }

        //Save rows wich are defined in defined in ListOfSymbolsAndNames
        public void SaveAllWellKnown(List<Row> l)
        {
            //Merge well known symbols
            List<Row> lSaved;
            // Any failure while reading is treated as an empty store, so the new file then holds
            // only the rows passed in.
            try
            {
                lSaved = LoadAll();
            }
            catch (Exception)
            {
                lSaved = new List<Row>();
            }

            //Now remove all well known symbols from lSaved
            for (var i = lSaved.Count - 1; i >= 0; i--)
            {
                // A stored row is dropped when l holds its symbol, since l replaces it, or when
                // its symbol is well known but missing from l. Other stored rows are kept. For
                // example, stored A, B and X with well-known A and B, and l holding only A, leaves
                // X and the new A.
                var found = false;
                var item = lSaved[i];

                foreach (var row in l)
                {
                    if ((row.Symbol ?? "") == (item.Symbol ?? ""))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    foreach (var known in ListOfSymbolsAndNames)
                    {
                        if ((known.Symbol ?? "") == (item.Symbol ?? ""))
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                    lSaved.RemoveAt(i);
            }

            // Rows of l are appended unchanged, so a symbol repeated within l makes SaveAll throw.
            lSaved.AddRange(l);
            SaveAll(lSaved);
        }


        //--------------------------------
        //Low level file reader
        private List<Row> LoadAll()
        {
            // The file holds the IV as plain bytes, followed by the encrypted XML. A missing file
            // yields an empty list.
            var ret = new List<Row>();
            string FilePath = GetFileName();
            if (File.Exists(FilePath))
            {
                using (var fs = new FileStream(FilePath, FileMode.Open))
                {
                    using (var aesAlg = Aes.Create())
                    {
                        //read key/pass
                        var key = GetPas();
                        aesAlg.Key = key;
                        //read IV
                        var IV = aesAlg.IV;
                        fs.Read(IV, 0, IV.Length);
                        aesAlg.IV = IV;

                        using (var cs = new CryptoStream(fs, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            var rs = new XmlReaderSettings();
                            // Lets disposing the reader also close the crypto stream.
                            rs.CloseInput = true;
                            rs.IgnoreWhitespace = true;

                            using (var x = XmlReader.Create(cs, rs))
                            {
                                // Reads the first node; ReadStartElement then moves to and enters
                                // the UserProtectedBoxes root.
                                x.Read();
                                x.ReadStartElement("UserProtectedBoxes");
                                // Runs until the root's end tag or the end of input. Skip moves
                                // past the current element whatever it is, so other elements are
                                // ignored.
                                while (x.NodeType != XmlNodeType.EndElement && x.NodeType != XmlNodeType.None)
                                {
                                    if (x.IsStartElement() && (x.Name ?? "") == "UserProtectedBox")
                                    {
                                        var row = new Row("");
                                        row.ReadFromXML(x);
                                        ret.Add(row);
                                    }
                                    x.Skip();
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        private void SaveAll(List<Row> l)
        {
            //No Duplicates
            foreach (var l1 in l)
            {
                // Compares every pair by reference, so the same Row object listed twice is not
                // caught here, while two rows with null and empty symbols count as duplicates.
                foreach (var l2 in l)
                {
                    if (l1 != l2)
                    {
                        if ((l1.Symbol ?? "") == (l2.Symbol ?? ""))
                        {
                            throw new ApplicationException("Duplicate entries are not allowed!");
                        }
                    }
                }
            }

            var FilePath = GetFileName();
            // Writing to a .tmp file and swapping it in means a failed write leaves the previous
            // file as it was.
            var TmpFilePath = FilePath + ".tmp";
            using (var fs = new FileStream(TmpFilePath, FileMode.Create, FileAccess.Write))
            {
                using (var aesAlg = Aes.Create())
                {
                    var key = GetPas();
                    aesAlg.Key = key;
                    // Aes.Create supplies a fresh random IV, which is stored unencrypted at the
                    // start so LoadAll can read it back.
                    var IV = aesAlg.IV;
                    fs.Write(IV, 0, IV.Length);
                    using (var cs = new CryptoStream(fs, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var ws = new XmlWriterSettings();
                        ws.Indent = true;
                        ws.IndentChars = "\t";

                        using (XmlWriter x = XmlWriter.Create(cs, ws))
                        {
                            x.WriteStartElement("UserProtectedBoxes");
                            foreach (var l2 in l)
                            {
                                // Rows with a null or empty symbol are not written, although they
                                // still count in the duplicate check.
                                if (!string.IsNullOrEmpty(l2.Symbol))
                                    l2.WriteToXml(x);
                            }
                            x.WriteEndElement();
                            x.Flush();
                        }
                    }
                }
            }

            // File.Replace needs an existing destination, hence File.Move on the first save.
            // Passing null keeps no backup copy.
            if (File.Exists(FilePath))
                File.Replace(TmpFilePath, FilePath, null);
            else
                File.Move(TmpFilePath, FilePath);
        }

        private static string GetFileName()
        {
            return System.IO.Path.Combine(Application.UserDirName(true), FILE_NAME);
        }

        public class Row
        {
            private string m_Symbol;
            private string m_Login;
            private string m_Password;

            public string Symbol
            {
                get { return m_Symbol; }
                set { m_Symbol = value; }
            }

            public string Login
            {
                get { return m_Login; }
                set { m_Login = value; }
            }

            public string Password
            {
                get { return m_Password; }
                set { m_Password = value; }
            }

            public Row(string Symbol)
            {
                m_Symbol = Symbol;
            }

            public void WriteToXml(XmlWriter x)
            {
                x.WriteStartElement("UserProtectedBox");
                x.WriteAttributeString("Symbol", Symbol);
                x.WriteAttributeString("Login", Login);
                x.WriteAttributeString("Password", Password);
                x.WriteEndElement();
            }

            public void ReadFromXML(XmlReader x)
            {
                // Expects the reader on a UserProtectedBox start element and requires its Symbol
                // attribute. A missing Login or Password becomes null.
                if (!x.IsStartElement("UserProtectedBox")) throw new ApplicationException("Missing XML Element: UserProtectedBox");

                var s = x.GetAttribute("Symbol");
                ArgumentNullException.ThrowIfNull(s, nameof(s));
                Symbol = s;
                Login = x.GetAttribute("Login");
                Password = x.GetAttribute("Password");
            }
        }//class


        /// <summary>
        /// Shared by all instances and empty until populated. While it is empty, LoadAllWellKnown
        /// returns nothing and SaveAllWellKnown keeps every stored row whose symbol is not in its
        /// argument.
        /// </summary>
        public static List<SymbolAndName> ListOfSymbolsAndNames = new List<SymbolAndName>();

    }//UserProtectedBox
}//Namespace
