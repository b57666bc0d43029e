namespace Briteto.ContentLibrary.SaveGameModule
{

    /// <summary>
    /// Brief: Handles actions when out of memory popup is opened. Add to Out of Memory popup.
    /// </summary>
    public class OutOfMemoryButton : BritetoScreen
    {
        public override bool IsPaused()
        {
            return false;
        }
    }
}
