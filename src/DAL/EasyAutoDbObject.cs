using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace TelteTo.DAL
{
    /**
     * Ein AutoObject für Tabellen, deren Id "TABLENAMEId" heißt
     */
    public abstract class EasyAutoDbObject : AutomaticDatabaseObject
    {
        private long? id;

        public abstract String GetTablename();

        public long? ID
        {
            get { return id; }
            set { id = value; }
        }

        protected override void OnCopyValues<T>(T destination)
        {
            base.OnCopyValues(destination);

            EasyAutoDbObject dest = (EasyAutoDbObject)(object)destination;
            dest.ID = ID;
        }

        public virtual string GetTablePrefix() {
            return "";
        }

        private String GetCompleteTablename()
        {
            return GetTablePrefix() + GetTablename();
        }

        protected virtual string GetIdColumnName()
        {
            return GetTablename() + "Id";
        }

        protected virtual string GetIdWhereClause()
        {
            return " WHERE " + GetIdColumnName() + " = " + GetParameterPrefix() + GetIdColumnName();
        }

        public override string GetInsertBegin()
        {
            return "INSERT INTO " + GetCompleteTablename() + " ";
        }

        protected override void ExtendCreateInsert(DBQuery cmd, ref string sql, ref string values)
        {
            sql += GetIdColumnName() + ", ";
            values += GetParameterPrefix() + GetIdColumnName() + ", ";
            cmd.SetParam(DbType.Int64, GetIdColumnName(), this.ID);

            base.ExtendCreateInsert(cmd, ref sql, ref values);
        }

        public override string GetUpdateBegin()
        {
            return "UPDATE " + GetCompleteTablename() + " SET ";
        }

        public override string GetDeleteBegin()
        {
            return "DELETE FROM " + GetCompleteTablename() + " ";
        }

        public override void SetUpdateCondition(DBQuery cmd)
        {
            cmd.CommandText += GetIdWhereClause();
            cmd.SetParam(DbType.Int64, GetIdColumnName(), id);
        }

        public override void SetupLoadQuery(DBQuery q)
        {
            String sql = GetSelectField();
            if (DoOptimisticLocking) sql += ", " + GetOptimisticLockingColumnName();
            sql += " FROM " + GetCompleteTablename() + GetIdWhereClause();

            q.CommandText = sql;
            q.SetParam(DbType.Int64, GetIdColumnName(), id);
        }

        protected virtual string GetSelectField()
        {
            String selText = "SELECT ";
            var first = true;
            foreach (String fieldName in GetFields().Keys)
            {
                if (!first) selText += ", ";
                first = false;
                selText += fieldName;
            }
            selText += ", " + GetIdColumnName();
            return selText;
        }

        public override void SetDeleteCondition(DBQuery cmd)
        {
            cmd.CommandText += GetIdWhereClause();
            cmd.SetParam(DbType.Int64, GetIdColumnName(), id);
        }

        protected override string GetLogInfo()
        {
            return base.GetLogInfo() + "; ID: " + ID;
        }

        private List<String> uniqueChecks = new List<String>();

        /**
         * Prüft von den Feldern, die Änderbar sind, ob die, deren Namen hier angegeben sind,
         * nicht noch einmal vorhanden sind.
         * Ist dies der Fall, wird das Feld als ungültig gekennzeichnet.
         */
        public void SetCheckUnique(String toCheck, bool unique) {
            if(unique && !uniqueChecks.Contains(toCheck))
                uniqueChecks.Add(toCheck);
            if (!unique && uniqueChecks.Contains(toCheck))
                uniqueChecks.Remove(toCheck);
        }

        public override List<ADbOCheckError> Check(IDbConnection con) {
            var lst = base.Check(con);

            foreach(String toCheck in uniqueChecks) {
                CheckUniqueField(con, toCheck, lst);
            }

            return lst;
        }


        private void CheckUniqueField(IDbConnection con, String fieldName, List<ADbOCheckError> errLst) {
            FieldInfo fi = GetFieldInfo(fieldName);
            if (fi == null) throw new System.Exception(String.Format("Field '{0}' nicht gefunden in {1}", fieldName, this));
            if (fi.FieldType == null) throw new System.Exception(String.Format("FieldType ist null '{0}' in {1}", fieldName, this));
            if (fi.FieldType.FullName == null) throw new System.Exception(String.Format("FieldType FullName ist null '{0}' in {1}", fieldName, this));

            var sql = "SELECT " + GetIdColumnName() + " FROM " + GetCompleteTablename();
            sql += " WHERE " + GetIdColumnName() + " <> " + GetParameterPrefix() + GetIdColumnName();
            if (fi.FieldType.FullName.Contains("System.String"))
                sql += " AND lower(" + fieldName + ") = " + GetParameterPrefix() + fieldName;
            else
                sql += " AND " + fieldName + " = " + GetParameterPrefix() + fieldName;

            DBQuery cmd = null;
            try
            {
                var idToCompare = -1L;
                if (ID.HasValue) idToCompare = ID.Value;

                cmd = new DBQuery(con, sql);
                cmd.SetParam(DbType.Int64, GetIdColumnName(), idToCompare);
                SetParam(cmd, fi, true);

                cmd.ExecuteReader();
                if (cmd.Read())
                {
                    ADbOCheckError cerr = new ADbOCheckError(fieldName);
                    cerr.UniqueOk = false;
                    errLst.Add(cerr);
                }
            }
            finally
            {
                cmd?.Close();
            }

        }


        public static List<T> GetListe<T>(IDbConnection con, String whereCondition, params QueryParameter[] whereParam) where T : EasyAutoDbObject, new()
        {
            return GetListe<T>(con, whereCondition, null, true, whereParam);
        }

        public static List<T> GetListeWithoutLogging<T>(IDbConnection con, String whereCondition, params QueryParameter[] whereParam) where T : EasyAutoDbObject, new()
        {
            return GetListe<T>(con, whereCondition, null, false, whereParam);
        }

        public static List<T> GetListe<T>(IDbConnection con, String whereCondition, String orderBy, params QueryParameter[] whereParam) where T : EasyAutoDbObject, new()
        {
            return GetListe<T>(con, whereCondition, orderBy, true, whereParam);
        }

        public static List<T> GetListe<T>(IDbConnection con, String whereCondition, String orderBy, bool logging, params QueryParameter[] whereParam) where T : EasyAutoDbObject, new()
        {
            T neu = new T();
            DBQuery cmd = null;
            try
            {
                cmd = new DBQuery(con, neu.GetSelectField() + " FROM " + neu.GetCompleteTablename() + " " + whereCondition + " " + orderBy);
                cmd.SetParameterFromListe(whereParam);
                return GetListe<T>(con, cmd, logging);
            }
            finally
            {
                cmd?.Close();
            }
        }


        public static List<T> GetListe<T>(IDbConnection con, DBQuery q, bool logging = true) where T : EasyAutoDbObject, new()
        {
            List<T> liste = new List<T>();
            try
            {
                q.ExecuteReader();
                
            }
            catch (Exception e)
            {
                Log.Error("EasyAutoDbObject.GetListe, SQL: " + q.CurrentStatement, e);
                throw;
            }
            while (q.Read())
            {
                T neu = new T();
                
                neu.ID = q.GetInt64(neu.GetIdColumnName());
                neu.LogEnable = logging;
                neu.Load(con, q);
                liste.Add(neu);
            }
            return liste;
        }



        public static T GetLoadedObject<T>(IDbConnection con, long id, bool logging = true) where T : EasyAutoDbObject, new()
        {
            T neu = new T();
            neu.ID = id;
            neu.LogEnable = logging;
            neu.Load(con);
            return neu;
        }
    } // class
} // namspace
