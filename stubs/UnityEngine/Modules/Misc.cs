// Stand-in for Unity: device enums, asset bundles (files only, no contents), video player, and namespace holders.
using System.IO;
namespace UnityEngine
{
    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class AssetBundle : Object
    {
        // A bundle for a file that exists; its contents are not read.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null };
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
namespace UnityEngine.Video { public class VideoPlayer : Behaviour { } }
namespace UnityEngine.Scripting.APIUpdating { public class MovedFromAttribute : System.Attribute { public MovedFromAttribute(string sourceNamespace) { } } }
namespace UnityEngine.Assertions { public static class Assert { } }
