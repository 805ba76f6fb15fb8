/*
 * Turns timed attack windows into obstacle destruction. CreateBullet opens a window and schedules
 * DestroyBulletIfNeeded after duration. While bulletCount is positive, any destroyable obstacle
 * touching the weapon's trigger is reported as StoneDestroyed, marked destroyed and
 * force-destroyed, and one bullet is used up.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Quests;

namespace Player
{
    public class Weapon : MonoBehaviourWrapper {
        public Animator attackEffect;
        protected ContactFilter2D contactFilter;
        protected int bulletCount;
        /// <summary>
        /// Counts expiries still pending, so an expiry can tell whether a hit already used its
        /// bullet.
        /// </summary>
        protected int actuallBulletCount;

        protected Collider2D[] overlappingColliders = new Collider2D[10];

        protected override IEnumerator Init() {
            contactFilter.useTriggers = true;
            yield return null;
        }

        public bool IsAvailable() {
            return bulletCount > 0;
        }

        public void CreateBullet(float duration) {
            bulletCount++; actuallBulletCount++;
            // Invoke calls the method by name, so renaming DestroyBulletIfNeeded stops bullets
            // expiring.
            Invoke("DestroyBulletIfNeeded", duration);
            if (attackEffect != null) {
                GameObjects.TriggerAnimatorIfItExists(attackEffect, "Attack");
            }
        }

        public void DestroyBullet() {
            bulletCount--;
            if (attackEffect != null) {
                GameObjects.TriggerAnimatorIfItExists(attackEffect, "StopAttack");
            }
        }

        public void DestroyBulletIfNeeded() {
            // Equal counts mean no hit used this bullet, so it is taken away. For one bullet
            // followed by a hit, the counts are 0 and 1, and the expiry only lowers
            // actuallBulletCount.
            if (actuallBulletCount == bulletCount) bulletCount--;
            actuallBulletCount--;
        }

        void OnTriggerEnter2D(Collider2D c) {
            HandleCollision(c);
        }

        /// <summary>
        /// Stay also fires, so an obstacle already inside the trigger is hit as soon as a bullet is
        /// created.
        /// </summary>
        void OnTriggerStay2D(Collider2D c) {
            HandleCollision(c);
        }

        private void HandleCollision(Collider2D c) {
            var tag = c.gameObject.tag;
            // The destroyed check keeps an obstacle from being counted again on later stay frames.
            if (tag == "DestroyableObstacle" && ! GameObjects.IsDestroyed(c.gameObject) && IsAvailable()) {
                    ObstacleCollision(c);
            }
        }

        private void ObstacleCollision(Collider2D obstacle) {
            GameObject obstacleGameObject = obstacle.gameObject;
            if (obstacle.CompareTag("DestroyableObstacle")) {
                GameManager().PutEvent(new GameplayEvent(GameplayEventType.StoneDestroyed));
                SaveAndMarkAsDestroyed(obstacleGameObject);
                DestroyBullet();
                obstacleGameObject.GetComponent<DestroyableObstacle>().ForceDestroy();
            }
        }
    }
}
