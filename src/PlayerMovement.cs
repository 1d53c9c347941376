/*
 * Drives a 2D platformer character from Input System callbacks. Move, Jump, Dash and DropDown
 * store input or act on it, FixedUpdate applies horizontal speed, gravity and wall sliding to the
 * Rigidbody2D, and Update feeds the Animator and runs the ground check. Landing refills jumps and
 * records any MovingPlatform underfoot; that platform's velocity is subtracted for animation and
 * added to jumps. A long, fast fall ends in a hero landing that locks controls, and a dash
 * coroutine pauses most of both update loops while it lasts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMovement : MonoBehaviour
{
    #region Variables
    public Rigidbody2D rb; public bool isFacingRight {get; private set;} = true;
    [Header("Effects")]
    public ParticleSystem heroLandFX;
    /// <summary>
    /// Set in Update once downward speed passes 15 and cleared on the next landing; it is one of
    /// two conditions for a hero landing.
    /// </summary>
    bool isFallingFast = false;
    public Animator animator;
    public ParticleSystem smokeFX;
    private float horizontalMovement;
    private bool isDashing;
    [SerializeField] private TrailRenderer trailRenderer;
    [Header("Movement")]
    public  float moveSpeed = 7f;
    public float knockbackForce = 2f;
    [Header("Dashing")]
    public float dashSpeed = 20f;
    public float dashDuration = 0.1f;
    public float dashCooldown = 0.3f;
    private bool canDash = true;
    /// <summary>
    /// Recomputed every physics step: it is 1.1 times initialJumpPower while wall sliding, during
    /// the 0.5 s after leaving a wall, or on a moving platform (7 becomes 7.7).
    /// </summary>
    private float jumpPower;
    [Header("Jumping")]
    public float initialJumpPower = 7f;
    public int maxJumps = 2;
    /// <summary>
    /// Refilled to maxJumps on landing and when a wall slide begins; it starts at zero, so no jump
    /// is possible before the first ground contact.
    /// </summary>
    private int jumpsRemaining;
    [Header("GroundCheck")]
    public Transform groundCheckPos;
    public LayerMask groundLayer;
    private bool isGrounded;
    [Header("Gravity")]
    public float baseGravity = 1.25f;
    public float maxFallSpeed = 20f;
    public float fallSpeedMultiplier = 2f;
    [Header("WallCheck")]
    public Transform wallCheckPos;
    public LayerMask wallLayer;
    [Header("WallMovement")]
    public float wallSlideSpeed = 1.25f;
    private bool isWallSliding;
    /// <summary>
    /// Set to 0.5 when a wall slide ends and counted down in Update, which keeps the jump boost for
    /// a short time after leaving the wall.
    /// </summary>
    private float wallSlideTimer;
    private float fallTimer;
    [Header("Hero Landing")]
    public float requiredFallTime = 2.5f;
    /// <summary>
    /// While true, FixedUpdate neither sets horizontal speed nor changes gravity, and Jump is
    /// ignored.
    /// </summary>
    private bool controlsLocked = false;
    
    [Header("Platforms")]
    public bool isDropping = false;
    public LayerMask platformLayer;
    private MovingPlatform currentPlatform;
    [Header("Audio")]
    public AudioClip heroLandSound;
    public AudioClip stepsSound; // Assign your footstep audio clip here
    public AudioClip wallSlideSound;
    private AudioSource audioSource;
    public AudioClip jumpSound;
    public AudioClip dashSound;
    public Vector2 groundCheckSize = new Vector2(0.2f, 0.05f);
    public Vector2 wallCheckSize = new Vector2(0.05f, 0.75f);

    #endregion

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        jumpPower = initialJumpPower;
    }
    private void Update()
    {
        #region animations
        // Velocity relative to the platform underfoot, so riding a moving platform does not drive
        // the run or fall animations.
        Vector2 platformCompVelocity;
        if (currentPlatform != null)
        {
            platformCompVelocity = rb.linearVelocity - currentPlatform.Velocity;
        }
        else
        {
            platformCompVelocity = rb.linearVelocity;
        }

        animator.SetFloat("yVelocity", platformCompVelocity.y);
        animator.SetFloat("horizontalSpeed", Mathf.Abs(platformCompVelocity.x));
        animator.SetFloat("magnitude", platformCompVelocity.magnitude);
        animator.SetBool("isWallSliding", isWallSliding);
        animator.SetBool("isGrounded", isGrounded);
        #endregion
        // During a dash the timers and ground check pause; the animator parameters above still
        // update.
        if (isDashing) { return; }
        if (wallSlideTimer > 0) { wallSlideTimer -= Time.deltaTime; }
        #region LandingFX
        if (!isGrounded && rb.linearVelocity.y < -15f)
        {
            isFallingFast = true;
        }
        // This runs before GroundCheck, so on the landing frame GroundCheck still sees the
        // accumulated fall time; the reset happens on the next frame.
        if (!isGrounded && rb.linearVelocity.y < 0f)
        {
            fallTimer += Time.deltaTime;
        }
        else
        {
            fallTimer = 0f;
        }
        #endregion
        GroundCheck();
      
    }
    private void FixedUpdate()
    {
        // A dash's velocity is left alone for its duration: no gravity change, no fall clamp, no
        // wall slide and no input speed.
        if (isDashing) { return; }
        // Locked controls keep the gravity that LockControls set.
        if (!controlsLocked) { ProcessGravity(); }
        ProcessWallSlide();

        // --- Apply Movement (Only if Controls are NOT Locked) ---
        if (!controlsLocked)
        {
            // Input sets horizontal speed outright, e.g. input -1 with moveSpeed 7 gives -7, while
            // vertical speed is kept.
            rb.linearVelocity = new Vector2(horizontalMovement * moveSpeed, rb.linearVelocity.y);
            Flip();
        }

        if (isWallSliding || wallSlideTimer > 0)
        {
            jumpPower = initialJumpPower * 1.1f;
        }
        else if (currentPlatform != null)
        {
            jumpPower = initialJumpPower * 1.1f;
        }
        else
        {
            jumpPower = initialJumpPower;
        }
    }

    #region Gravity
    private void ProcessGravity()
    {
        // Falling doubles gravity by default (1.25 × 2 = 2.5) and clamps descent at -maxFallSpeed;
        // rising or resting uses baseGravity.
        if (rb.linearVelocity.y < 0)
        {
            rb.gravityScale = baseGravity * fallSpeedMultiplier;
            rb.linearVelocity = new Vector2(
              rb.linearVelocity.x,
              Mathf.Max(rb.linearVelocity.y, -maxFallSpeed)
            );
        }
        else
        {
            rb.gravityScale = baseGravity;
        }

    }
    #endregion
    #region WallSlide
    private void ProcessWallSlide()
    {
        // Sliding needs the body airborne, touching the wall layer and holding a direction;
        // landing or releasing input ends it.
        if (!isGrounded & WallCheck() & horizontalMovement != 0)
        {
            // Runs only on the first step of a slide: it starts the looping clip and refills
            // jumps, so each wall contact grants a full set of jumps.
            if (!isWallSliding)
            {
                if (audioSource != null && wallSlideSound != null)
                {
                    audioSource.clip = wallSlideSound;
                    audioSource.loop = true;
                    audioSource.Play();
                }
                jumpsRemaining = maxJumps;
            }
            isWallSliding = true;
            // Caps descent at wallSlideSpeed, e.g. -8 becomes -1.25; upward motion is unchanged.
            rb.linearVelocity = new Vector2(
               rb.linearVelocity.x,
                Mathf.Max(rb.linearVelocity.y, -wallSlideSpeed)
            );
        }
        else
        {

            if (isWallSliding)
            {
                // Stops playback only if the wall clip is still loaded, so any other clip on the
                // source is left alone.
                if (audioSource != null && audioSource.clip == wallSlideSound)
                {
                    audioSource.Stop();
                    audioSource.loop = false;
                }
                wallSlideTimer = 0.5f;
            }
            isWallSliding = false;
        }
    }
    #endregion

    public void LockControls()
    {
        controlsLocked = true;
        // Freezes X so the hero-landing pose cannot slide; UnlockControls clears it.
        rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;

        // Strong gravity pins the body down, and FixedUpdate skips ProcessGravity while locked, so
        // this scale holds until controls are unlocked.
        rb.gravityScale = 5f;
    }

    public void UnlockControls()
    {
        controlsLocked = false;
        // Clears only the X freeze; the rotation freeze and any other constraints stay in place.
        rb.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
    }
    #region dropdowns
    public void DropDown(InputAction.CallbackContext context)
    {
        if (context.performed && isGrounded && !isDropping)
        {
            Collider2D col = Physics2D.OverlapBox(
              groundCheckPos.position,
              groundCheckSize,
              0,
              groundLayer
            );

            // Only a collider whose layer is also in platformLayer and which has a
            // PlatformEffector2D can be dropped through.
            if (col != null && (platformLayer.value & (1 << col.gameObject.layer)) > 0)
            {
                PlatformEffector2D effector = col.GetComponent<PlatformEffector2D>();
                if (effector != null)
                {
                    StartCoroutine(FallThroughPlatform(effector));
                }
            }
        }
    }
    IEnumerator FallThroughPlatform(PlatformEffector2D platformEffector)
    {
        isDropping = true;
        // Turning the one-way surface to 180 lets the body pass down through it; isDropping blocks
        // another drop until the offset returns to 0 after 0.4 s.
        platformEffector.rotationalOffset = 180;


        yield return new WaitForSeconds(0.4f);
        platformEffector.rotationalOffset = 0;
        isDropping = false;

    }
    #endregion
    public void Knockback(Vector2 knockbackDirection)
    {
        rb.AddForce(knockbackDirection * knockbackForce, ForceMode2D.Impulse);
    }
    public void Move(InputAction.CallbackContext context)
    {
        horizontalMovement = context.ReadValue<Vector2>().x;
    }
    public void Dash(InputAction.CallbackContext context)
    {
        // canDash stays false through the dash and its cooldown, so presses in that window are
        // ignored; one cycle lasts dashDuration plus dashCooldown, 0.4 s by default.
        if (context.performed && canDash)
        {
            StartCoroutine(DashCoroutine());
        }


    }
    private IEnumerator DashCoroutine()
    {
        canDash = false;
        isDashing = true;
        if (trailRenderer != null)
        {
            trailRenderer.emitting = true;
        }

        if (audioSource != null && dashSound != null)
        {
            audioSource.PlayOneShot(dashSound);
        }


        // Direction comes from facing, not input, so a dash from standing still goes the way the
        // sprite faces.
        float dashDirection = (isFacingRight) ? 1f : -1f;
        rb.linearVelocity = new Vector2(dashDirection * dashSpeed, rb.linearVelocity.y);

        yield return new WaitForSeconds(dashDuration);

        isDashing = false;


        if (trailRenderer != null)
        {
            trailRenderer.emitting = false;
        }

        yield return new WaitForSeconds(dashCooldown);
        canDash = true;
    }



    public void Jump(InputAction.CallbackContext context)
    {
        if (controlsLocked) { return; }
        if (context.performed && jumpsRemaining > 0)
        {
            float jumpForce = jumpPower;

            if (currentPlatform != null)
            {

                // Adds the platform's vertical speed, so the jump is relative to the platform,
                // e.g. 7.7 plus 2 on a rising platform gives 9.7.
                jumpForce += currentPlatform.Velocity.y;

            }
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            jumpsRemaining--;

            // Play jump sound
            if (audioSource != null && jumpSound != null)
            {
                audioSource.PlayOneShot(jumpSound);

            }
            JumpFX();
        }
        // Releasing the button while rising halves upward speed, so short taps give lower jumps.
        if (context.canceled && rb.linearVelocity.y > 0)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, rb.linearVelocity.y * 0.5f);
            JumpFX();
        }
    }
    private void JumpFX()
    {
        animator.SetTrigger("jump");
        if (smokeFX != null)
        {
            smokeFX.Play();
        }
    }
    private void HeroLand()
    {
        // Locks controls and zeroes horizontal motion, but unlike LockControls it neither freezes
        // X nor changes gravity; controlsLocked stays true until UnlockControls runs.
        controlsLocked = true;
        horizontalMovement = 0;
        rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);

        animator.SetTrigger("heroLand");
        if (heroLandFX != null)
        {
            heroLandFX.Play();
        }
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.Shake(0.5f);
        }
        if (audioSource != null && heroLandSound != null) { audioSource.PlayOneShot(heroLandSound); }
    }
    private void GroundCheck()
    {
        bool wasGrounded = isGrounded;
        Collider2D col = Physics2D.OverlapBox(
          groundCheckPos.position,
          groundCheckSize,
          0,
          groundLayer
        );
        isGrounded = col != null;
        // Only the change from airborne to grounded refills jumps, picks up the platform and may
        // trigger a hero landing; staying grounded does none of these.
        if (!wasGrounded && isGrounded)
        {
            jumpsRemaining = maxJumps;
            if (col != null)
            {
                // Null when the ground has no MovingPlatform, which also clears any platform
                // stored earlier.
                currentPlatform = col.GetComponent<MovingPlatform>();
            }
            //Land Effects. 
            if ((isFallingFast && fallTimer > requiredFallTime))
            {
                HeroLand();
            }
            // Cleared on every landing, so a fast fall counts only toward the landing that ends
            // it.
            isFallingFast = false;
        }
        else if (wasGrounded && !isGrounded)
        {
            currentPlatform = null;
        }
    }
    private bool WallCheck()
    {
        // The collider converts to bool and is true when any wall-layer collider overlaps the box.
        return Physics2D.OverlapBox(
            wallCheckPos.position,
            wallCheckSize,
            0,
            wallLayer
        );
    }
    private void Flip()
    {
        // Zero input keeps the current facing; a change of facing mirrors the whole transform by
        // negating scale x, and all child transforms turn with it.
        if ((isFacingRight && horizontalMovement < 0f) ||
            (!isFacingRight && horizontalMovement > 0f))
        {
            isFacingRight = !isFacingRight;
            Vector3 ls = transform.localScale;
            ls.x *= -1f;
            transform.localScale = ls;
            if (smokeFX != null)
            {
                smokeFX.Play();
            }
        }
    }
    /// <summary>
    /// Draws the ground box in red and the wall box in blue, at the positions and sizes that the
    /// overlap tests use.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        if (groundCheckPos != null)
        {
            Gizmos.DrawCube(
              groundCheckPos.position,
              groundCheckSize
            );
        }
        Gizmos.color = Color.blue;
        if (wallCheckPos != null)
        {
            Gizmos.DrawCube(
            wallCheckPos.position,
              wallCheckSize
            );
        }
    }
    /// <summary>
    /// PlayOneShot lets the footstep play without replacing a looping wall slide clip.
    /// </summary>
    public void PlayStepSound()
    {
        if (audioSource != null && stepsSound != null)
        {
            audioSource.PlayOneShot(stepsSound);
        }
    }
}
