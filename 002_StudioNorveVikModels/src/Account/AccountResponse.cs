/*
 * Answer models of account calls: a return code with its message, a login result that adds the
 * session id and user, and the user's identity fields.
 */
namespace Studio.NorveVik.Models.Account
{
    /// <summary>
    /// The service's answer to an account call: ReturnCode 0 is success.
    /// </summary>
    public class AccountResponse
    {
        public enum ReturnCodeType
        {
            Success = 0,
            Fail = 1,
            TimeoutError = 2,
            MaintenanceMode = 3,
            BetaError = 4,
            PasswordResetRequired = 5,
            AccountRecoveryRequired = 6,
            DeviceBlocked = 7,
        }

        public int ReturnCode { get; set; }
        public string ReturnMessage { get; set; }

        /// <summary>
        /// The cast is unchecked, so a code outside 0 to 7 yields an undefined enum value rather
        /// than an error.
        /// </summary>
        public ReturnCodeType ReturnCodeInType => (ReturnCodeType)ReturnCode;
    }

    public class LoginResponse : AccountResponse
    {
        public string SessionId { get; set; }
        public UserAccount User { get; set; }
    }

    public class UserAccount
    {
        public string UserId { get; set; }
        public string Username { get; set; }
        public int UserNumber { get; set; }
        public string ProfileUrl { get; set; }
    }
}
