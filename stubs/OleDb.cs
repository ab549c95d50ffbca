// Stand-in for SQL Server reached through OLE DB (System.Data.OleDb), compiled only where OLE DB is
// missing: Mono does not implement it and no SQL Server runs here. The connection string's Data
// Source names an XML file in DataSet.WriteXml form that stands for the database. It runs no SQL:
// a stored procedure is answered with the rows of the table named like it, and every other
// statement, with its parameters, is appended to a log beside that file.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb {
    public enum OleDbType {
        VarWChar
    }

    public class OleDbConnection {
        private string m_sDataSource;

        public OleDbConnection(string connectionString) {
            DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object oDataSource;
            oBuilder.TryGetValue("Data Source", out oDataSource);
            m_sDataSource = (string)oDataSource;
        }

        public ConnectionState State { get; private set; }

        public string DataSource {
            get { return m_sDataSource; }
        }

        public void Open() {
            if (!File.Exists(m_sDataSource))
                throw new InvalidOperationException("The database file " + m_sDataSource + " does not exist.");
            State = ConnectionState.Open;
        }
    }

    public class OleDbParameter {
        public string ParameterName;
        public object Value;
    }

    public class OleDbParameterCollection : List<OleDbParameter> {
        public OleDbParameter Add(string parameterName, OleDbType dbType) {
            OleDbParameter oParameter = new OleDbParameter { ParameterName = parameterName };
            Add(oParameter);
            return oParameter;
        }
    }

    public class OleDbCommand {
        public OleDbCommand(string cmdText) {
            CommandText = cmdText;
            CommandType = CommandType.Text;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; private set; }
        public CommandType CommandType { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public void ExecuteNonQuery() {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteNonQuery requires an open connection.");
            string sEntry = CommandText + "\n";
            foreach (OleDbParameter oParameter in Parameters)
                sEntry += oParameter.ParameterName + " = " + oParameter.Value + "\n";
            File.AppendAllText(Path.ChangeExtension(Connection.DataSource, ".log"), sEntry + "\n");
        }
    }

    public class OleDbDataAdapter {
        private OleDbCommand m_oCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand) {
            m_oCommand = selectCommand;
        }

        public void Fill(DataSet dataSet) {
            if (m_oCommand.CommandType != CommandType.StoredProcedure)
                throw new NotSupportedException("The stand-in runs no SQL: " + m_oCommand.CommandText);
            string sName = m_oCommand.CommandText.Substring(m_oCommand.CommandText.LastIndexOf('.') + 1).Trim('[', ']');
            DataSet dsDatabase = new DataSet();
            dsDatabase.ReadXml(m_oCommand.Connection.DataSource);
            dataSet.Tables.Add(dsDatabase.Tables[sName].Copy());
        }
    }
}
