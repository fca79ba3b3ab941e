/*
 * Builds a label key from a district id, so 3 gives Label_District3.
 */
using UnityEngine;

public class DistrictHelper
{
	public DistrictHelper()
	{
	}

	public static string DistrictIDToStringID(int a_DistrictID)
	{
		return "Label_District" + a_DistrictID;
	}
}
