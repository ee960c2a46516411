namespace Script.Services
{
    public partial interface IFileSystemService
    {
    }
}
