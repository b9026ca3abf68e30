/*
 * Holds the seed that MyTerrain gives to Random; without an argument, the seed is a product of
 * current time fields.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MapSettings 
{
    public int			Seed;
	
	public MapSettings() {
		try {
			DateTime now = DateTime.Now;
			Seed = now.Second * now.Minute * now.Day * now.Month * now.Millisecond * ((int)now.Ticks);
		} catch {}
	}
	public MapSettings(int seed) {
		Seed = seed;
	}
}
