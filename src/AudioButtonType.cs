/// <summary>
/// Holds the sound category that each pointer event of a button uses, with one preset per button
/// kind. Every preset leaves hover silent. Normal, CTA and CTP play their own category on press and
/// release and Normal on cancel; Inactive and Tab play only on press; None clears all four.
/// </summary>
[System.Serializable]
public class AudioButtonType
{
    public ButtonType OverSFX;
    public ButtonType DownSFX;
    public ButtonType UpSFX;
    public ButtonType CancelSFX;

    public void SetNormal()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.Normal;
        UpSFX = ButtonType.Normal;
        CancelSFX = ButtonType.Normal;
    }

    public void SetCTA()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.CTA;
        UpSFX = ButtonType.CTA;
        CancelSFX = ButtonType.Normal;
    }

    public void SetCTP()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.CTP;
        UpSFX = ButtonType.CTP;
        CancelSFX = ButtonType.Normal;
    }

    public void SetInactive()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.Inactive;
        UpSFX = ButtonType.None;
        CancelSFX = ButtonType.None;
    }

    public void SetTab()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.Tab;
        UpSFX = ButtonType.None;
        CancelSFX = ButtonType.None;
    }

    public void SetNone()
    {
        OverSFX = ButtonType.None;
        DownSFX = ButtonType.None;
        UpSFX = ButtonType.None;
        CancelSFX = ButtonType.None;
    }
}
