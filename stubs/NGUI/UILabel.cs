// Stand-in for NGUI: UILabel keeps its text and font settings and measures them with NGUIText; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    public int fontSize = 16;
    public FontStyle fontStyle;
    public int spacingX;
    public int spacingY;
    public int maxLineCount;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public Overflow overflowMethod;
    public string ellipsisText = "...";
    public bool useEllipsisText;
    public Object ambigiousFont;
    int mFinalFontSize;
    Vector2 mPrinted;

    public string text
    {
        get => mText;
        set
        {
            mText = value ?? "";
            ProcessText();
        }
    }

    // A label is a link when its text holds link markup.
    public bool mIsALink => mText.Contains("[url=");

    public int defaultFontSize => fontSize;

    public int finalFontSize => mFinalFontSize > 0 ? mFinalFontSize : fontSize;

    public Vector2 printedSize
    {
        get
        {
            ProcessText();
            return mPrinted;
        }
    }

    // Measures the text; ShrinkContent lowers the font size until it fits, the Resize modes resize the label.
    public void ProcessText(bool legacyMode = false, bool full = true)
    {
        mFinalFontSize = fontSize;
        for (;;)
        {
            UpdateNGUIText();
            mPrinted = NGUIText.CalculatePrintedSize(mText, overflowMethod != Overflow.ResizeFreely, out int lines);
            if (overflowMethod != Overflow.ShrinkContent || mFinalFontSize <= 1) break;
            if (mPrinted.x <= mWidth && mPrinted.y <= mHeight && (maxLineCount <= 0 || lines <= maxLineCount)) break;
            mFinalFontSize--;
        }
        if (overflowMethod == Overflow.ResizeFreely) Resize(Mathf.CeilToInt(mPrinted.x), Mathf.CeilToInt(mPrinted.y));
        else if (overflowMethod == Overflow.ResizeHeight) Resize(mWidth, Mathf.CeilToInt(mPrinted.y));
    }

    // Loads this label's settings into NGUIText for the measurements that follow.
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = finalFontSize;
        NGUIText.spacingX = spacingX;
        NGUIText.spacingY = spacingY;
        NGUIText.rectWidth = overflowMethod == Overflow.ResizeFreely ? int.MaxValue : mWidth;
        NGUIText.alignment = alignment;
    }

    public string GetUrlAtPosition(Vector3 worldPos)
    {
        UpdateNGUIText();
        Vector3 p = transform.InverseTransformPoint(worldPos) - localCorners[1];
        return NGUIText.GetUrlAt(mText, p.x, -p.y, mWidth);
    }
}
