using UnityEngine;
using Pathfinding.Util;

/** Attaching this to a GameObject makes it easy to reference it from code */
[ExecuteInEditMode]
public class UnityReferenceHelper : MonoBehaviour {

	/** Creates a new Guid for this object.
	 * If some other script already has a guid like it, a new one is created.
	 */
	[SerializeField][HideInInspector]
	private string guid;
	
	public string GetGUID () {
		return guid;
	}
	
	/// <summary>
	/// ExecuteInEditMode makes this run in the editor too, so an object duplicated there gets its
	/// own guid straight away.
	/// </summary>
	public void Awake () {
		// Reset the helper if another helper was found with the same guid (this usually happens on copy-paste operations since they are identical) or if no such guid was already set
		Reset();
	}
	
	/// <summary>
	/// Assigns a new guid when none is stored or when another loaded helper already holds the same
	/// one.
	/// </summary>
	public void Reset () {
		if (guid == null || guid == string.Empty) {
			guid = Pathfinding.Util.Guid.NewGuid().ToString();
			Debug.Log("Created new GUID - "+guid);
		} else {
			// Make sure there are no other helpers with the same guid
			foreach (UnityReferenceHelper helper in FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[]) {
				if (helper != this && guid == helper.guid) {
					guid = Pathfinding.Util.Guid.NewGuid().ToString();
					Debug.Log("Created new GUID - "+guid);
					break;
				}
			}
		}
	}
}
