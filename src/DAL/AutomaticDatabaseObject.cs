using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.Data;
using System.ComponentModel;
using System.Linq;

namespace TelteTo.DAL
{
	/// <summary>
	/// Zum speichern und laden von Objekten welche in (genau) einer Zeile von (genau) einer Tabelle persistiert
	/// werden.
	/// 
	/// Die Klasse muss von dieser Abgeleitet werden.
	/// 
	/// Die öffentlichen, nicht statischen, Felder der Klasse werden als Spalten in der Tabelle gesehen, welche auch abgebildet werden
	/// sollen.
	/// Es müssen daher nur die abstrakten Methoden implementiert werden, die Felder (Tabellenspalten)
	/// werden ausgelesen oder gesetzt.
	/// </summary>
	public abstract class AutomaticDatabaseObject : IDataErrorInfo
	{
		/// <summary>
		/// idealerweise im Enum muss das Enum auch als parameter verwendet werden,
		/// das ist ohnedies idealtypisch für datenbanzugriffe, somit gehen hier aber fehler nicht ganz unter
		/// </summary>
		public delegate void DifferentField(string fieldName, object srcVal, object destVal);
		Dictionary<string, FieldInfo> fInfoList;
		private const string VERSIONSNUMMER_COL_PARAMNAME = "verNr";


		#region generic abstract methods to be implemented by concrete child
		/// <summary>
		/// Zur Identifizierung, z.B. "SELECT ID FROM X Where NAME = :NamensParameter"
		/// 
		/// LoadFromDB, SaveChanges und SaveToDB müssen dann ohne Parameterangabe Funktionieren!
		/// </summary>
		public abstract string GetParameterPrefix();
		/// <summary>
		/// Eine Liste von Feldern, welche IM ALLGEMEINEN (Load, Update INSERT) ignoriert werden SOLLEN.
		/// </summary>
		/// <returns>
		/// Namen, wie sie auch im FieldInfo vorkommen z.B.: => [FieldInfo]
		///       {Int16 ServerID}
		///       FieldInfo: Int16 ServerID
		/// damit haben wir den Name: ServerID
		/// </returns>
		public abstract List<string> GetFieldsToIgnore();

		/// <summary>
		/// Ohne Ausführung (ExecuteReader), kann such hiermit eine where Condition angehängt werden, 
		/// die Instanz soll somit geladen werden
		/// </summary>
		public abstract void SetupLoadQuery(DBQuery q);

		/// <summary>
		/// Wird Aufgerufen um WHERE Bedingung für die DELETE Anweisung zu laden,
		/// z.B. siehe <see href="https://docs.microsoft.com/en-us/dotnet/api/system.data.common.dbcommand?view=netframework-4.7.2#examples"/>
		/// worin GetDeleteBegin den Teil <code lang="bash">DELETE FROM TABLE_X WHERE </code> liefern soll, und diese Mehtode den Rest.
		/// </summary>
		public abstract void SetDeleteCondition(DBQuery cmd); // e.g. "UID = 3"
		/// <summary>
		///  Zuerst (noch vor der WHERE Condition) soll e.g. (NAME => bsp) </summary>	 
		public abstract string GetDeleteBegin(); // e.g. "DELETE FROM TABLE_X WHERE"
		public abstract string GetUpdateBegin(); // e.g. "UPDATE TABLE_X SET"
		public abstract string GetInsertBegin(); //e.g. INSERT INTO TABLE_X
		public abstract void SetUpdateCondition(DBQuery cmd); // e.g. "UPDATE TABLE SET X = '2' WHERE ID = 3"
		#endregion generic abstract methods to be implemented by concrete child

		/// <summary>
		/// Debugging either Load, Insert, Update, Delete Anweisungen
		/// </summary>
		[XmlIgnore]
		public bool LogEnable { get; set; } = true;

		/// <summary>
		/// Das Laden ist laut Planung optional, es ist somit abzuklären ob überhaupt ein Laden versucht wird.
		/// </summary>
		public bool Loaded { get; set; }

		/// <summary>
		/// -1 is the value until a load with optimistic locking reads the real version.
		/// </summary>
		private long versionsNummer = -1;
		public long VersionsNummer { get => versionsNummer; set => versionsNummer = value; }
		protected bool DoOptimisticLocking => !string.IsNullOrEmpty(GetOptimisticLockingColumnName());

		/// <summary>
		/// Wenn verwendet muss eine entsprechende Ableitung getroffen werden.
		/// </summary>
		/// <param name="exceptFieldsToIgnore"></param>
		/// <returns></returns>
		public virtual string GetAllValuesAsString(bool exceptFieldsToIgnore = false)
		{
			string val = "";
			List<string> ignore = null;
			if(exceptFieldsToIgnore) ignore = GetFieldsToIgnore();
			foreach(var key in GetFields().Keys)
			{
				if (ignore != null && ignore.Contains(key)) continue;
				val += key;
				// A null value shows as an empty text after the colon.
				val += ": " + GetFieldValue(key)?.ToString();
				val += Environment.NewLine;
			}
			return val;
		}

		/// <summary>
		/// ersetzt den alten VersNr. Methodenaufruf
		/// </summary>
		/// <returns></returns>
		protected virtual string GetOptimisticLockingColumnName()
		{
			return null;
		}

        #region private native propertyies
        private Dictionary<string, ADbOFormatCheck> formatChecks =
            new Dictionary<string, ADbOFormatCheck>();
        private Dictionary<string, ADbOValueCheck> valueChecks =
             new Dictionary<string, ADbOValueCheck>();
        private List<string> requiredChecks = new List<string>();
        // die folgenden überschreiben
        protected virtual bool IncludeVersionnumberOnInsert()
        { return false; }
        protected virtual bool IncrementVersionnumberOnUpdate()
        { return false; }
        #endregion private native properties

        protected AutomaticDatabaseObject()
		{
		}
		#region Fehlerbehandlung für DataBindung
		public string Error => null; // z.b. rot unterstreichen des feldes am Dialog, zu welchem die DataBindung umgesetzt wird.

		public string this[string propertyName] { get { return GetIDataErrorInfoFieldError(propertyName); } }

		private string GetIDataErrorInfoFieldError(string propertyName)
		{
                // die Angabe welcher Fehler aufgetereten ist, wird hier an den abgeleiteten Zeiger delegiert.
			ADbOCheckError err = CheckField(propertyName);
			if (err == null) return null; // rot unterstreichen von text abschalten
			else return GetIDataErrorInfoString(err);
		}
		/// <summary>
		/// Gibt one hover die Error Details zurück
		/// </summary>
		/// <param name="err"></param>
		/// <returns></returns>
		protected virtual string GetIDataErrorInfoString(ADbOCheckError err)
		{
			return err.ToString();
		}
		#endregion

		#region Kopieren
		public T CloneMe<T>() where T : AutomaticDatabaseObject, new()
		{
			T dest = new T();
			CopyValues(this, dest);
			return dest;
		}

		/// <summary>
		/// Gibt es eine abgeleitete Assign methode? - dann sollte die aufgerufen werden
		/// oder den Auruf entsprechend umdefinierem!
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="backup"></param>
		public virtual void RestoreMe<T>(T backup) where T : AutomaticDatabaseObject, new()
		{
			CopyValues(backup, this);
		}

		/// <summary>
		/// Überträgt Werte von der quelle zum Ziel
		/// Achtung hier sollen nur lokale, Prozessinterne Änderungen persistiert werden!
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		public static void CopyValues<T>(T source, T destination) where T : AutomaticDatabaseObject
		{
			// The field list comes from the source's type, and the values are set on the
			// destination by FieldInfo, so both objects must have that runtime type or a type
			// derived from it. Only mapped fields and Loaded are copied. Anything else has to be
			// copied in OnCopyValues.
			foreach (FieldInfo fi in source.GetFields().Values)
			{
				var val = fi.GetValue(source);
				fi.SetValue(destination, val);
			}
			destination.Loaded = source.Loaded;

			source.OnCopyValues(destination);
		}
		/// <summary>
		/// Ableitung kann Werte extra nachkopieren auf destination:T
		/// </summary>
		/// <param name="destination"></param>
		protected virtual void OnCopyValues<T>(T destination) where T : AutomaticDatabaseObject
		{ }

		/// <summary>
		/// Gleicher Objekt Typ!
		/// prüft auf unterschiede zwischen destination(parameter) zur instanz welche diese Funktion aufruft
		/// 
		/// gibt bencht zurück ob sich was verändert hat
		/// 
		/// per Ref wird wikrlich jeder Unterschied zurück gemeldet
		/// wer das nicht möchte kann anderen Overload nutzen!!!!!!
		/// </summary>
		/// <param name="dest"></param>
		/// <param name="informMe">delegat für jede unterschiedliche propertie</param>
		/// <returns></returns>
		public bool IsDifferent(AutomaticDatabaseObject dest, DifferentField informMe)
		{
			// The null is bound to the params array, so no field is ignored.
			return IsDifferent(dest, informMe, null);
		}

		/// <summary>
		/// es werden felder (keine properties) per ignoreFields ignoriert
		/// Als Kleinschreibung anzugeben, e.g. client
		/// </summary>
		/// <param name="dest"></param>
		/// <param name="informMe"></param>
		/// <param name="ignoreFields"></param>
		/// <returns></returns>
		public bool IsDifferent(AutomaticDatabaseObject dest,
				   DifferentField informMe,
				   params string[] ignoreFields)
		{
			bool retVal = false;

			var fieldsThis = GetFields();
			List<string> ignoreList = null;
			if (ignoreFields != null && ignoreFields.Length > 0)
				ignoreList = new List<string>(ignoreFields);

			foreach (var fi in fieldsThis.Values)
			{
				// The ignore names are compared with the lower-cased field name, so they must be
				// given in lower case. A mixed-case entry never matches.
				if (ignoreList != null && ignoreList.Contains(fi.Name.ToLower())) continue;
				// Wert der DatenbankObjektKlasse HOLEN
				var val1 = fi.GetValue(this);
				var val2 = fi.GetValue(dest);
				// setze true wenn different wenn false so beluiben!
				if (IsValueDifferent(fi.Name, val1, val2, informMe)) retVal = true;
			}

			return retVal;
		}

		static bool IsValueDifferent(string fieldName,
											object valSrc, object valDest,
											DifferentField informMe)
		{
			// A null source counts as different from any non-null destination. A non-null source
			// is compared through IComparable, and a type that does not implement it throws
			// instead of being skipped.
			if (valSrc == null && valDest == null) return false;

			bool retVal = true;
			if (valSrc != null)
			{
				if (!(valSrc is IComparable))
					throw new Exception("Kann " + valSrc?.ToString() + " nicht vergleichen!");
				retVal = ((IComparable)valSrc).CompareTo(valDest) != 0;
			}

			if (retVal && informMe != null) informMe(fieldName, valSrc, valDest);
			return retVal;
		}
		#endregion

		public class CouldNotLoadException : Exception
		{
			public CouldNotLoadException(string msg) : base(msg) { }
		}

		/// <summary>
		/// Delegiert an ExecuteReader und ruft dann Funktion zum laden der Kontrolleigenschaften auf.
		/// </summary>
		/// <param name="con"></param>
		public void Load(IDbConnection con)
		{
			DBQuery cmd = null;
			try
			{
				cmd = new DBQuery(con, "");
				SetupLoadQuery(cmd);
				cmd.ExecuteReader();
				// einmal nur 
				if (!cmd.Read())
					throw new CouldNotLoadException(GetLogInfo() + " konnte nicht geladen werden, kein read!");

				Load(con, cmd);
			}
			catch (CouldNotLoadException) { throw; }
			catch (Exception ex)
			{
				Log.Warning("AutomaticDatabaseObject.Load, SQL: " + cmd?.CurrentStatement, ex);
				throw;
			}
			finally
			{
				// The query is closed on success and on every failure path. It may be null if
				// constructing it threw.
				cmd?.Close();
			}
		}
		/// <summary>
		/// lädt die COnnection soll bereits offen sein!
		/// </summary>
		/// <param name="con"></param>
		/// <param name="q"></param>
		public virtual void Load(IDbConnection con, DBQuery q)
		{
			LoadFromQuery(q);

			AfterLoading(con);
			if (LogEnable) Log.Debug(GetLogInfo() + ".Load OK");
		}

		/// <summary>
		/// ziweck mit konakreter Connection zu arbeiten und evtl load mit mehreren Querys in einem 
		/// Connection zu ermöglichen (nun möglich!)
		/// - also vorher wird Load dann NICHT aufgerufen! sondern man kann hier mit der con weiter arbeiten
		/// - ist vor evtl. rückkehr aus .Load aber immer aufgerufen
		/// </summary>
		/// <param name="con"></param>
		protected virtual void AfterLoading(IDbConnection con)
		{
		}

		/// <summary>
		/// lädt alle Parameter per Reflection Mechanismus
		/// unterstützt z.Z.:
		///   Byte[], string, Int64, Int32, Double, DateTime, Decimal >> NULL möglich!
		/// </summary>
		/// <param name="q"></param>
		protected virtual void LoadFromQuery(DBQuery q)
		{
			// With optimistic locking the version column is read before the mapped fields. Save
			// later puts this version into its WHERE condition.
			if (DoOptimisticLocking) versionsNummer = q.GetInt64(GetOptimisticLockingColumnName());
			foreach (var fi in GetFields().Values)
			{
				ReadValue(q, fi);
			}
			Loaded = true;
		}

		#region Delete
		public void Delete(IDbConnection con) => Delete(con, null);
		public void Delete(IDbTransaction trans) => Delete(null, trans);

		/// <summary>
		/// löscht das Objekt AUS der Datenbank
		/// diese Funktion delegiert lediglich an des abgeleiteten Zeiger
		/// </summary>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		public virtual void Delete(IDbConnection con, IDbTransaction trans)
		{
			string logText = GetLogInfo();
			if (LogEnable) Log.Debug(logText + ".Delete");
			DBQuery cmd;
			if (trans != null)
			{
				cmd = new DBQuery(trans.Connection, "");
				cmd.Transaction = trans;
			}
			else
			{
				cmd = new DBQuery(con, "");
			}
			cmd.CommandText = GetDeleteBegin();
			SetDeleteCondition(cmd);
			int cnt = cmd.ExecuteNonQuery();
			// Delete also requires exactly one affected row, so a condition that matches no row or
			// several rows throws after the statement has run.
			if (cnt != 1)
				throw new Exception("Unerwartete Anzahl an Datensätzen betroffen! Cnt: " + cnt);
			// wenn nicht exceptioned (eben cnt 1) dann protokollieren
			if (LogEnable) Log.Debug(logText + ".Delete - erfolgreich");
		}
		#endregion

		#region erweiterte Validierungsfunktionen
		public void SetCheckRequired(string toCheck, bool required)
		{
			// Required entries stay unique. Adding twice or removing an absent name has no effect.
			if (required && !requiredChecks.Contains(toCheck)) requiredChecks.Add(toCheck);
			if (!required && requiredChecks.Contains(toCheck)) requiredChecks.Remove(toCheck);
		}

		public void AddFormatCheck(string toCheck, string regEx, string example)
		{
			ADbOFormatCheck newFrmtChk = new ADbOFormatCheck(toCheck, regEx, example);
			// Dictionary.Add throws if a format check already exists for this field. To replace
			// one, call RemoveFormatCheck first.
			formatChecks.Add(toCheck, newFrmtChk);
		}
		public void RemoveFormatCheck(string toCheck)
		{
			formatChecks.Remove(toCheck);
		}

		public void AddValueCheck(string toCheck, decimal? minVal, decimal? maxVal)
		{
			ADbOValueCheck newValChk = new ADbOValueCheck(toCheck, minVal, maxVal);
			// A second value check for the same field throws as well.
			valueChecks.Add(toCheck, newValChk);
		}
		public void RemoveValueCheck(string toCheck)
		{
			valueChecks.Remove(toCheck);
		}

		public virtual List<ADbOCheckError> Check(IDbConnection con)
		{
			List<ADbOCheckError> errs = new List<ADbOCheckError>();
			foreach (var fieldName in GetFields().Keys)
			{
				ADbOCheckError fieldErr = CheckField(fieldName);
				if (fieldErr != null) errs.Add(fieldErr);
			}

			return errs;
		}

		public ADbOCheckError CheckField(string fieldName)
		{
			ADbOCheckError err = new ADbOCheckError(fieldName);
			// ist Eintrag NOT NULL, also darf nicht NULL vorkommen?
			if (requiredChecks.Contains(fieldName))
			{
				// GetFieldValue throws for a name that is not mapped. Checks registered on ignored
				// or unknown fields therefore throw here and during Save.
				var val = GetFieldValue(fieldName);
				// An empty string counts as missing, just like null.
				if (val == null || (val is string && string.IsNullOrEmpty((string)val)))
					err.RequiredOk = false;
			}

			// FormatCheck für FeldWert
			if (formatChecks.ContainsKey(fieldName))
			{
				ADbOFormatCheck fCheck = formatChecks[fieldName];
				var val = GetFieldValue(fieldName);
				ADbOCheckError fErr = fCheck.CheckFieldValue(val);
				if (fErr != null)
					err.Cumulate(fErr);
			}

			// Checkup ValueChecks für diesen Eintrag
			if (valueChecks.ContainsKey(fieldName))
			{
				var vCheck = valueChecks[fieldName];
				var val = GetFieldValue(fieldName);
				ADbOCheckError fErr = vCheck.CheckFieldValue(val);
				// ok hier darf auch fErr = null geübergeben werden, cumulate muss funktionieren
				err.Cumulate(fErr);
			}

			// A field with no failing check gives null, which IDataErrorInfo takes as "no error"
			// for the binding.
			return err.OK ? null : err;
		}
		#endregion

		#region Save 
		protected virtual void BeforeBeginSaving(IDbConnection con, IDbTransaction trans, bool update)
		{ }
		#endregion

		#region Save
		public void Save(IDbConnection con) => Save(con, null);

		public void Save(IDbTransaction trans) => Save(null, trans);

		/// <summary>
		/// dies sollte die Funktion sein, welche final aufgerufen wird, egal ob update oder insert!
		/// </summary>
		/// <param name="con"></param>
		/// <param name="trans"></param>
		public virtual void Save(IDbConnection con, IDbTransaction trans)
		{
			// Loaded decides the statement: a loaded object is written back with UPDATE, an object
			// that was never loaded is written as a new row with INSERT. When con is null, trans
			// must be set, because its connection is taken instead.
			Save(con ?? trans.Connection, trans, Loaded);
		}

		private void Save(IDbConnection con, IDbTransaction trans, bool update)
		{
			BeforeBeginSaving(con, trans, update);

			// Validation runs after BeforeBeginSaving, so that hook can still fill in or normalise
			// fields before they are checked. A failing check aborts the save before any SQL is
			// built.
			List<ADbOCheckError> errs = Check(con);
			if (errs.Count > 0)
				throw new AutomaticDbSaveException(errs, "Check is not passed!");

			string logText = GetLogInfo();
			if (LogEnable) Log.Debug(logText + string.Format(".Save - update:{0}", update));
			string sql = "";

			DBQuery cmd;
			if (trans != null)
			{
				cmd = new DBQuery(trans.Connection, sql);
				cmd.Transaction = trans;
			}
			else cmd = new DBQuery(con, sql);

			#region sql aufzubereiten
			var fieldsToSave = GetFields().Values.ToList();
			if (update)
			{
				sql = GetUpdateBegin() + " ";

				bool first = true;
				foreach (var fi in fieldsToSave)
				{
					// The first field gets no leading comma. For example, fields A and B produce
					// "UPDATE T SET A = :A, B = :B", where ":" stands for the prefix from
					// GetParameterPrefix.
					if (!first) sql += ", "; first = false;

					// The field name is used as both the column name and the parameter name. A
					// field that has no matching column therefore breaks the statement.
					sql += $"{fi.Name} = {GetParameterPrefix() + fi.Name}";

					SetParam(cmd, fi);
				}
				// The version column is incremented in the database only. versionsNummer in memory
				// keeps the old value, so a second update on the same instance matches no row
				// unless the object is reloaded or AfterSaving sets the new value.
				if (IncrementVersionnumberOnUpdate())
				{
					sql += ", ";
					sql += $"{GetOptimisticLockingColumnName()} = {GetOptimisticLockingColumnName()} + 1 ";
				}
				cmd.CommandText = sql + " ";
				SetUpdateCondition(cmd);

				// versionsnummer überschreiben, wenn doptimisticLocking
				if (DoOptimisticLocking)
				{
					// This appends "AND col = :verNr" to the condition from SetUpdateCondition, so
					// that condition must end in a form that accepts an AND. If another writer
					// changed the row, no row matches, and the count check below throws.
					cmd.CommandText += " AND " + GetOptimisticLockingColumnName();
					cmd.CommandText += " = " + GetParameterPrefix() + VERSIONSNUMMER_COL_PARAMNAME;
					cmd.SetParamAsInt64(VERSIONSNUMMER_COL_PARAMNAME, versionsNummer);
				}
			}
			else
			{
				sql = GetInsertBegin() + " (";
				string values = " VALUES ( ";

				bool first = true;
				// The hook runs before the mapped fields are added. Whatever it appends to sql and
				// values must leave a trailing ", " itself, because the loop adds no separator
				// before the first field.
				ExtendCreateInsert(cmd, ref sql, ref values);
				foreach (var fi in fieldsToSave)
				{
					if (!first) { sql += ", "; values += ", "; }
					first = false;

					sql += fi.Name;
					values += GetParameterPrefix() + fi.Name;

					SetParam(cmd, fi);
				}

				// When an override switches this on, GetOptimisticLockingColumnName must also
				// return a column name. The current versionsNummer is inserted as it stands, which
				// is -1 if it was never set.
				if (IncludeVersionnumberOnInsert())
				{
					sql += ", " + GetOptimisticLockingColumnName();
					values += ", " + GetParameterPrefix() + VERSIONSNUMMER_COL_PARAMNAME;
					cmd.SetParamAsInt64(VERSIONSNUMMER_COL_PARAMNAME, versionsNummer);
				}
				// For example, fields A and B give "INSERT INTO T (A, B)  VALUES ( :A, :B)".
				sql += ") " + values + ")";
				cmd.CommandText = sql;
			}
			#endregion sql aufzubereiten

			BeforeSaving(cmd, update);
			int recordCnt = cmd.ExecuteNonQuery();

			// Exactly one row must be affected. A count of 0 on an update usually means the
			// condition or the version did not match. The exception then carries the count in
			// SaveCount.
			if (recordCnt != 1)
				throw new AutomaticDbSaveException(recordCnt,
					$"Unerwartete Anzahl an Datensätzen betroffen! '{GetLogInfo()}'" +
					$" Cnt: '{recordCnt}' update: '{update}'");

			if (LogEnable) Log.Debug(logText + ". Save - erfolgreich");

			AfterSaving(cmd, update);
		}

		/// <summary>
		/// eine ist "optional" (bzw überschreiben bei Bedarf)
		/// </summary>
		protected virtual void AfterSaving(DBQuery cmd, bool update)
		{
		}

		/// <summary>
		/// z.B. wenn man Parameter setzen müsste in DBQuery cmd
		/// </summary>
		protected virtual void BeforeSaving(DBQuery cmd, bool update)
		{
		}

		/// <summary>
		/// welche Werte und Formate werden für diese Datenbankklasse ausgegeben?
		/// e.g. Message.Log(instanz.GetLogInfo());
		/// </summary>
		/// <returns></returns>
		protected virtual string GetLogInfo()
		{
			return GetType().Name;
		}

		/// <summary>
		/// Überschreiben, falls der create String unterschiedlich ist
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="sql"></param>
		/// <param name="values"></param>
		protected virtual void ExtendCreateInsert(DBQuery cmd, ref string sql, ref string values)
		{ }
		#endregion

		/// <summary>
		/// Angabe einzelner Felder
		/// </summary>
		/// <param name="itms"></param>
		/// <returns></returns>
		public static List<string> GetListFromArray(params string[] itms)
		{
			return new List<string>(itms);
		}


		#region Restliche Implementierung für Automatische Parameter DELETE -  UPDATE - INSERT

		/// <summary>
		/// Ermöglicht den Zugriff auf alle FeldInformation des Typ der die Methode aufruft.
		/// </summary>
		/// <returns></returns>
		protected Dictionary<string, FieldInfo> GetFields()
		{
			// The field map is built once per instance and then reused. Anything
			// GetFieldsToIgnore, IgnoreThisField or GetBindingflagsForFields return after the
			// first call no longer changes the column set.
			if (fInfoList != null) return fInfoList;

			fInfoList = new Dictionary<string, FieldInfo>();
			BindingFlags flags;
			bool recurse;
			flags = GetBindingflagsForFields(out recurse);
			var ignore = GetFieldsToIgnore();
			CollectFields(GetType(), ignore, flags, recurse);

			return fInfoList;
		}

		private void CollectFields(Type t, List<string> ignore, BindingFlags flags, bool recurse)
		{
			// With recurse each type gives only its own fields, as its base types are collected
			// on their own.
			foreach (var FI in t.GetFields(recurse ? flags | BindingFlags.DeclaredOnly : flags))
			{
				if(ignore != null && ignore.Contains(FI.Name)) continue;
				// A field literally named "loaded" is never mapped. The Loaded state belongs to
				// the base class and is not a table column.
				if(FI.Name == "loaded") continue;
				if(IgnoreThisField(FI.Name)) continue;
				// A field name that appears again in a base type makes Add throw. This can only
				// happen when recurse is true and a derived type hides a base field of the same
				// name.
				fInfoList.Add(FI.Name, FI);
			}

			// Collection stops before AutomaticDatabaseObject and EasyAutoDbObject, so fields of
			// those base types never become columns. recurse must be true for the loop to go past
			// the concrete type at all.
			if (recurse
				&& t.BaseType != null
				&& t.BaseType != typeof(AutomaticDatabaseObject)
				&& t.BaseType != typeof(EasyAutoDbObject))
				CollectFields(t.BaseType, ignore, flags, true);
		}

		/// <summary>
		/// Sinn und Zweck ist das ein Feld soll nicht nur für diesen INSERT UPDATE DELET LOAD ignoriert sondern
		/// bei der ValiderDatenbankStruktur-Methode.
		///</summary>
		/// <param name="name">Zu prüfender Feldname</param> 
		/// <returns> true: Feld wird ignoriert false: kann per ADO.NET verwendet werden </returns> 
		protected virtual bool IgnoreThisField(string name) { return false; }
		/// <summary>
		/// Überschreibbar sollte bei Bedarf auf das Vererbungsprinzip zugreiffen, so erreichen wir auch die Private DBFelder.
		/// Holt die Felder damit sie einheitlich für diverse Insert, Updateabfragen und Parametereigenschaften verfügbar sind.
		/// e.g. GetFields() für Funktionen wie GetAllValuesAsString!
		///</summary>
		///<param name="recurse">Wenn das DBObject von einem anderen abgeleitet ist, so kann das Basistyp ebenfalls in die Verarbeitung eingeschlossen werden.</param> 
		///<returns>BindingFlags: geben an welche Sichtbarkeit relevant sind.</returns> 
		protected virtual BindingFlags GetBindingflagsForFields(out bool recurse)
		{
			recurse = false;
			return BindingFlags.Public | BindingFlags.Instance; // rekursion verboten;
		}

		/// <summary>
		/// Abhängig von den Flags und dem IgnoreVerhalten, die GetFields Methode damit anwendbar ist muss der entsptrchende Wert mit diesem geholt werden.
		/// </summary>
		///<param name="fieldName">Feldname für den der Wert geholt wird.</param> 
		///<returns>object: gibt den Wert des Feldes wieder.</returns> 
		protected object GetFieldValue(string fieldName)
		{
			Dictionary<string, FieldInfo> fiList = GetFields();
			if (fiList.ContainsKey(fieldName))
				return fiList[fieldName].GetValue(this);
			else
				throw new Exception("Feld '" + fieldName + "' nicht gefunden!");
		}

		protected FieldInfo GetFieldInfo(string fieldName)
		{
			Dictionary<string, FieldInfo> fiList = GetFields();
			if (fiList.ContainsKey(fieldName)) return fiList[fieldName];
			else return null;
		}

		private void ReadValue(DBQuery q, FieldInfo fi)
		{
			string typeName = fi.FieldType.FullName;
			if (string.IsNullOrEmpty(typeName))
				throw new Exception(string.Format("typeName is NULL, on {0} in {1}", fi.Name, this));

			object val;
			// Type matching uses Contains on the full type name, so Nullable<long> matches the
			// long branch. The order of the checks matters, because a name that contains several
			// type names takes the first branch it matches.
			if (typeName.Contains(typeof(string).FullName))
				val = q.GetString(fi.Name);
			else if (typeName.Contains(typeof(long).FullName))
				val = q.GetLongNullable(fi.Name);
			else if (typeName.Contains(typeof(int).FullName))
				val = q.GetIntNullable(fi.Name);
			else if (typeName.Contains(typeof(double).FullName))
				val = q.GetDoubleNullable(fi.Name);
			else if (typeName.Contains(typeof(DateTime).FullName))
				val = q.GetDatetimeNullable(fi.Name);
			else if (typeName.Contains(typeof(decimal).FullName))
				val = q.GetDecimalNullable(fi.Name);
			// BLOB 
			else if (typeName.Contains(typeof(byte).FullName + "[]"))
				val = q.GetByteArrayNullable(fi.Name);
			else
				throw new Exception("Unknown Paramter Type: " + typeName);
			// SetValue takes the reader's value as it comes. A non-nullable field fails if the
			// column holds NULL.
			fi.SetValue(this, val);
		}

		protected void SetParam(DBQuery cmd, FieldInfo fi) => SetParam(cmd, fi, false);

		protected void SetParam(DBQuery cmd, FieldInfo fi, bool lowerStrings)
		{
			string typeName = fi.FieldType.FullName;
			object val = fi.GetValue(this);

			if (string.IsNullOrEmpty(typeName))
				throw new Exception(string.Format("typeName is NULL, on {0} in {1}", fi.Name, this));

			// The order of the checks follows ReadValue. short can be written here but has no read
			// branch, so loading a short field throws.
			if (typeName.Contains(typeof(string).FullName))
			{
				var stringVal = (string)val;
				if(lowerStrings && !string.IsNullOrEmpty(stringVal)) stringVal = stringVal.ToLower();
				cmd.SetParam(DbType.String, fi.Name, stringVal);
			}
			else if (typeName.Contains(typeof(long).FullName))
			{
				var longVal = (long?)val;
				cmd.SetParam(DbType.Int64, fi.Name, longVal);
			}
			else if (typeName.Contains(typeof(int).FullName))
			{
				var intVal = (int?)val;
				cmd.SetParam(DbType.Int32, fi.Name, intVal);
			}
			else if (typeName.Contains(typeof(short).FullName))
			{
				var shortVal = (short?)val;
				cmd.SetParam(DbType.Int16, fi.Name, shortVal);
			}
			else if (typeName.Contains(typeof(double).FullName))
			{
				var doubleVal = (double?)val;
				cmd.SetParam(DbType.Double, fi.Name, doubleVal);
			}
			else if (typeName.Contains(typeof(DateTime).FullName))
			{
				var dtVal = (DateTime?)val;
				cmd.SetParam(DbType.DateTime, fi.Name, dtVal);
			}
			else if (typeName.Contains(typeof(decimal).FullName))
			{
				var decVal = (decimal?)val;
				cmd.SetParam(DbType.Decimal, fi.Name, decVal);
			}
			// BLOB
			else if (typeName.Contains(typeof(byte).FullName + "[]"))
			{
				var arrBytes = (byte[])val;
				cmd.SetParam(System.Data.DbType.Binary, fi.Name, arrBytes);
			}
			else
				throw new Exception("Unknown Paramter Type: " + typeName);
		}
		#endregion

	}

	/// <summary>
	/// kann gefüllt werden, wenn Laden fehlschlägt,
	/// eignet sich zum vor dem Save Check auf bescheiterte Eigenschaften
	/// Wird von ADbO.Save verwendet
	/// z.B. auf Formalbasis oder not NULL, etc!
	/// </summary>
	public class AutomaticDbSaveException : Exception
	{
		public List<ADbOCheckError> CheckErrorList { get; set; }
		public long? SaveCount { get; set; }
		/// <summary>
		/// machs einfacher !
		/// </summary>
		/// <param name="cnt"></param>
		/// <param name="msg"></param>
		public AutomaticDbSaveException(long cnt, string msg) : base(msg)
		{
			SaveCount = cnt;
		}
		/// <summary>
		/// se what go's onn, if this save fails!
		/// </summary>
		/// <param name="errs"></param>
		/// <param name="msg"></param>
		public AutomaticDbSaveException(List<ADbOCheckError> errs, string msg) : base(msg)
		{
			SaveCount = 0;
			CheckErrorList = errs;
		}
	}
}
