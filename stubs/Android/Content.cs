// Stand-in for the Android platform (host): the application context.
namespace Android.Content
{
    public class Context
    {
    }
}
