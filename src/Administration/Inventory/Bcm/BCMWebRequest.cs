/*
 * Builds one HttpClient from a WebAPIConfiguration, with a base address, a JSON Accept header and
 * Basic credentials, and sends blocking GET, PUT, POST or DELETE calls that return the response
 * body as text. If the configuration is null, no client is created: TestConnection then returns
 * false with code "0", and WebRequest returns an empty string. Every call on one instance shares
 * the client's base address and default headers. Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{

    /// <summary>
    /// BCMWebRequest
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class BCMWebRequest : IDisposable
    {
        /// <summary>
        /// Passes disposing true to the protected overload and suppresses finalization for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The client is null when the constructor received a null configuration, so this check
            // prevents a null dereference on dispose.
            if (disposing && _webHttpClient != null)
            {
                _webHttpClient.Dispose();
            }
        }

        /// <summary>
        /// Created only in the constructor and reused for every request this instance sends.
        /// </summary>
        private System.Net.Http.HttpClient _webHttpClient;

        internal BCMWebRequest(WebAPIConfiguration objBCMAPIConfiguration)
        {
            if (objBCMAPIConfiguration != null)
            {
                string connectionStringTemplate = @"{0}://{1}:{2}/api/1/";
                string serverName = string.Empty;
                string protocol = string.Empty;
                _webHttpClient = new System.Net.Http.HttpClient();

                protocol = objBCMAPIConfiguration.SSLRequired ? "https" : "http";

                serverName = string.Format(connectionStringTemplate, protocol, objBCMAPIConfiguration.URL, objBCMAPIConfiguration.Port);

                _webHttpClient.BaseAddress = new Uri(serverName);
                _webHttpClient.DefaultRequestHeaders.Accept.Clear();
                _webHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The credentials are sent as Base64 of the ASCII text "user:password". The header
                // is set once and goes with every request from this client.
                _webHttpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(
                            System.Text.Encoding.ASCII.GetBytes(
                                $"{objBCMAPIConfiguration.UserName}:{objBCMAPIConfiguration.Password}")));
            }
        }

        /// <summary>
        /// Test connection
        /// </summary>
        internal bool TestConnection(out string errorCode)
        {
            // Remains "0" when there is no client, so the caller receives false and "0" without
            // any request being made.
            string result = "0";
            bool isConnectable = false;
            try
            {
                if (_webHttpClient != null)
                {
                    // Blocking on .Result wraps network failures in an AggregateException, which
                    // the first catch handles.
                    var httpResponse = _webHttpClient.GetAsync("objects?class=_DB_OBJECTTYPCLASS_BASIC_").Result;
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        isConnectable = true;
                    }
                    else
                    {
                        Log.Error("Error occur while testing the connection: ", httpResponse.StatusCode);
                    }
                    // Reports the numeric status whether or not the call succeeded, for example
                    // 401 becomes "401".
                    result = Convert.ToString((int)httpResponse.StatusCode);
                }
            }
            catch (AggregateException exc)
            {
                string excMessages = "";
                foreach (var ex in exc.InnerExceptions)
                {
                    excMessages = excMessages + ex.Message + "\r\n";
                }
                // Transport failures report "601" instead of an HTTP status. The messages of every
                // inner exception are joined with CRLF and logged.
                result = "601";
                Log.Error("Exception occur while testing the connection: ", excMessages);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The out value is assigned only on paths that do not throw.
            errorCode = result;
            return isConnectable;
        }

        /// <summary>
        /// Sends the web request.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="type">The type.</param>
        /// <param name="paramAsJson">The parameter as json.</param>
        /// <returns></returns>
        internal string WebRequest(string url, WebRequestType type = WebRequestType.GET, string paramAsJson = "", bool requiredCustomHeader = false, Dictionary<string, string> customHeaderValue = null)
        {
            // Stays empty when there is no client or the status is not a success.
            string content = string.Empty;

            try
            {
                if (_webHttpClient != null)
                {
                    Log.Debug($"Sending BCM request, URL: '{_webHttpClient.BaseAddress}{url}', TYPE: '{type}', PARAMS: '{paramAsJson}'...");

                    HttpResponseMessage response;

                    // A null or empty paramAsJson becomes an empty JSON body. The content is built
                    // for every type, but only PUT and POST send it.
                    var requestContent = new StringContent(
                        string.IsNullOrEmpty(paramAsJson) ? "" : paramAsJson,
                        Encoding.UTF8,
                        "application/json");


                    // These headers are added to the client's defaults, so they also go with any
                    // later request made through this instance.
                    if (requiredCustomHeader && customHeaderValue != null)
                    {
                        foreach (var item in customHeaderValue)
                        {
                            _webHttpClient.DefaultRequestHeaders.Add(item.Key, item.Value);
                        }
                    }

                    switch (type)
                    {
                        case WebRequestType.GET:
                            response = _webHttpClient.GetAsync(url).Result;
                            break;
                        case WebRequestType.PUT:
                            response = _webHttpClient.PutAsync(url, requestContent).Result;
                            break;
                        case WebRequestType.POST:
                            response = _webHttpClient.PostAsync(url, requestContent).Result;
                            break;
                        case WebRequestType.DELETE:
                            response = _webHttpClient.DeleteAsync(url).Result;
                            break;
                        default:
                            // An unknown request type throws here. The catch below logs the
                            // exception and rethrows it.
                            throw new ArgumentOutOfRangeException(nameof(WebRequestType));
                    }

                    // On a failure status, only the code is logged and the body is dropped, so the
                    // caller cannot tell it apart from an empty success body.
                    if (response.IsSuccessStatusCode)
                    {
                        content = response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        Log.Error("An error occured during send web request to BCM Service, ErrorCode: " + (int)response.StatusCode);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("An error occured during send web request to BCM Service " + ex.Message);
                throw;
            }

            return content;
        }

    }
}
