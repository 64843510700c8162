////##Abschnitt: using
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using TelteTo.DAL;




namespace TelteTo.Tools
{
    //////////////////////////////////////////////////////////////////////////////////////////////////
    ////##Abschnitt: interner Code
    public class CsvExport
    {

        /// <summary>
        /// Text written before and after every header name and cell value; inside values it is
        /// doubled.
        /// </summary>
        private string einschluss;
        /// <summary>
        /// Separator written between fields, never before the first one.
        /// </summary>
        private string trenn;

        public bool CreateHeadLine { get; set; }
        public bool ThrowOnNoData { get; set; }
        public Encoding EncodingToUse { get; set; }

        public string NewLineString { get; set; }

        /// <summary>
        /// Optional formatter called with the column name and the raw cell value; when set, it
        /// replaces ToString for every cell, and a null it returns is written as an empty field.
        /// </summary>
        public Func<string, object, string> ValueToString { get; set; }


        public CsvExport(string einschlussZeichen, string trennZeichen)
        {
            // Defaults: the system default encoding, the platform newline, a header line, and an
            // exception when a query returns no rows.
            EncodingToUse = Encoding.Default;
            NewLineString = System.Environment.NewLine;
            einschluss = einschlussZeichen;
            trenn = trennZeichen;
            CreateHeadLine = true;
            ThrowOnNoData = true;
        }


        /// <summary>
        /// schnelle Routine ohne Aufruf einer Exportklasse
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dt"></param>
        /// <param name="createHeadLine"></param>
        /// <param name="appendFile"></param>
        /// <param name="einschlussZeichen"></param>
        /// <param name="trennZeichen"></param>
        /// <param name="firstLines">Zeilen die über dem Header erstellt werden</param>
        public static void WriteCsvFileFromDataTable(string fileName, DataTable dt, bool createHeadLine, bool appendFile, string einschlussZeichen, string trennZeichen, params string[] firstLines)
        {
            // The static shortcut keeps the default encoding, newline and formatter and only sets
            // the header flag.
            CsvExport export = new CsvExport(einschlussZeichen, trennZeichen){CreateHeadLine = createHeadLine};

            export.WriteCsvFileFromDataTable(fileName, dt, appendFile, firstLines);
        }

        /// <summary>
        /// New characters take effect for every later export made by this instance.
        /// </summary>
        public void SetZeichen(string einschussZeichen, string trennZeichen)
        {
            einschluss = einschussZeichen;
            trenn = trennZeichen;
        }




        /// <summary>
        /// The lines are built first and then written in one go; appendFile adds them to an
        /// existing file instead of replacing it.
        /// </summary>
        public void WriteCsvFileFromDataTable(string fileName, DataTable dt, bool appendFile, params string[] firstLines)
        {
            string[] exportStrings = PrepareWrite(dt, firstLines);

            WriteFile(fileName, exportStrings, appendFile);
        }

        public void WriteCsvStreamFromDataTable(Stream stream, DataTable dt, params string[] firstLines)
        {
            string[] exportStrings = PrepareWrite(dt, firstLines);

            WriteStream(stream, exportStrings);
        }


        public byte[] GetCsvBytesFromDatatable(DataTable dt, params string[] firstLines)
        {
            MemoryStream memoryStream = null;

            try
            {
                memoryStream = new MemoryStream();
                WriteCsvStreamFromDataTable(memoryStream, dt, firstLines);

                // ToArray is read before the finally block closes the stream. This works because
                // WriteStream flushes every write and leaves the stream open.
                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream?.Close();
            }
        }


        /// <summary>
        /// Erstellt einen CSV-Bytearray aus den Daten der DB in Abhängigkeit von den mitgelieferten QueryParametern
        /// </summary>
        /// <param name="con"></param>
        /// <param name="select">der mitgelieferte Select auf die DB</param>
        /// <param name="queryParameters">ein die Query begrenzendes Parameter-Array</param>
        /// <returns></returns>
        public byte[] GetCsvBytesFromSelect(IDbConnection con, string select, Dictionary<string, QueryParameter> queryParameters)
        {
            // A null dictionary means no parameters; otherwise the parameters follow the
            // dictionary's enumeration order.
            List<QueryParameter> listPara = new List<QueryParameter>();
            if(queryParameters != null)
                listPara.AddRange(queryParameters.Values);
            
            return GetCsvBytesFromSelect(con, select, listPara.ToArray());
        }


        /// <summary>
        /// Erstellt einen CSV-Bytearray aus den Daten der DB in Abhängigkeit von den mitgelieferten QueryParametern
        /// </summary>
        /// <param name="con"></param>
        /// <param name="select">der mitgelieferte Select auf die DB</param>
        /// <param name="queryParameter">ein die Query begrenzendes Parameter-Array</param>
        /// <returns></returns>
        public byte[] GetCsvBytesFromSelect(IDbConnection con, string select, params QueryParameter[] queryParameter)
        {
            DBQuery cmd = null;

            try
            {
                cmd = new DBQuery(con, select);

                if (queryParameter != null)
                    cmd.SetParameterFromListe(queryParameter);

                return GetCsvBytesFromCommand(cmd);
            }
            finally
            {
                // The query is closed in the finally block even when reading or exporting throws.
                cmd?.Close();
            }
        }


        /// <summary>
        /// Holt die Daten aus dem Dbcommand und wandelt diese in einen CSV-ByteArray um
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public byte[] GetCsvBytesFromCommand(DBQuery cmd)
        {
            // With ThrowOnNoData an empty result throws before any CSV is built; otherwise the
            // output holds only the first lines and the header.
            DataTable dt = GetDatatableFromCommand(cmd, ThrowOnNoData);

            return GetCsvBytesFromDatatable(dt);

            
        }


        /// <summary>
        /// Holt die Daten aus dem Dbcommand in ein DataTable
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="throwOnNoData"></param>
        /// <returns></returns>
        public static DataTable GetDatatableFromCommand(DBQuery cmd, bool throwOnNoData)
        {
            DataTable dt = new DataTable();
            IDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                // Load reads the whole reader into the table, and the finally block closes the
                // reader even if loading fails.
                dt.Load(dr);
            }
            finally
            {
                dr?.Close();
            }

            // Checked only after loading, so the reader is already closed when the exception is
            // thrown.
            if (throwOnNoData && dt.Rows.Count == 0)
                throw new Exception("keine Daten gefunden!");

            return dt;
        }

        private string[] PrepareWrite(DataTable dt, params string[] firstLines)
        {
            List<string> exportStrings = new List<string>();

            // Output order is the non-empty first lines, then the optional header, then one line
            // per row; null or empty first lines are skipped.
            if (firstLines != null)
            {
                foreach (string line in firstLines)
                {
                    if(!string.IsNullOrEmpty(line))
                        exportStrings.Add(line);
                }
            }


            if (CreateHeadLine)
                exportStrings.Add(CreatHeadLine(dt));

            foreach (DataRow dr in dt.Rows)
            {
                string exportLine = CreateLineFromDataRow(dr, dt);
                exportStrings.Add(exportLine);
            }
            return exportStrings.ToArray();
        }

        private string CreatHeadLine(DataTable dt)
        {
            string headLine = "";
            bool first = true;

            foreach (DataColumn dc in dt.Columns)
            {
                if (!first)
                    headLine = headLine + trenn;
              
                first = false;

                headLine = headLine + einschluss;
               
               
                // Column names are wrapped but not escaped. Example: columns A and B with '"' and
                // ';' give "A";"B" including the quotes.
                headLine = headLine + dc.ColumnName;

                headLine = headLine + einschluss;
                
            }
            return headLine;
        }
        
        private string CreateLineFromDataRow(DataRow dr, DataTable dt)
        {
            bool first = true;
            string line = "";
            
            foreach (DataColumn dc in dt.Columns)
            {
                // A database null arrives as DBNull, whose ToString is empty, so both kinds of
                // missing value become an empty field.
                object dataObj = dr[dc];
                if (!first)
                    line = line + trenn;

                first = false;
              
                string stringVal;

                if (ValueToString != null)
                    stringVal = ValueToString(dc.ColumnName, dataObj);
                else
                    stringVal = dataObj == null ? "" : dataObj.ToString();    //Trim() lässt leerzeichen an Stellen, bei denen Sie von Bedeutung sind  DATUM TIME
                
                // ein Einschlusszeichen im Wert wird verdoppelt, sonst verrutschen beim Lesen die Spalten
                if (!string.IsNullOrEmpty(einschluss) && stringVal != null)
                    stringVal = stringVal.Replace(einschluss, einschluss + einschluss);

                // Example: He said "hi" with '"' as wrapper is written as "He said ""hi""". Every
                // field is wrapped, empty ones included.
                line = line + einschluss;
               
               
                line = line + stringVal;
               
                line = line + einschluss;

                
            }

            return line;
        }

        /// <summary>
        /// schreibt die csv-Datei entweder neu oder im Append-Modus
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="lines"></param>
        /// <param name="append"></param>
        private void WriteFile(string fileName, string[] lines, bool append)
        {
            StreamWriter sw = null;
            
            try
            {
                // Created inside the try block, so if opening fails the writer stays null and the
                // finally block has nothing to close.
                sw = new StreamWriter(fileName, append, EncodingToUse);
                foreach (string line in lines)
                {
                    sw.Write(line);
                    sw.Write(NewLineString);
                }
            }
            finally
            {
                // Flushing and closing errors are logged and then rethrown.
                try
                {
                    sw?.Flush();
                    sw?.Close();
                }
                catch (Exception ex)
                {
                    Log.Error("CsvExport.WriteFile - finally", ex);
                    throw;
                }
            }

        }
        
        
        public void WriteStream(Stream s, string[] lines)
        {
            // The writer is never disposed, so the caller's stream stays open; AutoFlush pushes
            // each write through, which byte-array callers rely on.
            StreamWriter sw = new StreamWriter(s, EncodingToUse){AutoFlush = true};
            
            foreach (string line in lines)
            {
                sw.Write(line);
                // NewLineString follows every line, including the last one.
                sw.Write(NewLineString);
            }
        }




}
}
