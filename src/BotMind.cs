/*
 * Drives a bot player by picking destinations, following paths and aiming at enemies. StartMatch
 * attaches the bot to an actor and team, rolls a random profile and caches flags and bases from
 * MyTerrain.instance; Update dereferences those components, so StartMatch must run first. Each
 * Update either makes a decision, which calls GoTo to start a Seeker request that OnPathComplete
 * answers, or steers along the current path by writing FPSController.BotDir. OnTriggerStay records
 * visible flags and the nearest enemy, and Update consumes and clears those values every frame.
 */
using UnityEngine;
using Pathfinding;

public class BotMind : MonoBehaviour {
	
	/// <summary>
	/// Squared radius of 100 units. Targets nearer than this count as reached or too close, and
	/// comparing squared lengths avoids a square root.
	/// </summary>
	const float VisibilitySquared = 100 * 100;
	GameObject Actor;
	RigidBodyFPSController FPSController;
	MouseLook MouseLook;
	PlayerController PlayerController;
	bool MatchRunning;

	public bool Opposing;
	/// <summary>
	/// A Switcher recomputes Opposing from ourFlag.IsDocked at every decision.
	/// </summary>
	public bool Switcher;
	public Vector3 LastSeenOurFlag;
	public Vector3 LastSeenTheirFlag;
	/// <summary>
	/// The Seeing flags are set by OnTriggerStay and cleared at the end of every Update, so they
	/// mean "in the trigger this frame".
	/// </summary>
	public bool SeeingOurFlag;
	public bool SeeingTheirFlag;
	public bool SeenTheirFlag;
	/// <summary>
	/// Last steering direction, used to turn the camera when no opponent is targeted.
	/// </summary>
	public Vector2 LastDir;

	int OurTeam;
	public Vector3 SpawnPoint;
	/// <summary>
	/// Static, so it is shared by every bot on both teams: any bot touching an enemy base trigger
	/// sets it, and any StartMatch resets it.
	/// </summary>
	public static bool KnowTheirBasePosition;
	Flag ourFlag;
	Flag theirFlag;

	Vector3 ourBase;
	Vector3 theirBase;

	/// <summary>
	/// Random destination in the enemy half, used while their base position is unknown; it is
	/// dropped once the bot comes within the visibility radius.
	/// </summary>
	bool hasTmpGoToPos = false;
	Vector3 tmpGoToPos;

	/// <summary>
	/// Unit directions from a base toward a flag, copied from Flag.DirFromBase and used to guess
	/// where an absent flag is.
	/// </summary>
	Vector2 ourLastKnownDir;
	Vector2 theirLastKnownDir;

	public BotReflector BotReflector;

	/// <summary>
	/// AngleVary swings between -0.7 and 0.7 at AngleVarySpeed per second; AngleVaryDir is true
	/// while it is increasing.
	/// </summary>
	bool AngleVaryDir;
	public float AngleVary;
	public float AngleVarySpeed;

	// Pathfind instances
	private Seeker seeker;
	
	/// <summary>
	/// Seconds until the next decision, set to 1 when a path arrives. A decision happens only when
	/// this has run out and pathComplete shows no request is pending.
	/// </summary>
	float updatePath = 0.0f;
	bool pathComplete = true;
	//The calculated path
	public Path path;
	
	//The waypoint we are currently moving towards
	public int currentWayPoint = 0;

	//Jumping
	public float nextJump = 0;
	
	/// <summary>
	/// Nearest enemy found by this frame's trigger callbacks; the direction points at its predicted
	/// position, not its current one.
	/// </summary>
	public float closestOpponentDistSqr;
	public PlayerController closestOpponent;
	public Vector3 closestOpponentDirection;
	
	/// <summary>
	/// Last GoTo destination, steered to in a straight line whenever there is no path.
	/// </summary>
	private Vector3 gotoDirect;

	/// <summary>
	/// Estimated water speed, used to lead moving targets.
	/// </summary>
	public float GunShootSpeed;

	void Start () {
		MatchRunning = false;
		seeker = GetComponent<Seeker> ();
	}
	
	public void StartMatch(int team, GameObject actor){
		MatchRunning = true;
		AngleVaryDir = true;
		AngleVarySpeed = Random.Range (0.5f, 1.0f);

		updatePath = 0f;
		pathComplete = true;
		path = null;
		currentWayPoint = 0;
		RandomizeJump ();
		LastDir = Vector2.zero;

		closestOpponent = null;
		closestOpponentDistSqr = 0;
		closestOpponentDirection = Vector3.zero;

		Actor = actor;
		FPSController = actor.GetComponent<RigidBodyFPSController> ();
		MouseLook = actor.GetComponent<MouseLook> ();
		PlayerController = actor.GetComponent<PlayerController> ();
		OurTeam = team;
		SeenTheirFlag = false;
		KnowTheirBasePosition = false;
		SeeingOurFlag = false;
		SeeingTheirFlag = false;



		// Magnitude of (p, p, p) plus the actor's velocity; for example pressure 10 while standing
		// still gives sqrt(300), about 17.3.
		GunShootSpeed = (new Vector3(PlayerController.WaterGunPressure, PlayerController.WaterGunPressure, PlayerController.WaterGunPressure) + PlayerController.LastVelocity).magnitude;

		// Reparent the bot mind
		transform.parent = actor.transform;
		// Zeroing the local position makes this transform, used for all pathing and distances,
		// coincide with the actor.
		transform.localPosition = Vector3.zero;
		
		SpawnPoint = actor.transform.position;

		hasTmpGoToPos = false;
		gotoDirect = transform.position;

		ourLastKnownDir = theirLastKnownDir = new Vector2 (0, 0);
		
		// Set profile

		int r = Random.Range (0, 9);
		
		if (r < 3) {
			// Defensive attacker
			Opposing = true;
			Switcher =false;
		} else if (r < 6) {
			// Cowardly defender
			Opposing = false;
			Switcher = false;
		} else {
			// Switches mode dynamically
			Opposing = true;
			Switcher = true;
		}
		
		// Team 1 is red; any other value is treated as blue.
		if (OurTeam == 1) {
			ourFlag = MyTerrain.instance.RedFlag;
			theirFlag = MyTerrain.instance.BlueFlag;
			ourBase = MyTerrain.instance.RedBase.transform.position;
			theirBase = MyTerrain.instance.BlueBase.transform.position;
			
		} else {
			ourFlag = MyTerrain.instance.BlueFlag;
			theirFlag = MyTerrain.instance.RedFlag;
			ourBase = MyTerrain.instance.BlueBase.transform.position;
			theirBase = MyTerrain.instance.RedBase.transform.position;
		}
		
	}
	
	public void EndMatch() {
		MatchRunning = false;
	}
	
	void Update () {
		
		// Close opponent highest priority
		if (closestOpponent != null) {
			Vector2 dir = new Vector2 (closestOpponentDirection.x, closestOpponentDirection.z);
			dir.Normalize ();
			
			// Gets x-axis angle to direction
			float AngleX = Vector2.Angle (Vector2.up, dir);
			if (dir.x < 0 && AngleX <= 360) {
				AngleX = 360 - AngleX;
			}
			
			// Pitch is level (0), clamped into MouseLook's limits only if 0 lies outside them.
			float y = 0;
			bool matchY = true;
			
			if (y < MouseLook.minimumY) {
				y = MouseLook.minimumY;
				matchY = false;
			}
			else if (y > MouseLook.maximumY) {
				y = MouseLook.maximumY;
				matchY = false;
			}
			MouseLook.rotation = new Vector2 (AngleX, y);
			
			PlayerController.BotShooting = true;
			// Cleared so that shooting continues only while OnTriggerStay keeps finding an enemy.
			closestOpponent = null;
		} else {
			PlayerController.BotShooting = false;

			// Fake laggy mouse movement
			if(LastDir != Vector2.zero) {
				
				// Gets x-axis angle to direction
				float AngleX = Vector2.Angle (Vector2.up, LastDir);
				if (LastDir.x < 0 && AngleX <= 360) {
					AngleX = 360 - AngleX;
				}
				MouseLook.rotation = new Vector2 ( AngleX, 0);
			}
		}
		
		// Process decisions
		if (updatePath <= 0 && pathComplete) {
			// Choose whether to be opposing or not
			if (Switcher) {
				if (ourFlag.IsDocked)
					Opposing = true;
				else
					Opposing = false;
			}
			
			// Once a rule sets a destination, the later rules are skipped. The priority is: carry
			// a flag home, go to a visible flag, refill water, then the role behaviour.
			bool refined = false;
			
			// Pickup their flag and put next to base
			if (!refined) {
				if (PlayerController.IsHoldingFlag) {
					GoTo (ref ourBase);
					refined = true;
				}
			}
			
			
			// Go to a seen flag if it is possible to take it
			if (!refined) {
				bool ourFlagChance = SeeingOurFlag;
				if (ourFlagChance) {
					// With less than 15 water, a flag whose BeingHeld equals our team is not
					// pursued.
					if (PlayerController.WaterInGun < 15 && ourFlag.BeingHeld == OurTeam) {
						ourFlagChance = false;
					}
				}
				
				bool theirFlagChance = SeeingTheirFlag;
				if (theirFlagChance) {
					if (PlayerController.WaterInGun < 15 && theirFlag.BeingHeld == OurTeam) {
						theirFlagChance = false;
					}
				}
				
				// When both flags are visible, opposing bots go for theirs and other bots go for
				// their own.
				if (ourFlagChance && theirFlagChance && Opposing) {
					ourFlagChance = false;
				}

				if (ourFlagChance) {
					GoTo (ref LastSeenOurFlag);
					refined = true;
				}
				else if (theirFlagChance) {
					GoTo (ref LastSeenTheirFlag);
					refined = true;
				}
				
			}
			
			if(!refined && PlayerController.WaterInGun < 20) {
				// Go to spawn
				
				Vector3 spawnPos = new Vector3(Actor.transform.position.x, 0, 500);
				
				GoTo (ref spawnPos);
				refined = true;
			}
			
			
			// Beheaviours
			if (!refined) {
				if (Opposing) {
					if (theirFlag.IsDocked) {
						// If know their base, go there
						// Else go to random pos in enemy base
						if (KnowTheirBasePosition) {
							GoTo (ref theirBase);
						} else {
							// If too close to a tmp position, repick
							if (hasTmpGoToPos) {
								if ((tmpGoToPos - Actor.transform.position).sqrMagnitude < VisibilitySquared) {
									hasTmpGoToPos = false;
								}
							}
							
							if (!hasTmpGoToPos) {
								// Randomise their base
								float x = Random.Range(100f, 900f);
								float z;
								if (OurTeam == 1) { // Red
									z = Random.Range(100f, 300f);
								}
								else {	// Blue
									z = Random.Range(700f, 900f);
								}
								tmpGoToPos = new Vector3 (x, 0, z);
								hasTmpGoToPos = true;
							}
							
							GoTo (ref tmpGoToPos);
						}						
					} else { // Chase their flag
						
						bool hit = false;
						// Every target can be too close when the flag is near where we stand, so the
						// search stops after ten tries.
						int tries = 0;
						Vector3 target;
						float s;
						if (OurTeam == 1) // Red
							s = MyTerrain.instance.BlueFlagDist;
						else
							s = MyTerrain.instance.RedFlagDist;
						
						do {
							// Guess = ourBase + direction × flag distance; for example direction
							// (0, 1), s = 200 and ourBase (500, 0, 100) give (500, 0, 300).
							// Out-of-map or too-close guesses pick a random direction, and after
							// ten tries the last guess is used anyway.
							target = new Vector3 (theirLastKnownDir.x * s + ourBase.x, 0, theirLastKnownDir.y * s + ourBase.z);
							
							// Out of bounds
							if (target.x < -1 || target.x > 1001 || target.z < -1 || target.z > 1001) {
								RandomDir (ref theirLastKnownDir);
							}
							// Too close
							else if ((target - Actor.transform.position).sqrMagnitude < VisibilitySquared ) {
								RandomDir (ref theirLastKnownDir);
							}
							else
								hit = true;
							
						} while (!hit && ++tries < 10);
						
						GoTo (ref target);
					}
				} else { // Not opposing
					// Go back to base
					if (ourFlag.IsDocked) {
						// If our flag is at home, the bot returns to the actor's starting
						// position.
						GoTo (ref SpawnPoint);
					}
					// Search for our flag
					else {
						bool hit = false;
						int tries = 0;
						
						Vector3 target;
						float s;
						if (OurTeam == 1) // Red
							s = MyTerrain.instance.RedFlagDist;
						else
							s = MyTerrain.instance.BlueFlagDist;
						
						do {
							// Same guessing scheme as above, offsetting from theirBase with
							// ourLastKnownDir.
							target = new Vector3 (ourLastKnownDir.x * s + theirBase.x, 0, ourLastKnownDir.y * s + theirBase.z);
							
							// Out of bounds
							if (target.x < -1 || target.x > 1001 || target.z < -1 || target.z > 1001) {
								RandomDir (ref ourLastKnownDir);
							}
							// Too close
							else if ((target - Actor.transform.position).sqrMagnitude < VisibilitySquared ) {
								RandomDir (ref ourLastKnownDir);
							}
							else
								hit = true;
							
						} while (!hit && ++tries < 10);
						
						GoTo (ref target);
					}
				}
			}
		} else {
			// The decision timer counts down only during path-following frames.
			updatePath -= Time.deltaTime;
			
			Vector3 to;
			// With no path yet, or after a failed search, the bot walks straight toward
			// gotoDirect.
			if (path == null) {
				to = gotoDirect;
			} else {
				// While a new request is pending, the previous path object is still followed.
				int l = path.vectorPath.Count;

				// Not the final destination
				if (currentWayPoint < path.vectorPath.Count) {
					// Skip waypoints closer than a squared distance of 9
					while (currentWayPoint < l && Vector3.SqrMagnitude (transform.position - path.vectorPath [currentWayPoint]) < 9)
						currentWayPoint++;
						
					// Empty vector control
					if (currentWayPoint < l) {
						to = path.vectorPath [currentWayPoint];
					}
					else {
						to = path.vectorPath [l - 1];
					}
				} else {
					to = path.vectorPath [l - 1];
				}
			}
			
			Vector3 dir = to - transform.position;
			dir.y = 0;
			float dirmag = dir.magnitude;
			// Stops within 0.1 units; otherwise the direction is divided by its length to make it
			// a horizontal unit vector.
			if (dir.magnitude < 0.1f) {
				FPSController.BotDir = new Vector2 (0, 0);
			}
			else {
				FPSController.BotDir = new Vector2 (dir.x / dirmag, dir.z / dirmag);
			}
		}
		
		// Modify Angle
		if (AngleVaryDir) {
			// At 0.5..1 per second, one sweep from -0.7 to 0.7 lasts 1.4 to 2.8 seconds, and a new
			// speed is drawn at each end.
			AngleVary += AngleVarySpeed * Time.deltaTime;
			if (AngleVary >= 0.7f) {
				AngleVary = 0.7f;
				AngleVarySpeed = Random.Range(0.5f, 1.0f);
				AngleVaryDir = false;
			}
		} else {
			AngleVary -= AngleVarySpeed * Time.deltaTime;
			if (AngleVary <= -0.7f) {
				AngleVary = -0.7f;
				AngleVarySpeed = Random.Range(0.5f, 1.0f);
				AngleVaryDir = true;
			}
		}
		
		// Vertical vector varying
		Vector2 vary = new Vector2 (- FPSController.BotDir.y * AngleVary, FPSController.BotDir.x * AngleVary );
		FPSController.BotDir += vary;
		FPSController.BotDir.Normalize(); // Always normalize the angle
		
		// Read by the next frame's camera turn, which makes the view lag one frame behind
		// movement.
		LastDir = FPSController.BotDir;
		
		if (nextJump <= 0) {
			// A jump is requested every 0.5 to 1.5 seconds.
			FPSController.BotJump = true;
			RandomizeJump();
		}
		else
			nextJump -= Time.deltaTime;
		
	
		// OnTriggerStay sets these again on later frames while the flag stays in range.
		SeeingOurFlag = false;
		SeeingTheirFlag = false;

		GunShootSpeed = (new Vector3(PlayerController.WaterGunPressure, PlayerController.WaterGunPressure, PlayerController.WaterGunPressure) + PlayerController.LastVelocity).magnitude;
	}
	
	
	// Set final destination
	private void GoTo(ref Vector3 dest) {
		// Blocks further decisions until OnPathComplete runs.
		pathComplete = false;
		// dest is passed by ref but not modified.
		seeker.StartPath (transform.position, dest, OnPathComplete);
		gotoDirect = dest;
		
	}
	
	public void OnPathComplete (Path p) {
		pathComplete = true;
		// Waits one second before the next decision.
		updatePath = 1f;
		if (!p.error) {
			path = p;
			
			// Length-minimise pathing
			Vector3 us = transform.position;
			int l = path.vectorPath.Count;
			float closestDist = Vector3.SqrMagnitude(path.vectorPath[0] - us);
			currentWayPoint = 1;
			while (currentWayPoint < l) {
				float dist = Vector3.SqrMagnitude(path.vectorPath[currentWayPoint] - us);
				if (dist < closestDist) {
					closestDist = dist;
				}
				else
					break;
				currentWayPoint++;
			}
			
		}else {
			// Falls back to straight-line steering toward gotoDirect.
			path = null;
		}
	}

	private void RandomDir(ref Vector2 dir) {
		// A uniform angle gives a random unit vector.
		float theta = Random.Range (0, 2 * Mathf.PI);
		dir.x = Mathf.Cos (theta);
		dir.y = Mathf.Sin (theta);
	}
	
	// Detect collisions
	
	void OnTriggerStay (Collider collider) {
		if (collider.CompareTag ("Flag")) {
			Flag comp = collider.GetComponent<Flag> ();
			
			if (comp.Team == OurTeam) {
				// Our flag counts as seen only when it is away from its dock; theirs counts even
				// when docked, but its direction is only updated when it is not docked.
				if (!comp.IsDocked) {
					SeeingOurFlag = true;
					ourLastKnownDir = comp.DirFromBase;
				}
				
				LastSeenOurFlag = collider.transform.position;
			} else {
				
				if (!comp.IsDocked) {
					theirLastKnownDir = comp.DirFromBase;
				}
				
				SeeingTheirFlag = true;
				LastSeenTheirFlag = collider.transform.position;
				SeenTheirFlag = true;
			}
		} else if (collider.CompareTag ("FlagBase")) {
			FlagBaseTrigger comp = collider.GetComponent<FlagBaseTrigger> ();
			
			if (comp.Team == OurTeam) {
			}
			else {
				// Location of base known
				KnowTheirBasePosition = true;
			}
		} else if (collider.CompareTag("Player")) {
			PlayerController comp = collider.GetComponent<PlayerController>();
			if (comp.Team != OurTeam) {
				// Enemy is in the area, setup shoot
				
				// Shoot on the move, so calculate prediction path

				Vector3 othersPos = comp.transform.position;
				Vector3 otherToMe = othersPos - transform.position;
				float distSq = otherToMe.sqrMagnitude;
				// Only enemies within 50 units are considered, and the nearest one in the frame
				// wins.
				if (distSq <= 50 * 50) {
					if (closestOpponent == null || distSq < closestOpponentDistSqr) {
						float dist = Mathf.Sqrt(distSq);
						// Lead: travel time = distance / GunShootSpeed, then horizontal velocity ×
						// time is added. For example 20 units at speed 10 takes 2 s, so velocity
						// (3, 0, 0) aims 6 units further along x.
						float travelTime = dist / GunShootSpeed;
						Vector3 predictPos = new Vector3(othersPos.x + comp.LastVelocity.x * travelTime, othersPos.y, othersPos.z + comp.LastVelocity.z * travelTime);
						
						Vector3 predictToMe = predictPos - transform.position;
						
						bool clear = true;
						if (clear) {
							closestOpponent = comp;
							closestOpponentDistSqr = distSq;
							closestOpponentDirection = predictToMe;
						}
					}
				}
			}
		}
	}
	
	private void RandomizeJump () {
		// Seconds until the next jump.
		nextJump = Random.Range (0.5f, 1.5f);
	}

	
}
