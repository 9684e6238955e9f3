/*
 * Builds multi-row SQL insert statements as text and runs them through an Entity Framework Core
 * DbContext in batches. Mode enforces a fixed call order: Header_Start, Header_AddColName one or
 * more times, Header_End, then per row Line_Start, the Line_Set methods or Line_CopyFrom, and
 * Line_End, and finally Close. Each value is turned into SQL literal text when set and stored per
 * column in m_SqlValues, with the raw value kept in m_OrgValues. Every SendSQLEveryNLines rows the
 * statement is executed inside a transaction, which is committed after SendNewTranEveryNLines rows
 * or on Close.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CydaRio
{
    public class SQLFastInsert: IDisposable
    {
        /// <summary>
        /// Rows per executed insert statement. Line_End sends the statement when the count reaches
        /// this value.
        /// </summary>
        public int SendSQLEveryNLines { get; set; } = 100;
        /// <summary>
        /// Checked only after a batch is sent, so the commit happens at the first batch that
        /// reaches or passes it. For example, 250 with batches of 100 commits after 300 rows.
        /// </summary>
        public int SendNewTranEveryNLines { get; set; } = 10000;
        /// <summary>
        /// States of the call sequence. Every public step checks the current state and throws
        /// ApplicationException, citing the state number, when called out of order.
        /// </summary>
        public enum Modes
        {
            NotStarted,
            AddColNames,
            NoLineStarted,
            InLine,
            Closed
        }
        private Modes m_Mode;
        public Modes Mode
        {
            get => m_Mode;
            set => m_Mode=value;
        }

        private DbContext DB;
        public SQLFastInsert(DbContext db)
        {
            DB = db;
        }

        /// <summary>
        /// Returns the raw value last set for the column and throws KeyNotFoundException for a
        /// column never set. Line_Start does not clear these values, so before a column is set in
        /// the current row it still returns the previous row's value.
        /// </summary>
        public object get_Value(string ColName)
        {
            return m_OrgValues[ColName];
        }

        private string m_TableName;
        /// <summary>
        /// Initial capacity of each new batch buffer. SendSQL raises it to the last sent length
        /// plus 1000, so later batches rarely need to reallocate.
        /// </summary>
        private int m_Sql_MaxLen = 100;
        /// <summary>
        /// Built once by Header_End and copied to the start of every batch.
        /// </summary>
        private StringBuilder m_SqlHeader = new StringBuilder();
        /// <summary>
        /// Null whenever no row has been added since the last send.
        /// </summary>
        private StringBuilder m_Sql;
        private int m_LinesInSql;
        /// <summary>
        /// Rows already sent under the open transaction; zero means no transaction is open.
        /// </summary>
        private int m_InTansaction;

        private Dictionary<string, object> m_OrgValues = new Dictionary<string, object>();
        /// <summary>
        /// The same key enumeration drives the column list in Header_End and the value order in
        /// Line_End, so columns and values line up. A value is null until set in the current row.
        /// </summary>
        private Dictionary<string, string> m_SqlValues = new Dictionary<string, string>();

        public void Header_Start(string TableName)
        {
            if (Mode != Modes.NotStarted) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);

            m_TableName = TableName;
            Mode = Modes.AddColNames;
        }
        /// <summary>
        /// Adds every CSV column that has a database column name, skipping null entries and unnamed
        /// columns. Line_CopyFrom applies the same filter, so both cover the same columns.
        /// </summary>
        public void Header_AddColName(CSVFile cf)
        {
            foreach (var c in cf.Columns)
            {
                if (c != null && !string.IsNullOrEmpty(c.DB_ColumnName))
                    Header_AddColName(c.DB_ColumnName);
            }
        }

            public void Header_AddColName(string ColName)
        {
            if (Mode != Modes.AddColNames) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);

            // Dictionary.Add throws ArgumentException if the same column name is added twice.
            m_SqlValues.Add(ColName, null);
        }
        public void Header_End()
        {
            if (Mode != Modes.AddColNames) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);
            if (m_SqlValues.Count == 0) throw new ApplicationException("No column was added!");

            // For table T with columns A and B the header becomes "insert into T(A, B)" followed
            // by a line "values".
            m_SqlHeader.Append("insert into ");
            m_SqlHeader.Append(m_TableName);
            m_SqlHeader.Append("(");
            var first = true;
            foreach (var k in m_SqlValues.Keys)
            {
                if (!first)
                {
                    m_SqlHeader.Append(", ");
                }
                else
                    first = false;

                m_SqlHeader.Append(k);
            }

            m_SqlHeader.AppendLine(")");
            m_SqlHeader.AppendLine("values");

            // Sets the session date format to year-month-day before any rows are sent, so date
            // strings in later inserts are parsed in that order.
            DB.Database.ExecuteSqlRaw("SET DATEFORMAT ymd");
            m_LinesInSql = 0;
            Mode = Modes.NoLineStarted;
        }

        public void Line_Start()
        {
            if (Mode != Modes.NoLineStarted) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);

            // ToArray is needed because assigning to the dictionary while enumerating its live
            // Keys would throw. Line_End rejects any column left null, so every row must set all
            // columns.
            foreach (var k in m_SqlValues.Keys.ToArray())
                m_SqlValues[k] = null;

            Mode = Modes.InLine;
        }


        /// <summary>
        /// Reads the current CSV record and passes each named column's value to the setter for its
        /// declared type. Strings use CanBeNull, so empty text becomes SQL null. Integer columns
        /// are read as double and cast to int?.
        /// </summary>
        public void Line_CopyFrom(CSVFile cf)
        {
            for (var c = 0; c <= cf.Columns.GetUpperBound(0); c++)
            {
                var column = cf.Columns[c];
                var name = column?.DB_ColumnName;
                if (column != null && !string.IsNullOrEmpty(name))
                {
                    switch (cf.Columns[c].ColumnType)
                    {
                        case CSVFile.Column.ColumnTypes.type_Unknown:
                            throw new ApplicationException("Column type is required for column: " + column.DB_ColumnName);
                        case CSVFile.Column.ColumnTypes.type_String:
                            Line_SetString(name, cf.Value_AsString(c, false), true);
                            break;
                        case CSVFile.Column.ColumnTypes.type_Date:
                            Line_SetDate(name, cf.Value_AsDate(c, false));
                            break;
                        case CSVFile.Column.ColumnTypes.type_DataUnknownFormat:
                            Line_SetDate(name, cf.Value_AsDateUnknownFormat(c, false));
                            break;
                        case CSVFile.Column.ColumnTypes.type_Double:
                            Line_SetDouble(name, cf.Value_AsDouble(c, false));
                            break;
                        case CSVFile.Column.ColumnTypes.type_Integer:
                            Line_SetInteger(name, (int?) cf.Value_AsDouble(c, false));
                            break;
                        default:
                            throw new ApplicationException("Unsupported column type: " + column.ColumnType);
                    }
                }
            }
        }

        /// <summary>
        /// With CanBeNull, an empty or null value becomes null. Otherwise an empty value becomes ''
        /// and other text is quoted with inner quotes doubled, e.g. O'Hara becomes 'O''Hara'.
        /// </summary>
        public void Line_SetString(string ColumnName, string Value, bool CanBeNull = true)
        {
            if (CanBeNull && string.IsNullOrEmpty(Value))
            {
                Line_Internal(ColumnName, "null", Value);
            }
            else
            {
                if (string.IsNullOrEmpty(Value))
                {
                    Line_Internal(ColumnName, "''", Value);
                }
                else
                {
                    Line_Internal(ColumnName, "'" + Value.Replace("'", "''") + "'", Value);
                }
            }
        }

        public void Line_SetDate(string ColumnName, DateTime? Value)
        {
            Line_Internal(ColumnName, Convert.Date2YMDSQLStr(Value), Value);
        }
        public void Line_SetDouble(string ColumnName, double? value)
        {
            Line_Internal(ColumnName, Convert.Dbl2SQLStr(value, 0), value);
        }

        public void Line_SetInteger(string ColumnName, int? value)
        {
            Line_Internal(ColumnName, Convert.Dbl2SQLStr(value, 0), value);
        }
        public void Line_SetLong(string ColumnName, long? value)
        {
            Line_Internal(ColumnName, Convert.Dbl2SQLStr(value, 0), value);
        }
            /// <summary>
            /// Shared by all setters. It needs InLine mode, a non-empty literal and a column
            /// declared in the header, and it overwrites any earlier value for that column in the
            /// same row.
            /// </summary>
            private void Line_Internal(string ColumnName, string Value, object OrgValue)
        {
            if (Mode != Modes.InLine) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);
            // A SQL null must arrive as the text null, never as a null or empty string.
            if (string.IsNullOrEmpty(Value)) throw new ArgumentException("Value");

            string ValueOld = null;
            if (!m_SqlValues.TryGetValue(ColumnName, out ValueOld))
                throw new ApplicationException("Unknown column name: " + ColumnName);

            m_SqlValues[ColumnName] = Value;
            m_OrgValues[ColumnName] = OrgValue;
        }

        /// <summary>
        /// The first row of a batch starts a new buffer with the header. Later rows are separated
        /// by a comma and a newline, and each row is written as a parenthesised tuple.
        /// </summary>
        public void Line_End()
        {
            if (Mode != Modes.InLine) throw new ApplicationException("Procedure can't be called in mode: " + (int)Mode);

            if (m_Sql == null)
            {
                m_Sql = new StringBuilder(m_Sql_MaxLen);
                m_Sql.Append(m_SqlHeader);
            }
            else
            {
                m_Sql.AppendLine(",");
            }

            m_Sql.Append("(");
            var first = true;
            foreach (var k in m_SqlValues.Keys)
            {
                if (first)
                    first = false;
                else
                    m_Sql.Append(",");

                var v = m_SqlValues[k];
                if (v == null)
                    throw new ApplicationException("No values for column: " + k);

                m_Sql.Append(v);
            }
            m_Sql.Append(")");
            m_LinesInSql++;
            // When the batch is full, a transaction is opened if none is open and the batch is
            // counted toward it. The statement runs inside that transaction, which is committed
            // once it reaches its row limit.
            if (m_LinesInSql >= SendSQLEveryNLines)
            {
                StartTrans();
                m_InTansaction = m_InTansaction + m_LinesInSql;
                SendSQL();
                if (m_InTansaction >= SendNewTranEveryNLines)
                    CloseTrans();
            }

            Mode = Modes.NoLineStarted;
        }

        /// <summary>
        /// Sends any pending partial batch and commits the open transaction, but only from
        /// NoLineStarted, i.e. after Line_End or Header_End. In every case the object ends Closed,
        /// after which each step throws.
        /// </summary>
        public void Close()
        {
            if (Mode == Modes.NoLineStarted)
            {
                SendSQL();
                CloseTrans();
            }

            Mode = Modes.Closed;
        }

        /// <summary>
        /// Braces are doubled because ExecuteSqlRaw treats the text as a format string with
        /// {0}-style parameter placeholders. The row counter resets even when nothing was pending.
        /// </summary>
        private void SendSQL()
        {
            if (m_Sql != null)
            {
                DB.Database.ExecuteSqlRaw(m_Sql.ToString().Replace("{", "{{").Replace("}", "}}"));
                if (m_Sql.Length > m_Sql_MaxLen)
                    m_Sql_MaxLen = m_Sql.Length + 1000;

                m_Sql = null;
            }
            m_LinesInSql = 0;
        }

        private void StartTrans()
        {
            if (m_InTansaction == 0)
                DB.Database.BeginTransaction();
        }
        private void CloseTrans()
        {
            if (m_InTansaction > 0)
            {
                DB.Database.CommitTransaction();
                m_InTansaction = 0;
            }
        }

    #region IDisposable Support

        private bool disposedValue;
        /// <summary>
        /// Throws when disposed with rows built but not sent, i.e. after Line_End without Close.
        /// After a first call that doesn't throw, later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (Mode == Modes.NoLineStarted && m_Sql != null)
                    throw new ApplicationException("SQLFastInsert not Closed! SQL not send: " + m_Sql.ToString());
            }

            disposedValue = true;
        }
    

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
