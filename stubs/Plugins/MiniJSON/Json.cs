// Stand-in for MiniJSON (MiniJSON.Json and the Facebook SDK's copy, Facebook.MiniJSON.Json), handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	/// <summary>
	/// JSON text to and from plain values: an object is a Dictionary&lt;string, object&gt;, an array a
	/// List&lt;object&gt;, an integer a long, another number a double, then string, bool and null.
	/// Text that is not JSON gives null.
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json) { return PlainJson.Deserialize(json); }

		public static string Serialize(object obj) { return PlainJson.Serialize(obj); }
	}

	internal static class PlainJson
	{
		internal static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var reader = new JsonTextReader(new System.IO.StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					if (reader.Read())
						return null;
					return Plain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		internal static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }

		static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties())
						dict[p.Name] = Plain(p.Value);
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (JToken t in (JArray)token)
						list.Add(Plain(t));
					return list;
				case JTokenType.Integer:
					object v = ((JValue)token).Value;
					if (v is BigInteger big)
						return (double)big;
					return System.Convert.ToInt64(v);
				case JTokenType.Float:
					return System.Convert.ToDouble(((JValue)token).Value);
				case JTokenType.Boolean:
					return (bool)((JValue)token).Value;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value?.ToString();
			}
		}
	}
}

namespace Facebook.MiniJSON
{
	/// <summary>The Facebook SDK's copy of MiniJSON: the same shapes.</summary>
	public static class Json
	{
		public static object Deserialize(string json) { return global::MiniJSON.PlainJson.Deserialize(json); }

		public static string Serialize(object obj) { return global::MiniJSON.PlainJson.Serialize(obj); }
	}
}
