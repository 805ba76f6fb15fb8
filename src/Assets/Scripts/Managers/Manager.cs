using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Scene singleton base: the first instance to wake registers itself and runs Prepare once;
    /// later copies destroy their whole GameObject.
    /// </summary>
    public class Manager<T> : PreparableMBWraper where T : PreparableMBWraper
    {
        private static T instance;

        public static bool Prepared()
        {
            return instance != null;
        }

        public static T Instance()
        {
            if (!Prepared())
            {
                // Lazy lookup covers callers that run before this object's Awake; a found instance
                // is cached but not prepared here.
                instance = FindObjectOfType(typeof(T)) as T;
                if (!Prepared())
                {
                    Debug.LogError("There needs to be one active " + typeof(T) + " script on a GameObject in your scene.");
                }
            }
            return instance;
        }

        public void Awake()
        {
            if (instance == null)
            {
                instance = this as T;
                Prepare();
            }
            else if (instance != this)
            {
                // Destroying the GameObject rather than the component also removes any other
                // components on a duplicate.
                Destroy(gameObject);                                                                  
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
