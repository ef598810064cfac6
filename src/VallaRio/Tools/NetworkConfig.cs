/*
 * Declares NetworkConfig.InitNetwork and an internal WebApi class, both with empty bodies.
 */
namespace VallaRio.Tools
{
    public static class NetworkConfig
    {
        public static void InitNetwork()
        {
        }
    }
    class WebApi
    {
        public WebApi()
        {
        }
    }
}
