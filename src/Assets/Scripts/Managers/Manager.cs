using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Scene singleton base: the first instance to wake registers itself, stays across scene loads and
    /// runs Prepare once; later copies destroy their whole GameObject.
    /// </summary>
    public class Manager<T> : PreparableMBWraper where T : PreparableMBWraper
    {
        private static T instance;
        private bool prepared;

        public static bool Prepared()
        {
            return instance != null;
        }

        public static T Instance()
        {
            if (!Prepared())
            {
                // Lazy lookup covers callers that run before this object's Awake; a found instance
                // is prepared here, and its Awake then skips Prepare.
                instance = FindObjectOfType(typeof(T)) as T;
                if (!Prepared())
                {
                    Debug.LogError("There needs to be one active " + typeof(T) + " script on a GameObject in your scene.");
                }
                else
                {
                    (instance as Manager<T>).PrepareOnce();
                }
            }
            return instance;
        }

        public void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this as T;
                DontDestroyOnLoad(gameObject);
                PrepareOnce();
            }
            else
            {
                // Destroying the GameObject rather than the component also removes any other
                // components on a duplicate.
                Destroy(gameObject);                                                                  
            }
        }

        private void PrepareOnce()
        {
            if (!prepared)
            {
                prepared = true;
                Prepare();
            }
        }

        public virtual void PrepareToStartSession()
        {
        }
    }

    public class PreparableMBWraper : MonoBehaviourWrapper
    {
        protected virtual void Prepare()
        {
        }
    }
}
