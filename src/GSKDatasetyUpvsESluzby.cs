/*
 * Queries a single dataset for the records whose ExtId equals a given value and converts the
 * returned JSON records into DTOs. It also checks whether a form, identified by id and version,
 * appears among those records and is currently valid. ZkontrolujZdaOVMPodporujeTentoFormular calls
 * ListPodleUri and sets its flag on the same response object it returns.
 */
using Telvovio.General.ApplicationInterface;
using Telvovio.Psr.Interface.UPVSRefIdentityService;
using System;
using System.Collections.Generic;
using Telvovio.General;
using Newtonsoft.Json;
using Telvovio.Psr.Interface;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Telvovio.Psr.Server
{
    /// <summary>
    /// Třída reprezentuje implementaci pro práci s SK DATASETY.
    /// </summary>
    public class GSKDatasetyUpvsESluzby: GSKDatasetyBase, IGSKDatasetyUpvsESluzby
    {
        /// <summary>
        /// This value is used verbatim as the quoted table name in the SQL sent to the dataset
        /// service.
        /// </summary>
        private string UpvsESluzbyGuid = "e4de2c28-15a0-4f22-aa70-b27f65cb3f1b";

        /// <summary>
        /// Vylistuje formuláre.
        /// </summary>
        /// <param name="uri">Uri.</param>
        /// <returns>Zoznam formulárov</returns>
        public GServiceActionResponse<GSKDatasetyUpvsESluzbyResponse> ListPodleUri(GString uri)
        {
            List<GSKDatasetyUpvsESluzbyZoznamFormularovDto> listNahrany = new List<GSKDatasetyUpvsESluzbyZoznamFormularovDto>();

            // Single quotes are doubled to keep the value inside the SQL string literal, so a'b
            // becomes a''b. A null or empty value queries ExtId=''.
            string uriText = (uri == null || uri.IsNullOrEmpty) ? string.Empty : ((string)uri).Replace("'", "''");

            GString sql = "SELECT * from \"" + UpvsESluzbyGuid + "\" WHERE \"ExtId\"='" + uriText + "'";
            

            JObject info = SendDatasetRequest(sql);
            // A response without result or records yields an empty list, which is still reported
            // as success.
            if (info["result"] != null)
            {
                if (info["result"]["records"] != null)
                {
                    listNahrany = PrevedJObjectNaList(info["result"]["records"]);
                }
            }

            
            return GOperationResult.Success(new GSKDatasetyUpvsESluzbyResponse() { ListSvysledky = listNahrany });
        }

        /// <summary>
        /// Zkontroluje, zda ovm podporuje tento formular.
        /// </summary>
        /// <param name="uri">Identifikátor OVM.</param>
        /// <param name="idFormu">Id formu.</param>
        /// <param name="verzeFormu">Verze formu.</param>
        /// <returns>Response objektz s příznakem, zda OVM podporuje formu.</returns>
        public GServiceActionResponse<GSKDatasetyUpvsESluzbyResponse> ZkontrolujZdaOVMPodporujeTentoFormular(GString uri, GString idFormu, GString verzeFormu)
        {
            // Kontrola povinných parametrů
            if (uri == null || uri.IsNullOrEmpty)
            {
                // Each missing or empty argument gets its own error code.
                throw new GArgumentNullException(31955049);
            }

            if (idFormu == null || idFormu.IsNullOrEmpty)
            {
                throw new GArgumentNullException(31955050);
            }

            if (verzeFormu == null || verzeFormu.IsNullOrEmpty)
            {
                throw new GArgumentNullException(31955057);
            }


            List<GSKDatasetyUpvsESluzbyZoznamFormularovDto> listNahrany = new List<GSKDatasetyUpvsESluzbyZoznamFormularovDto>();


            GServiceActionResponse<GSKDatasetyUpvsESluzbyResponse> ws = ListPodleUri(uri);

            // The list comes from the fresh ListPodleUri response, which is also the object
            // returned below.
            listNahrany = ws.Result.Data.ListSvysledky;

            // PODLE ULRa NAHRAT VECI Z ESLUZBY KTERE MOHOU A PLATI
            if(listNahrany.Count > 0)
            {
                // The expected form URL is built from id and version and compared by equality with
                // FormURL. Only the first match is checked.
                GString UriSluzby = GPsrUtilsStatic.GetFormUrlFromIDAndVersion(idFormu, verzeFormu);
                GSKDatasetyUpvsESluzbyZoznamFormularovDto item = listNahrany.FirstOrDefault(x => x.FormURL == UriSluzby);
                

                // ZKONTROLOVAT ZDA MA NAHRANÝ A NESMÍ MÍT PROPADLÉ
                if(item != null && item.ValidFrom < DateTime.Now && DateTime.Now < item.ValidTo)
                {
                    // The flag is set only when the record's validity window strictly contains the
                    // current time. Otherwise it is left as the response was created.
                    ws.Result.Data.ResultKontrolyZdaPodpurujeDanyTypFormulare = true;
                }
            }

            // The response is returned even when no record matches, and it still carries the
            // listed records.
            return ws;
        }

        /// <summary>
        /// prevadi JToken na objekt list
        /// </summary>
        /// <param name="jObj">List Vysledku z UPVS</param>
        /// <returns>Nahrany list dat</returns>
        private List<GSKDatasetyUpvsESluzbyZoznamFormularovDto> PrevedJObjectNaList(JToken jObj)
        {
            List<GSKDatasetyUpvsESluzbyZoznamFormularovDto> listNahrany = new List<GSKDatasetyUpvsESluzbyZoznamFormularovDto>();

            foreach (JToken item in jObj as JArray)
            {
                GSKDatasetyUpvsESluzbyZoznamFormularovDto gItem = new GSKDatasetyUpvsESluzbyZoznamFormularovDto();

                // Every field is copied only when its key is present; a missing key leaves the
                // DTO's default value.
                if (item["_id"] != null)
                    gItem._id = (int)item["_id"];

                if (item["IdServiceInstance"] != null)
                    gItem.IdServiceInstance = (int)item["IdServiceInstance"];

                if (item["ExternalCode"] != null)
                    gItem.ExternalCode = (string)item["ExternalCode"];

                if (item["MetaISCode"] != null)
                    gItem.MetaISCode = (string)item["MetaISCode"];

                if (item["ServiceName"] != null)
                    gItem.ServiceName = (string)item["ServiceName"];

                if (item["ExtId"] != null)
                    gItem.ExtId = (string)item["ExtId"];

                if (item["InstitutionName"] != null)
                    gItem.InstitutionName = (string)item["InstitutionName"];

                // ValidFrom and ValidTo are read as DateTime, and
                // ZkontrolujZdaOVMPodporujeTentoFormular later compares them with the current
                // time.
                if (item["ValidFrom"] != null)
                    gItem.ValidFrom = (DateTime)item["ValidFrom"];

                if (item["ValidTo"] != null)
                    gItem.ValidTo = (DateTime)item["ValidTo"];

                if (item["ServiceUrl"] != null)
                    gItem.ServiceUrl = (string)item["ServiceUrl"];

                if (item["ServiceInfoURL"] != null)
                    gItem.ServiceInfoURL = (string)item["ServiceInfoURL"];

                // FormURL is the field matched against the URL built from the form id and version.
                if (item["FormURL"] != null)
                    gItem.FormURL = (string)item["FormURL"];

                // Records keep the response order, so FirstOrDefault in the check takes the
                // earliest one with a matching FormURL.
                listNahrany.Add(gItem);
            }

            return listNahrany;
        }
    }
}
