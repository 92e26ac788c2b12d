// Stand-in for Risk of Rain 2 (RoR2, KinematicCharacterController): character motor, direction and input bank; plain rules, not the game.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public struct ButtonState
    {
        public bool down, wasDown, hasPressBeenClaimed;
        public bool justPressed => down && !wasDown;

        public void PushState(bool newState)
        {
            if (!newState) hasPressBeenClaimed = false;
            wasDown = down;
            down = newState;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        public ButtonState skill1, skill2, skill3, skill4, sprint, jump;
        private Vector3 aim = Vector3.forward;

        public Vector3 aimDirection
        {
            get => aim;
            set => aim = value.sqrMagnitude > 1e-8f ? value.normalized : Vector3.forward;
        }

        public Vector3 aimOrigin => transform.position + Vector3.up;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        internal ref ButtonState Button(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return ref skill1;
                case SkillSlot.Secondary: return ref skill2;
                case SkillSlot.Utility: return ref skill3;
                default: return ref skill4;
            }
        }
    }

    // Turns the model base (not the body root) toward the move direction, or toward the aim while
    // an aim mode runs.
    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Vector3 moveVector;
        public float turnSpeed = 720f;
        public float aimModeTimer;
        public float yaw;

        public Vector3 forward
        {
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude < 1e-6f) return;
                yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                Apply();
            }
        }

        private void Apply() { if (targetTransform != null) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector3 want = moveVector;
            aimModeTimer -= dt;
            var bank = GetComponent<InputBankTest>();
            if (aimModeTimer > 0f && bank != null) want = bank.aimDirection;
            want.y = 0f;
            if (want.sqrMagnitude < 1e-4f) return;
            float target = Mathf.Atan2(want.x, want.z) * Mathf.Rad2Deg;
            float delta = ((target - yaw) % 360f + 540f) % 360f - 180f;
            yaw += Mathf.Clamp(delta, -turnSpeed * dt, turnSpeed * dt);
            Apply();
        }
    }

    // Each fixed step: steer the horizontal velocity toward moveDirection * moveSpeed, apply gravity
    // (-30) in the air, move by velocity and rootMotion, then stand on world colliders found by a
    // downward ray (landing resets jumpCount).
    public class CharacterMotor : MonoBehaviour
    {
        public const float Gravity = -30f;
        public Vector3 velocity, rootMotion, moveDirection;
        public int jumpCount;
        public float airControl = 0.25f;
        public bool isGrounded;
        internal float ungroundTimer;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        public CharacterBody body => GetComponent<CharacterBody>();
        public float walkSpeed { get { var b = body; return b != null ? b.moveSpeed : 7f; } }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = body;
            Vector3 want = moveDirection * walkSpeed;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            float accel = (b != null ? b.acceleration : 80f) * (isGrounded ? 1f : airControl);
            flat = Vector3.MoveTowards(flat, new Vector3(want.x, 0f, want.z), accel * dt);
            velocity.x = flat.x;
            velocity.z = flat.z;
            if (!isGrounded) velocity.y += Gravity * dt;
            Vector3 old = transform.position;
            Vector3 p = old + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            ungroundTimer -= dt;
            bool wasGrounded = isGrounded;
            isGrounded = false;
            if (ungroundTimer <= 0f && velocity.y <= 0.01f)
            {
                float top = Mathf.Max(old.y, p.y) + 0.5f;
                float snap = wasGrounded ? 0.3f : 0.05f;
                if (Physics.Raycast(new Vector3(p.x, top, p.z), Vector3.down, out var hit, top - p.y + snap, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    p.y = hit.point.y;
                    isGrounded = true;
                    velocity.y = 0f;
                    if (!wasGrounded) jumpCount = 0;
                }
            }
            transform.position = p;
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public void ForceUnground(float time = 0.1f)
        {
            var m = GetComponent<RoR2.CharacterMotor>();
            if (m == null) return;
            m.ungroundTimer = time;
            m.isGrounded = false;
        }

        /// <summary>
        /// bypassInterpolation is ignored and the transform moves at once; in
        /// KinematicCharacterController the flag decides whether interpolation restarts from the
        /// new position.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation) => transform.position = position;
    }
}
