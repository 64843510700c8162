/*
 * Wraps one ADO.NET command and its reader in a single object that serves both as an IDbCommand
 * and as an IDataReader. The constructors only store the SQL text, the connection and an optional
 * transaction. GetCommand builds the provider command lazily on the first use of anything
 * command-related, including Parameters, and then reuses it. ExecuteReader keeps the provider
 * reader in a field and returns the wrapper itself, so Read and every getter delegate to that
 * stored reader, and most getters log a stack trace and return a default value when there is no
 * reader. GetSQLStatement renders the SQL with parameter values inlined for logging, and Dispose
 * releases the command and the reader together.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace TelteTo.DAL
{
    /// <summary>
    /// The order of use matters: parameters can be set as soon as a connection exists, but the
    /// reader members only work after ExecuteReader or SetDataReader has stored a reader on this
    /// same instance.
    /// </summary>
    public class DBQuery : IDbCommand, IDataReader
    {
        /// <summary>
        /// The SQL text is kept apart from the command so the command can be created later;
        /// CommandText returns this field, not the command's own text.
        /// </summary>
        private string m_Sql;
        /// <summary>
        /// Must be non-null by the time GetCommand first runs, otherwise that call throws.
        /// </summary>
        private IDbConnection m_Connection;
        /// <summary>
        /// Read only when the command is first created; later changes go through the Transaction
        /// property straight to the command.
        /// </summary>
        private IDbTransaction m_Transaction;
        /// <summary>
        /// Created on demand by GetCommand and set back to null in Dispose.
        /// </summary>
        private IDbCommand m_Cmd;
        /// <summary>
        /// Filled by ExecuteReader or SetDataReader and null until then, which is the state every
        /// reader member tests for.
        /// </summary>
        private IDataReader m_Reader;

        #region ctors
        //bei einem query immer mit cancel abbrechen wenn gewollt
        public static bool CancelOnClose = true;
        #endregion

        #region properties
        /// <summary>
        /// Builds a multi-line text with one line per parameter in the form "name: value [DbType /
        /// Direction]", for example "id: 5 [Int32 / Input]" followed by CRLF. A null value prints
        /// as an empty string because of the null-conditional call.
        /// </summary>
        public string ParameterListe
        {
            get
            {
                string sres = "";

                // Reading Parameters creates the command if needed, so this property throws when
                // no connection was given.
                foreach (IDbDataParameter param in this.Parameters)
                {
                    sres = sres + param.ParameterName + ": " + param.Value?.ToString() + " [" + param.DbType.ToString() + " / " + param.Direction.ToString() + "]";
                    sres += "\r\n";
                }

                return sres;
            }
        }
        #endregion

        #region ctors
        /// <summary>
        /// Stores the arguments only; no command is created here.
        /// </summary>
        public DBQuery(IDbConnection con, string sqlCommand)
        {
            m_Sql = sqlCommand;
            m_Connection = con;
        }
        /// <summary>
        /// The connection is taken from the transaction, so the transaction must not be null. The
        /// transaction is attached when GetCommand creates the command.
        /// </summary>
        public DBQuery(IDbTransaction trans, string sqlCommand)
        {
            m_Sql = sqlCommand;
            m_Connection = trans.Connection;
            m_Transaction = trans;
        }
        #endregion

        #region convenience
        /// <summary>
        /// Looks the name up in the command's parameter collection. What happens for an unknown
        /// name depends on the provider's collection, so the parameter should already have been
        /// added, for example with SetParam.
        /// </summary>
        public IDbDataParameter GetParameter(string name)
        {
            return (IDbDataParameter)this.Parameters[name];
        }
        public bool HasParameterValue(string name)
        {
            // Treats the value as missing when ToolBox.IsDataNull reports it as null, which lets
            // GetParameterValue map such values to a plain null.
            return !TelteTo.Tools.ToolBox.IsDataNull(GetParameter(name).Value);
        }
        public object GetParameterValue(string name)
        {
            if (!HasParameterValue(name)) return null;
            else return GetParameter(name).Value;
        }
        /// <summary>
        /// Needs a reader from ExecuteReader, because the schema table is read from GetDataReader
        /// directly without a null check. The comparison lowers both sides, so "Name" matches a
        /// column "NAME".
        /// </summary>
        public bool FieldExists(string fieldName)
        {
            DataTable tbl = GetDataReader().GetSchemaTable();
            // A provider may return no schema table; in that case the method throws instead of
            // reporting false.
            if (tbl == null) throw new Exception("FieldExists - Kein DataTable");

            foreach (System.Data.DataRow row in tbl.Rows)
            {
                // The "ColumnName" column of the schema table holds the name of each result
                // column.
                if (((string)row["ColumnName"]).ToLower() == fieldName.ToLower()) return true;
            }
            return false;
        }

        /// <summary>
        /// Logs the call stack with file and line information, so a getter called before
        /// ExecuteReader can be traced to its caller even though the getter itself only returns a
        /// default value.
        /// </summary>
        private static void LogNoReaderGetCall()
        {
            System.Diagnostics.StackTrace ST = new System.Diagnostics.StackTrace(true);
            Log.Error("Getxxx, Kein Reader, bei:" + ST);
        }
        #endregion

        /// <summary>
        /// Orders parameters by name length, longest first, so that GetSQLStatement replaces ":id2"
        /// before ":id". If ":id" were replaced first, it would also rewrite the start of ":id2"
        /// and leave "&lt;value&gt;2" behind. Names of equal length compare as equal, and
        /// ArrayList.Sort does not keep their order stable.
        /// </summary>
        private class ParamsComparerByNameLength : IComparer
        {
            public int Compare(object x, object y)
            {
                IDataParameter xPar = x as IDataParameter;
                IDataParameter yPar = y as IDataParameter;
                // Only IDataParameter instances can be compared; any other object in the list
                // makes the sort fail.
                if (xPar == null) throw new Exception("Compare p1 is null");
                if (yPar == null) throw new Exception("Compare p2 is null");

                // A longer x returns -1 and so sorts before y; a shorter one returns 1.
                if (xPar.ParameterName.Length < yPar.ParameterName.Length) return 1;
                else if (xPar.ParameterName.Length == yPar.ParameterName.Length) return 0;
                else return -1;
            }
        }
        #region database special
        /// <summary>
        /// Uses reflection instead of a provider type check. A command type with a public instance
        /// BindByName property, such as the Oracle data provider's command, gets it set to true so
        /// parameters bind by name rather than by position. Command types without the property are
        /// left as they are.
        /// </summary>
        protected virtual void SetBindByNameIfOracleCommand(IDbCommand cmd)
        {
            if (cmd == null) return;

            const System.Reflection.BindingFlags propFlags =
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

            // GetProperty returns null when the property does not exist, which is the expected
            // case for non-Oracle providers.
            System.Reflection.PropertyInfo pinfo = cmd.GetType().GetProperty("BindByName", propFlags);
            if (pinfo != null) pinfo.SetValue(cmd, true, null);
        }
        /// <summary>
        /// Ein- zweizeilige Aufrufe von dbms_application_info.set_action resp dbms_application_info.set_module
        /// </summary>
        public static void SetOracleConnectionInfo(System.Data.IDbConnection con,
            string dbmsApplicationInfoAction)
        {
            // Runs the Oracle procedure dbms_application_info.set_action on the given connection,
            // which labels the session's current action for monitoring on the database side.
            // Errors are logged and not rethrown, and the command is disposed in either case.
            IDbCommand cmd = null;
            try
            {
                cmd = con.CreateCommand();
                cmd.CommandText = "dbms_application_info.set_action";
                // With StoredProcedure the provider calls the procedure by name, so the parameter
                // name must match the procedure's argument name action_name.
                cmd.CommandType = CommandType.StoredProcedure;

                IDbDataParameter par;
                par = cmd.CreateParameter(); par.ParameterName = "action_name";
                par.Value = dbmsApplicationInfoAction; par.DbType = DbType.String;
                cmd.Parameters.Add(par);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            { Log.Error("DBQuery.SetOracleConnectionInfo", e); }
            finally
            { cmd?.Dispose(); }
        }
        /// <summary>
        /// Ein- zweizeilige Aufrufe von dbms_application_info.set_action resp dbms_application_info.set_module
        /// </summary>
        public static void SetOracleConnectionInfo(System.Data.IDbConnection con,
            string dbmsApplicationModule, string dbmsApplicationInfoAction)
        {
            // Works like the one-argument overload but calls set_module, which sets both the
            // module and the action of the session in one call.
            IDbCommand cmd = null;
            try
            {
                cmd = con.CreateCommand();
                cmd.CommandText = "dbms_application_info.set_module";
                cmd.CommandType = CommandType.StoredProcedure;

                IDbDataParameter par;
                // Both parameters are added by name, and the names must match the procedure's
                // arguments module_name and action_name.
                par = cmd.CreateParameter(); par.ParameterName = "module_name";
                par.Value = dbmsApplicationModule; par.DbType = DbType.String;
                cmd.Parameters.Add(par);

                par = cmd.CreateParameter(); par.ParameterName = "action_name";
                par.Value = dbmsApplicationInfoAction; par.DbType = DbType.String;
                cmd.Parameters.Add(par);

                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            { Log.Error("DBQuery.SetOracleConnectionInfo", e); }
            finally
            { cmd?.Dispose(); }
        }
        #endregion  
        /// <summary>
        /// Creates the provider command once from the stored connection and SQL and caches it.
        /// Later calls return the same object, so settings made through the wrapper's properties
        /// stick. The BindByName setting is applied on every call, not only the first.
        /// </summary>
        public virtual System.Data.IDbCommand GetCommand()
        {
            if (m_Cmd == null)
            {
                if (m_Connection == null) throw new Exception("Keine Connection!");
                m_Cmd = m_Connection.CreateCommand();
                m_Cmd.CommandText = this.m_Sql;
                // The value is in seconds. The CommandTimeout property can override it afterwards,
                // because it writes to this cached command.
                m_Cmd.CommandTimeout = 1800; //30 Minuten
                // The transaction stored by the transaction constructor is attached only here,
                // when the command is created.
                if (m_Transaction != null) m_Cmd.Transaction = m_Transaction;
            }
            SetBindByNameIfOracleCommand(m_Cmd);
            return m_Cmd;
        }
        /// <summary>
        /// Returns the stored provider reader, not the wrapper, so code using it skips the
        /// wrapper's null handling and logging.
        /// </summary>
        public IDataReader GetDataReader()
        {
            return m_Reader;
        }
        /// <summary>
        /// Lets a caller put in a reader obtained elsewhere. Read and all getters then delegate to
        /// it, and Dispose will close and dispose it.
        /// </summary>
        public void SetDataReader(IDataReader datareader)
        {
            m_Reader = datareader;
        }
        /// <summary>
        /// Applies the items in order through SetParam, so a name that appears twice ends up with
        /// the later item's type and value.
        /// </summary>
        public void SetParameterFromListe(params QueryParameter[] paramListe)
        {
            foreach (QueryParameter item in paramListe)
            {
                SetParam(item);
            }
        }
        public void SetParam(QueryParameter qp)
        {
            SetParam(qp.DbType, qp.Name, qp.Value);
        }
        /// <summary>
        /// Updates the command's parameter of the same name if there is one, otherwise creates and
        /// adds a new one, so repeated calls with one name reuse the same parameter. A null value
        /// is stored as DBNull.Value, which the provider sends as SQL NULL.
        /// </summary>
        public void SetParam(DbType type, string name, object pvalue)
        {
            IDataParameter par = null;
            bool isNew = false;
            // Contains and the indexer both read the cached command's collection, so this creates
            // the command when needed.
            if (Parameters.Contains(name)) par = (IDataParameter)Parameters[name];
            if (par == null)
            {
                isNew = true;
                par = this.CreateParameter();
            }
            par.DbType = type;
            par.ParameterName = name;
            if (pvalue != null) par.Value = pvalue;
            else par.Value = DBNull.Value;
            // Only new parameters are added, so an existing one keeps its position in the
            // collection, which matters when a provider binds by position.
            if (isNew) Parameters.Add(par);
        }
        public void SetParamAsString(string name, string pvalue)
        {
            SetParam(DbType.String, name, pvalue);
        }
        public void SetParamAsDecimal(string name, decimal? pvalue)
        {
            // A null nullable boxes to a null reference, so SetParam turns it into DBNull.Value;
            // the same holds for every other typed setter here.
            SetParam(DbType.Decimal, name, pvalue);
        }
        public void SetParamAsDate(string name, DateTime? pvalue)
        {
            // The full DateTime is passed to the parameter; DbType.Date only changes the type
            // given to the provider and makes GetSQLStatement print the date part alone.
            SetParam(DbType.Date, name, pvalue);
        }
        public void SetParamAsDateTime(string name, DateTime? pvalue)
        {
            SetParam(DbType.DateTime, name, pvalue);
        }
        public void SetParamAsBoolean(string name, bool? pvalue)
        {
            SetParam(DbType.Boolean, name, pvalue);
        }
        public void SetParamAsDouble(string name, double? pvalue)
        {
            SetParam(DbType.Double, name, pvalue);
        }
        public void SetParamAsInt16(string name, Int16? pvalue)
        {
            SetParam(DbType.Int16, name, pvalue);
        }
        public void SetParamAsInt32(string name, Int32? pvalue)
        {
            SetParam(DbType.Int32, name, pvalue);
        }
        public void SetParamAsInt64(string name, Int64? pvalue)
        {
            SetParam(DbType.Int64, name, pvalue);
        }
        #region statement-stuff
        /// <summary>
        /// Returns the same text as GetSQLStatement, so reading it also creates the command if it
        /// did not exist yet.
        /// </summary>
        public string CurrentStatement
        {
            get
            {
                return this.GetSQLStatement();
            }
        }
        /// <summary>
        /// Produces a readable copy of the SQL with each parameter placeholder replaced by a
        /// literal of its value, for logs and error messages; the executed command is left
        /// unchanged. For a command type other than Text, such as a stored procedure, the plain
        /// command text is returned.
        /// </summary>
        public string GetSQLStatement()
        {
            bool log = true; //einmal statisch auf false setzen, dann wirds nimmer geloggt
            IDbCommand cmd = GetCommand();
            if (cmd == null) return null;
            else
            {
                if (cmd.CommandType != System.Data.CommandType.Text)
                {
                    log = false;
                }

                string sres = cmd.CommandText;
                if (!log) return sres;
                // Copies the parameters into an ArrayList so they can be sorted without reordering
                // the command's own collection.
                ArrayList paramList = new ArrayList();

                foreach (IDataParameter item in this.Parameters)
                {
                    paramList.Add(item);
                }
                // Sorts longest names first, so a short name that is a prefix of a longer one is
                // not replaced inside the longer placeholder.
                paramList.Sort(new ParamsComparerByNameLength());

                // The prefix that matched for one parameter is tried first for the next one. ":"
                // and then "?" are checked, but "@" is taken without a check, so after "@" the next
                // parameter starts again at ":". A name that still does not occur is only logged
                // further down.
                string paramprefix = ":";
                foreach (IDataParameter item in paramList)
                {
                    if (paramprefix == "@") paramprefix = ":";
                    string pName = paramprefix + item.ParameterName;
                    if (!sres.Contains(pName))
                    {
                        paramprefix = "?";
                        pName = paramprefix + item.ParameterName;
                        if (!sres.Contains(pName))
                        {
                            paramprefix = "@";
                            pName = paramprefix + item.ParameterName;
                        }
                    }


                    // DBNull or null becomes NULL, strings are put in single quotes, Date and
                    // DateTime become Oracle TO_DATE calls with a matching format mask, and
                    // Boolean becomes 1 or 0. Every other type uses ToString with the current
                    // culture, so a decimal 1.5 prints as 1,5 under a German culture.
                    object o = item.Value;
                    string val;
                    if (o == null || o == DBNull.Value) val = "NULL";
                    else
                    {
                        string strDat;
                        switch (item.DbType)
                        {
                            case DbType.String:
                                val = "'" + (o != null ? o.ToString() : null) + "'";
                                break;
                            case DbType.Date:
                                // The cast needs a DateTime value; a DbType.Date parameter holding
                                // another type throws InvalidCastException here.
                                DateTime dt = (DateTime)o;
                                // Only day, month and year are kept, so the time of day is dropped
                                // from the logged text.
                                strDat = dt.ToString("dd.MM.yyyy");
                                val = "TO_DATE('" + strDat + "', 'dd.mm.yyyy')";
                                break;
                            case DbType.DateTime:
                                dt = (DateTime)o;
                                // HH is the 24-hour clock, which is why the Oracle mask uses hh24.
                                strDat = dt.ToString("dd.MM.yyyy HH:mm:ss");
                                val = "TO_DATE('" + strDat + "', 'dd.mm.yyyy hh24:mi:ss')";
                                break;
                            case DbType.Boolean:
                                val = ((bool)o == true) ? "1" : "0";
                                break;

                            default: val = o.ToString(); break;
                        }
                    }
                    // Replace rewrites every occurrence, so a placeholder used twice in the SQL
                    // gets the value in both places. A name not found under any prefix is logged
                    // and stays as it is.
                    if (!sres.Contains(pName)) Log.Error("Parameter '" + pName + "' ist nicht im Statement: " + GetCommand().CommandText);
                    else sres = sres.Replace(pName, val);
                }
                return sres;
            }
        }
        #endregion

        #region IDbCommand Members

        /// <summary>
        /// Delegates to the cached command; like the other IDbCommand members here, it creates the
        /// command first if needed.
        /// </summary>
        public void Cancel()
        {
            GetCommand().Cancel();
        }

        public void Prepare()
        {
            GetCommand().Prepare();
        }
        public System.Data.CommandType CommandType
        {
            get { return GetCommand().CommandType; }
            set { GetCommand().CommandType = value; }
        }
        /// <summary>
        /// Returns this (Reader) !
        /// </summary>
        public virtual IDataReader ExecuteReader(CommandBehavior behavior)
        {
            // The provider reader is kept in m_Reader and the wrapper is returned, so the caller's
            // Read and getters go through this class's null checks and logging.
            m_Reader = GetCommand().ExecuteReader(behavior);
            return this;
        }

        /// <summary>
        /// Returns this (Reader) !
        /// </summary>
        public virtual IDataReader ExecuteReader()
        {
            m_Reader = GetCommand().ExecuteReader();
            return this;
        }
        public virtual Object ExecuteScalar()
        {
            // Runs on the cached command and leaves m_Reader untouched.
            return GetCommand().ExecuteScalar();
        }
        public virtual int ExecuteNonQuery()
        {
            return GetCommand().ExecuteNonQuery();
        }
        public int CommandTimeout
        {
            get { return GetCommand().CommandTimeout; }
            set { GetCommand().CommandTimeout = value; }
        }
        public IDbDataParameter CreateParameter()
        {
            return GetCommand().CreateParameter();
        }
        /// <summary>
        /// Setting the connection also moves the cached command to it, creating the command first
        /// if it does not exist; that throws when the new value is null and no command has been
        /// created yet.
        /// </summary>
        public IDbConnection Connection { get { return m_Connection; } set { m_Connection = value; GetCommand().Connection = m_Connection; } }
        public System.Data.UpdateRowSource UpdatedRowSource { get { return GetCommand().UpdatedRowSource; } set { GetCommand().UpdatedRowSource = value; } }
        /// <summary>
        /// Keeps m_Sql and the command text in step; the getter returns m_Sql.
        /// </summary>
        public string CommandText { get { return m_Sql; } set { m_Sql = value; GetCommand().CommandText = this.m_Sql; } }
        /// <summary>
        /// Parameters live only on the provider command; the wrapper keeps no separate list.
        /// </summary>
        public IDataParameterCollection Parameters { get { return GetCommand().Parameters; } }
        /// <summary>
        /// Unlike the constructor argument, this reads and writes the command's transaction
        /// directly.
        /// </summary>
        public IDbTransaction Transaction { get { return GetCommand().Transaction; } set { GetCommand().Transaction = value; } }
        #endregion

        #region IDataReader Members

        #region IDisposable interface implementation
        /// <summary>
        /// Guards the release so command and reader are let go only once, even when Dispose runs
        /// several times.
        /// </summary>
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the command and sets it to null, then closes and disposes the reader; unlike
        /// Close, it does not cancel the command first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (m_Cmd != null) m_Cmd.Dispose();
                    m_Cmd = null;
                    if (m_Reader != null)
                    {
                        m_Reader.Close();
                        m_Reader.Dispose();
                    }
                }
            }
            this.disposed = true;
        }
        #endregion

        #region property-wrapper datareader
        /// <summary>
        /// Without a reader, this and the wrappers below return neutral values (-1, true, false, 0
        /// or null) and log nothing.
        /// </summary>
        public int RecordsAffected
        {
            get
            {
                if (GetDataReader() != null)
                    return GetDataReader().RecordsAffected;
                else
                    return -1;
            }
        }
        public bool IsClosed
        {
            get
            {
                if (GetDataReader() != null)
                    return GetDataReader().IsClosed;
                else return true;
            }
        }
        public bool NextResult()
        {
            if (GetDataReader() != null)
                return GetDataReader().NextResult();
            else
                return false;
        }
        /// <summary>
        /// Errors are logged as warnings together with the caller's stack and are not passed on.
        /// The reader stays referenced, so IsClosed can still be queried afterwards.
        /// </summary>
        public void Close()
        {
            try
            {
                // With CancelOnClose set, the command is cancelled before the reader closes, so a
                // query with unread rows is stopped rather than read to its end.
                if (CancelOnClose && m_Cmd != null)
                {
                    m_Cmd.Cancel();
                }
                m_Reader?.Close();
            }
            catch (Exception e)
            {
                Log.Warning("DBQuery.Close - Fehler: " + e.Message + " - Stack folgt", e);
                System.Diagnostics.StackTrace ST = new System.Diagnostics.StackTrace(true);
                Log.Warning("DBQuery.Close, Aufruf von:" + ST);
            }
        }

        /// <summary>
        /// Unlike the getters, Read throws when there is no reader, so a loop over Read fails at
        /// once instead of silently reading nothing.
        /// </summary>
        public bool Read()
        {
            if (GetDataReader() != null)
                return GetDataReader().Read();
            else throw new Exception("Kein Datareader vorhanden. Es muss erst 'ExecuteReader' aufgerufen werden!");
        }
        public int Depth
        {
            get
            {
                if (GetDataReader() != null) return GetDataReader().Depth;
                else return 0;
            }
        }
        public System.Data.DataTable GetSchemaTable()
        {
            if (GetDataReader() != null) return GetDataReader().GetSchemaTable();
            else return null;
        }
        #endregion

        #region getters (index and name)
        /// <summary>
        /// Each index getter below delegates to the stored reader. Without one, it logs the call
        /// stack through LogNoReaderGetCall and returns the type's default (0, false, null, an
        /// empty Guid, DateTime's default or '\0'), so a missing ExecuteReader shows up in the log
        /// rather than as an exception.
        /// </summary>
        public int GetInt32(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt32(i);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        /// <summary>
        /// Each by-name getter calls GetOrdinal only after its own reader check, so the column
        /// lookup never runs without a reader.
        /// </summary>
        public int GetInt32(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt32(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        /// <summary>
        /// Unlike the Get methods, the indexers return null without logging when there is no
        /// reader.
        /// </summary>
        public object this[string name]
        {
            get
            {
                if (GetDataReader() != null)
                    return GetDataReader()[name];
                else return null;
            }
        }
        /// <summary>
        /// An explicit interface implementation, so the int indexer is reachable only through an
        /// IDataRecord or IDataReader reference.
        /// </summary>
        object System.Data.IDataRecord.this[int i]
        {
            get
            {
                if (GetDataReader() != null)
                    return GetDataReader()[i];
                else return null;
            }
        }
        public object GetValue(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetValue(i);
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public object GetValue(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetValue(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        /// <summary>
        /// Returns false without a reader, which makes the nullable getters fall through to the
        /// typed getter and return its default instead of null.
        /// </summary>
        public bool IsDBNull(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().IsDBNull(i);
            else
            {
                LogNoReaderGetCall();
                return false;
            }
        }
        public bool IsDBNull(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().IsDBNull(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return false;

            }
        }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetBytes(i, fieldOffset, buffer, bufferoffset, length);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetBytes(GetOrdinal(name), fieldOffset, buffer, bufferoffset, length);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public byte GetByte(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetByte(i);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public byte GetByte(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetByte(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public System.Type GetFieldType(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetFieldType(i);
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public System.Type GetFieldType(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetFieldType(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return null;

            }
        }
        public decimal GetDecimal(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDecimal(i);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public decimal GetDecimal(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDecimal(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        /// <summary> aktuelle Row lesen und </summary>
        public int GetValues(object[] values)
        {
            // Copies the current row's values into the caller's array and returns how many were
            // copied; the result is 0 without a reader.
            if (GetDataReader() != null)
                return GetDataReader().GetValues(values);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public string GetName(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetName(i);
            else
            {
                LogNoReaderGetCall();
                return null;

            }
        }
        public int FieldCount
        {
            get
            {
                if (GetDataReader() != null)
                    return GetDataReader().FieldCount;
                else return 0;

            }
        }
        public Int64 GetInt64(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt64(i);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public Int64 GetInt64(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt64(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public double GetDouble(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDouble(i);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public double GetDouble(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDouble(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public bool GetBoolean(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetBoolean(i);
            else
            {
                LogNoReaderGetCall();
                return false;

            }
        }
        public bool GetBoolean(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetBoolean(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return false;
            }
        }
        public System.Guid GetGuid(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetGuid(i);
            else
            {
                LogNoReaderGetCall();
                return new System.Guid();
            }
        }
        public System.Guid GetGuid(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetGuid(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return new System.Guid();
            }
        }
        public System.DateTime GetDateTime(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDateTime(i);
            else
            {
                LogNoReaderGetCall();
                return new System.DateTime();

            }
        }
        public System.DateTime GetDateTime(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDateTime(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return new DateTime();
            }
        }
        /// <summary>
        /// Without a reader this returns 0, the first column, after logging. Callers that skip
        /// their own reader check, such as GetString(string) and the nullable getters, therefore go
        /// on with column 0.
        /// </summary>
        public int GetOrdinal(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetOrdinal(name);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public string GetDataTypeName(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDataTypeName(i);
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public string GetDataTypeName(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetDataTypeName(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public float GetFloat(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetFloat(i);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public float GetFloat(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetFloat(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public System.Data.IDataReader GetData(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetData(i);
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public System.Data.IDataReader GetData(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetData(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return null;
            }
        }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetChars(i, fieldoffset, buffer, bufferoffset, length);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        public long GetChars(string name, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetChars(GetOrdinal(name), fieldoffset, buffer, bufferoffset, length);
            else
            {
                LogNoReaderGetCall();
                return 0;
            }
        }
        /// <summary>
        /// Returns null for a database NULL instead of letting the provider's GetString throw, so
        /// NULL and a missing reader both come back as null.
        /// </summary>
        public string GetString(int i)
        {
            if (GetDataReader() == null)
            {
                LogNoReaderGetCall();
                return null;
            }
            else if (GetDataReader().IsDBNull(i))
                return null;
            else
                return GetDataReader().GetString(i);
        }
        /// <summary>
        /// Calls GetOrdinal without checking the reader first, so with no reader the problem is
        /// logged twice, once by GetOrdinal and once by GetString.
        /// </summary>
        public string GetString(string name)
        {
            return GetString(GetOrdinal(name));
        }
        public char GetChar(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetChar(i);
            else
            {
                LogNoReaderGetCall();
                return '\0';

            }
        }
        public char GetChar(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetChar(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return '\0';
            }
        }
        public Int16 GetInt16(int i)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt16(i);
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        public Int16 GetInt16(string name)
        {
            if (GetDataReader() != null)
                return GetDataReader().GetInt16(GetOrdinal(name));
            else
            {
                LogNoReaderGetCall();
                return 0;

            }
        }
        #endregion

        #region getters: Nullable-Get
        /// <summary>
        /// The nullable getters map a database NULL to null and otherwise delegate to the matching
        /// typed getter; the by-name overloads resolve the ordinal first.
        /// </summary>
        public bool? GetBoolNullable(string name)
        {
            return GetBoolNullable(GetOrdinal(name));
        }
        /// <summary>
        /// Without a reader, IsDBNull returns false, so this returns false rather than null after
        /// logging.
        /// </summary>
        public bool? GetBoolNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetBoolean(i);
        }
        public DateTime? GetDatetimeNullable(string name)
        {
            return GetDatetimeNullable(GetOrdinal(name));
        }
        public DateTime? GetDatetimeNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetDateTime(i);
        }
        public double? GetDoubleNullable(string name)
        {
            return GetDoubleNullable(GetOrdinal(name));
        }
        public double? GetDoubleNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetDouble(i);
        }
        public int? GetIntNullable(string name)
        {
            return GetIntNullable(GetOrdinal(name));
        }
        public int? GetIntNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetInt32(i);
        }
        public Int64? GetLongNullable(string name)
        {
            return GetLongNullable(GetOrdinal(name));
        }
        public Int64? GetLongNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetInt64(i);
        }
        public decimal? GetDecimalNullable(string name)
        {
            return GetDecimalNullable(GetOrdinal(name));
        }
        public decimal? GetDecimalNullable(int i)
        {
            if (this.IsDBNull(i)) return null;
            else return this.GetDecimal(i);
        }
        public byte[] GetByteArrayNullable(string name)
        {
            return GetByteArrayNullable(GetOrdinal(name));
        }
        public byte[] GetByteArrayNullable(int i)
        {
            // The raw value is cast to byte[]; a column holding anything other than a byte array
            // throws InvalidCastException.
            if (this.IsDBNull(i)) return null;
            else return (byte[])this.GetValue(i);
        }
        #endregion
        #endregion        
    }
}
