namespace Studio.Backend.Model
{
    /// <summary>
    /// A user of the online service, as the backend names a model's creator.
    /// </summary>
    public class PriviNexUser
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        public string AvatarUrl { get; set; }
    }
}
