/*
 * Supplies the current ApplicationContext through one parameterless getter.
 */
namespace Script.Services.ApplicationContextService
{
    public interface IApplicationContextService
    {
        ApplicationContext GetApplicationContext();
    }
}
