/*
 * Gathers the child BezierSegment components at Start and builds a table of running lengths, which
 * must exist before getPoint is called. getPoint turns a distance along the whole path into a
 * segment and a local t by binary search over that table. It then samples the segment's position
 * and tangent and eases between the camera offsets of the segment's two endpoint handles. Changing
 * the subdivision length resizes and resets every segment.
 */
using UnityEngine;

public class BezierPath : MonoBehaviour
{
	/// <summary>
	/// Running-length entry for one segment: the length of all earlier segments plus this segment's
	/// own length, searched by getPoint.
	/// </summary>
	private class SegLengthCache 
	{
		public float m_lengthBefore;
		public float m_length;

		public SegLengthCache(float lenBefore, float length)
		{
			m_lengthBefore = lenBefore;
			m_length = length;
		}
	}
	
	public float m_totalLength;
	public BezierSegment[] m_segments; 

	private SegLengthCache[] m_segmentLengthMap;
	
	private float m_subdivisionLength__;
	public float m_subdivisionLength_get()
	{
		return m_subdivisionLength__;
	}


	/// <summary>
	/// Gives each segment ceil(length / val) subdivisions and resets it, so a 5-unit segment with
	/// val 2 gets 3; m_segments must already have been filled by Start.
	/// </summary>
	public void m_subdivisionLength_set(float val)
	{
		m_subdivisionLength__ = val;
		for(int i=0; i<m_segments.Length; i++)
		{
			float len = m_segments[i].m_length;
			m_segments[i].m_segmentCount = (int)(Mathf.Ceil(len/m_subdivisionLength__));
			m_segments[i].reset();
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Segment order along the path follows the order of the child hierarchy.
		Component[] comps = GetComponentsInChildren(typeof(BezierSegment));
		m_segments = new BezierSegment[comps.Length];
		for(uint i=0;i<comps.Length;i++)
		{
			m_segments[i] = comps[i] as BezierSegment;
		}

		CalculateLength();
	}

	private float CalculateLength()
	{
		float totalLength = 0;
		m_segmentLengthMap = new SegLengthCache[m_segments.Length];
		for(int i=0; i<m_segments.Length; i++)
		{
			BezierSegment seg = m_segments[i];
			// lengthBefore is the total before this segment is added, so lengths 2, 3 and 5 give
			// 0, 2 and 5, with a total of 10.
			m_segmentLengthMap[i] = new SegLengthCache(totalLength, seg.m_length);
			totalLength += seg.m_length;
		}
		m_totalLength = totalLength;
		return totalLength;
	}

	public BezierFrame getPoint(float _len)
	{
		//return BezierFrame that is at pivot point
		if(m_segments.Length > 0 && _len >= 0 && _len < m_totalLength)
		{
			int i0 = 0;
			int i1 = m_segments.Length;
			
			bool found = false;
			int sanitizeCounter = 0;
			while(!found)
			{
				// Probes the middle of [i0, i1); with lengths 2, 3, 5 and _len 6, index 1 moves i0
				// up, then index 2 holds it, giving t = (6 - 5) / 5 = 0.1.
				int index = (int)Mathf.Floor((i1 - i0)/2.0f) + i0;
				BezierSegment currSeg = m_segments[index];
				SegLengthCache currMap = m_segmentLengthMap[index];
				if(currMap.m_lengthBefore > _len)
				{
					i1 = index;
				}
				else if(currMap.m_lengthBefore+currMap.m_length > _len)
				{//this segment has _len, we just need the relative position
					float lenAlongSegment = _len - currMap.m_lengthBefore;
					float t = lenAlongSegment/currMap.m_length;	//in [0;1]
			
					//found interval!!
					found = true;
					Vector3 pos = currSeg.getPointBezier(t);
					Vector3 dir = currSeg.getPointBezierTangent(t);

					//Adjust camera offset
					float overall_t = (-Mathf.Cos(Mathf.PI * (t)) + 1) / 2f;
					Vector3 cameraOffset = Vector3.Lerp(currSeg.m_endPoint0.GetComponent<BezierHandle>().m_CameraOffset, currSeg.m_endPoint1.GetComponent<BezierHandle>().m_CameraOffset, overall_t);
					return new BezierFrame(pos, dir, cameraOffset);
				}
				else
				{					
					i0 = index;
				}
				sanitizeCounter++;
				// Caps the search at one probe more than the segment count, logging and returning
				// the default frame.
				if(sanitizeCounter > m_segments.Length)
				{
					Debug.LogError("iteration limit reached! " + _len);
					return new BezierFrame(Vector3.zero, Vector3.up, Vector3.zero);
				}
			}	
		}
		return new BezierFrame(Vector3.zero, Vector3.up, Vector3.zero);
	}
	


}
