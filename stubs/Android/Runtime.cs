// Stand-in for the Android platform (host): the resource id table has nothing to update off-device.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
