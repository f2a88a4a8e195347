/*
 * Sends an SQL query, URL-escaped as the sql parameter of an HTTP GET, to a configured open-data
 * endpoint with a built-in default URL, and parses the JSON body. A null query is sent as empty,
 * and an empty body gives null.
 */
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Support.Database;
using Telvovio.Support.Query;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace Telvovio.Psr.Server
{
    public class GSKDatasetyBase: GAppLogic
    {

        public JObject SendDatasetRequest(GString sql)
        {
            JObject obj = null;
            WebClient wc = new WebClient();

            string query = (sql == null) ? null : (string)sql;
            var str = wc.DownloadString(ServerContext.GetConfiguration().GetParameter("SK-opendata-sql-url", "https://data.gov.sk/api/action/datastore_search_sql") + "?sql=" + Uri.EscapeDataString(query ?? string.Empty));

            if(str != null && !String.IsNullOrEmpty(str))
            {
                obj = JObject.Parse(str);
            }

            return obj;
        }
    }
}
