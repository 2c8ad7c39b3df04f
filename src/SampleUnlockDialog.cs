/// <summary>
/// Presents a cream sample that has been unlocked. It starts hidden until opened.
/// </summary>
public class SampleUnlockDialog : DialogUI
{
    public void InitializeUI()
    {
        HideUI();
    }
}
