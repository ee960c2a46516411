/*
 * Holds a user's id, name and avatar URL plus a profile image id and revision, and builds one from
 * three source types. ToString prints only the id, name and avatar, while ToJson serializes all
 * five public properties.
 */
using Newtonsoft.Json;
using Studio.Backend.Model;

namespace Script.DataModels
{
    public class User
    {
        /// <summary>
        /// The constructor covers only three of the five properties; the profile fields stay 0
        /// unless set afterwards.
        /// </summary>
        public User(int userId = default, string username = default, string avatarUrl = default)
        {
            UserId = userId;
            Username = username;
            AvatarUrl = avatarUrl;
        }

        public int UserId { get; set; }

        public string Username { get; set; }

        public string AvatarUrl { get; set; }

        /// <summary>
        /// The header text reads PriviNexUser, not User, so look for that name in debug logs.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class PriviNexUser {\n");
            sb.Append("  UserId: ").Append(UserId).Append("\n");  
            sb.Append("  Username: ").Append(Username).Append("\n");  
            sb.Append("  AvatarUrl: ").Append(AvatarUrl).Append("\n");  
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public int ProfileImageId { get; set; }

        public int ProfileRevision { get; set; }
        
        /// <summary>
        /// This overload and the next copy id, name and avatar; a null argument to any overload
        /// throws NullReferenceException.
        /// </summary>
        public static User Map(Studio.BFF.Model.PriviNexUserDTO user)
        {
            return new User(user.UserId, user.Username, user.AvatarUrl);
        }

        public static User Map(PriviNexUser user)
        {
            return new User()
            {
                UserId = user.UserId,
                Username = user.Username,
                AvatarUrl = user.AvatarUrl
            };
        }

        /// <summary>
        /// Copies the profile image id and revision instead of an avatar, so AvatarUrl stays null;
        /// the source's UserName fills Username.
        /// </summary>
        public static User Map(Studio.NorveVik.Models.Gallery.User user)
        {
            return new User()
            {
                UserId = user.UserId,
                Username = user.UserName,
                ProfileImageId = user.ProfileImageId,
                ProfileRevision = user.ProfileRevision,
            };
        }
    }
}
