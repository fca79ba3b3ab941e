/// <summary>
/// Maps each EBehaviourType to one shared TargetingBehaviour instance, using the enum value as the
/// array index, so the entry order must match the enum order. Every caller asking for a type gets
/// the same object. For example, DisabledTargeting has value 5 and returns the last entry. A value
/// outside the array throws from the array access.
/// </summary>
public static class AvailableTargetingBehaviours
{
	public enum EBehaviourType
	{
		EngageFirstTargetInSight = 0,
		EngageFirstTargetInRange,
		EngageFarthestTarget,
		EngageClosestTarget,
		EngageHighestHealthTarget,
		DisabledTargeting,
	}

	private static readonly TargetingBehaviour[] m_RegisteredBehaviours = new TargetingBehaviour[]
	{
		new EngageFirstTargetBehaviour( TargetingBehaviour.ETargetRequirement.LineOfSight ), // EngageFirstTargetInSight
		new EngageFirstTargetBehaviour( TargetingBehaviour.ETargetRequirement.None ), // EngageFirstTargetInRange
		new DistanceBasedTargetingBehaviour( DistanceBasedTargetingBehaviour.DistanceEngageMode.GREATEST, TargetingBehaviour.ETargetRequirement.None ), // EngageFarthestTarget
		new DistanceBasedTargetingBehaviour( DistanceBasedTargetingBehaviour.DistanceEngageMode.CLOSEST, TargetingBehaviour.ETargetRequirement.LineOfSight ), // EngageClosestTarget
		new HealthBasedTargetingBehaviour( HealthBasedTargetingBehaviour.HealthEngageMode.HIGHEST, TargetingBehaviour.ETargetRequirement.LineOfSight ), // EngageHighestHealthTarget
		new DisabledTargeting(), // DisabledTargeting
	};

	public static TargetingBehaviour Get( EBehaviourType a_BehaviourType )
	{
		return m_RegisteredBehaviours[ (int)a_BehaviourType ];
	}
}
