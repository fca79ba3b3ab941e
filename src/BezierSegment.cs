/*
 * Models one cubic Bezier curve whose four control points come from two endpoint objects carrying
 * BezierHandle components. reset copies those positions, samples the curve into a table of
 * straight pieces with running lengths, and moves this transform to the curve's middle, facing
 * along it. The public getPointBezier methods take a fraction of the total sampled length and
 * binary-search that table for the matching curve parameter, so equal input steps give roughly
 * equal distances along the curve. Start performs the first reset, in the editor as well as at
 * runtime.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class BezierSegment : MonoBehaviour
{
    /// <summary>
    /// Receives each pair of consecutive points produced by draw.
    /// </summary>
    public delegate void DrawLineSegmentCallbackType(Vector3 point0, Vector3 point1);

    public GameObject m_endPoint0;
    public GameObject m_endPoint1;
    
    /// <summary>
    /// Absolute positions: [0] and [3] are the endpoints, [1] and [2] the inner control points.
    /// </summary>
    public Vector3[] m_points = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
    public float m_length;
    public int m_segmentCount;
    

    private ArrayList m_subdivisionSegments;
    /// <summary>
    /// Parameter step between samples, 1 / m_segmentCount.
    /// </summary>
    private float tLength;

    private Vector3 bbox_min, bbox_max;

    public BezierSegment(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
        initPoints();
        m_points[0] = p0;
        m_points[1] = p1;
        m_points[2] = p2;
        m_points[3] = p3;
    }

    private void initPoints() {
        m_points = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
    }

    void Start() {
        // Without both handles the curve is never subdivided, and tAtLength and
        // AlignTransformToCurve would then read a null list.
        if (m_endPoint0 && m_endPoint1) {
            // Falls back to 32 pieces, which also keeps subdivideBezier from dividing by zero.
            if (m_segmentCount < 1) 
                m_segmentCount = 32;
            m_length = 0;
            tLength = 0;
            reset();
        }
    }
    void bbox_reset() {
        bbox_min = new Vector3(999999, 999999, 999999);
        bbox_max = new Vector3(-999999, -999999, -999999);
    }

    void bbox_insert(Vector3 p) {
        bbox_min = new Vector3(Mathf.Min(p.x, bbox_min.x), Mathf.Min(p.y, bbox_min.y), Mathf.Min(p.z, bbox_min.z));
        bbox_max = new Vector3(Mathf.Max(p.x, bbox_max.x), Mathf.Max(p.y, bbox_max.y), Mathf.Max(p.z, bbox_max.z));
    }

    public Vector3 bbox_center() {
        return (bbox_min + bbox_max) / 2.0f;
    }
    public Vector3 bbox_extents() {
        return (bbox_max - bbox_min) / 2.0f;
    }

    Vector3 getPointAxis(float t, float omt, Vector3 startPosition, Vector3 startTangent, Vector3 endTangent, Vector3 endPosition) {
        // Bernstein form (1-t)^3 P0 + 3(1-t)^2 t P1 + 3(1-t) t^2 P2 + t^3 P3, with omt = 1 - t. At
        // t = 0.5 the weights are 1/8, 3/8, 3/8, 1/8.
        return startPosition * (omt * omt * omt) + startTangent * (3.0f * omt * omt * t) + endTangent * (3.0f * omt * t * t) + endPosition * (t * t * t);
    }

    Vector3 getPointTangentAxis(float t, float omt, Vector3 startPosition, Vector3 startTangent, Vector3 endTangent, Vector3 endPosition) {
        // First derivative of the curve; at t = 0 it equals 3(P1 - P0).
        return
            -3.0f * (omt * omt) * startPosition +
            3.0f * (1.0f - (4.0f * t) + (3.0f * (t * t))) * startTangent +
            3.0f * t * ((2.0f - (3.0f * t))) * endTangent +
            3.0f * (t * t) * endPosition
        ;
    }

    Vector3 getPointNormalAxis(float t, float omt, Vector3 startPosition, Vector3 startTangent, Vector3 endTangent, Vector3 endPosition) {
        // Second derivative, which is not in general perpendicular to the tangent. It is zero for
        // a straight curve with evenly spaced control points, and Unity's Normalize then leaves a
        // zero vector.
        return
            6.0f * (omt) * startPosition +
            6.0f * (3.0f * t - 2.0f) * startTangent +
            6.0f * (1.0f - 3.0f * t) * endTangent +
            6.0f * t * endPosition
        ;
    }

    Vector3 getPointNormal(float t) {
        float omt = 1.0f - t;
        Vector3 result = getPointNormalAxis(t, omt, m_points[0], m_points[1], m_points[2], m_points[3]);
        result.Normalize();
        return result;
    }

    Vector3 getPointTangent(float t) {
        float omt = 1.0f - t;
        Vector3 result = getPointTangentAxis(t, omt, m_points[0], m_points[1], m_points[2], m_points[3]);
        result.Normalize();
        return result;
    }

    Vector3 getPoint(float t) {
        float omt = 1.0f - t;
        return getPointAxis(t, omt, m_points[0], m_points[1], m_points[2], m_points[3]);
    }

    public Vector3 getPointBezier(float t) {
        // t is a fraction of the sampled length, capped at 1 but not at 0. With m_length 10, t =
        // 0.5 asks for the parameter 5 units along. A negative t makes tAtLength return -1.
        t = Mathf.Min(t, 1);
        float timeAt = tAtLength(m_length * t);
        return getPoint(timeAt);
    }

    public Vector3 getPointBezierTangent(float t) {
        t = Mathf.Min(t, 1);
        float timeAt = tAtLength(m_length * t);
        return getPointTangent(timeAt);
    }

    public Vector3 getPointBezierNormal(float t) {
        t = Mathf.Min(t, 1);
        float timeAt = tAtLength(m_length * t);
        return getPointNormal(timeAt);
    }

    private void subdivideBezier(int segmentCount) {
        // Builds segmentCount + 1 rows. Row 0 samples t = 0, which equals m_points[0], so its
        // length is zero. Row i spans samples i-1 to i with m_time = i / segmentCount, so 32
        // pieces give 33 rows. bbox_insert extends the box reset in SyncEndpoints.
        m_subdivisionSegments = new ArrayList();
        Vector3 lastPoint = m_points[0];
        float lenSum = 0;
        for (uint i = 0; i <= segmentCount; i++) {
            float t = ((float)i) / segmentCount;
            Vector3 curPoint = getPoint(t);
            bbox_insert(curPoint);
            float lenCur = Vector3.Distance(lastPoint, curPoint);
            _Seg newSegment = new _Seg(lastPoint, curPoint, lenCur, t, lenSum);
            m_subdivisionSegments.Add(newSegment);
            lenSum += lenCur;
            lastPoint = curPoint;
        }
        m_length = lenSum;
        tLength = 1.0f / segmentCount;
    }

    float tAtLength(float _len) {
        // Returns -1 for fewer than two rows, a negative length or a length past the total. The
        // table must already exist.
        if ((m_subdivisionSegments.Count > 1) && (_len >= 0)) {
            int startIdx, endIdx, axisIdx;
            startIdx = 0;
            endIdx = m_subdivisionSegments.Count;

            _Seg lastSegment = (_Seg)m_subdivisionSegments[endIdx-1];
            if (_len <= lastSegment.m_lengthBefore + lastSegment.m_length) {
                bool found = false;
                _Seg axisSeg;
                int iteration = 0;
                while (!found) {
                    // Binary search on m_lengthBefore. startIdx moves to axisIdx rather than past
                    // it, so a range that stops shrinking is ended by the 64-step cap with -1.
                    axisIdx = (int)System.Math.Floor( (endIdx-startIdx) / 2f) + startIdx;
                    
                    axisSeg = (_Seg)m_subdivisionSegments[axisIdx];
                    float lenBefore = axisSeg.m_lengthBefore;
                    if (lenBefore > _len) {
                        endIdx = axisIdx;
                    } else {
                        if ((lenBefore + axisSeg.m_length) >= _len) {
                            float dist = _len - lenBefore;
                            float percent = dist / axisSeg.m_length;
                            // m_time is the t at the end of the sample, so the piece starts one
                            // step before it. For example, 32 pieces, piece 10, halfway along: t
                            // = 9/32 + 0.5/32, which is about 0.297.
                            float lenTime = axisSeg.m_time - tLength * (1.0f - percent);

                            found = true;
                            return lenTime;
                        }
                        startIdx = axisIdx;
                    }
                    iteration++;
                    if (iteration > 64) {
                        Debug.LogError("iteration limit reached! " + _len+" axisIdx "+axisIdx+" endIdx "+endIdx+" found "+found + " length " +axisSeg.m_length +" lenBefore "+lenBefore);
                        return -1.0f;
                    }
                }
            }
        }
        return -1;
    }

    void SyncEndpoints() {
        bbox_reset();
        if(m_points.Length<4) {
            initPoints();
            Debug.LogWarning("points were not initialized!");
        }
        // Each endpoint needs a BezierHandle; its offset is added to the endpoint's position to
        // give the neighbouring inner control point. A missing endpoint leaves its two points as
        // they were.
        if (m_endPoint0!=null) {
            m_points[0] = m_endPoint0.transform.position;
            m_points[1] = m_endPoint0.GetComponent<BezierHandle>().m_controlPoint0 + m_points[0];
        }

        if (m_endPoint1 != null) {
            m_points[3] = m_endPoint1.transform.position;
            m_points[2] = m_endPoint1.GetComponent<BezierHandle>().m_controlPoint1 + m_points[3];
        }
    }

    void AlignTransformToCurve() {
        // The endpoint midpoint and chord are a fallback. With at least one piece the table has
        // two rows, so the arc-length midpoint and tangent are used. Scaling by 20 does not change
        // where LookAt faces.
        Vector3 centerPosition = (m_points[0] + m_points[3]) / 2;
        Vector3 centerDirection = m_points[3] - m_points[0];

        if (m_subdivisionSegments.Count > 1) {
            centerPosition = getPointBezier(0.5f);
            centerDirection = getPointBezierTangent(0.5f) * 20f;
        }
        transform.position = centerPosition;
        transform.LookAt(centerPosition + centerDirection);
    }

    /// <summary>
    /// Order matters. Endpoints must be synced before subdividing, and AlignTransformToCurve uses
    /// the new arc-length table.
    /// </summary>
    public void reset() {
        SyncEndpoints();
        subdivideBezier(m_segmentCount);
        AlignTransformToCurve();
    }

    public void draw(DrawLineSegmentCallbackType drawCb) {
        // Rebuilds from the handles on every call. The callback runs m_segmentCount + 1 times,
        // first with a zero-length piece: with 4 pieces the calls are (P0,P0), (P0,B(0.25)),
        // (B(0.25),B(0.5)), (B(0.5),B(0.75)), (B(0.75),P3).
        reset();
        Vector3 lastPoint = m_points[0];
        for (uint segment = 0; segment < m_segmentCount; segment++) {
            float t = ((float)segment) / m_segmentCount;
            Vector3 newPoint = getPoint(t);
            drawCb(lastPoint, newPoint);
            lastPoint = newPoint;
        }
        drawCb(lastPoint, m_points[3]);
    }

    /// <summary>
    /// One row of the length table: m_time is the parameter at m_point1, and m_lengthBefore is the
    /// summed length before m_point0.
    /// </summary>
    class _Seg {
        public Vector3 m_point0, m_point1;
        public float m_length;
        public float m_time;
        public float m_lengthBefore;
        public _Seg(Vector3 pp0, Vector3 pp1, float _l, float _t, float lb) {
            m_point0 = pp0;
            m_point1 = pp1;
            m_length = _l;
            m_time = _t;
            m_lengthBefore = lb;
        }
    }

}
