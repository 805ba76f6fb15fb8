/*
 * Base enemy with lives, vulnerability and a death sequence. Start caches the particle system and
 * animator from the object or its children and defaults the target to the player. It then calls
 * Reset, which restores hp from livesCount, shows the sprites and resets the movement path and
 * animator. Die takes one hp when the enemy is vulnerable, and ForceDie takes it regardless. Once
 * hp drops below one, the enemy is saved as destroyed and Hide runs. Hide plays a Death animation
 * if there is one, stops the path when stopMovingAfterWhileDying is set, then hides the sprites
 * while the particles play out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Enemy
{
    public class Enemy : MonoBehaviourWrapper
    {
        public GameObject target;    // this is the player gameobject

        protected bool attacked;
        public int livesCount = 1;
        protected int hp;
        protected bool vulnerable;
        protected bool stopMovingAfterWhileDying;

        protected ParticleSystem particle;
        protected Animator animator;

        public void Start()
        {
            // particle caches the particle system from the enemy
            particle = GetComponent<ParticleSystem>();
            if (!particle) particle = GetComponentInChildren<ParticleSystem>();

            // animator
            animator = GetComponent<Animator>();
            if (!animator) animator = GetComponentInChildren<Animator>();

            // if the target value is null, sets it to the game object called Player
            if (!target) target = GameObjects.GetPlayer().gameObject;

            Reset();
        }
        public virtual void Reset()
        {
            // Cancels a death sequence that is still running, so a freshly reset enemy is not
            // hidden again.
            StopCoroutine("Hide");
            GameObjects.EnableSpriteRenderers(gameObject);
            attacked = false;
            hp = livesCount;
            vulnerable = true;
            stopMovingAfterWhileDying = true;
            GetComponent<MovementPathBase>()?.Reset();
            if (animator != null) animator.Rebind();
        }

        public override void ForceDestroy()
        {
            SaveAndMarkAsDestroyed(gameObject);
            StartCoroutine("Hide");
        }

        /// <summary>
        /// Example: with livesCount 2, the first Die takes hp from 2 to 1 and plays Hurt. The
        /// second takes it to 0, plays Hurt again and destroys the enemy.
        /// </summary>
        private void Die(bool force)
        {
            if (!force && !vulnerable)
                return;
            hp--;
            if (animator != null) animator.SetTrigger("Hurt");
            if (hp < 1)
                ForceDestroy();
        }

        public void Die()
        {
            Die(false);
        }

        public void ForceDie()
        {
            Die(true);
        }

        public virtual IEnumerator Hide()
        {
            var path = GetComponent<MovementPathBase>();
            if (animator != null && GameObjects.AnimatorHasState(animator, "Death") && GameObjects.AnimatorHasParam(animator, "Death"))
            {
                animator.SetTrigger("Death");
                // Waits first for the Death state to begin, then for it to end, before the path
                // and particles are handled.
                yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Death"));
                yield return new WaitUntil(() => !animator.GetCurrentAnimatorStateInfo(0).IsName("Death"));
            }
            if (path != null && stopMovingAfterWhileDying)
                path.StopMoving();
            if (particle != null)
            {
                particle.Play();
                GameObjects.DisableSpriteRenderers(gameObject);
                yield return new WaitUntil(() => !particle.isPlaying);
            }
        }
        public virtual void Attack()
        {
            // attack strategy
        }
        public virtual void StopAttack()
        {
            attacked = true;
            // attack end
        }
        private void Update()
        {

        }

        private void OnValidate()
        {

        }
    }
}
