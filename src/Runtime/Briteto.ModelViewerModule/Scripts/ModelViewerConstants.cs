/*
 * Holds the string names of the model viewer's input map and its input actions, which are passed
 * to the input manager when reading axes.
 */
namespace Briteto.ContentLibrary.ModelViewerModule
{
    public abstract class ModelViewerInputMaps
    {
	    public const string ModelViewer = "Model Viewer";
    }
    
    /// <summary>
    /// The camera controller reads the first four names: orbit, dolly and focus offset.
    /// </summary>
    public abstract class ModelViewerInputActions
    {
	    public const string OrbitCameraHorizontal = "OrbitCameraHorizontal";
	    public const string OrbitCameraVertical = "OrbitCameraVertical";
	    public const string DollyCameraZ = "DollyCameraZ";
	    public const string MoveFocusOffset = "MoveFocusOffset";
	    public const string RotateObject = "RotateObject";
	    public const string LoadNextObject = "LoadNextObject";
	    public const string LoadPrevObject = "LoadPrevObject";
	    public const string PlayAnimation = "PlayAnimation";
	    public const string StopAnimation = "StopAnimation";
	    public const string NextAnimation = "NextAnimation";
	    public const string PrevAnimation = "PrevAnimation";
    }
}
