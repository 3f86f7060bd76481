/*
 * Sends one API call through a new BCMWebRequest, then parses the JSON reply as a WebResponse<T>.
 * The body is first checked for a fault object and then for an action error. The body is
 * deserialized into T only when neither error is present. When an error code is found, a second
 * request on the same connection fetches that code's text in the configured language and copies it
 * into ErrorMsg and errorCode. A missing configuration yields an error message without any
 * request, and exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    /// <summary>
    /// DiscoveryBase
    /// </summary>
    /// <seealso cref="TrackIt.Core.BLL.Administration.Inventory.Bcm.IDiscoveryBase" />
    public sealed class DiscoveryBase : IDiscoveryBase
    {
        /// <summary>
        /// Gets the API configuration.
        /// </summary>
        /// <value>
        /// The API configuration.
        /// </value>
        public WebAPIConfiguration APIConfiguration { get; }

        /// <summary>
        /// Gets the API language.
        /// </summary>
        /// <value>
        /// The API language.
        /// </value>
        public Language APILanguage { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryBase"/> class.
        /// </summary>
        /// <param name="apiConfiguration">The API configuration.</param>
        /// <param name="trackItLanguage">The application language.</param>
        public DiscoveryBase(WebAPIConfiguration apiConfiguration, string trackItLanguage)
        {
            APIConfiguration = apiConfiguration;
            // Converts the application language string into the Language enum. The enum's
            // description later becomes the language query value for error text lookups.
            APILanguage = EnumOperation.GetEnum<Language>(trackItLanguage);
        }

        /// <summary>
        /// Sends the web request.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="type">The type.</param>
        /// <param name="paramAsJson">The parameter as json.</param>
        /// <param name="jsonSettings">The json settings.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public WebResponse<T> SendWebRequest<T>(string url, WebRequestType type = WebRequestType.GET, string paramAsJson = "", JsonSerializerSettings jsonSettings = null, bool requiredCustomHeader = false, Dictionary<string, string> customHeaderValue = null)
        {
            Log.Debug($"Sending BCM request, URL: '{url}'...");

            var result = new WebResponse<T>();

            try
            {
                // Without a usable configuration no connection is opened, and only ErrorMsg is set
                // below.
                if (APIConfiguration != null && APIConfiguration.IsConfigurationPresent())
                {
                    // The using block keeps one client open for both the main call and the error
                    // text lookup, then disposes it.
                    using (var request = new BCMWebRequest(APIConfiguration))
                    {
                        var response = request.WebRequest(url, type, paramAsJson, requiredCustomHeader, customHeaderValue);
                        // An empty body, including one from a failed HTTP status, leaves Result at
                        // its default and ErrorMsg unset.
                        if (!string.IsNullOrEmpty(response))
                        {
                            // A body with a "fault" object takes its code; otherwise the body is
                            // probed for an action error next.
                            var errorResult = JsonConvert.DeserializeObject<WebRequestError>(response);
                            var errorCode = 0;

                            if (errorResult != null)
                            {
                                if (errorResult.fault == null)
                                {
                                    var functionErrorResult = JsonConvert.DeserializeObject<FuntionErrorResult>(response);
                                    // IsEmpty is true only when actionName is null or empty and
                                    // errorCode is 0, so only then is the body treated as data.
                                    if (functionErrorResult.IsEmpty())
                                    {
                                        // Custom settings let a caller map JSON names through a
                                        // contract resolver, such as DynamicChangePropertyName
                                        // renaming Values, Total and ErrorCode.
                                        result.Result = jsonSettings != null ? JsonConvert.DeserializeObject<T>(response, jsonSettings) : JsonConvert.DeserializeObject<T>(response);
                                    }
                                    else
                                    {
                                        errorCode = functionErrorResult.errorCode;
                                    }
                                }
                                else
                                {
                                    errorCode = errorResult.fault.code;
                                }
                            }

                            // Zero means no error was detected, so no lookup is made and Result
                            // keeps whatever was deserialized.
                            if (errorCode != 0)
                            {
                                // The lookup uses the default GET, for example
                                // "i18n/error/12?language=" followed by the language description.
                                response = request.WebRequest($"i18n/error/{errorCode}?language={EnumOperation.GetDescription(APILanguage)}");

                                if (!string.IsNullOrEmpty(response))
                                {
                                    var errorMessage = JsonConvert.DeserializeObject<ErrorCodeText>(response);
                                    if (errorMessage != null)
                                    {
                                        result.ErrorMsg = errorMessage.text;
                                        // Both the message and the code come from the lookup
                                        // reply; if that reply is empty, neither is set.
                                        result.errorCode = errorMessage.code;
                                    }
                                }
                            }


                        }
                    }
                }
                else
                {
                    result.ErrorMsg =
                        "The inventory settings are not configured correctly, verify your configuration or contact your System Administrator.";
                }
            }
            catch (Exception ex)
            {
                Log.Error($"An Error is occured while sending BCM request: {ex.Message}");
                // Failures from either request or from JSON parsing are logged here and reach the
                // caller unchanged.
                throw;
            }

            // Logs the whole result as JSON, including Result, ErrorMsg and errorCode.
            Log.Debug($"BCM request successfully sent, RESPONSE: '{JObject.FromObject(result)}'...");
            return result;
        }
    }
}
