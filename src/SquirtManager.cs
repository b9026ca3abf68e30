using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One drop of water in flight, as PlayerController.ShootController fires it.
/// </summary>
public class SquirtParticle {
	public Vector3 Position;
	public Vector3 Velocity;
	public int Team;
	public float Age;
	
	public SquirtParticle(Vector3 position, Vector3 velocity, int team) {
		Position = position;
		Velocity = velocity;
		Team = team;
		Age = 0f;
	}
}

/// <summary>
/// A live particle, linked to the one fired before it in the same stream (null starts a stream).
/// </summary>
public class Squirt {
	public SquirtParticle Particle;
	public Squirt Previous;
	public bool Alive = true;
}

/// <summary>
/// Flies every squirt under gravity each physics step. A squirt that reaches a player of another
/// team hits it along its velocity and ends; one that goes under the terrain or lives too long ends.
/// </summary>
public class SquirtManager : MonoBehaviour {
	public float MaxLife = 5f;
	public float HitForce = 0.02f;
	public float HitRadius = 1f;
	public float HitHalfHeight = 1.1f;
	
	public List<Squirt> Squirts = new List<Squirt>();
	
	public Squirt AddParticle(Squirt previous, SquirtParticle particle) {
		Squirt squirt = new Squirt();
		squirt.Particle = particle;
		squirt.Previous = previous;
		Squirts.Add(squirt);
		return squirt;
	}
	
	void FixedUpdate() {
		float dt = Time.fixedDeltaTime;
		Terrain terrain = Terrain.activeTerrain;
		PlayerController[] players = FindObjectsOfType(typeof(PlayerController)) as PlayerController[];
		
		foreach (Squirt squirt in Squirts) {
			SquirtParticle p = squirt.Particle;
			p.Velocity += Physics.gravity * dt;
			p.Position += p.Velocity * dt;
			p.Age += dt;
			
			foreach (PlayerController pc in players) {
				if (pc.Team == p.Team || pc.Team == 0) continue;
				Vector3 d = pc.transform.position - p.Position;
				if (d.x * d.x + d.z * d.z <= HitRadius * HitRadius && Mathf.Abs(d.y) <= HitHalfHeight) {
					pc.Hit(p.Velocity * HitForce);
					squirt.Alive = false;
					break;
				}
			}
			
			if (p.Age > MaxLife || (terrain != null && p.Position.y < terrain.SampleHeight(p.Position) + terrain.transform.position.y)) {
				squirt.Alive = false;
			}
		}
		Squirts.RemoveAll(s => !s.Alive);
	}
}
