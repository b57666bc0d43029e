namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Small class to be used for static (global) BritetoSceneTransitionData for data passing between scenes.
    /// If you want a simple method of passing data between scenes, then this is the way to do it.
    /// This Can be extended to suit the needs of your game.
    /// You may create and assign BritetoSceneTransitionData to a static variable on SceneData or any other 
    /// class you like that is globally accessible (static).
    /// </summary>
    public class BritetoSceneTransitionData
    {
        public string SceneName;
    }
}
