namespace Briteto.VELNETIX
{
    /// <summary>
    /// Standard initialisation fn
    /// </summary>
    public interface IInitialisable
    {
        /// <summary>
        /// Function to perform the initialisation logic
        /// </summary>
        void Initialise();
    }
}
