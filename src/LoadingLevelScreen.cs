/// <summary>
/// Adds no members and inherits all its behaviour from SingleProgressBarScreen.
/// </summary>
public class LoadingLevelScreen : SingleProgressBarScreen
{
}
