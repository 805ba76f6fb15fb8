using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Flies straight at the target until it reaches it, then dies when they touch.
    /// </summary>
    public class Hunter : Enemy
    {
        public float attackSpeed = 2f;

        protected void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject == target) // zaatakowal
            {
                attacked = true;
                ForceDie();
            }
        }
        public override void Attack()
        {
            Vector3 target_pos = target.transform.position - transform.position;
            Quaternion target_rotate = Quaternion.LookRotation(target_pos.normalized);
            // The ?? applies to the whole product, so 10 is used only when there is no player.
            float change = attackSpeed * Time.deltaTime * GameObjects.GetPlayer()?.GetSpeed() ?? 10;
            // Takes one step per frame while the remaining x distance is more than the step size,
            // then snaps onto the target.
            if (Mathf.Abs(target_pos.x) > change)
            {
                // y moves by the share of the remaining height for this step, so x and y reach the
                // target together.
                float steps = System.Math.Abs((target_pos.x) / change);
                float y_change = (target_pos.y / steps);
                transform.position += new Vector3(target_pos.x > 0 ? change : -change, y_change);
                // target_rotate.z - z because x and y are switched
                transform.eulerAngles = new Vector3(0, 0, target_rotate.z * 90);
            }
            else
            {
                transform.position += new Vector3(target_pos.x, target_pos.y);
                attacked = true;
            }
        }

        private void Update()
        {

            if (!attacked && target != null)
            {
                Attack();
            }
        }
    }
}
