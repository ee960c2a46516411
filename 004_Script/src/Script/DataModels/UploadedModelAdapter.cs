/*
 * Lets a gallery model be handled as a UserModel. It derives from UserModel, fills the inherited
 * counters and flags from either source type, and adds its own read-only creator, dates, images
 * and publish flag in this namespace's types. LikeCount and CommentCount read back the inherited
 * LikesCount and CommentsCount.
 */
using System;
using Studio.Backend.Model;
using Studio.NorveVik.Models.Gallery;

namespace Script.DataModels
{
    public class UploadedModelAdapter : UserModel
    {
        public User Creator { get; }

        /// <summary>
        /// CreationDate, PublishDate, ModifiedDate, MainImage and MainThumbnail hide the UserModel
        /// members of the same names. Code that holds the object through a UserModel reference
        /// reads the base values, which neither constructor sets.
        /// </summary>
        public DateTime CreationDate { get; }

        public DateTime PublishDate { get; }

        public DateTime ModifiedDate { get; }

        public ImageFile MainImage { get; }

        public ImageFile MainThumbnail { get; }

        public bool IsPartsListAvailable { get; }

        public bool IsPublished { get; }

        public new int LikeCount => LikesCount;

        public new int CommentCount => CommentsCount;

        /// <summary>
        /// Builds from the backend model, mapping the creator and images and setting IsModelLiked
        /// false.
        /// </summary>
        public UploadedModelAdapter(Studio.Backend.Model.GalleryModel model)
        {
            ModelId = model.ModelId;
            ModelName = model.ModelName;
            ViewCount = model.ViewCount;
            DownloadCount = model.DownloadCount;
            LikesCount = model.LikeCount;
            CommentsCount = model.CommentCount;
            IsModelLiked = false;
            Creator = User.Map(model.Creator);
            CreationDate = model.CreationDate;
            PublishDate = model.PublishDate;
            ModifiedDate = model.ModifiedDate;
            MainImage = ImageFile.Map(model.MainImage);
            MainThumbnail = ImageFile.Map(model.MainThumbnail);
            IsDownloadable = model.IsDownloadable;
            IsPartsListAvailable = model.IsPartsListAvailable;
            IsPublished = model.PublishStatus == Studio.Backend.Model.GalleryModel.PublishStatusEnum.Publish;
        }

        /// <summary>
        /// Builds from the other GalleryModel, copying the creator and images directly; a null
        /// PublishDate becomes DateTime.MinValue.
        /// </summary>
        public UploadedModelAdapter(GalleryModel model)
        {
            ModelId = model.ModelId;
            ModelName = model.ModelName;
            ViewCount = model.ViewCount;
            DownloadCount = model.DownloadCount;
            LikesCount = model.LikeCount;
            CommentsCount = model.CommentCount;
            IsModelLiked = model.IsModelLiked;
            Creator = model.Creator;
            CreationDate = model.CreationDate;
            PublishDate = model.PublishDate ?? default;
            ModifiedDate = model.ModifiedDate;
            MainImage = model.MainImage;
            MainThumbnail = model.MainThumbnail;
            IsDownloadable = model.IsDownloadable;
            IsPartsListAvailable = model.IsPartsListAvailable;
            IsPublished = model.IsPublished;
        }
    }
}
