// Throwaway scratch, deleted at the merge: signature-only VGLocalization.LocalizedText until
// src/VGLocalization/VGLocalizationManager.cs compiles (VGLocalization.cs waits for AssetManager and LoadLevelUtil).
namespace VGLocalization
{
	public class LocalizedText
	{
		public LocalizedText(string a_Key) { key = a_Key; }
		public string key;
		public bool IsChanged() { return false; }
		public void ReplaceKeyWithString(string a_Key, string a_Text) { }
		public void ReplaceKeyWithKey(string a_Key1, string a_Key2) { }
	}
}
