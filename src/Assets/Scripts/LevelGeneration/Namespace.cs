// Named by using directives (GameSaveObject.cs, LevelSaveObject.cs); no type of the game lives here.
namespace Assets.Scripts.LevelGeneration
{
}
