// Stand-in of the Facebook SDK plugin (see README): its Facebook.MiniJSON.Json, handing on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	/// <summary>
	/// JSON to plain objects and back: objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
	/// integers long, other numbers double.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// The value a_Json holds; null when a_Json is not JSON.
		/// </summary>
		public static object Deserialize(string a_Json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(a_Json))
				{
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object a_Object)
		{
			return JsonSerializer.Serialize(a_Object);
		}

		private static object ToObject(JsonElement a_Element)
		{
			switch (a_Element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in a_Element.EnumerateObject())
					{
						dictionary[property.Name] = ToObject(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in a_Element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return a_Element.GetString();
				case JsonValueKind.Number:
					long integer;
					return a_Element.TryGetInt64(out integer) ? (object)integer : a_Element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
