/*
 * Maps each Action value to a one-shot ScriptableObject that calls a named method on an enemy
 * component of a given type. GetAction creates the instance. Action looks up the component, calls
 * the method by name through Invoke with zero delay, logs a warning if the component is missing,
 * and then destroys the instance. Subclasses only set the method name in their constructor.
 */
using UnityEngine;

namespace Enemy
{
    public enum Action
    {
        AttackUpper,
        Attack,
        Die,
        Rise,
        Unrise
    }

    public class VertexAction : ScriptableObject
    {
        public virtual void Action(GameObject gameObject)
        {
            // Each instance runs once and is then destroyed, and MovementPath drops its reference
            // at the same time.
            Destroy(this);
        }

        public static VertexAction GetAction(Action action)
        {
            switch (action)
            {
                case global::Enemy.Action.AttackUpper:
                    return CreateInstance<AttackUpperVertexAction>();
                case global::Enemy.Action.Attack:
                    return CreateInstance<AttackVertexAction>();
                case global::Enemy.Action.Die:
                    return CreateInstance<DieVertexAction>();
                case global::Enemy.Action.Rise:
                    return CreateInstance<RiseVertexAction>();
                case global::Enemy.Action.Unrise:
                    return CreateInstance<UnriseVertexAction>();
                default:
                    // Any value without a case yields null, which MovementPath never fires.
                    return null;
            }
        }
    }

    public class EnemyVertexAction<T> : VertexAction where T : Enemy
    {
        // ReSharper disable once InconsistentNaming
        protected T enemy;
        protected string FunctionName;
        protected bool GetEnemyComponent(GameObject gameObject)
        {
            enemy = gameObject.GetComponent<T>();
            return enemy != null;
        }
        public override void Action(GameObject gameObject)
        {
            // The method is looked up by name at run time, so renaming it on the enemy breaks this
            // silently.
            if(GetEnemyComponent(gameObject))
                enemy.Invoke(FunctionName, 0);
            else
            {
                DebugInfo(gameObject);
            }
            base.Action(gameObject);
        }

        protected void DebugInfo(GameObject gameObject)
        {
            Debug.LogWarning($"{GetType()} is not valid action for object: {gameObject.name} type of: {gameObject.GetType()}" );
        }
    }

    public class AttackUpperVertexAction : EnemyVertexAction<Caterpillar>
    {
        private AttackUpperVertexAction()
        {
            FunctionName = "AttackStanding";
        }
    }

    public class AttackVertexAction : EnemyVertexAction<Enemy>
    {
        private AttackVertexAction()
        {
            FunctionName = "Attack";
        }
    }

    public class DieVertexAction : EnemyVertexAction<Enemy>
    {
        private DieVertexAction()
        {
            FunctionName = "ForceDie";
        }
    }

    public class UnriseVertexAction : EnemyVertexAction<Caterpillar>
    {
        private UnriseVertexAction()
        {
            FunctionName = "Unrise";
        }
    }

    public class RiseVertexAction : EnemyVertexAction<Caterpillar>
    {
        private RiseVertexAction()
        {
            FunctionName = "Rise";
        }
    }
}
