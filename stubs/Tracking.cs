// Stand-in for the analytics service: no service here, so each call logs one line.
namespace Elroro
{
    public static class Tracking
    {
        public static void CheckDeps()
        {
            UnityEngine.Debug.Log("Tracking: dependencies checked");
        }

        public static void SendEvent(string category, string action, string label)
        {
            UnityEngine.Debug.LogFormat("Tracking: {0}/{1}/{2}", category, action, label);
        }
    }
}
