/*
 * Holds a model's basic data, thumbnail and lazily loaded detail, and raises DataChangedEvent when
 * its view count or like state changes. The derived properties fall back to null, -1 and false
 * when no basic data is set.
 */
using System;
using Studio.NorveVik.Models.Gallery;

public class StudioModelInfo
{
    public enum ChangedData
    {
        LikeStatus,
        ViewCount
    }

    /// <summary>
    /// Subscribers learn which kind of data changed.
    /// </summary>
    public Action<ChangedData> DataChangedEvent;

    public UserModel ModelBasic;

    public UnityEngine.Texture2D thumbnail;

    /// <summary>
    ///     模型标题
    /// </summary>
    public string Title => ModelBasic?.ModelName;

    /// <summary>
    ///     收到的喜欢数量总数
    /// </summary>
    public int NumOfLikes => ModelBasic?.LikesCount ?? -1;

    /// <summary>
    ///     是否已喜欢
    /// </summary>
    public bool IsLiked => ModelBasic == null ? false : ModelBasic.IsModelLiked;

    /// <summary>
    ///     模型详细信息
    /// </summary>
    public UserModelDetail ModelDetail { get; set; }

    /// <summary>
    ///     模型详细信息是否准备好
    /// </summary>
    public bool IsReadyModelDetail => ModelDetail != null;

    private string uid;

    public void NotifyViewCountChange()
    {
        DataChangedEvent?.Invoke(ChangedData.ViewCount);
    }

    public void NotifyLikeStatusChange()
    {
        DataChangedEvent?.Invoke(ChangedData.LikeStatus);
    }
}
