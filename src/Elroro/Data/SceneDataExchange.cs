using UnityEngine;

namespace Elroro.Data
{
    /// <summary>
    /// Carries the data and params the title scene loaded into the main scene. Writers and readers
    /// take Lock first.
    /// </summary>
    public class SceneDataExchange : MonoBehaviour
    {
        public readonly object Lock = new object();
        public GameData Data;
        public GameParams Params;
        public bool IsReady;
    }
}
