/*
 * Saves, reads and forgets login info; GetSavedLoginInfo returns a bool with out values.
 */
namespace Script.Services
{
    public interface ISaveLoginInfoService
    {
        bool IsLoginInfoSaved { get; }
        void SaveLoginInfo(string username, string password);
        bool GetSavedLoginInfo(out string username, out string password);
        void ForgetLoginInfo();
    }
}
