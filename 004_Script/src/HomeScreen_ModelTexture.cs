using System;
using UnityEngine;

/// <summary>
/// A gallery tile of the home screen, recycled by the scroll view: Index is the model it stands
/// for (-1 for none). It shows the model's thumbnail, title and like count, and raises OnClicked
/// for a click and OnLiked for the like button.
/// </summary>
public class HomeScreen_ModelTexture : MonoBehaviour
{
    public event Action<StudioModelInfo> OnClicked;
    public event Action<StudioModelInfo> OnLiked;
    public int Index = -1;
    [SerializeField] UITexture m_Texture;
    [SerializeField] UILabel m_Label_Title;
    [SerializeField] UILabel m_Label_Likes;
    [SerializeField] SBButton m_Button_Like;

    public StudioModelInfo ModelInfo { get; private set; }

    void Start()
    {
        if (m_Button_Like != null) EventDelegate.Add(m_Button_Like.onClick, () => { if (ModelInfo != null) OnLiked?.Invoke(ModelInfo); });
    }

    public void InitializeModelInfo(StudioModelInfo modelInfo)
    {
        ClearModelInfo();
        ModelInfo = modelInfo;
        modelInfo.DataChangedEvent += OnModelInfoChanged;
        if (m_Texture != null && modelInfo.thumbnail != null) m_Texture.mainTexture = modelInfo.thumbnail;
        if (m_Label_Title != null) m_Label_Title.text = modelInfo.Title;
        OnModelInfoChanged(StudioModelInfo.ChangedData.LikeStatus);
    }

    public void ClearModelInfo()
    {
        if (ModelInfo != null) ModelInfo.DataChangedEvent -= OnModelInfoChanged;
        ModelInfo = null;
        if (m_Label_Title != null) m_Label_Title.text = "";
        if (m_Label_Likes != null) m_Label_Likes.text = "";
    }

    void OnModelInfoChanged(StudioModelInfo.ChangedData changedData)
    {
        if (ModelInfo == null) return;
        if (m_Label_Likes != null) m_Label_Likes.text = Math.Max(ModelInfo.NumOfLikes, 0).ToString();
        if (m_Button_Like != null) m_Button_Like.IsChecked = ModelInfo.IsLiked;
    }

    void OnClick()
    {
        if (ModelInfo != null) OnClicked?.Invoke(ModelInfo);
    }

    void OnDestroy()
    {
        ClearModelInfo();
    }
}
