/*
 * Stand-in for the game's Zorro.Core library: a singleton behaviour whose Awake makes it the
 * instance.
 */
namespace Zorro.Core
{
    public class Singleton<T> : UnityEngine.MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() => Instance = (T)this;
    }
}
