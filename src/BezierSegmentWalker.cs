using UnityEngine;

/// <summary>
/// Places this transform on the current path at a distance and turns its up axis along the path
/// tangent.
/// </summary>
class BezierSegmentWalker : MonoBehaviour {
	
	//define the path
	BezierPath _currentPath;
	/**
	 * Access the current path
	 */
	public BezierPath CurrentPath{
		get {return _currentPath;}
		set {_currentPath = value;}
	}
	//the bezier path walker's position along the bezier path
	float _currentPathPosition;
	public float CurrentPathPosition{
		get{return _currentPathPosition;}
		set{_currentPathPosition = value;}
	}
	//a private method to move the walker along the bezier path
	void moveRelative(float amount)
	{
		if(_currentPath){
			BezierFrame frame = _currentPath.getPoint(_currentPathPosition + amount);
			transform.position = frame.m_position;
			transform.rotation = Quaternion.FromToRotation(Vector3.up, frame.m_direction);
			// The stored distance advances even past the path's end, where getPoint gives the
			// default frame.
			_currentPathPosition = _currentPathPosition + amount;
		}
	}
}
