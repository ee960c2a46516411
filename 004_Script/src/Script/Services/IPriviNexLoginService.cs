/*
 * Login state, the logged-in UserAccount, and async login and logout; machineID is optional on
 * login.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Account;

namespace Script.Services
{
    public interface IPriviNexLoginService
    {
        UserAccount LoggedInUser { get; }
        
        bool IsLoggedIn { get; }
        
        UniTask<LoginResponse> LoginAsync(string username, string password, string machineID = null);
        
        UniTask Logout();
    }
}
