/*
 * Error codes and the exception type for the inventory code. Each InventoryErrorCode is a fixed
 * static instance holding a "Business.Inventory.NNN" string, with a DefaultErrorMessage attribute
 * giving its text. InventoryException carries one of these codes and hands it, with its format
 * parameters, to BaseException. Those parameters line up with {0}-style placeholders in the
 * messages, such as the asset Id passed by Inventory.SetAuditStatus and SetRetired.
 */
using System;
using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.Administration.Inventory
{

    [Serializable]
    public sealed class InventoryErrorCode : ErrorCode
    {
        /// <summary>
        /// The constructor is private, so the only instances are the static fields declared in this
        /// class.
        /// </summary>
        private InventoryErrorCode(string code) : base(code) { }

        /// <summary>
        /// Error numbers the client-management server answers with (0 = no error).
        /// </summary>
        public const int Success = 0, BCMAccountDuplicateName = 16405, AccountDomainLengthLimitExceeded = 16406;

        /// <summary>
        /// The code strings, not field order, identify the entries: 010 is declared before 009.
        /// </summary>
        [DefaultErrorMessage("The asset is not discovered yet.")]
        public static readonly InventoryErrorCode AssetIsNotDiscovered
        = new InventoryErrorCode("Business.Inventory.001");

        [DefaultErrorMessage("The DORVIMEX Client Manager settings have not been configured. Use the Inventory Configuration to configure the settings.")]
        public static readonly InventoryErrorCode BcmClientIsNotConfigured
        = new InventoryErrorCode("Business.Inventory.002");

        [DefaultErrorMessage("The BCM Agent is not installed for the asset device.")]
        public static readonly InventoryErrorCode BcmAgentIsNotInstalled
        = new InventoryErrorCode("Business.Inventory.003");

        /// <summary>
        /// {0} takes the first parameter given to InventoryException, and SetAuditStatus passes the
        /// asset Id there.
        /// </summary>
        [DefaultErrorMessage("Audit status failed to update in Track-It server. For AssetId: {0}")]
        public static readonly InventoryErrorCode AuditStatusFailToUpdate
       = new InventoryErrorCode("Business.Inventory.004");

        [DefaultErrorMessage("You cannot remotely control this asset.")]
        public static readonly InventoryErrorCode AssetDoesNotSupportRemoteControl
       = new InventoryErrorCode("Business.Inventory.005");

        /// <summary>
        /// The placeholder takes one argument from the code that raises this error.
        /// </summary>
        [DefaultErrorMessage("Failed connect to the BCM server ({0}).")]
        public static readonly InventoryErrorCode BcmServerConnectionError
      = new InventoryErrorCode("Business.Inventory.006");

        [DefaultErrorMessage("Retired status failed to update in Track-It server. For AssetId: {0}")]
        public static readonly InventoryErrorCode RetiredStatusFailToUpdate
      = new InventoryErrorCode("Business.Inventory.007");

        [DefaultErrorMessage("You must configure the Agent Credentials to push an agent to an asset. Contact your Track-It! Administrator.")]
        public static readonly InventoryErrorCode AgentCredentialsNotConfigured
       = new InventoryErrorCode("Business.Inventory.008");

        [DefaultErrorMessage("Agent deployment to the asset failed. Contact your Track-It! Administrator.")]
        public static readonly InventoryErrorCode AgentRolloutOnAssetFailed
       = new InventoryErrorCode("Business.Inventory.010");


        [DefaultErrorMessage("The agent license limit has been exceeded.Contact yout Track-It! administrator.")]
        public static readonly InventoryErrorCode AgentlicenseExceeded
       = new InventoryErrorCode("Business.Inventory.009");

        [DefaultErrorMessage("An agent is being deployed to the asset.Try again after some time.")]
        public static readonly InventoryErrorCode OperationBlockedDueToAgentRollout
       = new InventoryErrorCode("Business.Inventory.011");

        [DefaultErrorMessage("BCM configuration has not been imported correctly.")]
        public static readonly InventoryErrorCode IncorrectBCMConfigurationImport
       = new InventoryErrorCode("Business.Inventory.012");

        [DefaultErrorMessage("Action not supported by retired asset")]
        public static readonly InventoryErrorCode OperationPerformedOnRetiredAsset
       = new InventoryErrorCode("Business.Inventory.013");
    }

    /// <summary>
    /// Each constructor forwards its arguments unchanged to BaseException. The overloads differ
    /// only in whether a wrapped exception, a code and format parameters are supplied.
    /// </summary>
    public class InventoryException : BaseException
    {
        public InventoryException() { }

        public InventoryException(ErrorCode code, params object[] parameters) : base(code, parameters) { }

        public InventoryException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }

        public InventoryException(Exception wrappedException) : base(wrappedException){ }

        /// <summary>
        /// The (SerializationInfo, StreamingContext) constructor is the one .NET serialization
        /// calls when it rebuilds the exception.
        /// </summary>
        protected InventoryException(SerializationInfo info, StreamingContext context) : base(info, context){ }
    }
}
