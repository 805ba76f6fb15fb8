/*
 * Runs a character whose x position is tied to the soundtrack clock. Each FixedUpdate moves it
 * along x, takes its height from a MovementDirection curve, and then moves the camera, shadow and
 * roll particles to match. Button events are queued by EnqueueInputEvent and passed through
 * per-input cooldowns. They are then scored against level InputEventPointers for points and combo,
 * and mapped to state changes by HandleInput and ChangeState. Trigger callbacks handle landing,
 * hits, pickups, bumpers, swings, checkpoints and the finish. Soundtrack-timed TimerEvents end
 * transparency, the Reborn grace period and bumper ground immunity. Start caches components and
 * calls Reset, and nothing moves until StartRun is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Assets.Scripts.Managers;
using Assets.Scripts.Systems.SaveSystems;
using static Events;
using Assets.Scripts.Utilities.Events.InputEventPointers;
using Assets.Scripts.Menu;
using Quests = Assets.Scripts.Quests;


namespace Player
{
    /// <summary>
    /// Keeps two layers of state. state is the movement and animation state, changed only through
    /// ChangeState. metaState is Reborn during the grace period after a lost life, and Die returns
    /// early while it holds. Lives, points, combo and multiplier are stored here, and Reset
    /// restores all of them.
    /// </summary>
    public class Player : MonoBehaviourWrapper
    {
        /// <summary>
        /// Height of the pivot above the ground surface when standing. Raycast distances are
        /// measured relative to it, so groundHitDistance reads 0 when the player stands exactly on
        /// ground.
        /// </summary>
        static float groundOffset = 1.1f;
        /// <summary>
        /// Used as a symmetric band. A Ground trigger entered while airborne with groundHitDistance
        /// outside plus or minus this value is handled as a bad landing in OnTriggerEnter2D.
        /// </summary>
        static float colliderOffset = 0.225557f; // It is a difference between position where the raycast hit the ground
                                                 // and a position where OntriggerEnter is called. This is only for ground objects!
        public float timeOffset;
        /// <summary>
        /// Added to transparencyDuration to form the TransparencyClick cooldown that Reset
        /// registers.
        /// </summary>
        public float transparencyCooldown;

        /// <summary>
        /// speed is in units per second along x. It is also the factor used throughout the class to
        /// convert between x and soundtrack seconds.
        /// </summary>
        [Space]
        public float speed = 6f;
        /// <summary>
        /// Registered as the AttackClick cooldown in Reset, so a change takes effect on the next
        /// Reset.
        /// </summary>
        public float attackCooldown;
        /// <summary>
        /// Lives granted by ResetLivesCount. IsFullHp compares the current lives against this
        /// value.
        /// </summary>
        public int maxLivesCount = 3;
        [Header("Input actions options")]
        public float rebornDuration = 2f;
        /// <summary>
        /// Soundtrack seconds until the DisableTransparency timer fires. OnDrawGizmos also uses it
        /// to show the distance covered while transparent.
        /// </summary>
        public float transparencyDuration = 2f;
        public float attackDuration = 0.2f;
        /// <summary>
        /// Number of extra FixedUpdate steps an input that HandleInput rejects stays at the head of
        /// inputEvents before it is dropped.
        /// </summary>
        public int maxInputRetries = 3;

        [Header("Weapon")]
        public Vector2 weaponOffset = Vector2.zero;
        public float weaponScale = 1f;

        [Header("Effects")]
        public GameObject dustParticles;
        public GameObject landingParticles;
        public GameObject jumpingParticles;
        public GameObject highJumpingParticles;
        public GameObject shadowObject;
        public GameObject deathParticle;
        public GameObject transparencyParticles;
        public GameObject transparencyLowParticles;
        public ParticleSystem rollTailParticles;
        /// <summary>
        /// Added to the computed ground point when UpdateShadow places the shadow.
        /// </summary>
        public Vector3 shadowOffset;
        /// <summary>
        /// Current lives. IsDead treats any value below 1 as dead, and MarkAsDead forces it to 0.
        /// </summary>
        int livesCount;

        [Header("Camera")]
        [Range(0f, .99f)] public float onScreenXPos = 0.333f;
        [Range(0f, .99f)] public float onScreenYPos = 0.333f;
        /// <summary>
        /// Written to the camera's orthographicSize on every CalcCameraPosition call.
        /// </summary>
        public float cameraSize = 6f;

        [Header("Camera shake")]
        [Range(0f, 5f)] public int cameraShakeAftershocks = 3;
        [Range(0f, 5f)] public float cameraShakeStrength = 2.5f;
        [Range(.5f, 5f)] public float cameraShakeSpeed = 1.0f;

        [Header("Combo options")]
        public int inputEventPoints = 3;
        public int perfectInputEventPoints = 5;
        /// <summary>
        /// Combo steps needed to raise the multiplier by one. The combo restarts from 0 each time
        /// the multiplier rises.
        /// </summary>
        public int comboMultiplierUpEventsNum = 10;
        /// <summary>
        /// Upper bound for pointsMultiplier. Reaching the combo threshold at the cap only emits
        /// ComboMaxLimited.
        /// </summary>
        public int maxPointsMultiplier = 6;

        /// <summary>
        /// Used in the shadow growth formula in UpdateShadow. Larger values keep the scale closer
        /// to 1, so height changes the shadow less.
        /// </summary>
        public Vector2 shadowScaleFactor = new Vector2(10f, 15f);

        [Header("Audio effects")]

        [Tooltip("Sound used when player die.")]
        public AudioClip deathSound;

        [Range(0.0f, 1.0f)]
        [Tooltip("Volume of deathSound.")]
        public float deathSoundVolume = 1.0f;


        [Tooltip("Sound used when player lose health.")]
        public AudioClip painSound;

        [Range(0.0f, 1.0f)]
        [Tooltip("Volume of painSound.")]
        public float painSoundVolume = 0.7f;

        /// <summary>
        /// The same object is returned by the transform property, so besides being rotated it is
        /// the object moved on every step.
        /// </summary>
        [Tooltip("Point around which player will rotate after bumper jump")]
        public GameObject pivotPointObject;
        /// <summary>
        /// Plays pain, death and coin sounds. Its volume is set to 0 at the finish and back to 1 in
        /// Reset.
        /// </summary>
        AudioSource effectsAudioSource;

        int comboProtected = 0;
        public int ComboProtected
        {
            get
            {
                return comboProtected;
            }

            set
            {
                comboProtected = value;
            }
        }

        bool inventoryAttached = false;
        public bool InventoryAttached
        {
            get
            {
                return inventoryAttached;
            }

            set
            {
                inventoryAttached = value;
            }
        }
        /// <summary>
        /// Gives the y for any x and the peak test that turns rising states into falling ones.
        /// ChangeState rebuilds it from the current position, and a bumper replaces it with a
        /// parabola.
        /// </summary>
        MovementDirection movementDirection = new MovementDirection();
        /// <summary>
        /// Button events waiting for FixedUpdate. While HandleInput asks for a retry the head stays
        /// in place, and every later input waits behind it.
        /// </summary>
        Queue<Events.Input> inputEvents = new Queue<Events.Input>();
        /// <summary>
        /// Per-input-type cooldown gate, checked against soundtrack time before an input is
        /// handled. Inputs it turns down are discarded.
        /// </summary>
        InputEventsCooldowns inputEventsCooldowns = new InputEventsCooldowns();
        /// <summary>
        /// Soundtrack-timed callbacks in firing order. FixedUpdate runs every entry whose time has
        /// been reached.
        /// </summary>
        PriorityQueue<TimerEvent> timerEvents = new PriorityQueue<TimerEvent>();

        /// <summary>
        /// False until StartRun and again after Reset. FixedUpdate and the enter, exit and stay
        /// triggers return at once while it is false.
        /// </summary>
        bool moving = false;

        /// <summary>
        /// Hides the inherited transform with the pivot object's transform. Everything in this
        /// class that moves, rotates or reads the player's position therefore works on the pivot.
        /// </summary>
        public new Transform transform
        {
            get
            {

                return pivotPointObject.transform;
            }
        }

        /// <summary>
        /// Number of Ground colliders currently touched. Leaving one ground piece while still on an
        /// adjoining one keeps it at 1 or more, so InAir stays false.
        /// </summary>
        int onGround = 0;

        /// <summary>
        /// Follows the roll button as events arrive, apart from state. Landings and the end of
        /// transparency read it to resume Roll instead of Run.
        /// </summary>
        bool rollButtonHold = false;

        /// <summary>
        /// lastState is the state before the latest ChangeState. DisableTransparency uses it to
        /// resume what the player was doing before turning transparent.
        /// </summary>
        State state;
        State lastState;
        MetaState metaState;

        /// <summary>
        /// Counts how many times in a row the head of inputEvents has been rejected. It goes back
        /// to 0 whenever that input is dequeued.
        /// </summary>
        int inputRetries = 0;

        Camera mainCamera;
        /// <summary>
        /// SmoothDamp velocity carried between follow updates. It has to persist across calls for
        /// the damping to stay continuous.
        /// </summary>
        Vector3 cameraCurrentVelocity;
        readonly float cameraSmoothTime = .3f;

        GameplayUI gameplayUI;

        /// <summary>
        /// Camera framing captured in Start. ResetCamera and the smooth reset restore these values,
        /// and SetOnScreenPos updates both the live values and these.
        /// </summary>
        CameraParams standardCameraParams;

        /// <summary>
        /// Distance from standing height down to the ground. It is Mathf.Infinity when the raycast
        /// finds no Ground within 20 units.
        /// </summary>
        float groundHitDistance = Player.groundOffset;

        Rigidbody2D rigidBody;
        Animator animator;
        Collider2D playerCollider;
        SkeletonAnimator skeletonAnimator;

        /// <summary>
        /// Cleared by a DeathBoundary, after which the camera stops tracking the player.
        /// </summary>
        bool cameraFollowsPlayer = true;
        /// <summary>
        /// Largest x the camera has followed to. The camera advances only when the player passes
        /// it.
        /// </summary>
        float lastPlayerXPositionForCamera = 0;


        // ComboUI

        int points = 0;
        int pointsMultiplier = 1;
        int combo = 0;



        // Roll
        float rollX;
        /// <summary>
        /// True between a Roll pointer and its StopRoll pointer, whether each was matched or
        /// missed. Roll points and roll particles both require it.
        /// </summary>
        bool insideRollRange = false;
        /// <summary>
        /// Converts x to seconds at constant speed, for example x 30 at speed 6 gives 5. Unlike
        /// GetTimeByCurrentPosition it does not clamp negative x.
        /// </summary>
        public float GetTimeAccordingToPosition()
        {
            return this.transform.position.x / this.speed;
        }

        /// <summary>
        /// y and x of the last Roll pointer. The tail particles are drawn at this y and start only
        /// once the player reaches this x.
        /// </summary>
        float lastRollY = 0f;
        float lastRollX = 0f;
        /// <summary>
        /// Keeps StartRollParticles from restarting a tail that is already playing.
        /// </summary>
        bool rollParticlesOn = false;


        // Attack
        GameObject normalWeapon;
        /// <summary>
        /// Both weapons are found by scene path in Start. Attack uses the normal one, and
        /// AttackLower, used while rolling, uses the small one.
        /// </summary>
        GameObject smallWeapon;


        // Shadow
        Vector3 shadowScale;
        /// <summary>
        /// Lets EnableShadow and DisableShadow skip work when the renderers are already in the
        /// requested state.
        /// </summary>
        bool shadowEnabled = false;

        /// <summary>
        /// Standing y over the last ground the raycast hit: the hit point's y plus groundOffset.
        /// </summary>
        float groundYPos = 0f;

        /// <summary>
        /// Set by a bumper for 0.5 soundtrack seconds. Ground contacts in that time still count in
        /// onGround but do not end the flight.
        /// </summary>
        bool groundCollisionDisabled = false;

        /// <summary>
        /// Takes params object[] so it can be passed as a TimerEvent callback.
        /// </summary>
        void EnableGroundCollision(params object[] args)
        {
            groundCollisionDisabled = false;
        }

        /// <summary>
        /// Last pointer matched by an input. It is cleared whenever a pointer is missed or a wrong
        /// input resets the combo.
        /// </summary>
        InputEventPointer lastMatchedEventPointer = null;
        /// <summary>
        /// Upcoming pointers ahead of the player, loaded by InitializeEventsPointers. They move one
        /// per physics step into the unmatched queue as the player enters their windows.
        /// </summary>
        PriorityArrayQueue<InputEventPointer> inputEventsPointers = new PriorityArrayQueue<InputEventPointer>();
        /// <summary>
        /// Pointers whose window the player is in and that no input has matched yet, in the order
        /// they entered.
        /// </summary>
        Queue<InputEventPointer> unmatchedInputEventPointers = new Queue<InputEventPointer>();
        /// <summary>
        /// Ground objects moved to the Default layer after a bad landing. Reset puts them back on
        /// the Ground layer.
        /// </summary>
        List<GameObject> objectsFromGroundLayer = new List<GameObject>();
        /// <summary>
        /// Position of the latest life loss. It starts far to the left until the first hit.
        /// </summary>
        Vector3 lastHurtPosition = new Vector3(-999f, 0f, 0f);
        /// <summary>
        /// Pivot position captured in Start and restored by Reset.
        /// </summary>
        Vector3 startPosition;

        /// <summary>
        /// Swing the player hangs on. Jump or roll input detaches from it, and catching another
        /// swing detaches this one first.
        /// </summary>
        Swing currentSwing = null;

        public Vector3 GetPosition()
        {
            return this.transform.position;
        }
        
        public float GetSpeed()
        {
            return this.speed;
        }
        public float GetAttackDuration()
        {
            return this.attackDuration;
        }
        /// <summary>
        /// Handle of the repeating blink started by Reborn, kept so DisableReborn can stop it.
        /// </summary>
        Coroutine BlinkingCoroutine = null;
        /// <summary>
        /// Writes the framing into both the live values and the standard parameters, so a later
        /// ResetCamera keeps the new position.
        /// </summary>
        public  void SetOnScreenPos(float x, float y)
        {
            this.onScreenXPos = x;
            this.standardCameraParams.playerPosX = x;

            this.onScreenYPos = y;
            this.standardCameraParams.playerPosY = y;
        }
        /// <summary>
        /// Caches components before Reset, which needs the animator, audio source, shadow base
        /// scale and standard camera parameters to be set already.
        /// </summary>
        void Start()
        {
            startPosition = transform.position;

            ChangeMetaState(MetaState.Idle);

            mainCamera = Camera.main;

            rigidBody = GetComponent<Rigidbody2D>();
            playerCollider = GetComponent<Collider2D>();

            animator = GetComponent<Animator>();
            effectsAudioSource = GetComponent<AudioSource>();
            animator.enabled = true;
            skeletonAnimator = GetComponent<SkeletonAnimator>();

            standardCameraParams.playerPosX = onScreenXPos;
            standardCameraParams.playerPosY = onScreenYPos;
            standardCameraParams.size = cameraSize;
            standardCameraParams.standardAngle = mainCamera.transform.rotation.z;

            normalWeapon = GetNormalWeaponOriginal();
            smallWeapon = GetSmallWeaponOriginal();
            // Kinematic, so physics forces and gravity do not move the body. All motion comes from
            // UpdatePlayerPosition and direct position writes.
            rigidBody.isKinematic = true;

            if (shadowObject != null)
            {
                shadowScale = shadowObject.transform.localScale;
            }

            // The as cast yields null when the screen is not a GameplayUI. Every UI update in this
            // class checks for null before using it.
            this.gameplayUI = ScreenManager.Instance().GetScreenByName("GameplayUI") as GameplayUI;
            
            Reset();
        }

        void OnValidate()
        {
        }

        /// <summary>
        /// Returns the player to the start with full lives, zero points and combo, and empty input,
        /// timer and cooldown queues. It also stops every coroutine running on this component.
        /// Movement stays off until StartRun, and the pointer queues are reloaded only by
        /// InitializeEventsPointers.
        /// </summary>
        public void Reset()
        {
            StopAllCoroutines();

            // Clears any z rotation left on the pivot by a bumper flip or a DeathFall tilt.
            this.transform.eulerAngles = new Vector3(0, 0, 0);

            moving = false; ;

            inputRetries = 0;

            cameraFollowsPlayer = true;

            points = 0;
            pointsMultiplier = 1;
            combo = 0;

            UpdatePointsUI();
            UpdatePointsMultiplierUI();

            insideRollRange = false;

            groundCollisionDisabled = false;

            lastHurtPosition = new Vector3(-999f, 0f, 0f);
            lastMatchedEventPointer = null;
            currentSwing = null;

            onGround = 0;
            groundHitDistance = Player.groundOffset;
            groundYPos = 0f;
            lastRollY = 0f;
            lastRollX = 0f;
            rollParticlesOn = false;

            rollButtonHold = false;

            inputEvents.Clear();
            timerEvents.Clear();
            inputEventsCooldowns.Clear();

            // Clear above removed these cooldowns, so they are registered again on every Reset.
            inputEventsCooldowns.AddCooldown(Events.Input.AttackClick, attackCooldown);
            inputEventsCooldowns.AddCooldown(Events.Input.TransparencyClick, transparencyDuration + transparencyCooldown);

            // Also refreshes the lives display.
            ResetLivesCount();

            ResetCamera();

            // Position is restored before UpdateShadow, so the shadow ray is cast from the start
            // position.
            this.transform.position = startPosition;
            lastPlayerXPositionForCamera = 0;

            UpdateShadow();
            EnableShadow();

            // Set directly here, and DisableReborn below also returns to Idle after stopping any
            // blink.
            metaState = MetaState.Idle;

            // Tutorial mode uses a fixed skin, otherwise the inventory's selected skin.
            // SetSpineSkin applies it only if the skeleton has it.
            SetSpineSkin(
                !MainManager.TutorialMode
                    ? Manager<InventoryManager>.Instance().SelectedSpineSkin
                    : "classic_headphones"
                );

            // Rebind returns the animator to its defaults. The state parameter is then set again
            // by the ChangeState calls at the end of Reset.
            animator.Rebind();
            animator.enabled = true;
            // DisableTransparency acts only in Transparency. DisableReborn restores full alpha and
            // Idle every time it runs.
            DisableTransparency();
            DisableReborn();

            effectsAudioSource.volume = 1;

            // Moves ground pieces taken off the Ground layer by bad landings back onto it, so they
            // count as ground again.
            objectsFromGroundLayer.ForEach(
                (obj) => obj.layer = LayerMask.NameToLayer("Ground")
            );
            objectsFromGroundLayer.Clear();

            // After a reset the player starts in Fall, with a fresh curve, and lands through the
            // normal ground path.
            // Through Run, as in ForceJump, since a player already in Fall would keep its curve.
            ChangeState(State.Run);
            ChangeState(State.Fall, true);
        }

        /// <summary>
        /// Keeps the tail at the player's x but on the stored roll y, so it stays on the roll line
        /// instead of following the player's height.
        /// </summary>
        void UpdateRollParticlesPosition()
        {
            if (rollParticlesOn)
            {
                rollTailParticles.transform.position = new Vector3(GetPosition().x, lastRollY, rollTailParticles.transform.position.z);
            }
        }

        /// <summary>
        /// Replaces the upcoming pointers with those the filter returns for the current x, and
        /// forgets the unmatched ones. Call it after placing the player, since the filter uses its
        /// x.
        /// </summary>
        public void InitializeEventsPointers()
        {
            this.inputEventsPointers = InputEventsPointers.GetFilteredPointers(this.transform.position.x);
            this.unmatchedInputEventPointers.Clear();
        }

        public GameObject GetNormalWeaponOriginal()
        {
            return GameObject.Find("Weapon/Normal");
        }

        public GameObject GetSmallWeaponOriginal()
        {
            return GameObject.Find("Weapon/Small");
        }

        /// <summary>
        /// Moves the next upcoming pointer into the unmatched queue once the player is within
        /// leftLow of it. Only one pointer moves per call, so pointers closer together than one
        /// step's travel enter on successive steps.
        /// </summary>
        private void DequeueNextInputPointerIfPossible()
        {
            if (inputEventsPointers.Empty())
            {
                return;
            }

            InputEventPointer pointer = inputEventsPointers.Peek();
            float pointerPosition = pointer.xPosition;

            bool inEventsRange = this.transform.position.x > pointerPosition - pointer.tolerance.leftLow;

            if (inEventsRange)
            {
                unmatchedInputEventPointers.Enqueue(inputEventsPointers.Dequeue());

                if (pointer.type == Events.Input.StopRoll)
                {
                    // Stops the tail when the player reaches the StopRoll x, whether or not
                    // StopRoll is pressed. For example, pointer at 105, player at 102 and speed 6
                    // give a 0.5 s delay.
                    StartDelayedCoroutine(this.StopRollParticles, (pointer.xPosition - this.GetPosition().x) / this.speed);
                }
            }
        }
        /// <summary>
        /// Treats each unmatched pointer the player has passed by more than its rightLow tolerance
        /// as missed, oldest first.
        /// </summary>
        void DequeueMissedUnmatchedInputEventPointers()
        {
            while (unmatchedInputEventPointers.Count > 0 &&
                   unmatchedInputEventPointers.Peek().xPosition < this.transform.position.x - unmatchedInputEventPointers.Peek().tolerance.rightLow)
            {
                InputEventPointerMissed();
            }

        }

        /// <summary>
        /// Overload used when the head of the unmatched queue is known to be missed.
        /// </summary>
        void InputEventPointerMissed()
        {
            InputEventPointerMissed(true);
        }

        /// <summary>
        /// With dequeueItem it removes the head pointer, applies its roll side effects and reports
        /// the miss. In every case it resets the combo and forgets the last matched pointer.
        /// Passing false is used for wrong or unmatched inputs, where only the combo penalty
        /// applies.
        /// </summary>
        void InputEventPointerMissed(bool dequeueItem)
        {
            if (dequeueItem)
            {
                if (unmatchedInputEventPointers.Count == 0)
                {
                    return;
                }

                InputEventPointer pointer = unmatchedInputEventPointers.Dequeue();

                if (pointer.type == Events.Input.StopRoll)
                {
                    // Passing a StopRoll pointer closes the roll range even if the button is still
                    // held.
                    insideRollRange = false;

                    StopRollParticles();
                }
                else if (pointer.type == Events.Input.Roll)
                {
                    // A missed Roll pointer still opens the roll range, so a player who started
                    // rolling before it still gets the tail.
                    insideRollRange = true;
                    lastRollY = pointer.yPosition;
                    lastRollX = pointer.xPosition;

                    if (IsRolling())
                    {
                        StartRollParticles();
                    }
                }

                // Reports the missed pointer to the quest system as a gameplay event.
                GameManager().PutEvent(Quests.GameplayEvent.GetEventOutOfMissedInputEvent(pointer.type));
            }

            this.ResetCombo();
            this.lastMatchedEventPointer = null;
        }

        /// <summary>
        /// Casts 20 units straight down against the Ground layer only. A hit point of exactly (0,
        /// 0) is treated as no hit and gives Infinity. The distance is rounded to six decimals, so
        /// a hit 1.1000002 below reads 0.
        /// </summary>
        void CastRayToGround()
        {
            RaycastHit2D hit2D = Physics2D.Raycast(this.transform.position, -Vector3.up, 20f, (1 << LayerMask.NameToLayer("Ground")));

            if (hit2D.point != Vector2.zero)
            {
                this.groundHitDistance = MathUtils.Round6dec(hit2D.distance - Player.groundOffset);
                this.groundYPos = hit2D.point.y + Player.groundOffset;
            }
            else
            {
                this.groundHitDistance = Mathf.Infinity;
            }
        }
        /// <summary>
        /// Order matters here. Pointers are advanced and expired before inputs are matched, inputs
        /// are handled before timers fire, and the ground ray is refreshed before the position
        /// update that snaps to it. Nothing runs before StartRun or after death.
        /// </summary>
        void FixedUpdate()
        {
            if (!moving || IsDead())
            {
                return;
            }

            DequeueNextInputPointerIfPossible();
            DequeueMissedUnmatchedInputEventPointers();

            while (inputEvents.Count > 0 && !IsDead())
            {
                Events.Input ev = inputEvents.Peek();

                // When the cooldown check returns false, the input is dequeued and discarded
                // instead of retried.
                if (inputEventsCooldowns.Add(ev, GetSoundtrackTime()))
                {
                    // Handling inputEvent sets state of player and moves to the next input.
                    // If there was an error while transitioning into the state, handle inputEvent.
                    // If inputRetries excited number, skip this input.
                    bool successfulTransition = HandleInput(ev);
                    // Only a JumpClick during HighFall or HighFallRoll is rejected. With
                    // maxInputRetries 3 it is tried on up to three more steps and applies if the
                    // player lands in time. Each attempt also runs pointer matching again.
                    if (successfulTransition || inputRetries >= maxInputRetries)
                    {
                        inputRetries = 0;
                        inputEvents.Dequeue();
                    }
                    else
                    {
                        inputRetries++;

                        break;
                    }
                }
                else
                {
                    inputEvents.Dequeue();
                }
            }

            // Runs every timer that is due, in time order, so several expiries in one step all run
            // here.
            while (!timerEvents.Empty() && timerEvents.Peek().GetTime() <= GetSoundtrackTime())
            {
                timerEvents.Dequeue().Execute();
            }

            // Passes the current x to spike processing and to the destroyable obstacle queue.
            this.GameManager().ProcessSpikes(this.GetPosition().x);
            DestroyableObstacle.DequeueProcessedObstacles(this.GetPosition().x);

            this.CastRayToGround();

            // Change player position according to speed and MovementDirection
            this.UpdatePlayerPosition();

            this.UpdateRollParticlesPosition();

            // Shadow should change based on offset and groundHit distance
            this.UpdateShadow(this.groundHitDistance, Player.groundOffset);

            // Once the curve's peak is passed, each rising state switches to its falling
            // counterpart. That switch rebuilds the curve from the current position.
            if (state == State.Jump && movementDirection.PeakCrossed(transform.position.x))
            {
                ChangeState(State.Fall);
            }
            if (state == State.JumpRoll && movementDirection.PeakCrossed(transform.position.x))
            {
                ChangeState(State.FallRoll);
            }
            if (state == State.HighJump && movementDirection.PeakCrossed(transform.position.x))
            {
                ChangeState(State.HighFall);
            }
            if (state == State.HighJumpRoll && movementDirection.PeakCrossed(transform.position.x))
            {
                ChangeState(State.HighFallRoll);
            }

            UpdateGameplayTimeUI();

            // Update camera according to movementDirection
            if (cameraFollowsPlayer)
            {
                // The camera only moves forward. If the player's x has not increased since the
                // last follow, the camera stays where it is.
                if (transform.position.x > lastPlayerXPositionForCamera)
                {
                    UpdateCameraPosition(transform.position);
                    lastPlayerXPositionForCamera = transform.position.x;
                }
            }
        }

        /// <summary>
        /// x normally grows by speed times the smoothed frame delta. It snaps to speed times
        /// soundtrack time when the two differ by more than 2 and less than 10 units. At speed 6
        /// and 10 s the target is 60: a prediction of 57.5 snaps to 60, while gaps of 1 or 15 keep
        /// the predicted x.
        /// </summary>
        private void UpdatePlayerPosition()
        {
            Vector3 position = transform.position;

            // Simple calculation of the soundtrack time and player position override
            float deltaPositionX = speed * Time.smoothDeltaTime;

            float posTimeResult = speed * this.GetSoundtrackTime();
            float predictedX = position.x + deltaPositionX;
            float diff = Mathf.Abs(posTimeResult - predictedX);

            if (2f < diff && diff < 10f)
            {
                position.x = posTimeResult;
            }
            else
            {
                position.x += deltaPositionX;
            }

            // y comes from the movement curve at the new x. When moving down toward known ground
            // it is clamped below.
            float deltaPositionY = (this.movementDirection.GetYPosition(position.x)) - position.y;

            if (this.groundHitDistance != Mathf.Infinity && deltaPositionY <= 0)
            {
                // If this step would end within 0.3 above standing height or lower, y is set to
                // the standing height. For example, groundHitDistance 0.5 and a drop of 0.3 gives
                // -0.3 < -0.2, so the player lands exactly on groundYPos.
                if (deltaPositionY < -this.groundHitDistance + 0.3f)
                {
                    position.y = this.groundYPos;
                }
                else
                {
                    position.y += deltaPositionY;
                }
            }
            else
            {
                position.y += deltaPositionY;
            }

            // Only DeathFall tilts the body toward this step's movement. Every other state sets
            // the z angle to 0 here on each step.
            if (state == State.DeathFall)
            {
                Vector3 angleVector = (position - transform.position);
                float rotationZ = Quaternion.LookRotation(angleVector.normalized).z;
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, rotationZ * 90f);
            }
            else
            {
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
            }

            transform.position = position;

            // The manager is told the x after the new position has been applied.
            GameManager().PlayerPositionChanged(transform.position.x);

        }

        /// <summary>
        /// Places the camera so the player sits at (onScreenXPos, onScreenYPos) of the view, with a
        /// fixed lead of cameraSmoothTime times speed in x. A 20-unit-wide view with onScreenXPos
        /// 0.333 puts the camera 3.34 ahead, plus 1.8 at speed 6.
        /// </summary>
        Vector3 CalcCameraPosition()
        {
            Vector3 cameraPosition = mainCamera.transform.position;

            // The extents are measured before orthographicSize is assigned below, so they reflect
            // the size in effect when this call starts.
            Vector3 screenMin = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, cameraPosition.z));
            Vector3 screenMax = mainCamera.ScreenToWorldPoint(new Vector3(mainCamera.pixelWidth, mainCamera.pixelHeight, cameraPosition.z));

            Vector3 diff = screenMax - screenMin;
            float cameraDiff = cameraSmoothTime * speed;

            mainCamera.orthographicSize = cameraSize;

            return new Vector3(
                transform.position.x + diff.x * (0.5f - onScreenXPos) + cameraDiff,
                transform.position.y + diff.y * (0.5f - onScreenYPos),
                cameraPosition.z
            );
        }

        /// <summary>
        /// Puts the camera straight on its target with no smoothing. Near the start, with x below
        /// 0.1, the target is shifted 2 units left.
        /// </summary>
        void UpdateCameraPosition()
        {
            float delta = (transform.position.x < 0.1f) ? 2f : 0f; // At start of the level sps is to high
            mainCamera.transform.position = CalcCameraPosition() - new Vector3(delta, 0, 0);
        }

        /// <summary>
        /// Uses the time the player took to cover the x gained since the last follow as
        /// SmoothDamp's delta time. For example, 0.12 units at speed 6 gives 0.02 s. Camera speed
        /// is capped at 100 units per second.
        /// </summary>
        void UpdateCameraPosition(Vector3 playerCurrentPosition)
        {
            Vector3 newCameraPostion = CalcCameraPosition();

            float step = (playerCurrentPosition.x - lastPlayerXPositionForCamera) / speed;

            mainCamera.transform.position = Vector3.SmoothDamp(mainCamera.transform.position, newCameraPostion, ref cameraCurrentVelocity, cameraSmoothTime, 100, step);
        }

        /// <summary>
        /// Updates the held-roll flag when an event arrives rather than when it is processed, then
        /// queues the event. The StopRoll is queued even after the immediate air-state change, so
        /// it still reaches pointer matching.
        /// </summary>
        public void EnqueueInputEvent(Events.Input inputEvent)
        {
            if (inputEvent == Events.Input.Roll)
            {
                rollButtonHold = true;
            }
            if (inputEvent == Events.Input.StopRoll)
            {
                rollButtonHold = false;

                if (IsFlyRolling())
                {
                    StopRollParticles();

                    // Releasing roll in the air returns to the matching non-rolling air state
                    // right away, on the same air curve, without waiting for the queued StopRoll.
                    ChangeState(state == State.JumpRoll ? State.Jump
                        : state == State.HighJumpRoll ? State.HighJump
                        : state == State.FallRoll ? State.Fall : State.HighFall, false);
                }
            }

            inputEvents.Enqueue(inputEvent);
        }
        
        /// <summary>
        /// Input should be ignored while transparent. A StopRoll still clears the held flag here,
        /// so a roll released during transparency is not resumed when it ends.
        /// </summary>
        public bool ShouldIgnoreInput(Events.Input inputEvent)
        {
            if (inputEvent == Events.Input.StopRoll)
            {
                rollButtonHold = false;
            }
            return this.state == State.Transparency;
        }

        /// <summary>
        /// Sets the skeleton's alpha: 0 while transparent or dead, alternating 0.6 and 1 while
        /// blinking, 1 otherwise.
        /// </summary>
        void SetTransparency(float alpha)
        {
            skeletonAnimator.Skeleton.A = alpha;
        }

        /// <summary>
        /// Takes params object[] so it can be a TimerEvent callback. It acts only in Transparency,
        /// so a timer that fires after transparency has already ended does nothing.
        /// </summary>
        public void DisableTransparency(params object[] args)
        {
            if (this.state == State.Transparency)
            {
                SetTransparency(1.0f);

                // lastState still holds the pre-transparency state, because ChangeState recorded
                // it when Transparency was entered.
                RevertToState(this.lastState);

                GameObjects.StopParticles(
                    this.IsRolling() ? transparencyLowParticles : transparencyParticles
                );

                EnableShadow();
            }
        }

        /// <summary>
        /// Jumps resume as their falling counterparts with a new curve from the current position,
        /// so the player never starts a second jump. Ground states check for contact first.
        /// </summary>
        void RevertToState(State lastState)
        {
            switch (lastState)
            {
                // OnTriggerExit2D does not start a fall while transparent, so leaving the ground
                // during transparency is handled here with Fall and a FallFromGround event.
                case State.Run:
                    // if in air:
                    if (InAir())
                    {
                        ChangeState(State.Fall);                        
                        GameManager().PutEvent(Quests.GameplayEventType.FallFromGround);
                    }
                    else
                    {
                        ChangeState(State.Run);
                    }
                    break;
                case State.Jump:
                case State.Fall:
                    ChangeState(State.Fall);
                    break;
                case State.JumpRoll:
                case State.FallRoll:
                    ChangeState(State.FallRoll);
                    break;
                case State.HighJump:
                case State.HighFall:
                    ChangeState(State.HighFall);
                    break;
                case State.HighJumpRoll:
                case State.HighFallRoll:
                    ChangeState(State.HighFallRoll);
                    break;
                // Swing comes back without a new curve, since ChangeState skips the movement
                // rebuild for Swing.
                case State.Swing:
                    ChangeState(State.Swing);
                    break;
                // Same ground check as Run. On the ground, Roll resumes only while the button is
                // still held.
                case State.Roll:
                    // if in air:
                    if (InAir())
                    {
                        ChangeState(State.FallRoll);                        
                        GameManager().PutEvent(Quests.GameplayEventType.FallFromGround);
                    }
                    else
                    {
                        ChangeState(rollButtonHold ? State.Roll : State.Run);
                    }
                    break;
            }

        }

        /// <summary>
        /// Callback whose first argument is the weapon GameObject. It removes the weapon's bullet
        /// only while the weapon reports one as available.
        /// </summary>
        public void WeaponUsed(params object[] args)
        {
            GameObject weapon = (GameObject)args[0];
            Weapon weaponComponent = weapon.GetComponent<Weapon>();

            if (weaponComponent.IsAvailable())
            {
                weaponComponent.DestroyBullet();
            }
        }

        /// <summary>
        /// Spawns the weapon's bullet for the given duration and fires the animator's attack
        /// trigger.
        /// </summary>
        void CreateWeapon(float duration, GameObject weapon)
        {
            weapon.GetComponent<Weapon>().CreateBullet(duration);
            animator.SetTrigger("attack");
        }

        /// <summary>
        /// Hides the skeleton and shadow and schedules DisableTransparency transparencyDuration
        /// soundtrack seconds ahead. The particle choice is made before the state change, while
        /// IsRolling still sees the rolling state.
        /// </summary>
        void MakeTransparent()
        {
            SetTransparency(0.0f);

            DisableShadow();

            GameObjects.PlayParticles(
                this.IsRolling() ? transparencyLowParticles : transparencyParticles
            );

            ChangeState(State.Transparency);


            this.timerEvents.Enqueue(
                        new TimerEvent(GetSoundtrackTime() + transparencyDuration, DisableTransparency)
            );
        }

        // Reborn mechanic
        public void DisableReborn(params object[] args)
        {
            // Ends the Reborn grace period: stops the blink, restores full alpha and returns the
            // meta-state to Idle.
            if (this.BlinkingCoroutine != null)
            {
                StopCoroutine(this.BlinkingCoroutine);
            }

            SetTransparency(1.0f);

            ChangeMetaState(MetaState.Idle);
        }

        /// <summary>
        /// Called every 0.15 s during Reborn to toggle alpha between 1 and 0.6. It does nothing in
        /// Transparency, where alpha stays 0.
        /// </summary>
        void RebornBlink()
        {
            if (this.state == State.Transparency)
            {
                return;
            }
            SetTransparency(skeletonAnimator.Skeleton.A == 1.0f ? 0.6f : 1.0f);
        }

        /// <summary>
        /// Starts the grace period after a lost life. It shakes the camera, ends any transparency,
        /// enters Reborn for rebornDuration soundtrack seconds and starts blinking.
        /// </summary>
        void Reborn()
        {
            StartCoroutine("CameraShake");
            if (this.state == State.Transparency)
            {

                DisableTransparency();
                // After ending transparency, the TransparencyClick entry is removed from the
                // cooldowns.
                inputEventsCooldowns.Remove(Events.Input.TransparencyClick);
            }

            ChangeMetaState(MetaState.Reborn);

            timerEvents.Enqueue(
                new TimerEvent(
                    GetSoundtrackTime() + rebornDuration,
                    DisableReborn
                )
            );

            BlinkingCoroutine = StartRepeatingCoroutine(this.RebornBlink, 0.15f);
        }

        /// <summary>
        /// Reads the state field, which ChangeState has already set to the incoming state. Death,
        /// Transparency and BumperFlight turn off every button. High jumps and falls keep the
        /// actions but hide the left button. Nothing is sent when there is no GameplayUI.
        /// </summary>
        void HandleButtonsStates(State incomingState)
        {
            // What buttons are available during specific states os player
            bool leftBtnShow, leftBtnAction, rightBtn1Action, rightBtn2Action;

            switch (state)
            {
                case State.Death:
                case State.Transparency:
                case State.BumperFlight:
                    leftBtnShow = false;
                    leftBtnAction = false;
                    rightBtn1Action = false;
                    rightBtn2Action = false;
                    break;
                case State.HighJump:
                case State.HighJumpRoll:
                case State.HighFall:
                case State.HighFallRoll:
                    leftBtnShow = false;
                    leftBtnAction = true;
                    rightBtn1Action = true;
                    rightBtn2Action = true;
                    break;
                default:
                    leftBtnShow = true;
                    leftBtnAction = true;
                    rightBtn1Action = true;
                    rightBtn2Action = true;
                    break;
            }

            if (this.gameplayUI != null)
            {
                this.gameplayUI.HandleButtonsStates(leftBtnShow, leftBtnAction, rightBtn1Action, rightBtn2Action);
            }
        }

        /// <summary>
        /// Plays the pointer's perfect feedback and awards perfectInputEventPoints.
        /// </summary>
        void PointsUpPerfect(InputEventPointer pointer)
        {
            pointer.gameObject.GetComponent<Pointer>().PerfectAction();
            PointsUp(perfectInputEventPoints);
        }
        /// <summary>
        /// Plays the pointer's good feedback and awards inputEventPoints.
        /// </summary>
        void PointsUp(InputEventPointer pointer)
        {
            pointer.gameObject.GetComponent<Pointer>().GoodAction();
            PointsUp(inputEventPoints);
        }

        /// <summary>
        /// Adds ceil(multiplier × points × game multiplier) and counts a combo step for awards of
        /// at least inputEventPoints. For example, multiplier 3, a 1-point roll tick and game
        /// multiplier 1.5 give ceil(4.5) = 5 points without a combo step.
        /// </summary>
        void PointsUp(int points)
        {
            if (points >= inputEventPoints)
                combo += 1;

            // At the threshold the multiplier rises and the combo restarts. At the cap the combo
            // is not reset, so it counts past the threshold, and ComboMaxLimited fires only on the
            // step that equals it.
            if (combo == comboMultiplierUpEventsNum)
            {
                if (pointsMultiplier < maxPointsMultiplier)
                {
                    pointsMultiplier += 1;
                    combo = 0;
                    GameManager().PutEvent(Quests.GameplayEventType.ComboMultiplierUp, new Dictionary<string, string>(){
                        {"comboMultiplier", this.pointsMultiplier.ToString()}
                    });

                    if (pointsMultiplier == maxPointsMultiplier)
                    {
                        GameManager().PutEvent(Quests.GameplayEventType.ComboMaxReached);
                    }
                    UpdatePointsMultiplierUI();
                }
                else
                {
                    GameManager().PutEvent(Quests.GameplayEventType.ComboMaxLimited);
                }
            }
            this.points += Mathf.CeilToInt(pointsMultiplier * points * GameManager().GetPointsMultiplier());
            UpdatePointsUI();
        }

        /// <summary>
        /// Starts roll scoring at the Roll pointer's x. rollX then marks the point of the last roll
        /// award.
        /// </summary>
        void StartRollPoints(float startX)
        {
            rollX = startX;
        }
        /// <summary>
        /// Each repeated Roll input awards 1 point if the player is more than 2 units past the last
        /// award point and still in roll range. It also moves the award point to the current x.
        /// </summary>
        void RollPoints()
        {
            if (transform.position.x > rollX + 2f && insideRollRange)
            {
                rollX = transform.position.x;
                PointsUp(1);
            }
        }
        /// <summary>
        /// Called with the matched StopRoll pointer's x. It stops the roll tail after the point
        /// check.
        /// </summary>
        void EndRollPoints(float endX)
        {
            if (rollX < endX && insideRollRange)
            {
                PointsUp(1);
            }

            StopRollParticles();
        }

        #region Particles

        /// <summary>
        /// Starts only inside a roll range and when no tail is on. The flag is set before the
        /// coroutine starts, so a second call in the same step returns early.
        /// </summary>
        void StartRollParticles()
        {
            if (!insideRollRange || rollParticlesOn)
            {
                return;
            }

            rollParticlesOn = true;

            rollTailParticles.Clear();
            StartCoroutine(this.StartRollParticlesCoroutine());
        }

        /// <summary>
        /// Waits until the player reaches the Roll pointer's x captured at the start, positions the
        /// tail, and plays it at the end of that frame.
        /// </summary>
        IEnumerator StartRollParticlesCoroutine()
        {
            float lastX = lastRollX;
            if (lastX > transform.position.x)
            {
                yield return new WaitWhile(() => lastX > transform.position.x);
            }

            this.UpdateRollParticlesPosition();
            yield return new WaitForEndOfFrame();

            rollTailParticles.Play();
        }

        /// <summary>
        /// Stops and clears the tail and resets the flag. It can be called when nothing is playing.
        /// </summary>
        void StopRollParticles()
        {
            this.rollParticlesOn = false;
            this.rollTailParticles.Stop();
            this.rollTailParticles.Clear();
        }
        #endregion

        #region InputEvents

        /// <summary>
        /// Looks through the unmatched pointers for one of the input's type that the player has not
        /// passed by its rightLow tolerance. A Roll input while already rolling only scores roll
        /// points. Any wrong input costs the combo.
        /// </summary>
        private void MatchInputEventWithEventPointer(Events.Input ev)
        {
            if (IsRolling() && ev.Equals(Events.Input.Roll))
            {
                this.RollPoints();
                return;
            }

            InputEventPointer pointer;

            // With no pointer in range, the press costs the combo and is reported as an unmatched
            // input.
            if (unmatchedInputEventPointers.Count == 0)
            {
                InputEventPointerMissed(false);

                GameManager().PutEvent(Quests.GameplayEvent.GetEventOutOfInputEvent(ev, false));
                return;
            }

            List<InputEventPointer> missedUnmatched = new List<InputEventPointer>();
            while (unmatchedInputEventPointers.Count != 0)
            {
                pointer = unmatchedInputEventPointers.Dequeue();

                // In range means the player has not gone past the pointer's right tolerance. The
                // left side was checked when the pointer was queued.
                bool inEventsRange = this.transform.position.x < pointer.xPosition + pointer.tolerance.rightLow;
                bool isMatched = ev == pointer.type;

                if (inEventsRange && isMatched)
                {
                    // Pointers of other types skipped before this match are reported as missed and
                    // dropped. For example, a JumpClick matching while an AttackClick pointer
                    // waited ahead of it ends that attack pointer.
                    if (missedUnmatched.Count > 0)
                    {
                        missedUnmatched.ForEach(
                            (missedPointer) => GameManager().PutEvent(Quests.GameplayEvent.GetEventOutOfMissedInputEvent(missedPointer.type))
                        );
                        missedUnmatched.Clear();

                        InputEventPointerMissed(false);
                    }

                    ProcessMatchedInput(pointer);

                    GameManager().PutEvent(Quests.GameplayEvent.GetEventOutOfInputEvent(pointer.type, true));
                    break;
                }

                // pointer before input
                if (!inEventsRange)
                {
                    // A passed pointer is dropped here without a missed event; only the combo is
                    // reset.
                    this.InputEventPointerMissed(false);
                    continue;
                }

                // If any InputEventPointer in range not matched -> ignore pointer
                this.InputEventPointerMissed(false);
                // A pointer of another type that is still in range is kept. When no match is
                // found, every such pointer goes back into the queue in its original order.
                missedUnmatched.Add(pointer);
            }

            // Return missed Pointers to queue
            missedUnmatched.ForEach((unmatchedPointer) =>
                    this.unmatchedInputEventPointers.Enqueue(unmatchedPointer)
            );
        }

        /// <summary>
        /// Applies the pointer's gameplay effect and scores it. The input counts as perfect when
        /// the player is inside the pointer's leftHigh and rightHigh window, and as good otherwise.
        /// </summary>
        private void ProcessMatchedInput(InputEventPointer pointer)
        {
            switch (pointer.type)
            {
                case Events.Input.Roll:
                    insideRollRange = true;
                    lastRollY = pointer.yPosition;
                    lastRollX = pointer.xPosition;
                    StartRollPoints(pointer.xPosition);

                    GameObjects.PlayParticles(pointer.gameObject);
                    break;
                
                case Events.Input.StopRoll:
                    insideRollRange = false;
                    this.EndRollPoints(pointer.xPosition);

                    GameObjects.StopParticles(pointer.gameObject);
                    break;

                // This runs before HandleInput changes state. An airborne Jump or Fall here means
                // the click becomes a high jump, so it gets the high-jump particles.
                case Events.Input.JumpClick:
                    if (state == State.Fall || state == State.FallRoll ||
                        state == State.Jump || state == State.JumpRoll)
                    {
                        GameObjects.PlayParticles(highJumpingParticles);
                    }
                    else
                    {
                        GameObjects.PlayParticles(jumpingParticles);
                    }
                    break;
            }

            // Handling points earning
            if (this.transform.position.x > pointer.xPosition - pointer.tolerance.leftHigh && 
                this.transform.position.x < pointer.xPosition + pointer.tolerance.rightHigh) {
                // For example, a pointer at 50 with leftHigh and rightHigh of 0.3 scores perfect
                // for any x strictly between 49.7 and 50.3.
                this.PointsUpPerfect(pointer);
            }
            else
            {
                this.PointsUp(pointer);
            }

            this.lastMatchedEventPointer = pointer;
        }

        /// <summary>
        /// Pushes every HUD value at once.
        /// </summary>
        public void UpdateUI()
        {
            UpdateCoinsUI();
            UpdatePointsUI();
            UpdatePointsMultiplierUI();
            UpdateLivesCountUI();
            UpdateGameplayTimeUI();
        }
        private void UpdateGameplayTimeUI()
        {
            if (this.gameplayUI == null)
            {
                return;
            }
            this.gameplayUI.UpdateGameplayTime();
        }
        private void UpdateCoinsUI()
        {
            if (this.gameplayUI == null)
            {
                return;
            }
            // The coin display shows the game save's total soft currency, not the level's own coin
            // count.
            this.gameplayUI.UpdateCoins(GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue());
        }

        private void UpdatePointsUI()
        {
            if (this.gameplayUI == null)
            {
                return;
            }
            this.gameplayUI.UpdatePoints(this.points);
        }
        private void UpdatePointsMultiplierUI()
        {
            if (this.gameplayUI == null)
            {
                return;
            }
            this.gameplayUI.UpdateCombo(this.pointsMultiplier);
        }
        private void UpdateLivesCountUI()
        {
            if (this.gameplayUI == null)
            {
                return;
            }
            this.gameplayUI.UpdateLives(this.livesCount);
        }
        /// <summary>
        /// The combo count always returns to 0. The ComboLost event, the multiplier reset and the
        /// UI refresh happen only when a multiplier above 1 is lost.
        /// </summary>
        public void ResetCombo()
        {
            combo = 0;
            if (pointsMultiplier == 1)
                return;

            GameManager().PutEvent(Quests.GameplayEventType.ComboLost);
            pointsMultiplier = 1;
            UpdatePointsUI();
            UpdatePointsMultiplierUI();
        }

        void Attack()
        {
            CreateWeapon(attackDuration, normalWeapon);
        }

        /// <summary>
        /// Attacking while rolling uses the small weapon.
        /// </summary>
        void AttackLower()
        {
            CreateWeapon(attackDuration, smallWeapon);
        }

        /// <summary>
        /// Scores the input against pointers first, then applies it to the current state. Returns
        /// false only for a JumpClick during HighFall or HighFallRoll, which makes FixedUpdate
        /// retry it. Every other input returns true and is consumed, including inputs the state
        /// ignores.
        /// </summary>
        bool HandleInput(Events.Input ev)
        {
            // Mechanic of Combo and Points: Sonic Jump

            this.MatchInputEventWithEventPointer(ev);

            switch (state)
            {
                case State.Run:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    // Each call carries one event, so at most one of these branches fires.
                    if (ev == Events.Input.JumpClick) ChangeState(State.Jump);
                    if (ev == Events.Input.Roll)
                    {
                        // The tail is shown only inside a roll range, but the state changes either
                        // way.
                        if (insideRollRange)
                        {
                            StartRollParticles();
                        }
                        ChangeState(State.Roll);
                    }
                    break;
                case State.Jump:
                    if (ev == Events.Input.AttackClick) Attack();
                    // A second press in the air replaces the curve with a high jump from the
                    // current height.
                    if (ev == Events.Input.JumpClick) ChangeState(State.HighJump);
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.Roll)
                    {
                        // Passing false keeps the current jump arc while the rolling animation
                        // starts.
                        ChangeState(State.JumpRoll, false);
                        StartRollParticles();
                    }
                    break;
                case State.JumpRoll:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.JumpClick) ChangeState(State.HighJumpRoll);
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.StopRoll)
                    {
                        if (rollParticlesOn)
                        {
                            StopRollParticles();
                        }
                        // false keeps the air curve; a new one would jump again mid-air.
                        ChangeState(State.Jump, false);
                    }
                    break;
                case State.HighJump:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.Roll)
                    {
                        ChangeState(State.HighJumpRoll, false);
                        StartRollParticles();
                    }
                    break;
                case State.HighJumpRoll:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.StopRoll)
                    {
                        if (rollParticlesOn)
                        {
                            StopRollParticles();
                        }
                        ChangeState(State.HighJump, false);
                    }
                    break;
                case State.Fall:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.JumpClick) ChangeState(State.HighJump);
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.Roll)
                    {
                        ChangeState(State.FallRoll, false);
                        StartRollParticles();
                    }
                    break;
                case State.FallRoll:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.JumpClick) ChangeState(State.HighJumpRoll);
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.StopRoll)
                    {
                        if (rollParticlesOn)
                        {
                            StopRollParticles();
                        }
                        ChangeState(State.Fall, false);
                    }
                    break;
                case State.HighFall:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.Roll)
                    {
                        ChangeState(State.HighFallRoll, false);
                        StartRollParticles();
                    }
                    // A third jump cannot start in the air. Returning false keeps the click
                    // queued, so it takes effect if the player lands within the retry limit.
                    if (ev == Events.Input.JumpClick)
                    {
                        return false;
                    }
                    break;
                case State.HighFallRoll:
                    if (ev == Events.Input.AttackClick) Attack();
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.JumpClick)
                    {
                        return false;
                    }
                    if (ev == Events.Input.StopRoll)
                    {
                        if (rollParticlesOn)
                        {
                            StopRollParticles();
                        }
                        ChangeState(State.HighFall, false);
                    }
                    break;
                case State.Roll:
                    if (ev == Events.Input.AttackClick) AttackLower();
                    if (ev == Events.Input.StopRoll)
                    {
                        if (rollParticlesOn)
                        {
                            StopRollParticles();
                        }
                        ChangeState(State.Run);
                    }
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    // Jumping out of a ground roll keeps the rolling pose in the air, with a new
                    // jump curve.
                    if (ev == Events.Input.JumpClick) ChangeState(State.JumpRoll);
                    break;
                case State.Swing:
                    // Attacks while hanging use the normal weapon.
                    if (ev == Events.Input.AttackClick) CreateWeapon(attackDuration, normalWeapon);
                    if (ev == Events.Input.TransparencyClick) MakeTransparent();
                    if (ev == Events.Input.JumpClick)
                    {
                        // The player is detached before the state change. A jump leaves the swing
                        // as a high jump and reports SwingStop.
                        currentSwing.DetachPlayer();
                        currentSwing = null;
                        ChangeState(State.HighJump);
                        GameManager().PutEvent(Quests.GameplayEventType.SwingStop);
                    }

                    // Double tap on the arrow key makes player fall into the deep, but perfect (for points only)
                    if (ev == Events.Input.Roll)
                    {
                        // Roll drops from the swing into a high fall, and no SwingStop event is
                        // sent.
                        currentSwing.DetachPlayer();
                        currentSwing = null;
                        ChangeState(State.HighFall);
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Replaces the current movement curve directly, without a state change.
        /// </summary>
        public void UpdateMovement(Movement movement)
        {
            movementDirection.UpdateMovement(movement);
        }
        
        /// <summary>
        /// A change to the current state is ignored, so rebuilding a curve for the same state needs
        /// a detour through another state, as ForceJump does. Otherwise it records lastState,
        /// updates buttons and animator, and rebuilds the curve from the current position unless
        /// entering Swing or told not to.
        /// </summary>
        void ChangeState(State newState, bool changeMovementDirection = true)
        {
            if (newState == state)
            {
                return;
            }

            this.lastState = state;
            state = newState;

            this.HandleButtonsStates(newState);
            UpdateAnimatorState(newState);

            if (state != State.Swing && changeMovementDirection)
            {
                movementDirection.ChangeDirection(newState, this.transform.position);
            }
        }

        /// <summary>
        /// Only sets the field. Reborn timing is handled by the timer queue.
        /// </summary>
        void ChangeMetaState(MetaState newState)
        {
            metaState = newState;
        }

        /// <summary>
        /// The five states that use the rolling animation value.
        /// </summary>
        private bool IsRolling()
        {
            return (this.state == State.Roll || this.state == State.JumpRoll ||
                    this.state == State.HighJumpRoll || this.state == State.FallRoll ||
                    this.state == State.HighFallRoll
                );
        }
        
        /// <summary>
        /// The rolling states other than ground Roll, that is, the four airborne ones.
        /// </summary>
        private bool IsFlyRolling()
        {
            return IsRolling() && !(this.state == State.Roll);
        }

        /// <summary>
        /// Maps states to the animator's integer state parameter. Several states share a value, for
        /// example Fall and HighFall, or every rolling state.
        /// </summary>
        void UpdateAnimatorState(State newState)
        {
            switch (newState)
            {
                case State.Run:
                    animator.SetInteger("state", 0);
                    break;
                case State.Jump:
                    animator.SetInteger("state", 1);
                    break;
				case State.BumperFlight:
					animator.SetInteger("state", 10);
					break;
                case State.Fall:
                case State.HighFall:
                    animator.SetInteger("state", 2);
                    break;
                case State.HighJump:
                    animator.SetInteger("state", 7);
                    break;
                case State.Death:
                case State.DeathFall:
                    animator.SetInteger("state", 4);
                    break;
                case State.JumpRoll:
                case State.HighJumpRoll:
                case State.Roll:
                case State.FallRoll:
                case State.HighFallRoll:
                    animator.SetInteger("state", 5);
                    break;
                case State.Transparency:
                    // The state is already Transparency here, so the rolling test reads lastState.
                    animator.SetInteger("state", lastState == State.Roll || lastState == State.JumpRoll || lastState == State.HighJumpRoll || lastState == State.FallRoll || lastState == State.HighFallRoll ? 8 : 6);
                    break;
                case State.Swing:
                    animator.SetInteger("state", 11);
                    break;
            }
        }

        /// <summary>
        /// Counts down contacts only for objects both tagged and layered Ground, so a piece moved
        /// to Default after a bad landing is not counted. When the last contact ends, Run or Roll
        /// becomes Fall and Death becomes DeathFall.
        /// </summary>
        void OnTriggerExit2D(Collider2D c) // only if is moving
        {
            if (!moving)
            {
                return;
            }

            if (c.gameObject.tag == "Ground" && c.gameObject.layer == LayerMask.NameToLayer("Ground"))
            {
                onGround--;
                if (InAir())
                {
                    GameObjects.StopParticles(dustParticles);

                    switch (state)
                    {
                        case State.Run:
                        case State.Roll:
                            GameManager().PutEvent(Quests.GameplayEventType.FallFromGround);
                            ChangeState(State.Fall);
                            break;
                        case State.Death:
                            ChangeState(State.DeathFall);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Teleports the player and settles it on the ground below. It then rebuilds the curve for
        /// the current state at the new spot and snaps the camera without smoothing.
        /// </summary>
        public void UpdatePosition(Vector3 position)
        {
            transform.position = position;
            PutOnGround();
            movementDirection.ChangeDirection(state, this.transform.position);
            UpdateCameraPosition();
        }

        /// <summary>
        /// Dispatches on the other collider's tag. Since an object has one tag, at most one tag
        /// branch does work per contact.
        /// </summary>
        void OnTriggerEnter2D(Collider2D c)
        {
            if (!moving)
            {
                return;
            }

            String tag = c.gameObject.tag;
            if (tag == "Ground")
            {
                // Refreshes groundHitDistance before the landing test. InAir is read before
                // ProcessGroundCollision adds this contact, so here it means the player was
                // airborne until now.
                CastRayToGround();

                if (InAir())
                {
                    GameObjects.PlayParticles(this.landingParticles);

                    GameManager().PutEvent(Quests.GameplayEventType.LandOnGround);

                    GameObjects.PlayParticles(dustParticles);
                }

                // if who landed is stuck inside ground and if stuck, it overrides whole algorithm
                if (groundHitDistance < -colliderOffset || groundHitDistance > colliderOffset)
                {
                    // With the default colliderOffset of 0.2256, a contact at groundHitDistance
                    // 0.5 takes this path if airborne, while 0.1 lands normally.
                    if (InAir())
                    {
                        // Death of wrongly falling player
                        Die();

                        // Moving the collider to Default takes it out of the ground raycast and
                        // the exit count. It is remembered so Reset can restore it.
                        c.gameObject.layer = LayerMask.NameToLayer("Default");
                        objectsFromGroundLayer.Add(c.gameObject);

                        // Records a TransparencyClick at the current soundtrack time in the
                        // cooldowns, then ends any transparency.
                        this.inputEventsCooldowns.Add(Events.Input.TransparencyClick, GetSoundtrackTime());
                        DisableTransparency();

                        // The player keeps falling, and the return skips ProcessGroundCollision,
                        // so this contact is not counted.
                        ChangeState(State.HighFall);

                        return;
                    }
                }

                ProcessGroundCollision(c);
            }

            if (tag == "DeathBoundary")
            {
                // Falling out of the level skips lives and Reborn, because MarkAsDead is called
                // directly.
                cameraFollowsPlayer = false;
                MarkAsDead();
            }
            if (tag == "Transparent")
            {
                // jeżeli obiekt jest przezroczysty -> gracz przez niego przenika
                // w przeciwnym razie -> gracz ginie
                if (metaState == MetaState.Reborn)
                {
                    // During Reborn the object's colliders are turned off so the player passes
                    // through. Outside Transparency Die is still called, but it returns early
                    // during Reborn.
                    GameObjects.DisableColliders(c.gameObject);
                }

                if (state != State.Transparency)
                {
                    Die();
                }
            }
            // The destroyed check stops a coin from being collected twice. Its value goes to both
            // the saved currency and the level's coin count.
            if (tag == "Coin" && !GameObjects.IsDestroyed(c.gameObject))
            {
                SaveAndMarkAsDestroyed(c.gameObject);

                GameObject coinObject = c.gameObject;
                Coin coin = coinObject.GetComponent<Coin>();

                if (coin) {
                    effectsAudioSource.PlayOneShot(coin.audioClip, coin.volume);
                }
                coinObject.GetComponent<CircleCollider2D>().enabled = false;
                GameObjects.DisableSpriteRenderers(coinObject);
                GameSaveSystem().Data().GameSaveObject.SoftCurrency.AddValue(coin.value);
                LevelSaveSystem().coins += coin.value;

                GameManager().PutEvent(Quests.GameplayEventType.CoinPicked, new Dictionary<string, string>(){
                    {"coinValue", coin.value.ToString()}
                });

                UpdateCoinsUI();
            }
            if (tag == "Bumper")
            {
                // Ground contacts in the next 0.5 soundtrack seconds are counted but do not end
                // BumperFlight.
                this.groundCollisionDisabled = true;
                this.timerEvents.Enqueue(new TimerEvent(
                    this.GetSoundtrackTime() + 0.5f,
                    this.EnableGroundCollision));

                GameManager().PutEvent(Quests.GameplayEventType.BumperFlightStart);

                Bumper bumper = c.gameObject.GetComponent<Bumper>();
                bumper.Bump();
                if (state == State.Transparency)
                {
                    DisableTransparency();
                }
                // The state change comes first because ChangeState rebuilds the curve. The
                // bumper's parabola set right after replaces that curve.
                ChangeState(State.BumperFlight);

                Vector2[] parabola = bumper.FlightTrajectory();
                movementDirection.UpdateMovement(new ParabolicMovement(
                    this.transform.position, parabola[0], parabola[1]));

                // Spins the pivot during the flight. PlayerRotate derives the timing from the
                // bumper's distance and rotation count.
                StartCoroutine("PlayerRotate", new float[] { bumper.GetDistance(), bumper.flyRotations });
            }
            if (tag == "Obstacle")
            {
                if (this.metaState != MetaState.Reborn)
                {
                    Die();
                }

                // The obstacle is marked destroyed whether or not the hit cost a life.
                MarkAsDestroyed(c.gameObject);
            }
            // Only ground Roll is hit here; airborne rolling states pass.
            if (tag == "AntiRollObstacle" && state == State.Roll)
            {
                Die();
            }
            if (tag == "DestroyableObstacle" && !GameObjects.IsDestroyed(c.gameObject))
            {
                MarkAsDestroyed(c.gameObject);

                DestroyableObstacle.EnableNextCollider();

                if (this.metaState == MetaState.Reborn)
                {
                    Enemy.Enemy enemy = c.gameObject.GetComponent<Enemy.Enemy>();
                    if (enemy != null)
                    {
                        enemy.StopAttack();
                    }
                }
                else
                {
                    this.Log("Ginę bo nie mam żadnej broni/żadnych ataków: " +
                        c.gameObject.name, "collision");

                    Die();
                }
            }
            if (tag == "PseudoObstacle" && !GameObjects.IsDestroyed(c.gameObject))
            {
                SaveAndMarkAsDestroyed(c.gameObject);
                c.gameObject.GetComponent<SpriteRenderer>().enabled = false;
            }
            if (tag == "Swing")
            {
                Swing swing = c.gameObject.GetComponent<Swing>();
                // Catching requires a catchable swing and the player below its top.
                // OnTriggerStay2D can also catch later in the overlap, with an extra check that
                // the player is left of the top.
                if (swing.Catchable && this.transform.position.y < swing.Top.y)
                {
                    if (this.currentSwing != null)
                    {
                        this.currentSwing.DetachPlayer();
                    }
                    swing.OnPlayerCatch();
                    this.currentSwing = swing;

                    GameManager().PutEvent(Quests.GameplayEventType.SwingStart);
                }
            }
            if (tag == "Enemy")
            {
                // During Reborn the enemy is ignored by physics and marked destroyed. Otherwise
                // both the enemy and the player die.
                if (this.metaState == MetaState.Reborn)
                {
                    Physics2D.IgnoreCollision(playerCollider, c);
                    this.MarkAsDestroyed(c.gameObject);
                }
                else
                {
                    Enemy.Enemy enemy = c.gameObject.GetComponent<Enemy.Enemy>();
                    if (enemy != null)
                    {
                        enemy.Die();
                    }

                    Die();
                }
            }
            // A checkpoint saves the current points with itself. Finish also records stars, mutes
            // effects, writes the level save and reports the game finished.
            if (tag == "Checkpoint")
            {
                CrossCheckpoint(c.gameObject.GetComponent<Checkpoint>());
                this.GameManager().PutEvent(Quests.GameplayEventType.CheckpointCrossed);
            }
            // Finish instead of Checkpoint
            else if (tag == "Finish")
            {
                CrossCheckpoint(c.gameObject.GetComponent<Checkpoint>());

                LevelSaveSystem().stars = GameManager().GetStars();

                this.effectsAudioSource.volume = 0.0f;
                LevelSaveSystem().SaveToStorage();
                Manager<MainManager>.Instance().UpdateLevelPointsTotal();

                this.GameManager().GameFinished();
            }
        }

        /// <summary>
        /// Counts a ground contact and lands the player. Airborne states snap to standing height on
        /// the collider's top and become Roll if the button is held, else Run, and DeathFall
        /// becomes Death. A null collider does nothing, and contacts are counted even while ground
        /// collision is disabled.
        /// </summary>
        void ProcessGroundCollision(Collider2D c)
        {
            if (!c)
            {
                return;
            }
            onGround++;

            // Collisions with ground
            if (this.groundCollisionDisabled)
            {
                return;
            }
            switch (state)
            {
                case State.Jump:
                case State.HighJump:
                case State.JumpRoll:
                case State.HighJumpRoll:
                case State.Fall:
                case State.HighFall:
                case State.FallRoll:
                case State.HighFallRoll:
                case State.BumperFlight:
                    Vector3 position = transform.position;
                    // For example, a collider whose top is at y 2 puts the pivot at 3.1.
                    position.y = c.bounds.max.y + Player.groundOffset;
                    transform.position = position;

                    ChangeState(rollButtonHold ? State.Roll : State.Run);
                    break;
                case State.DeathFall:
                    ChangeState(State.Death);
                    break;
            }
        }

        /// <summary>
        /// Points are written into the level save before Push, so the pushed snapshot includes
        /// them.
        /// </summary>
        void CrossCheckpoint(Checkpoint checkpoint)
        {
            LevelSaveSystem().points = this.points;

            GameManager().SetCurrentCheckpoint(checkpoint);
            LevelSaveSystem().Push();
        }

        /// <summary>
        /// Repeats the hazard checks on every physics step while overlapping, so a player still
        /// inside an obstacle when Reborn ends is hit then. A swing can also be caught later in the
        /// overlap once the position checks pass.
        /// </summary>
        void OnTriggerStay2D(Collider2D c)
        {
            if (!moving)
            {
                return;
            }
            String tag = c.gameObject.tag;
            if (tag == "Swing")
            {
                Swing swing = c.gameObject.GetComponent<Swing>();
                if (swing.Catchable && this.currentSwing != swing)
                {
                    if (this.transform.position.x < swing.Top.x)
                    {
                        if (this.transform.position.y < swing.Top.y)
                        {
                            if (this.currentSwing != null)
                            {
                                this.currentSwing.DetachPlayer();
                            }
                            swing.OnPlayerCatch();
                            this.currentSwing = swing;
                        }
                    }
                }
            }
            if (tag == "Obstacle" && this.metaState != MetaState.Reborn)
            {
                Die();
            }
            if (tag == "AntiRollObstacle" && state == State.Roll && this.metaState != MetaState.Reborn)
            {
                Die();
            }
        }

        /// <summary>
        /// Run one second after MarkAsDead through StartDelayedCoroutine.
        /// </summary>
        void GameOver()
        {
            GameManager().GameOver();
        }

        /// <summary>
        /// Costs one life and starts Reborn, unless the player is already dead or in Reborn. The
        /// pain animation, sound, event, combo reset and vibration all happen before the lives
        /// check.
        /// </summary>
        public void Die()
        {
            if (this.IsDead())
            {
                return;
            }

            // Player is rebounded - player can't dead
            if (this.metaState == MetaState.Reborn)
            {
                return;
            }

            animator.SetTrigger("pain");

            effectsAudioSource.PlayOneShot(painSound, painSoundVolume);

            GameManager().PutEvent(Quests.GameplayEventType.LifeLose);

            livesCount--;
            ResetCombo();
            Handheld.Vibrate();

            lastHurtPosition = transform.position;

            // With 3 lives, the first two hits each start Reborn, whose grace period blocks
            // further hits. The third hit reaches 0 and ends the run.
            if (IsDead())
            {
                MarkAsDead();
                return;
            }

            UpdateLivesCountUI();
            Reborn();
        }

        /// <summary>
        /// Ends the run regardless of lives: zeroes them, hides the player and shadow, plays the
        /// death sound and effect, and calls GameOver one second later. The effect is placed at
        /// height 0.6 instead of 1.1 when rolling.
        /// </summary>
        private void MarkAsDead()
        {
            livesCount = 0;
            UpdateLivesCountUI();

            DisableReborn();
            DisableShadow();

            GameManager().PutEvent(Quests.GameplayEventType.Death);

            effectsAudioSource.PlayOneShot(deathSound, deathSoundVolume);

            SetTransparency(0.0f);

            if (IsRolling())
            {
                deathParticle.transform.localPosition = new Vector3(0.0f, 0.6f, 0.0f);
            }
            else
            {
                deathParticle.transform.localPosition = new Vector3(0.0f, 1.1f, 0.0f);
            }

            GameObjects.PlayParticles(deathParticle);
            StartDelayedCoroutine(GameOver, 1.0f);
        }
        /// <summary>
        /// Spins the pivot numRotations turns over the time the flight takes at constant speed, and
        /// a negative count spins the other way. Width 12 at speed 6 gives 2 s, so 2 rotations take
        /// 1 s each at 2π rad/s. A fractional count still runs whole turns, for example 1.5 gives
        /// 2.
        /// </summary>
        IEnumerator PlayerRotate(float[] args)
        {
            float flightWidth = args[0];
            float numRotations = args[1];
            bool backFlip = numRotations < 0;

            if (backFlip)
            {
                numRotations = -numRotations;
            }

            float t = flightWidth / this.speed;
            float rotationTime = t / numRotations;
            float angularVelocity = 2 * Mathf.PI / rotationTime;

            int i = 0;
            while (i < numRotations)
            {
                // The angle counts down from 2π toward 0 and advances by the smoothed frame delta
                // each frame.
                for (float angle = 2 * Mathf.PI; angle > 0; angle -= angularVelocity * Time.smoothDeltaTime)
                {
                    float rotationZAngle = backFlip ? -angle * 180f / Mathf.PI : angle * 180f / Mathf.PI;
                    pivotPointObject.transform.eulerAngles = new Vector3(pivotPointObject.transform.eulerAngles.x, pivotPointObject.transform.eulerAngles.y, rotationZAngle);
                    yield return null;
                }
                i++;
            }
            // The pivot's z rotation is set to 0 after the last turn.
            pivotPointObject.transform.rotation = Quaternion.Euler(pivotPointObject.transform.rotation.x,
                pivotPointObject.transform.rotation.y, 0.0f);

        }

        /// <summary>
        /// Enables movement. FixedUpdate and the triggers stay idle until this is called after
        /// Start or Reset.
        /// </summary>
        public void StartRun()
        {
            moving = true;
            animator.enabled = true;
            animator.SetBool("idle", false);
        }

        /// <summary>
        /// Gets time by current position in seconds
        /// </summary>
        /// <returns>Time in seconds</returns>
        public float GetTimeByCurrentPosition()
        {
            float distance = this.transform.position.x > 0 ? this.transform.position.x : 0; // Offset by x=~0 might cause minor problems
            this.Log(distance + "/" + this.speed + " = " + (distance / this.speed), "savable");
            // For example, x 42 at speed 6 gives 7 s, and any negative x gives 0.
            return distance / this.speed;
        }

        /// <summary>
        /// Recalculates shadow position and display
        /// </summary>
        public void UpdateShadow()
        {
            // Refreshes the ray first, so the shadow is correct even when called outside
            // FixedUpdate, for example from PutOnGround.
            this.CastRayToGround();
            this.UpdateShadow(this.groundHitDistance, Player.groundOffset);
        }

        /// <summary>
        /// Guarded by the flag, so repeated calls leave the renderers alone.
        /// </summary>
        private void EnableShadow()
        {
            if (this.shadowEnabled)
            {
                return;
            }

            GameObjects.EnableSpriteRenderers(shadowObject);

            this.shadowEnabled = true;
        }

        private void DisableShadow()
        {
            if (!this.shadowEnabled)
            {
                return;
            }

            GameObjects.DisableSpriteRenderers(shadowObject);

            this.shadowEnabled = false;
        }

        /// <summary>
        /// Updates shadow position and display based on groundHit and groungOffset
        /// </summary>
        /// <param name="groundHitDistance">Distance of player from ground</param>
        /// <param name="groundOffset">Standard distance of player from ground</param>
        public void UpdateShadow(float groundHitDistance, float groundOffset)
        {
            // shadowScale is captured in Start only when a shadow object exists. A zero base scale
            // therefore means there is no shadow to update.
            if (shadowObject == null   ||
                shadowScale == Vector3.zero
                )
            {
                return;
            }

            // The shadow is hidden when no ground is found or the ground is 5 or more units below
            // standing height.
            if (groundHitDistance == Mathf.Infinity   ||
                groundHitDistance >= 5
                )
            {
                this.DisableShadow();

                return;
            }
            
            this.EnableShadow();


            // The shadow grows with height. With a factor of 10, height 0 gives scale 1 and height
            // 2 gives 10/8 = 1.25. A factor smaller than the height gives a negative sx, which
            // collapses the shadow to zero scale.
            float sx = shadowScaleFactor.x / (shadowScaleFactor.x - groundHitDistance);
            float sy = shadowScaleFactor.y / (shadowScaleFactor.y - groundHitDistance);
            shadowObject.transform.localScale =  sx > 0 ? new Vector3(
                shadowScale.x * sx,
                shadowScale.y * sy,
                shadowScale.z
            ) : Vector3.zero;

            // groundHitDistance plus groundOffset equals the ray's hit distance, so the shadow
            // lands on the ground surface under the player, shifted by shadowOffset.
            shadowObject.transform.position = shadowOffset - new Vector3(
                0,
                groundHitDistance + groundOffset
            ) + this.transform.position;

            // The shadow's world rotation is reset to zero on every update.
            shadowObject.transform.eulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Runs only in the editor while not playing, once the wrapper is initialized. It draws a
        /// cyan box as long as the distance covered in one transparency, starting at the player.
        /// Speed 6 and 2 s give a 12-unit box centred 6 ahead.
        /// </summary>
        void OnDrawGizmos()
        {
            if (!initialized || Application.isPlaying)
            {
                return;
            }

            Vector3 gizmoTransparencyCenter = new Vector3(
                transform.position.x + speed * transparencyDuration / 2,
                transform.position.y, transform.position.z
                );

            Vector3 gizmoPlayerBounds = new Vector3(
                speed * transparencyDuration,
                playerCollider.bounds.size.y, 0
                );
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(gizmoTransparencyCenter, gizmoPlayerBounds);
        }

        public State GetState()
        {
            return state;
        }
        public MetaState GetMetaState()
        {
            return metaState;
        }
        /// <summary>
        /// Transition info for animator layer 0.
        /// </summary>
        public AnimatorTransitionInfo GetAnimatorState()
        {
            return animator.GetAnimatorTransitionInfo(0);
        }

        public void Fall()
        {
            this.ChangeState(State.Fall);
        }

        public void HighFall()
        {
            this.ChangeState(State.HighFall);
        }

        /// <summary>
        /// True when no ground contact is counted.
        /// </summary>
        public bool InAir()
        {
            return onGround < 1;
        }

        /// <summary>
        /// Goes through Run so the Jump curve is rebuilt even when the player is already in Jump.
        /// </summary>
        public void ForceJump()
        {
            this.ChangeState(State.Run);
            this.ChangeState(State.Jump);
        }

        /// <summary>
        /// Lives below 1 count as dead. FixedUpdate and later Die calls stop once this holds.
        /// </summary>
        public bool IsDead()
        {
            return livesCount < 1;
        }

        /// <summary>
        /// Swing keeps the current curve, because ChangeState does not rebuild movement for it.
        /// </summary>
        public void Swing()
        {
            this.ChangeState(State.Swing);
        }

        public bool Moving
        {
            get
            {
                return moving;
            }
        }

        /// <summary>
        /// The setter writes the score directly without refreshing the HUD.
        /// </summary>
        public int Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
            }
        }

        public int Combo
        {
            get
            {
                return combo;
            }
        }

        public int LivesCount
        {
            get
            {
                return livesCount;
            }
        }


        /// <summary>
        /// Sets the camera's z rotation to angle degrees.
        /// </summary>
        void RotateCamera(float angle)
        {
            Quaternion rotation = mainCamera.transform.rotation;
            rotation = Quaternion.Euler(
                rotation.x,
                rotation.y,
                angle
            );
            mainCamera.transform.rotation = rotation;
        }


        /// <summary>
        /// Runs cameraShakeAftershocks passes. Each pass swings down, up and back around
        /// standardAngle one step per frame, with amplitude and step shrinking linearly. With 3
        /// aftershocks, strength 2.5 and speed 1, amplitudes are 7.5, 5 and 2.5 degrees and steps
        /// are 2.5, 1.67 and 0.83. Zero aftershocks skips the loop.
        /// </summary>
        IEnumerator CameraShake()
        {
            // https://web.archive.org/web/20200214060253/http://answers.unity.com/comments/1990575/view.html
            float range = cameraShakeAftershocks;
            double step;

            float angleFrom;
            float angleTo;

            // From 0 to range and decreases every loop down to 0
            while (range > 0)
            {
                // As range decreases, step (that is being counted down) decreases
                step = cameraShakeSpeed * range / cameraShakeAftershocks * cameraShakeStrength;

                // How to behave after first counterclockwise turn
                angleFrom = standardCameraParams.standardAngle - range * cameraShakeStrength;
                for (float a = standardCameraParams.standardAngle; a > angleFrom; a -= (float)step)
                {
                    RotateCamera(a);
                    yield return null;
                }


                // How to behave after first full counterclockwise turn
                angleTo = standardCameraParams.standardAngle + range * cameraShakeStrength;
                for (float a = angleFrom; a <= angleTo; a += (float)step)
                {
                    RotateCamera(a);
                    yield return null;
                }

                // How to behave after returning to standardAngle
                for (float a = angleTo; a >= standardCameraParams.standardAngle; a -= (float)step)
                {
                    RotateCamera(a);
                    yield return null;
                }

                range--;
            }
            // Ends exactly on the standard angle whatever the last step reached.
            RotateCamera(standardCameraParams.standardAngle);
        }

        /// <summary>
        /// Restores rotation and framing at once. Size and position are applied on the next follow
        /// update.
        /// </summary>
        public void ResetCamera()
        {
            RotateCamera(standardCameraParams.standardAngle);

            onScreenXPos = standardCameraParams.playerPosX;
            onScreenYPos = standardCameraParams.playerPosY;
            cameraSize = standardCameraParams.size;
        }

        /// <summary>
        /// CalcCameraPosition reads the new size on the next follow update, and ResetCamera undoes
        /// the change.
        /// </summary>
        public void ZoomCamera(float delta)
        {
            cameraSize += delta;
        }

        public void MoveXCamera(float delta)
        {
            onScreenXPos += delta;
        }

        public void MoveYCamera(float delta)
        {
            onScreenYPos += delta;
        }

        // Smooth camera means that it has to be transform gradualy
        public void SmoothCameraReset(float steps)
        {
            StartCoroutine("SmoothCameraResetCoroutine", steps);
        }

        /// <summary>
        /// Moves the framing toward the standard values in steps minus 1 equal per-frame
        /// increments, then snaps to them exactly. Steps of 4 cover three quarters over three
        /// frames and the last quarter on the snap. Steps of 1 or less snap at once.
        /// </summary>
        public IEnumerator SmoothCameraResetCoroutine(float steps)
        {
            float deltaX = (standardCameraParams.playerPosX - onScreenXPos) / steps;
            float deltaY = (standardCameraParams.playerPosY - onScreenYPos) / steps;
            float deltaSize = (standardCameraParams.size - cameraSize) / steps;
            for (int i = 0; i < steps - 1; i++)
            {
                onScreenXPos += deltaX;
                onScreenYPos += deltaY;
                cameraSize += deltaSize;
                yield return null;
            }
            onScreenXPos = standardCameraParams.playerPosX;
            onScreenYPos = standardCameraParams.playerPosY;
            cameraSize = standardCameraParams.size;
        }


        public bool IsFullHp()
        {
            return livesCount == maxLivesCount;
        }

        /// <summary>
        /// Also refreshes the lives display.
        /// </summary>
        public void ResetLivesCount()
        {
            this.livesCount = maxLivesCount;
            UpdateLivesCountUI();
        }

        /// <summary>
        /// Any new maximum also refills the current lives to it.
        /// </summary>
        public void SetMaxLivesCount(int value)
        {
            this.maxLivesCount = value;
            ResetLivesCount();
        }

        /// <summary>
        /// Only changes the scoring tuning. The current combo and multiplier stay as they are.
        /// </summary>
        public void SetCombo(int inputEventPoints, int perfectInputEventPoints,
            int comboMultiplierUpEventsNum, int maxPointsMultiplier)
        {
            this.inputEventPoints = inputEventPoints;
            this.perfectInputEventPoints = perfectInputEventPoints;
            this.comboMultiplierUpEventsNum = comboMultiplierUpEventsNum;
            this.maxPointsMultiplier = maxPointsMultiplier;
        }

        /// <summary>
        /// Tries to put player on ground
        /// </summary>
        public void PutOnGround()
        {
            // Casts the same ray as CastRayToGround, but moves the player to standing height on
            // the hit. It then counts the contact through ProcessGroundCollision, which may also
            // land an airborne player.
            RaycastHit2D hit2D = Physics2D.Raycast(this.transform.position, -Vector3.up, 20f, (1 << LayerMask.NameToLayer("Ground")));

            if (hit2D.point != Vector2.zero)
            {
                this.transform.position = new Vector3(this.transform.position.x, hit2D.point.y + Player.groundOffset, this.transform.position.z);
            }

            // On a miss the collider is null, and ProcessGroundCollision then returns without
            // counting anything.
            this.ProcessGroundCollision(hit2D.collider);

            this.UpdateShadow();
        }

        /// <summary>
        /// Applies a skin only if the skeleton data has it, resetting slots to the setup pose so
        /// the new attachments show. Otherwise it logs a warning and keeps the current skin.
        /// </summary>
        void SetSpineSkin(string skinName)
        {
            if (skeletonAnimator.Skeleton.Data.FindSkin(skinName) != null)
            {
                skeletonAnimator.Skeleton.SetSkin(skinName);
                skeletonAnimator.Skeleton.SetSlotsToSetupPose();
            }
            else
            {
                Debug.LogWarning("Skin=" + skinName + " is missing!");
            }
        }

        /// <summary>
        /// The rising states, rolling or not. IsFalling covers the matching falling states.
        /// </summary>
        public bool IsJumping()
        {
            return state == State.Jump ||
                state == State.JumpRoll ||
                state == State.HighJump ||
                state == State.HighJumpRoll;
        }
        public bool IsFalling()
        {
            return state == State.Fall ||
                state == State.FallRoll ||
                state == State.HighFall ||
                state == State.HighFallRoll;
        }
    }
}
