/// <summary>
/// A message box shown over the current screen, e.g. "MessageBox" with MessageBoxHeader,
/// MessageBoxBody and the MessageBoxOK button, which calls Next.
/// </summary>
public class Dialog : GUIElement
{
	public bool PromptSoundAllowed = true;

	/// <summary>
	/// Closes the box before running the next action, so the action may open it again.
	/// </summary>
	public override void Next()
	{
		ScreenManager.Instance().CloseDialog();
		base.Next();
	}
}
