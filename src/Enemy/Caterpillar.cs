using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// An enemy that rises, lowers itself and attacks on its path's vertex actions (invoked by
    /// name). Its attack breaks the next stone in the level, as the player's shot does.
    /// </summary>
    public class Caterpillar : Enemy
    {
        public void Rise()
        {
            SetRisen(true);
        }

        public void Unrise()
        {
            SetRisen(false);
        }

        public void AttackStanding()
        {
            Rise();
            Attack();
        }

        public override void Attack()
        {
            if (animator != null) GameObjects.TriggerAnimatorIfItExists(animator, "Attack");
            DestroyableObstacle stone = DestroyableObstacle.Head();
            if (stone != null)
            {
                SaveAndMarkAsDestroyed(stone.gameObject);
                stone.ForceDestroy();
            }
        }

        private void SetRisen(bool risen)
        {
            if (animator != null && GameObjects.AnimatorHasParam(animator, "Rise"))
            {
                animator.SetBool("Rise", risen);
            }
        }
    }
}
