using UnityEngine;
using System.Collections.Generic;

// this is the object to hang the information of/from
public class ArrivalData : MonoBehaviour{
	
	//--------- INITIAL PATH INTO ---------------------
	// single path that all nomballs take
	public Transform[] _pathIntoNursery;
	
	//-------------DESTINATIONS ---------------
	// on end of the path is randomly picked destination.
	// for anchor placement
	public Transform[] _destinations;

	// call to assemble complete path for this ball
	public Queue<Transform> AssembleArrivalPath(int nomBallIndex) {
		// The queue holds the shared entry path first, then one destination last.
		Queue<Transform> toReturn = new Queue<Transform>();

		if(_pathIntoNursery != null) {
			for(int i = 0; i < _pathIntoNursery.Length; ++i) {
				// Null waypoints are skipped instead of ending the path.
				if(_pathIntoNursery[i] == null ) { continue; }
				toReturn.Enqueue(_pathIntoNursery[i]);
			}
		}
		
		// Picks a destination by the index wrapped to the array length. For example, 3
		// destinations and index 7 gives destination 1.
		if(_destinations != null && _destinations.Length >=1 ) { // we need atleast 1
			while(nomBallIndex >= _destinations.Length) { // mod down to range
				nomBallIndex -= _destinations.Length;
			}
			toReturn.Enqueue(_destinations[nomBallIndex]);
		}
		
		
		return toReturn;
	}
}
