/*
 * Gallery model records as the service sends them: a summary with counts and images, a detail
 * subclass with contents and part totals, the list that carries summaries, and the nested builder,
 * user and file shapes. UserModelDetail.IsOwnedBy links a model to the signed-in account by
 * comparing ids.
 */
using Studio.NorveVik.Models.Account;

namespace Studio.NorveVik.Models.Gallery
{
    public class UserModel
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public int ModelStatus { get; set; }
        public UserBuilder UserBuilder { get; set; }
        public int ViewCount { get; set; }
        public int DownloadCount { get; set; }
        public int LikesCount { get; set; }
        public int CommentsCount { get; set; }
        public bool IsModelLiked { get; set; }
        public bool IsDownloadable { get; set; }
        public ModerationAction ModerationAction { get; set; }
        public int PreviousAccess { get; set; }
        /// <summary>Unix milliseconds.</summary>
        public long CreationDate { get; set; }
        /// <summary>
        /// Unlike CreationDate these are nullable, so an absent date stays null instead of reading
        /// as 0.
        /// </summary>
        public long? ModifiedDate { get; set; }
        public long? PublishDate { get; set; }
        public bool CanShowPartList { get; set; }
        public bool IsForcedPrivate { get; set; }
        public UploadedFile MainImage { get; set; }
        public UploadedFile MainThumbnail { get; set; }
    }

    public class UserModelDetail : UserModel
    {
        public string ModelFileName { get; set; }
        public int ItemsCount { get; set; }
        public int LotsCount { get; set; }
        public int ColorsCount { get; set; }
        public string[] CustomParts { get; set; }
        /// <summary>
        /// Both arrays start empty, so a newly constructed detail can be looped over without a null
        /// check.
        /// </summary>
        public ImageWithThumbnail[] Images { get; set; } = new ImageWithThumbnail[0];
        public UserModelContent[] UserModelContents { get; set; } = new UserModelContent[0];

        /// <summary>
        /// True only when account is non-null and the builder's user id equals account.UserNumber;
        /// a missing UserBuilder or User makes the left side null, which never equals an int, so
        /// the answer is false.
        /// </summary>
        public bool IsOwnedBy(UserAccount account)
        {
            return account != null && UserBuilder?.User?.UserId == account.UserNumber;
        }
    }

    public class UserModelList
    {
        public int StartIndex { get; set; }
        public int TotalCount { get; set; }
        public UserModel[] Models { get; set; }
    }

    public class UserBuilder
    {
        public User User { get; set; }
    }

    public class User
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int ProfileImageId { get; set; }
        public int ProfileRevision { get; set; }
    }

    public class UploadedFile
    {
        public string FileName { get; set; }
        public string Extension { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public int FileSize { get; set; }
        public string Url { get; set; }
    }

    public class ImageWithThumbnail
    {
        public UploadedFile Image { get; set; }
        public UploadedFile Thumbnail { get; set; }
    }

    public class UserModelContent
    {
        /// <summary>1 text, 2 image, 3 video link.</summary>
        public int ContentType { get; set; }
        public string Description { get; set; }
        public UploadedFile ContentImage { get; set; }
        public string VideoURL { get; set; }
    }

    public enum UserModelStatus
    {
        BuildOnline = 2, BuildOriginalInApp = 3
    }

    /// <summary>
    /// Only None = 0 is named; any other number stored in a ModerationAction keeps its value but
    /// has no name.
    /// </summary>
    public enum ModerationAction
    {
        None = 0
    }
}
