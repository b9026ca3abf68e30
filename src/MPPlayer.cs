/*
 * Serializable record of one match participant: names, level, network identity, slot number, bot
 * flag, team, face texture and its PlayerManager.
 */
using UnityEngine;

[System.Serializable]
public class MPPlayer
{
    public string				PlayerName;
    public string				Username;
    public int					Level;
    public NetworkPlayer		PlayerNetwork;
    public int					PlayerNumber;
    public bool					Bot;
    public PlayerManager		PlayerManager;
    public int					PlayerTeam; // 1 = red, 2 = blue
    public Texture				PlayerTexture;
    public string				ID;
}
