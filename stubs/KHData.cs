// Stand-in for Keyhouse's data library (KeyhouseData.KHData), which can't be had here: one shared
// OLE DB connection made from the connection string in KEYHOUSE_CONNECTION, and DataSets filled
// through it. Only the members that PrisaZo calls.
using System;
using System.Data;
using System.Data.OleDb;

namespace KeyhouseData {
    public class KHData {
        private static OleDbConnection m_oConnection;
        private static string m_sConnection;

        public OleDbConnection KeyhouseConnection() {
            string sConnection = Environment.GetEnvironmentVariable("KEYHOUSE_CONNECTION");
            if (m_oConnection == null || m_sConnection != sConnection) {
                m_oConnection = new OleDbConnection(sConnection);
                m_sConnection = sConnection;
            }
            return m_oConnection;
        }

        public DataSet FillDataSet(string sQuery, bool bStoredProcedure) {
            OleDbCommand dbcmd = new OleDbCommand(sQuery) {
                Connection = KeyhouseConnection()
            };
            if (bStoredProcedure)
                dbcmd.CommandType = CommandType.StoredProcedure;
            DataSet dsResult = new DataSet();
            new OleDbDataAdapter(dbcmd).Fill(dsResult);
            return dsResult;
        }
    }
}
