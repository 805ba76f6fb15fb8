/*
 * Flying enemy that dies when the player touches it while rolling, raising a DragonflyKilled
 * gameplay event first, and kills the player on any other touch. It keeps following its path while
 * its death sequence plays.
 */
using UnityEngine;
using System.Collections;

namespace Enemy
{
    public class Dragonfly : Enemy
    {
        public override void Reset()
        {
            base.Reset();
            // This overrides the value set by base.Reset, so Hide does not stop the path.
            stopMovingAfterWhileDying = false;
        }
        protected override IEnumerator Init()
        {
            stopMovingAfterWhileDying = false;
            return base.Init();
        }
        protected void OnTriggerEnter2D(Collider2D c)
        {
            // when collides with an object with the tag Player, do this
            if (c.CompareTag("Player"))
            {
                if (GameObjects.GetPlayer()?.GetState() == Player.State.Roll)
                {
                    Assets.Scripts.Managers.EventManager.TriggerEvent(
                        "GameplayEvent",
                        new Assets.Scripts.Quests.GameplayEvent(Assets.Scripts.Quests.GameplayEventType.DragonflyKilled)
                        );
                    // Die respects vulnerability and the remaining hp.
                    Die();
                }
                else
                {
                    GameObjects.GetPlayer()?.Die();
                }
            }
        }
    }
}
