namespace Briteto.ContentLibrary
{
    /// <summary>
    /// What SceneStructureBase does when its scene begins.
    /// </summary>
    public enum SceneStructureLoadType
    {
        OnButton,
        MainMenu,
        TitleScreen
    }
}
