using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface ILoginStartupService
    {
        /// <summary>
        /// Load saved login info and attempt to login.
        /// </summary>
        /// <remarks>To be used at studio start </remarks>
        UniTask LoginWithSavedInfoAsync();
    }
}
