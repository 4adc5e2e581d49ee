/*
 * Sends company details, equipment records, user feedback and notification requests as JSON to a
 * web service whose base URL comes from the WebServiceUrl app setting. Each constructor sets the
 * base URL, API key and database context, then SetEndpoints builds the company, equipment and
 * feedback URLs. Every public call goes through SendRequest, which reduces each outcome to an
 * HttpStatusCode and logs failures to the database. PostCompanyDetails stores the API key that
 * registration returns. Equipment posts and puts are skipped until a key is held, and on success
 * they stamp BackedUpAt and save the record.
 */
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace EquipmentManager.Data
{
    public class WebServiceConnector
    {
        /// <summary>
        /// Sent Base64-encoded in the Authorization header when non-empty. PostCompanyDetails
        /// replaces it with the key the server returns.
        /// </summary>
        private string _apiKey;
        private string _companyGuid;
        private string _baseUrl;
        private string _companyEndpoint;
        private string _equipmentEndpoint;
        private string _feedbackEndpoint;
        /// <summary>
        /// Reads and updates settings, saves backed-up equipment and records failure logs.
        /// </summary>
        private EMDataContext _dbConnection;

        public enum HttpErrorHandling
        {
            TryPostOnNotFound,
            TryPutOnConflict
        }

        /// <summary>
        /// Loads the key and GUID from the stored COMPANY settings. A missing or empty setting
        /// leaves the field as string.Empty, so SendRequest adds no Authorization header and the
        /// equipment calls return false.
        /// </summary>
        public WebServiceConnector(string dbConnectionString)
        {
            _baseUrl = ConfigurationManager.AppSettings["WebServiceUrl"];
            _dbConnection = new EMDataContext(dbConnectionString);

            // Read in apiKey and companyGuid properties from the database
            var settings = _dbConnection.GetSettingGroup("COMPANY");
            var apiKey = settings.FirstOrDefault(o => o.Name == "COMPANY_API_KEY");
            var guid = settings.FirstOrDefault(o => o.Name == "COMPANY_GUID");
            _apiKey = apiKey != null && apiKey.HasValue ? apiKey.Value : string.Empty;
            _companyGuid = guid != null && guid.HasValue ? guid.Value : string.Empty;

            // Must run after _baseUrl is assigned, because every endpoint URL is built from it.
            SetEndpoints(_companyGuid);
        }

        /// <summary>
        /// Takes the key and GUID from the caller and reads no stored settings.
        /// </summary>
        public WebServiceConnector(string apiKey, string companyGuid, string dbConnectionString)
        {
            _baseUrl = ConfigurationManager.AppSettings["WebServiceUrl"];
            _apiKey = apiKey;
            _dbConnection = new EMDataContext(dbConnectionString);

            SetEndpoints(companyGuid);
        }

        /// <summary>
        /// With base B and GUID G, equipment goes to B/company/G/equipment and feedback to
        /// B/company/G/feedback. The company endpoint is B/company whatever the GUID. A missing
        /// WebServiceUrl setting is null and formats as empty.
        /// </summary>
        public void SetEndpoints(string companyGuid)
        {
            _companyGuid = companyGuid;
            _companyEndpoint = string.Format("{0}/company", _baseUrl);
            _equipmentEndpoint = string.Format("{0}/company/{1}/equipment", _baseUrl, companyGuid);
            _feedbackEndpoint = string.Format("{0}/company/{1}/feedback", _baseUrl, companyGuid);
        }

        /// <summary>
        /// Overload for callers that do not need the response body.
        /// </summary>
        private HttpStatusCode SendRequest(string url, string method, object content)
        {
            string responseContent;
            return SendRequest(url, method, content, out responseContent);
        }

        /// <summary>
        /// Returns OK for any response that arrives without an exception, whatever its exact
        /// success code. HttpWebRequest throws WebException for error statuses, so codes such as
        /// Conflict reach callers through the catch block.
        /// </summary>
        private HttpStatusCode SendRequest(string url, string method, object content, out string responseContent)
        {
            responseContent = string.Empty;
            string jsonContent = string.Empty;

            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.ContentType = "application/json";
                httpRequest.Method = method.ToUpper();

                // The header value is the Base64 of the key's UTF-8 bytes, with no scheme prefix.
                // With no key, the request goes out without the header.
                if (!string.IsNullOrEmpty(_apiKey))
                {
                    byte[] authBytes = System.Text.Encoding.UTF8.GetBytes(_apiKey);
                    string authStr = Convert.ToBase64String(authBytes);
                    httpRequest.Headers.Add(HttpRequestHeader.Authorization, authStr);
                }

                // Populate Http content if not null
                if (content != null)
                {
                    // The body has to be written before GetResponse sends the request. Json.NET
                    // writes the object's public properties.
                    using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                    {
                        jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(content);
                        streamWriter.Write(jsonContent);
                        streamWriter.Flush();
                    }
                }
                else
                {
                    // Requests without a body, such as the notify POST, declare a zero content
                    // length explicitly.
                    httpRequest.ContentLength = 0;
                }

                var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    responseContent = streamReader.ReadToEnd();
                }

                return HttpStatusCode.OK;
            }
            catch (WebException webEx)
            {
                // The failure is logged before the status is returned, so every WebException
                // leaves a NetworkError entry.
                string logType = "NetworkError";
                string logMessage = string.Format("{0} WebException '{1}' when performing {2} on {3} with headers: {4}, content: {4}:",
                    webEx.Status, webEx.Message, method, url, jsonContent);
                _dbConnection.Log(logType, logMessage);
                // With no HTTP response (DNS failure, timeout, refused connection) the result is
                // ServiceUnavailable, so callers can tell it apart from a server-side status. An
                // error response is closed, so its connection is released.
                using (var errorResponse = (HttpWebResponse)webEx.Response)
                {
                    return errorResponse != null ? errorResponse.StatusCode : HttpStatusCode.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a serialization error, is logged and mapped to
                // InternalServerError. Callers cannot tell this apart from a server-side 500.
                _dbConnection.LogGeneralException(ex);
                return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// Uses the GUID from the company object, not the stored one, and sends even without an API
        /// key. Only OK counts as success.
        /// </summary>
        public bool PutCompanyDetails(CompanyDetails company)
        {
            string url = string.Format("{0}/{1}", _companyEndpoint, company.CompanyGuid);
            HttpStatusCode status = SendRequest(url, "PUT", company);
            return (status == HttpStatusCode.OK);
        }

        public bool PostCompanyDetails(CompanyDetails company, out string strApiKey)
        {
            // Method called when registering a new company
            // Get status returned and Api-Key in the response body
            SetEndpoints(company.CompanyGuid);

            strApiKey = string.Empty;
            string responseBody;

            HttpStatusCode status = this.SendRequest(_companyEndpoint, "POST", company, out responseBody);
            // OK with an empty body counts as failure. With a body, the result is true even when
            // no string ApiKey is found, and strApiKey then stays empty.
            if (status == HttpStatusCode.OK && !string.IsNullOrEmpty(responseBody))
            {
                var tempResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                object value;
                if (tempResponse.TryGetValue("ApiKey", out value))
                {
                    if (value != null && value.GetType() == typeof(string))
                    {
                        // Saved under COMPANY_API_KEY, the name the first constructor reads, and
                        // kept in memory so later calls on this instance send it.
                        _dbConnection.UpdateSetting("COMPANY_API_KEY", (string)value);
                        _apiKey = (string)value;
                        strApiKey = (string)value;
                    }
                }
                return true;
            }

            return false;
        }

        public bool PostEquipmentDetails(Equipment equipment)
        {
            // Without an API key nothing is sent and the result is false.
            if (!string.IsNullOrEmpty(_apiKey))
            {
                // OK stamps and saves the record. Conflict falls through to PutEquipmentDetails
                // and returns its result. Any other status returns false and leaves the record
                // unchanged.
                HttpStatusCode status = SendRequest(_equipmentEndpoint, "POST", equipment);
                if (status == HttpStatusCode.OK)
                {
                    // Local time of the successful upload, written back to the database with the
                    // rest of the record.
                    equipment.BackedUpAt = DateTime.Now;
                    _dbConnection.UpdateRecord(equipment);
                    return true;
                }
                else if (status == HttpStatusCode.Conflict)
                {
                    // item already exists on remote server
                    return PutEquipmentDetails(equipment);
                }
            }

            return false;
        }

        public bool PutEquipmentDetails(Equipment equipment)
        {
            // The record's Id is appended to the equipment endpoint, so Id X is sent to that
            // endpoint followed by /X.
            string url = string.Format("{0}/{1}", _equipmentEndpoint, equipment.Id);

            if (!string.IsNullOrEmpty(_apiKey))
            {
                HttpStatusCode status = SendRequest(url, "PUT", equipment);

                if (status == HttpStatusCode.OK)
                {
                    equipment.BackedUpAt = DateTime.Now;
                    _dbConnection.UpdateRecord(equipment);
                    return true;
                }
            }

            return false;
        }

        public bool PostUserFeedback(UserFeedback feedback)
        {
            // Needs no API key and records nothing locally. DateUploaded is left as it was.
            HttpStatusCode status = SendRequest(_feedbackEndpoint, "POST", feedback);
            return (status == HttpStatusCode.OK);
        }

        public bool PostEquipmentNotification(Equipment equipment)
        {
            // Web Api endpoint to fire off notification email to engineer
            string url = string.Format("{0}/{1}/notify", _equipmentEndpoint, equipment.Id);
            // Sends no body, so SendRequest sets a zero content length. The reply body is
            // discarded.
            HttpStatusCode status = SendRequest(url, "POST", null);
            return (status == HttpStatusCode.OK);
        }
    }
}
