/*
 * Enemy that reacts when its target touches it. If the player is falling, the spider dies, raises
 * a SpiderKilled event and bounces the player. Otherwise it plays Attack, turns invulnerable and
 * kills the player. Either way its path stops. Update calls Attack once, on the first frame the
 * target is more than bulletTriggerOffset to its right.
 */
using UnityEngine;

namespace Enemy
{
    public class Spider : Enemy
    {
        public float bulletTriggerOffset = 3;
        protected void OnTriggerEnter2D(Collider2D c)
        {
            if (c.gameObject == target && !IsDestroyed())
            {
                if (GameObjects.GetPlayer()?.IsFalling() == true)
                {
                    Die();

                    Assets.Scripts.Managers.EventManager.TriggerEvent(
                        "GameplayEvent",
                        new Assets.Scripts.Quests.GameplayEvent(Assets.Scripts.Quests.GameplayEventType.SpiderKilled));
                    GameObjects.GetPlayer()?.ForceJump();
                }
                else
                {
                    if (animator != null) animator.SetTrigger("Attack");
                    // Turning invulnerable keeps a later Die from harming a spider that has
                    // already killed the player.
                    vulnerable = false;
                    attacked = true;
                    GameObjects.GetPlayer()?.Die();
                }

                MovementPathBase path = GetComponent<MovementPathBase>();
                if (path != null) path.StopMoving();
            }
        }

        private void Update()
        {

            if (!attacked && target != null)
            {
                if (transform.position.x + bulletTriggerOffset < target.transform.position.x)
                {
                    attacked = true;
                    Attack();
                }
            }
        }
    }
}
