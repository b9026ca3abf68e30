using UnityEngine;

/// <summary>
/// Moves the player's rigidbody. Only the local copy moves: a human from the Horizontal/Vertical
/// axes and the Jump button in the facing MouseLook gives, a bot from BotDir and BotJump.
/// </summary>
public class RigidBodyFPSController : MonoBehaviour {
	public bool isLocal;
	public bool isBot;
	
	/// <summary>
	/// World x/z direction a bot walks in; BotMind sets and normalises it in place.
	/// </summary>
	public Vector2 BotDir;
	/// <summary>
	/// Set by BotMind to ask for one jump; cleared when read.
	/// </summary>
	public bool BotJump;
	
	public float Speed = 8f;
	/// <summary>
	/// Jump height at Jump Height level 1; each further level adds JumpHeightPerLevel.
	/// </summary>
	public float BaseJumpHeight = 2f;
	public float JumpHeightPerLevel = 0.25f;
	
	public bool isJumping = false;
	
	private bool grounded = false;
	private bool won = false;
	private Vector3 knockback = Vector3.zero;
	
	public Vector3 Velocity {
		get {
			return rigidbody.velocity;
		}
	}
	
	void FixedUpdate() {
		if (!isLocal || won) return;
		
		Vector3 move;
		bool jump;
		if (isBot) {
			move = new Vector3(BotDir.x, 0f, BotDir.y);
			jump = BotJump;
			BotJump = false;
		} else if (MultiplayerManager.instance.ShowMenu) {
			move = Vector3.zero;
			jump = false;
		} else {
			move = transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal");
			move.y = 0f;
			jump = Input.GetButton("Jump");
		}
		if (move.sqrMagnitude > 1f) move.Normalize();
		
		Vector3 velocity = rigidbody.velocity;
		velocity.x = move.x * Speed + knockback.x;
		velocity.z = move.z * Speed + knockback.z;
		knockback *= 0.9f;
		
		if (grounded && velocity.y <= 0f) isJumping = false;
		if (jump && grounded) {
			float height = BaseJumpHeight + JumpHeightPerLevel * (MultiplayerManager.instance.userStatistics.att_jumpheight - 1);
			velocity.y = Mathf.Sqrt(2f * -Physics.gravity.y * height);
			isJumping = true;
		}
		rigidbody.velocity = velocity;
		// OnCollisionStay sets it again while the body rests on the ground.
		grounded = false;
	}
	
	void OnCollisionStay(Collision collision) {
		grounded = true;
	}
	
	/// <summary>
	/// Knockback: the horizontal part fades over the next steps, the vertical part is added at once.
	/// </summary>
	public void AddHit(Vector3 force) {
		knockback += new Vector3(force.x, 0f, force.z);
		rigidbody.velocity += new Vector3(0f, force.y, 0f);
	}
	
	public void Win(int team) {
		won = true;
		rigidbody.velocity = new Vector3(0f, rigidbody.velocity.y, 0f);
	}
}
