/*
 * Declares an empty user type; WindowsPlatformManager's GetPrimaryUser returns it, always as null.
 */
namespace Briteto.ContentLibrary.Compliance
{
    public class User
    {
    }
}
