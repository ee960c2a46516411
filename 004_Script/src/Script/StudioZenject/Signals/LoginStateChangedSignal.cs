/*
 * Signal carrying the user account after a login state change.
 */
using Studio.NorveVik.Models.Account;

namespace Script.StudioZenject.Signals
{
    public class LoginStateChangedSignal
    {
        public UserAccount LoggedInUser { get; set; }
    }
}
