using System;
using System.Collections.Generic;
using UnityEngine;

//this object is sent by the backend as an answer to our SyncFinalizeBaseUpdate.
//note that since there isa transition to the district maps to send SyncFinalizeDistrictUpdate, this object can exist in latency
//and won't be processed until the player goes back (and receive the updated player data from SyncActiveDistrictUpdate)
//the serialized object doesn't need to contain an ID
public class BaseUpdate
{
	/// <summary>
	/// The success action runs after the caller has applied the player data and steel collection
	/// results.
	/// </summary>
	public delegate void BaseUpdateQueryDelegate( PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_SteelCollectoinData, Action a_Success );
}
