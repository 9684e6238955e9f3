/*
 * Reads switches of the form /Name and /Name:value from the process command line. CmdLine captures
 * that line once on first use and appends the text of a desktop file named after the executable;
 * every reader then searches this cached string. ReadString extracts a raw plain or quoted value
 * and ReadDate builds on it to parse absolute or relative dates, while ReadInteger and ReadStrings
 * parse the line themselves. Each Get method wraps its Read counterpart with a fallback for an
 * absent switch. Only the first occurrence of a switch is read, and the Read methods leave the ref
 * argument untouched when the switch is missing.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace CydaRio
{
    public class CommandLine
    {
        /// <summary>
        /// Set once the line has been captured or assigned, so the desktop file lookup runs at most
        /// once, and not at all if the setter is used first.
        /// </summary>
        private static bool m_IsCmdLine = false;
        private static string m_CmdLine = "";

        public static string CmdLine
        {
            get
            {
                if (!m_IsCmdLine)
                {
                    // jednorazowe
                    // âpobranie wiersza po‡leceþ
                    m_IsCmdLine = true;
                    m_CmdLine = Environment.CommandLine;
                    // mo×liwo˜ê przekazania parametrów programu w pliku
                    // o takiej samej nazwie co program, tyle ¾e
                    // z rozszerzeniem .CMDLINE i utworzonym na pulpicie
                    // wpisywane sð do wiersza poleceþ wszyskie linie
                    // w pliku tekstowym sð ze sobð ³¹czone przez spacje
                    string s = Environment.GetCommandLineArgs()[0];
                    if (!string.IsNullOrEmpty(s))
                    {
                        s = System.IO.Path.GetFileName(s);
                        s = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), s + ".cmdline");
                        if (System.IO.File.Exists(s))
                        {
                            // Only CR LF pairs become spaces, so a file with bare LF line breaks
                            // keeps them inside the appended text.
                            m_CmdLine = m_CmdLine + " " + Microsoft.VisualBasic.FileIO.FileSystem.ReadAllText(s).Replace("\r\n", " ");
                        }
                    }
                }

                return m_CmdLine;
            }

            set
            {
                // Assigning replaces the line outright and marks it as captured, so neither the
                // process command line nor the desktop file is read afterwards.
                m_IsCmdLine = true;
                m_CmdLine = value;
            }
        }



        // -------------------------------------------------------------------
        // wyszukuje nazwê w wierszu poleceþ programu
        // Parameters:
        // Nazwa - wyszukiwany tekst
        public static bool IsPresent(string Nazwa)
        {
            // Matches the name when it is followed by a space or a colon, or when it ends the
            // line, and ignores case. The Read methods search with a binary, case-sensitive
            // compare, so IsPresent("debug") is true for /DEBUG:x while ReadString("debug") finds
            // nothing.
            return CmdLine.IndexOf("/" + Nazwa + " ", StringComparison.CurrentCultureIgnoreCase) >= 0 || CmdLine.IndexOf("/" + Nazwa + ":", StringComparison.CurrentCultureIgnoreCase) >= 0 || CmdLine.EndsWith("/" + Nazwa, StringComparison.CurrentCultureIgnoreCase);
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje datê z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // OnAbsent - data zwracana gdy nazwa nie istnieje
        // -------------------------------------------------------------------
        public static DateTime GetDate(string Nazwa, DateTime OnAbsent)
        {
            DateTime temp_wynik = default;
            // Errors from ReadDate are not caught here: a malformed date still throws, and
            // OnAbsent applies only when the switch is missing.
            if (ReadDate(Nazwa, ref temp_wynik))
            {
                return temp_wynik;
            }
            else
            {
                return OnAbsent;
            }
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje datê z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // wynik - zmienna odbierajaca wynik
        // zwraca true jeúli nazwa istnieje
        // -------------------------------------------------------------------
        public static bool ReadDate(string Nazwa, ref DateTime wynik)
        {
            bool ret = false;
            string s = "";
            // Gets the raw value from ReadString, so a quoted value is unquoted first, and a
            // missing switch returns false without touching wynik.
            if (ReadString(Nazwa, ref s))
            {
                // An empty value, as in /D: followed by a space, means today.
                if (string.IsNullOrEmpty(s))
                {
                    wynik = DateTime.Today;
                    ret = true;
                }
                else if (Strings.Left(s, 1) is not "-" and not "+")
                {
                    // Absolute form: the first eight characters must be four digits of year, two
                    // of month and two of day. Anything after the eighth character is ignored, and
                    // a shorter value fails here because Mid returns an empty, non-numeric string.
                    if (!(Information.IsNumeric(Strings.Mid(s, 1, 4)) & Information.IsNumeric(Strings.Mid(s, 5, 2)) & Information.IsNumeric(Strings.Mid(s, 7, 2))))
                    {
                        throw new ApplicationException("Błędny format daty w parametrze wiersza poleceń (" + Nazwa + ": " + s + ")");
                    }
                    try
                    {
                        wynik = new DateTime((int)Conversions.ToLong(Strings.Mid(s, 1, 4)), (int)Conversions.ToLong(Strings.Mid(s, 5, 2)), (int)Conversions.ToLong(Strings.Mid(s, 7, 2)));
                    }
                    catch (Exception ex)
                    {
                        // Reached when the digits form an impossible date, such as month 13, which
                        // the DateTime constructor rejects.
                        throw new ApplicationException("Błędna data w parametrze wiersza poleceń (" + Nazwa + ": " + s + ")", ex);
                    }
                    ret = true;
                }
                else
                {
                    // Relative form: starts from today and applies each signed term from left to
                    // right, so each term works on the result of the terms before it.
                    wynik = DateTime.Today;
                    int przyrost;
                    string term = "d";
                    int i;
                    bool jest_format = true;
                    while (!string.IsNullOrEmpty(s))
                    {
                        if (Strings.Left(s, 1) == "+")
                            przyrost = 1;
                        else if (Strings.Left(s, 1) == "-")
                            przyrost = -1;
                        else
                        {
                            jest_format = false;
                            break;
                        }
                        // A # term snaps to a period boundary: a plus sign moves to the end of the
                        // period and a minus sign to its start.
                        if (Strings.Mid(s, 2, 1) == "#")
                        {
                            switch (Strings.Mid(s, 3, 1) ?? "")
                            {
                                case "d":
                                    {
                                        // ostatni dzieú miesi¹ca
                                        if (przyrost > 0)
                                        {
                                            // Day 0 of the following month is the last day of this
                                            // one. For December, month 13 rolls into the next
                                            // year, which still gives the last day of the year.
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), DateAndTime.Month(wynik) + 1, 0);
                                        }
                                        else
                                        {
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), DateAndTime.Month(wynik), 1);
                                        }

                                        break;
                                    }

                                case "w":
                                    {
                                        // ostatni dzieú tygodnia
                                        if (przyrost > 0)
                                        {
                                            // With Monday as the first day, DatePart returns 1 for
                                            // Monday through 7 for Sunday, so adding 7 minus that
                                            // moves to Sunday, and the minus branch moves back to
                                            // Monday.
                                            wynik = DateAndTime.DateAdd("d", 7 - DateAndTime.DatePart("w", wynik, FirstDayOfWeek.Monday, FirstWeekOfYear.Jan1), wynik);
                                        }
                                        else
                                        {
                                            wynik = DateAndTime.DateAdd("d", 1 - DateAndTime.DatePart("w", wynik, FirstDayOfWeek.Monday, FirstWeekOfYear.Jan1), wynik);
                                        }

                                        break;
                                    }

                                case "m":
                                    {
                                        // ostatni miesi¹c roku
                                        if (przyrost > 0)
                                        {
                                            // The plus branch gives the first day of December, not
                                            // the last day of the year.
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), 12, 1);
                                        }
                                        else
                                        {
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), 1, 1);
                                        }

                                        break;
                                    }

                                case "y":
                                    {
                                        // ostatni dzieú roku
                                        if (przyrost > 0)
                                        {
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), 12, 31);
                                        }
                                        else
                                        {
                                            wynik = DateAndTime.DateSerial(DateAndTime.Year(wynik), 1, 1);
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        // An unknown letter marks the value as invalid, but
                                        // parsing still moves on to the next term; the method
                                        // throws after the loop.
                                        jest_format = false;
                                        break;
                                    }
                            }

                            // Skips the sign, the # and the letter.
                            i = 4;
                        }
                        else
                        {
                            i = 2;
                            // Scans the count after the sign; the unit letter follows it. A missing
                            // count, as in "+d", leaves an empty number and fails the format.
                            for (; Strings.StrComp(Strings.Mid(s, i, 1), "0", CompareMethod.Binary) >= 0 && Strings.StrComp(Strings.Mid(s, i, 1), "9", CompareMethod.Binary) <= 0; i++)
                            {
                                // szuka liczby przed literą (d m w)
                            }

                            // The character after the digits picks the unit for
                            // DateAndTime.DateAdd: d for days, m for months, and w mapped to ww,
                            // which adds weeks.
                            switch (Strings.Mid(s, i, 1) ?? "")
                            {
                                case "d":
                                case "m":
                                    {
                                        term = Strings.Mid(s, i, 1);
                                        break;
                                    }

                                case "w":
                                    {
                                        term = "ww";
                                        break;
                                    }

                                default:
                                    {
                                        // The term is still applied with the previously chosen
                                        // unit, but the value is rejected after the loop.
                                        jest_format = false;
                                        break;
                                    }
                            }

                            if (!Information.IsNumeric(Strings.Mid(s, 2, i - 2)))
                            {
                                jest_format = false;
                                break;
                            }

                            // Adds the signed count in the chosen unit. For example, -1m+#d first
                            // moves back one month, and then the +#d term moves to that month's
                            // last day, giving the last day of the previous month.
                            wynik = DateAndTime.DateAdd(term, przyrost * Conversions.ToLong(Strings.Mid(s, 2, i - 2)), wynik);
                            // Steps past the unit letter so the next term starts at its sign.
                            i++;
                        }

                        // Drops the consumed term; the loop ends when nothing remains.
                        s = Strings.Mid(s, i);
                    }

                    ret = jest_format;
                    if (!jest_format)
                    {
                        // The message shows only the unparsed remainder of the value, not the
                        // whole value.
                        throw new ApplicationException("Błędny format danych w parametrze wiersza poleceń (" + Nazwa + ": " + s + ")");
                    }
                }
            }

            return ret;
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje liczbê z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // OnAbsent - wartoœæ zwracana gdy nazwa nie istnieje
        // -------------------------------------------------------------------
        public static int GetInteger(string Nazwa, int OnAbsent)
        {
            int temp_wynik = 0;
            if (ReadInteger(Nazwa, ref temp_wynik))
            {
                return temp_wynik;
            }
            else
            {
                return OnAbsent;
            }
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje liczbê z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // wynik - zmienna odbierajaca wynik
        // zwraca true jeúli nazwa istnieje
        // -------------------------------------------------------------------
        public static bool ReadInteger(string Nazwa, ref int wynik)
        {
            bool ret = false;
            int lp;
            int koniec_nazwy;
            int koniec_liczby;
            string l;
            string s;
            s = CommandLine.CmdLine;
            // The length of the name plus the slash and the colon, so lp + koniec_nazwy is the
            // 1-based position of the value's first character. For app /N:42 /x and the name N, lp
            // is 5, the value starts at 8, the next space is at 10, and Mid takes the two
            // characters 42.
            koniec_nazwy = Strings.Len(Nazwa) + 2;
            lp = Strings.InStr(s, "/" + Nazwa + ":", CompareMethod.Binary);
            if (lp > 0)
            {
                // The value runs to the next space, or to the end of the line when there is none;
                // quotes are not handled here.
                koniec_liczby = Strings.InStr(lp + koniec_nazwy, s, " ", CompareMethod.Binary);
                if (koniec_liczby == 0)
                {
                    koniec_liczby = Strings.Len(s) + 1;
                }

                l = Strings.Mid(s, lp + koniec_nazwy, koniec_liczby - (lp + koniec_nazwy));
                // An empty value, as in /N: followed by a space, is not numeric, so it throws
                // instead of returning false.
                if (Information.IsNumeric(l))
                {
                    wynik = Conversions.ToInteger(l);
                    ret = true;
                }
                else
                {
                    // The message repeats the switch text from its slash to the end of the value.
                    throw new ApplicationException("Błędny numer w parametrze wiersza poleceń (" + Strings.Mid(s, lp, koniec_liczby - lp) + ")");
                }
            }

            return ret;
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje ³ancuch z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // OnAbsent - wartoœæ zwracana gdy nazwa nie istnieje
        // -------------------------------------------------------------------
        public static string GetString(string Nazwa, string OnAbsent = null)
        {
            string temp_wynik = "";
            if (ReadString(Nazwa, ref temp_wynik))
            {
                return temp_wynik;
            }
            else
            {
                return OnAbsent;
            }
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje ³ancuch z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // wynik - zmienna odbierajaca wynik
        // zwraca true jeúli nazwa istnieje
        // -------------------------------------------------------------------
        public static bool ReadString(string Nazwa, ref string wynik)
        {
            bool ret = false;
            int koniec_nazwy;
            int lp;
            int i;
            string s;
            string l;
            s = CommandLine.CmdLine;
            // Uses the same offset arithmetic as ReadInteger: the value starts right after /Name:.
            koniec_nazwy = Strings.Len(Nazwa) + 2;
            lp = Strings.InStr(s, "/" + Nazwa + ":", CompareMethod.Binary);
            if (lp > 0)
            {
                // A quoted value may contain spaces, and inside it a doubled quote stands for one
                // quote character.
                if (Strings.Mid(s, lp + koniec_nazwy, 1) == "\"")
                {
                    i = lp + koniec_nazwy + 1;
                    // od liczby przesuniêcie + 1 w celu pominiêcia znaku cudzys³owia
                    l = "";
                    do
                    {
                        lp = Strings.InStr(i, s, "\"", CompareMethod.Binary);
                        if (lp == 0)
                        {
                            lp = Strings.Len(s) + 1;
                            // podwójny cudzyslow "" lub brak cudzyslowu
                        }

                        l += Strings.Mid(s, i, lp - i);
                        // Two quotes in a row append one quote and the scan continues after both;
                        // any other quote ends the value. For /T:"a ""b"" c" the result is a "b"
                        // c. With no closing quote, the value runs to the end of the line.
                        if (Strings.Mid(s, lp + 1, 1) != "\"")
                            break;
                        l += "\"";
                        i = lp + 2;
                    }
                    while (true);
                    wynik = l;
                }
                else
                {
                    i = Strings.InStr(lp + koniec_nazwy, s, " ", CompareMethod.Binary);
                    if (i == 0)
                    {
                        i = Strings.Len(s) + 1;
                    }

                    // An unquoted value ends at the next space, so /T: followed by a space yields
                    // an empty string and still returns true.
                    wynik = Strings.Mid(s, lp + koniec_nazwy, i - (lp + koniec_nazwy));
                }

                ret = true;
            }

            return ret;
        }



        // -------------------------------------------------------------------
        // funkcja odczytuje wiele ³ancuchów rozdzielonych przecinkami
        // z wiersza poleceþ
        // Parameters:
        // Nazwa - nazwa w wierszu poleceþ
        // wynik - zmienna odbierajaca wynik zwraca true jeúli nazwa istnieje
        // 
        // Przyk³ad:
        // ReadStrings("EMAIL-WYBRANI",wynik)
        // dekoduje ci¹g:
        // /EMAIL-WYBRANI:1,"a, b",2,"c, d"
        // i zamienia na tablicê wartoœci oddzielonych przecinkiem
        // -------------------------------------------------------------------
        public static bool ReadStrings(string Nazwa, ref string[] wynik)
        {
            bool ret = false;
            int lp;
            int i;
            int ii;
            int koniec;
            string l;
            string s;
            s = CommandLine.CmdLine;
            int iw = 0;
            // Here lp holds the offset from the slash to the value, the role koniec_nazwy plays in
            // the other readers, while i holds the match position.
            lp = Strings.Len(Nazwa) + 2;
            i = Strings.InStr(s, "/" + Nazwa + ":", CompareMethod.Binary);
            if (i > 0)
            {
                ii = i + lp;
                // The array is created only when the switch exists, and it then grows by one slot
                // for each element read.
                wynik = new string[1];
                do
                {
                    // Quoted elements follow the same doubled-quote rule as ReadString and may
                    // contain commas and spaces.
                    if (Strings.Mid(s, ii, 1) == "\"")
                    {
                        ii += 1;
                        l = "";
                        do
                        {
                            // szuka drugiego cudzys³owia ci¹g znaków nie zawiera siê w  apostrofy
                            i = Strings.InStr(ii, s, "\"", CompareMethod.Binary);
                            if (i == 0)
                            {
                                i = Strings.Len(s) + 1;
                                // podwójny cudzysłow "" lub brak cudzysłowu
                            }

                            l += Strings.Mid(s, ii, i - ii);
                            if (Strings.Mid(s, i + 1, 1) != "\"")
                            {
                                // Leaves ii just past the closing quote, where the comma check
                                // below decides whether another element follows.
                                ii = i + 1;
                                break;
                            }

                            l += "\"";
                            ii = i + 2;
                        }
                        while (true);
                    }
                    else
                    {
                        // inaczej szuka przerwy - przecinka spacji
                        // jeœli znajdzie któr¹œ pocz¹tek przeszukiwania przenosi w ci¹gu znaków
                        koniec = Strings.InStr(ii, s, " ", CompareMethod.Binary);
                        // przerwa (dla ostatniego przypadku)
                        i = Strings.InStr(ii, s, ",", CompareMethod.Binary);
                        // przecinek
                        if (i > 0 && (koniec == 0 || i < koniec))
                        {
                            // Takes whichever of comma and space comes first, so an unquoted
                            // element ends at either.
                            koniec = i;
                        }

                        if (koniec == 0)
                        {
                            koniec = Strings.Len(s) + 1;
                            // brak przerwy do koñca wiersza
                        }

                        // koniec points at the separator itself, which the check below then
                        // examines.
                        l = Strings.Mid(s, ii, koniec - ii);
                        // pobiera wyraz miêdzy przerwami
                        ii = koniec;
                        // przenosi wska¿nik analizowania
                    }

                    Array.Resize(ref wynik, iw + 1);
                    wynik[iw] = l;
                    iw = iw + 1;
                    // Only a comma continues the list; a space or the end of the line stops it.
                    // For /L:x,"p q" /M the result is x and p q, and a trailing comma, as in /L:a,
                    // at the end of the line, adds a final empty element.
                    if (Strings.Mid(s, ii, 1) != ",")
                        break;
                    ii += 1;
                }
                while (true);
                ret = true;
            }

            return ret;
        }
    }
}
