using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{

    /// <summary>
    /// Both dates use CustomDateTimeConverter. They are non-nullable, so a missing date leaves
    /// DateTime.MinValue.
    /// </summary>
    public class AttrsResult : IAttrs
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>
        /// The notes.
        /// </value>
        public string notes { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime createDate { get; set; }

        /// <summary>
        /// Gets or sets the update date.
        /// </summary>
        /// <value>
        /// The update date.
        /// </value>
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime updateDate { get; set; }
    }

    /// <summary>
    /// PutResult
    /// </summary>
    /// <seealso cref="TrackIt.Core.BLL.Administration.Inventory.Bcm.IValuesResult" />
    public class PutResult : IValuesResult
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int id { get; set; }
    }

    /// <summary>
    /// Result
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Result<T>
    {
        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public T Values { get; set; }

        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        /// <value>
        /// The total.
        /// </value>
        public int Total { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// WebResponse
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WebResponse<T>
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public T Result { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Gets or sets the Error code.
        /// </summary>
        /// <value>
        /// The Error code.
        /// </value>
        public int errorCode { get; set; }
    }

    /// <summary>
    /// OperationResult
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// Gets or sets the Error code.
        /// </summary>
        /// <value>
        /// The Error code.
        /// </value>
        public int errorCode { get; set; }
    }

    /// <summary>
	/// Member
	/// </summary>
    public class Member
    {
        /// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
        public string value { get; set; }
    }

    /// <summary>
	/// Group
	/// </summary>
    public class Group
    {
        /// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the members.
        /// </summary>
        /// <value>
        /// The members.
        /// </value>
        public List<Member> members { get; set; }
    }


    /// <summary>
    /// ConfiguredScans
    /// </summary>
    [Serializable]
    public class ConfiguredScans
    {
        /// <summary>
        /// Gets or sets the scheduled scan identifier.
        /// </summary>
        /// <value>
        /// The scheduled scan identifier.
        /// </value>
        public int ScheduledScanId { get; set; }

        /// <summary>
        /// Gets or sets the immediate scan identifier.
        /// </summary>
        /// <value>
        /// The immediate scan identifier.
        /// </value>
        public int ImmediateScanId { get; set; }
    }

    /// <summary>
    /// ErrorCodeText
    /// </summary>
    public class ErrorCodeText
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public int code { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string language { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string text { get; set; }
    }

    /// <summary>
    /// WebRequestError
    /// </summary>
    public class WebRequestError
    {
        /// <summary>
        /// Gets or sets the fault.
        /// </summary>
        /// <value>The fault.</value>
        public ErrorResult fault { get; set; }
    }

    /// <summary>
    /// ErrorResult
    /// </summary>
    public class ErrorResult
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public int code { get; set; }

        /// <summary>
        /// Gets or sets the uri.
        /// </summary>
        /// <value>The uri.</value>
        public string uri { get; set; }
    }

    /// <summary>
    /// The second error shape probed by DiscoveryBase.SendWebRequest when the body has no "fault"
    /// member.
    /// </summary>
    public class FuntionErrorResult
    {
        /// <summary>
        /// Any non-empty value marks the body as an error, even when errorCode is 0.
        /// </summary>
        public string actionName { get; set; }
        /// <summary>
        /// Stays 0 when the member is absent from the body.
        /// </summary>
        public int errorCode { get; set; }

        /// <summary>
        /// A normal payload that happens to carry a non-empty actionName or a non-zero errorCode
        /// member is treated as an error. Its data is then never deserialized.
        /// </summary>
        public bool IsEmpty()
        {
            // Both members must be absent or default. For example,
            // {"actionName":"x","errorCode":0} is not empty. SendWebRequest then neither reads T
            // nor looks up an error text.
            if (string.IsNullOrEmpty(actionName) && errorCode == 0)
            {
                return true;
            }

            return false;
        }
    }
}
