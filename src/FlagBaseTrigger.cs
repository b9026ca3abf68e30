using UnityEngine;

public class FlagBaseTrigger : MonoBehaviour 
{
	public int Team;
	
	void OnTriggerEnter(Collider other) {
		// Only the host or single player decides returns and wins.
		if(!MultiplayerManager.instance.SinglePlayer && !Network.isServer) {
			return;
		}
		if(other.tag == "Player") {
			PlayerController pc = other.GetComponent<PlayerController>();
			if(pc.Team != Team) {
				//wrong team
				return;
			}
			
			if(!pc.IsHoldingFlag) {
				//Not holding the flag
				return;
			}
			
			
			// Carrying your own flag into your base returns it; carrying the enemy flag there
			// wins.
			if(pc.HoldingFlag.Team == Team) {
				//return the flag to base
				MultiplayerManager.instance.ServerOnly_SendReturnFlagToBase(pc);
			}
			else {
				//otherwise we have won!
				MultiplayerManager.instance.ServerOnly_SendWin(pc, Team);
			}
		}
	}
}
