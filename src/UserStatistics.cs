/*
 * Holds a player's account statistics: name, wins, level progress, attribute upgrades and item
 * counts. All of them are public fields; level starts at 1 and every other field starts at zero or
 * empty.
 */
using JsonFx.Json;
using UnityEngine;

public class UserStatistics
{
	public string username = string.Empty;
	public string name     = string.Empty;
	
	public int lastsalt = 0;
	
	public int wins = 0;
	
	public int level = 1;	// the coclient level
	public int winsthislevel = 0;
	public int attribute_points = 0;
	
	public int att_jumpheight = 0;
	public int att_water_capacity = 0;
	public int att_water_pressure = 0;	// refill speed
	public int att_build_money = 0;
	public int att_refill_speed = 0;
	
	public int waterbottles = 0;
	public int waterbombs = 0;
	
	public int radar = 0;
	
	public int customuniform = 0;
}
