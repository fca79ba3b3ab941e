// Stand-in of the Adjust SDK plugin (see README): its com.adjust.sdk.ResponseData, written from src's callers.
namespace com.adjust.sdk
{
	/// <summary>
	/// What the tracker answered about one tracked activity (the stand-in never answers).
	/// </summary>
	public class ResponseData
	{
		public enum ActivityKind
		{
			Unknown,
			Session,
			Event,
			Revenue,
		}

		public ActivityKind activityKind;
		public string adgroup;
		public string campaign;
		public string creative;
		public string network;
		public string trackerName;
		public string trackerToken;
	}
}
