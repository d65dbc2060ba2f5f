/*
 * Tests whether a configured data source can be reached, returning true only when no error message
 * was produced. TryConnect picks the client by connectionTypeID: 1 uses SqlClient, 2 uses OLE DB,
 * 3 and 4 use ODBC, and 5 treats the connection string as a URL for an HTTP request. The database
 * types go through TryDbConnect, which opens and then closes the connection. Errors are reported
 * through errorMessage rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Lannera.Afx.ComponentModel
{
    public static class Connection
    {
        public static bool TryConnect(short connectionTypeID, string connectionString, short authTypeID, string authDomain, string authUser, string authPassword, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // Any other type ID makes no attempt, leaves the message empty and so returns
                // true.
                switch (connectionTypeID)
                {
                    case 1:
                        // The return value of TryDbConnect is not used; its error message carries
                        // the result.
                        TryDbConnect(new SqlConnection(connectionString), out errorMessage);
                        break;
                    case 2:
                        TryDbConnect(new OleDbConnection(connectionString), out errorMessage);
                        break;
                    case 3:
                    case 4:
                        TryDbConnect(new OdbcConnection(connectionString), out errorMessage);
                        break;
                    case 5:
                        var webRequest = WebRequest.Create(connectionString) as HttpWebRequest;
                        if (webRequest != null)
                        {
                            // Auth type 2 sends domain credentials, and any other type sends none.
                            if (authTypeID == 2)
                            {
                                webRequest.Credentials = new NetworkCredential(authUser, authPassword, authDomain);
                            }
                            // A 4xx or 5xx reply makes GetResponse throw, and the outer catch
                            // turns that into the message.
                            using (var webResponse = webRequest.GetResponse() as HttpWebResponse)
                            {
                                if (webResponse != null)
                                {
                                    if (webResponse.StatusCode != HttpStatusCode.OK)
                                    {
                                        errorMessage = "Connection Failed - Error locating web service: " + webResponse.StatusDescription;
                                    }
                                }
                                else
                                {
                                    errorMessage = "Connection Failed - Response is NULL";
                                }
                            }
                        }
                        else
                        {
                            errorMessage = "Connection Failed - Request is NULL";
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                errorMessage = "Connection Failed - " + e.Message;
            }
            return errorMessage.Trim().Length == 0;
        }

        private static bool TryDbConnect(IDbConnection dbConnection, out string errorMessage)
        {
            errorMessage = "";
            // The using disposes the connection that was passed in, so callers must not reuse it.
            using (dbConnection)
            {
                try
                {
                    dbConnection.Open();
                    dbConnection.Close();
                }
                catch (Exception e)
                {
                    errorMessage = "Connection Failed - " + e.Message;
                }
            }
            return errorMessage.Trim().Length == 0;
        }
    }
}
