/*
 * Holds one gallery model: its id, name, creator, category, counters, three dates, two images and
 * status flags. Static Map overloads build it from UserModel, whose dates are Unix milliseconds,
 * and from the backend GalleryModel, whose dates are already DateTime. Two more overloads
 * translate category filters and backend categories into the nested CategoryEnum. Most properties
 * have private setters, so once an instance is built only Category and DownloadCount can be
 * changed from outside. ToString and ToJson give debug text and indented JSON.
 */
using System;
using Newtonsoft.Json;
using Studio.Backend.Model;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;

namespace Script.DataModels
{
    public class UploadedModel
    {
        /// <summary>
        /// All parameters are optional; the Map overloads call it with none and then set properties
        /// through an object initializer, which can reach the private setters because it runs
        /// inside this class.
        /// </summary>
        public UploadedModel(int modelId = default, string modelName = default, User creator = default,
            CategoryEnum? category = default, int viewCount = default, int downloadCount = default,
            int likeCount = default, int commentCount = default, DateTime creationDate = default,
            DateTime publishDate = default, DateTime modifiedDate = default, ImageFile mainImage = default,
            ImageFile mainThumbnail = default, bool isDownloadable = default, bool isPartsListAvailable = default,
            bool isForcedPrivate = default, bool isPublished = default, bool isModelLiked = default)
        {
            ModelId = modelId;
            ModelName = modelName;
            Creator = creator;
            Category = category;
            ViewCount = viewCount;
            DownloadCount = downloadCount;
            LikeCount = likeCount;
            CommentCount = commentCount;
            CreationDate = creationDate;
            PublishDate = publishDate;
            ModifiedDate = modifiedDate;
            MainImage = mainImage;
            MainThumbnail = mainThumbnail;
            IsDownloadable = isDownloadable;
            IsPartsListAvailable = isPartsListAvailable;
            IsForcedPrivate = isForcedPrivate;
            IsPublished = isPublished;
            IsModelLiked = isModelLiked;
        }

        public int ModelId { get; private set; }

        public string ModelName { get; private set; }

        public User Creator { get; private set; }

        /// <summary>
        /// Nullable, and left null by the UserModel mapping, which sets no category.
        /// </summary>
        public CategoryEnum? Category { get; set; }

        public int ViewCount { get; private set; }

        /// <summary>
        /// One of only two public setters, so outside code can update the download count after
        /// mapping.
        /// </summary>
        public int DownloadCount { get; set; }

        public int LikeCount { get; private set; }

        public int CommentCount { get; private set; }

        public DateTime CreationDate { get; private set; }

        public DateTime PublishDate { get; private set; }

        public DateTime ModifiedDate { get; private set; }

        public ImageFile MainImage { get; private set; }

        public ImageFile MainThumbnail { get; private set; }

        public bool IsDownloadable { get; private set; }

        public bool IsPartsListAvailable { get; private set; }

        public bool IsForcedPrivate { get; private set; }

        /// <summary>
        /// Derived from a status field in both Map overloads rather than copied.
        /// </summary>
        public bool IsPublished { get; private set; }

        public bool IsModelLiked { get; private set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // The header reads GalleryModel, not UploadedModel, so look for that name in debug
            // logs.
            sb.Append("class GalleryModel {\n");
            sb.Append("  ModelId: ").Append(ModelId).Append("\n");
            sb.Append("  ModelName: ").Append(ModelName).Append("\n");
            // Creator, MainImage and MainThumbnail append their own multi-line ToString text; a
            // null one, or a null Category, appends nothing after the colon.
            sb.Append("  Creator: ").Append(Creator).Append("\n");
            sb.Append("  Category: ").Append(Category).Append("\n");
            sb.Append("  ViewCount: ").Append(ViewCount).Append("\n");
            sb.Append("  DownloadCount: ").Append(DownloadCount).Append("\n");
            sb.Append("  LikeCount: ").Append(LikeCount).Append("\n");
            sb.Append("  CommentCount: ").Append(CommentCount).Append("\n");
            sb.Append("  CreationDate: ").Append(CreationDate).Append("\n");
            sb.Append("  PublishDate: ").Append(PublishDate).Append("\n");
            sb.Append("  ModifiedDate: ").Append(ModifiedDate).Append("\n");
            sb.Append("  MainImage: ").Append(MainImage).Append("\n");
            sb.Append("  MainThumbnail: ").Append(MainThumbnail).Append("\n");
            sb.Append("  IsDownloadable: ").Append(IsDownloadable).Append("\n");
            sb.Append("  IsPartsListAvailable: ").Append(IsPartsListAvailable).Append("\n");
            sb.Append("  IsForcedPrivate: ").Append(IsForcedPrivate).Append("\n");
            sb.Append("  IsPublished: ").Append(IsPublished).Append("\n");
            sb.Append("  IsModelLiked: ").Append(IsModelLiked).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Category is written as its name, such as "Vehicle", because CategoryEnum carries
            // StringEnumConverter.
            return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Translates a filter value to a category. Most names match one to one, but Scene becomes
        /// Space and Daily becomes Life. Any other filter value falls to the default branch and
        /// gives Unknown.
        /// </summary>
        public static CategoryEnum Map(CategoryFilter categoryFilter)
        {
            CategoryEnum cat;
            switch (categoryFilter)
            {
                case CategoryFilter.Vehicle:
                    {
                        cat = CategoryEnum.Vehicle;
                        break;
                    }
                case CategoryFilter.Mecha:
                    {
                        cat = CategoryEnum.Mecha;
                        break;
                    }
                case CategoryFilter.Building:
                    {
                        cat = CategoryEnum.Building;
                        break;
                    }
                case CategoryFilter.Scene:
                    {
                        cat = CategoryEnum.Space;
                        break;
                    }
                case CategoryFilter.Animal:
                    {
                        cat = CategoryEnum.Animal;
                        break;
                    }
                case CategoryFilter.Character:
                    {
                        cat = CategoryEnum.Character;
                        break;
                    }
                case CategoryFilter.Seasonal:
                    {
                        cat = CategoryEnum.Seasonal;
                        break;
                    }
                case CategoryFilter.Daily:
                    {
                        cat = CategoryEnum.Life;
                        break;
                    }
                case CategoryFilter.Misc:
                    {
                        cat = CategoryEnum.Misc;
                        break;
                    }
                case CategoryFilter.StaffPicks:
                    {
                        // StaffPicks can come only from this overload; the backend category
                        // mapping below has no case for it.
                        cat = CategoryEnum.StaffPicks;
                        break;
                    }
                default: cat = CategoryEnum.Unknown; break;
            }

            return cat;
        }


        /// <summary>
        /// The creator comes from the nested UserBuilder.User, so a null UserBuilder throws
        /// NullReferenceException.
        /// </summary>
        public static UploadedModel Map(UserModel model)
        {
            // A null ModifiedDate becomes default(DateTime), which is DateTime.MinValue; otherwise
            // the value is read as milliseconds since the Unix epoch, so 60000 gives one minute
            // past the epoch. DateTimeOffset.DateTime drops the zero offset, leaving a DateTime of
            // kind Unspecified that holds UTC clock time.
            DateTime modifiedDate = model.ModifiedDate == null
                ? default
                : DateTimeOffset.FromUnixTimeMilliseconds((long)model.ModifiedDate).DateTime;
            // PublishDate follows the same rule, with null becoming DateTime.MinValue.
            DateTime publishDate = model.PublishDate == null
                ? default
                : DateTimeOffset.FromUnixTimeMilliseconds((long)model.PublishDate).DateTime;

            // CreationDate is converted without a null check, unlike the other two dates.
            // IsPublished is true only when ModelStatus equals 1.
            return new UploadedModel()
            {
                ModelId = model.ModelId,
                ModelName = model.ModelName,
                Creator = User.Map(model.UserBuilder.User),
                ViewCount = model.ViewCount,
                DownloadCount = model.DownloadCount,
                LikeCount = model.LikesCount,
                CommentCount = model.CommentsCount,
                CreationDate = DateTimeOffset.FromUnixTimeMilliseconds(model.CreationDate).DateTime,
                ModifiedDate = modifiedDate,
                PublishDate = publishDate,
                MainImage = ImageFile.Map(model.MainImage),
                MainThumbnail = ImageFile.Map(model.MainThumbnail),
                IsDownloadable = model.IsDownloadable,
                IsPartsListAvailable = model.CanShowPartList,
                IsForcedPrivate = model.IsForcedPrivate,
                IsPublished = model.ModelStatus == 1,
                IsModelLiked = model.IsModelLiked
            };
        }

        /// <summary>
        /// Dates and counters copy across unchanged, and the category goes through the nullable
        /// overload below. IsModelLiked is false in every result. IsPublished is true only when
        /// PublishStatus equals Publish.
        /// </summary>
        public static UploadedModel Map(Studio.Backend.Model.GalleryModel model)
        {
            return new UploadedModel()
            {
                ModelId = model.ModelId,
                ModelName = model.ModelName,
                Creator = User.Map(model.Creator),
                Category = Map(model.Category),
                ViewCount = model.ViewCount,
                DownloadCount = model.DownloadCount,
                LikeCount = model.LikeCount,
                CommentCount = model.CommentCount,
                CreationDate = model.CreationDate,
                ModifiedDate = model.ModifiedDate,
                PublishDate = model.PublishDate,
                MainImage = ImageFile.Map(model.MainImage),
                MainThumbnail = ImageFile.Map(model.MainThumbnail),
                IsDownloadable = model.IsDownloadable,
                IsPartsListAvailable = model.IsPartsListAvailable,
                IsForcedPrivate = model.IsForcedPrivate,
                IsPublished = model.PublishStatus.Equals(Studio.Backend.Model.GalleryModel.PublishStatusEnum.Publish),
                IsModelLiked = false
            };
        }

        /// <summary>
        /// A null input, or any value without a case, returns Unknown; every listed backend value
        /// maps to the member of the same name, so Life stays Life.
        /// </summary>
        public static CategoryEnum Map(Studio.Backend.Model.GalleryModel.CategoryEnum? categoryEnum)
        {
            if (categoryEnum != null)
            {
                switch (categoryEnum)
                {
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Vehicle: return CategoryEnum.Vehicle; 
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Space: return CategoryEnum.Space;
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Mecha: return CategoryEnum.Mecha; 
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Building: return CategoryEnum.Building; 
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Animal: return CategoryEnum.Animal; 
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Character: return CategoryEnum.Character;
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Seasonal: return CategoryEnum.Seasonal;
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Life: return CategoryEnum.Life;
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Misc: return CategoryEnum.Misc;
                    case Studio.Backend.Model.GalleryModel.CategoryEnum.Unknown: return CategoryEnum.Unknown;
                }
            }

            return CategoryEnum.Unknown;
        }
        
        /// <summary>
        /// StringEnumConverter makes Newtonsoft write and read these members by name. StaffPicks
        /// sits at 2000, apart from the dense 1 to 10 range, so casting it to int gives 2000. No
        /// member is 0, so default(CategoryEnum) is an unnamed value.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum CategoryEnum
        {
            [System.Runtime.Serialization.EnumMember(Value = "Vehicle")] Vehicle = 1,
            [System.Runtime.Serialization.EnumMember(Value = "Space")] Space = 2,
            [System.Runtime.Serialization.EnumMember(Value = "Mecha")] Mecha = 3,
            [System.Runtime.Serialization.EnumMember(Value = "Building")] Building = 4,
            [System.Runtime.Serialization.EnumMember(Value = "Animal")] Animal = 5,
            [System.Runtime.Serialization.EnumMember(Value = "Character")] Character = 6,
            [System.Runtime.Serialization.EnumMember(Value = "Seasonal")] Seasonal = 7,
            [System.Runtime.Serialization.EnumMember(Value = "Life")] Life = 8,
            [System.Runtime.Serialization.EnumMember(Value = "Misc")] Misc = 9,
            /// <summary>
            /// Both category Map overloads return this as their fallback.
            /// </summary>
            [System.Runtime.Serialization.EnumMember(Value = "Unknown")] Unknown = 10,
            [System.Runtime.Serialization.EnumMember(Value = "StaffPicks")] StaffPicks = 2000
        }
    }
}
