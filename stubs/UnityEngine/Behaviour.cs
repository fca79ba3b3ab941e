// Stand-in of the Unity engine (see README): Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	/// <summary>A component with an enabled flag; scripts get OnEnable/OnDisable when it changes.</summary>
	public class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}
	}
}
