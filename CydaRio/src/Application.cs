/*
 * Holds process-wide settings and hooks as static members: program identity strings, a growable
 * indexed list of program titles with a change event, a status-bar message channel, quit
 * notifications, and per-user and machine-wide data folders. ProgramPackageSymbol must be set
 * before UserDirName or CommonDirName is called, and ProgramSymbol too unless the package level is
 * asked for; otherwise both methods throw. All events are static, so handlers stay attached for
 * the life of the process until they are removed.
 */
using System;

namespace CydaRio
{
    public class Application
    {
        public static bool NoUI;
        public static string DatabaseSchema;
        /// <summary>
        /// ProgramSymbol and ProgramPackageSymbol name the folders built by UserDirName and
        /// CommonDirName.
        /// </summary>
        public static string ProgramSymbol;
        public static string ProgramPackageSymbol;
        public static string ProgramMainTitle;
        public static IOurLog Log;
        /// <summary>
        /// Grown on demand by ProgramTitle_set and null until the first title is stored; slots
        /// below the highest index set stay null until they are assigned.
        /// </summary>
        private static string[] m_ProgramTitle;

        /// <summary>
        /// Returns an empty string only while no title has been stored. An unset slot below the
        /// highest index returns null, and an index past the end throws IndexOutOfRangeException.
        /// </summary>
        public static string ProgramTitle_get(int index)
        {
            if (m_ProgramTitle is null)
            {
                return "";
            }

            return m_ProgramTitle[index];
        }

        /// <summary>
        /// Grows the array to index + 1 when needed and keeps earlier entries. For example, setting
        /// index 2 first gives a length of 3 with slots 0 and 1 null, and ProgramTitle_Count then
        /// reports 3.
        /// </summary>
        public static void ProgramTitle_set(int index, string value)
        {
            if (m_ProgramTitle is null)
            {
                m_ProgramTitle = new string[index + 1];
            }
            else if (m_ProgramTitle.GetUpperBound(0) < index)
            {
                var oldTitles = m_ProgramTitle;
                m_ProgramTitle = new string[index + 1];
                if (oldTitles is object)
                {
                    // The old upper bound is below index here, so the minimum is always the old
                    // length and every existing title is kept.
                    System.Array.Copy(oldTitles, m_ProgramTitle, Math.Min(index + 1, oldTitles.Length));
                }
            }

            // Raises the change event only when the value changes, except that storing null into a
            // null slot also raises it, because the first test is then already true.
            if (m_ProgramTitle[index] is null || m_ProgramTitle[index] != value)
            {
                m_ProgramTitle[index] = value;
                // The sender is null because the list is static, so handlers cannot use sender to
                // tell where the change came from.
                OnProgramTitleChanged?.Invoke(null, new EventArgs());
            }
        }

        public static int ProgramTitle_Count
        {
            get
            {
                if (m_ProgramTitle is null)
                {
                    return 0;
                }

                // The count is the array length, so it includes slots that were never assigned.
                return m_ProgramTitle.GetUpperBound(0) + 1;
            }
        }

        public delegate void OnProgramTitleChangedEventHandler(object sender, EventArgs arg);
        public static event OnProgramTitleChangedEventHandler OnProgramTitleChanged;

        public class StatusBar
        {
            /// <summary>
            /// Carries one status message. ProgressPercent is -1 when no percentage is given and 0
            /// to 100 otherwise.
            /// </summary>
            public class Info : EventArgs
            {
                public readonly string sInfo;
                public readonly int ProgressPercent;

                public Info(string info)
                {
                    sInfo = info;
                    ProgressPercent = -1;
                }

                /// <summary>
                /// Clamps the percentage: any negative value becomes -1 and anything above 100
                /// becomes 100, so 150 is stored as 100 and -5 as -1.
                /// </summary>
                public Info(string info, int ProgressPercent)
                {
                    sInfo = info;
                    if (ProgressPercent < 0)
                    {
                        this.ProgressPercent = -1;
                    }
                    else if (ProgressPercent > 100)
                    {
                        this.ProgressPercent = 100;
                    }
                    else
                    {
                        this.ProgressPercent = ProgressPercent;
                    }
                }
            }

            public delegate void OnStatusBarMessageEventHandler(Info arg);
            public static event OnStatusBarMessageEventHandler OnStatusBarMessage;

            /// <summary>
            /// Sends empty text with progress -1, the same value the one-argument Send uses when no
            /// percentage is given.
            /// </summary>
            public static void Clear()
            {
                Send("", -1);
            }

            public static void Send(string info)
            {
                Send(info, -1);
            }

            public static void Send(string info, int ProgressPercent)
            {
                // Nothing happens when no handler is attached, and the message is not kept for
                // later subscribers.
                OnStatusBarMessage?.Invoke(new Info(info, ProgressPercent));
            }
        }

        public delegate void BeforeQuitEventEventHandler(object sender, EventArgs arg);
        public static event BeforeQuitEventEventHandler BeforeQuitEvent;
        /// <summary>
        /// Public raiser that lets other code announce the coming quit; it passes the caller's
        /// sender and arguments on unchanged.
        /// </summary>
        public static void OnBeforeQuit(object sender, EventArgs arg)
        {
            BeforeQuitEvent?.Invoke(sender, arg);
        }

        public delegate void OnQuitEventEventHandler(object sender, EventArgs arg);
        public static event OnQuitEventEventHandler OnQuitEvent;
        public static void OnQuit(object sender, EventArgs arg)
        {
            OnQuitEvent?.Invoke(sender, arg);
        }

        /// <summary>
        /// Builds the per-user path under the roaming application data folder: the package folder,
        /// plus the program folder unless PackageLevel is true.
        /// </summary>
        public static string UserDirName(bool PackageLevel = false)
        {
            if (string.IsNullOrEmpty(ProgramPackageSymbol)) throw new System.ApplicationException("ProgramPackageSymbol is not set!");
            if (!PackageLevel && string.IsNullOrEmpty(ProgramSymbol)) throw new System.ApplicationException("ProgramSymbol is not set!");
            string ret = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string return_value;

            if (!PackageLevel)
            {
                // Separators are written as backslashes, so the path follows the Windows layout.
                return_value = string.Format("{0}\\{1}\\{2}", ret, ProgramPackageSymbol, ProgramSymbol);
            }
            else
            {
                return_value = string.Format("{0}\\{1}", ret, ProgramPackageSymbol);
            }

            // CreateDirectory makes any missing parent folders and does nothing if the folder
            // already exists, so each call touches the disk and ensures the folder is there.
            System.IO.Directory.CreateDirectory(return_value);
            return return_value;
        }

        /// <summary>
        /// Works like UserDirName but is rooted in the common application data folder, which is
        /// shared by all users of the machine.
        /// </summary>
        public static string CommonDirName(bool PackageLevel = false)
        {
            if (string.IsNullOrEmpty(ProgramPackageSymbol)) throw new System.ApplicationException("ProgramPackageSymbol is not set!");
            if (!PackageLevel && string.IsNullOrEmpty(ProgramSymbol)) throw new System.ApplicationException("ProgramSymbol is not set!");
            string ret = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string return_value;

            if (!PackageLevel)
            {
                return_value = string.Format("{0}\\{1}\\{2}", ret, ProgramPackageSymbol, ProgramSymbol);
            }
            else
            {
                return_value = string.Format("{0}\\{1}", ret, ProgramPackageSymbol);
            }

            System.IO.Directory.CreateDirectory(return_value);
            return return_value;
        }

        private static UserProtectedBox m_UserProtectedBox;
        public static UserProtectedBox UserProtectedBox
        {
            get
            {
                if (m_UserProtectedBox is null)
                {
                    // Created on first access and keyed by the current domain and user name joined
                    // by a backslash; later reads return the same instance.
                    m_UserProtectedBox = new UserProtectedBox(Environment.UserDomainName + @"\" + Environment.UserName);
                }

                return m_UserProtectedBox;
            }
        }
    }
}
