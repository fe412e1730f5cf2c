/*
 * Encodes a breakpoint identifier and its additional data as the prefix plus JSON, and decodes
 * such strings back. ToString uses TypeNameHandling.Auto so that a derived additional-data type is
 * recorded as $type. TryParse first requires every $type to resolve to a
 * BreakpointInfoAdditionalDataBase subtype, then deserializes with the same settings.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DebuggerShared.Services
{
	public static class BreakpointTagHelper
	{
		/// <summary>
		/// TryParse rejects any string that does not start with this value, and the JSON begins
		/// right after it.
		/// </summary>
		public static string SolvaVexPrefix = "SolvaVexPrefix";

		public static bool TryParse(string s, out BreakpointIdentifier identifier, out BreakpointInfoAdditionalDataBase additionalDataBase)
		{
			try
			{
				// Type names are checked on the parsed tokens before DeserializeObject would
				// instantiate anything.
				if (!string.IsNullOrWhiteSpace(s) && s.StartsWith(SolvaVexPrefix) && HasOnlyAdditionalDataTypes(JToken.Parse(s.Substring(SolvaVexPrefix.Length))))
				{
					var container = JsonConvert.DeserializeObject<TagPropertiesContainer>(s.Substring(SolvaVexPrefix.Length), new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto});
					if (container != null)
					{
						identifier = container.Identifier;
						additionalDataBase = container.AdditionalData;
						return true;
					}
				}

				identifier = null;
				additionalDataBase = null;
				return false;
			}
			catch
			{
				// Malformed JSON and any deserialization error end here, so callers get false,
				// never an exception.
				identifier = null;
				additionalDataBase = null;
				return false;
			}
		}

		/// <summary>
		/// A bare value token has nothing nested and passes. Otherwise any $type that is not a
		/// string, does not resolve, or is outside BreakpointInfoAdditionalDataBase fails the whole
		/// tag.
		/// </summary>
		private static bool HasOnlyAdditionalDataTypes(JToken token)
		{
			var container = token as JContainer;
			if (container == null)
				return true;

			foreach (var property in container.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
			{
				var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
				var type = typeName == null ? null : ResolveType(typeName);
				if (type == null || !typeof(BreakpointInfoAdditionalDataBase).IsAssignableFrom(type))
					return false;
			}
			return true;
		}

		/// <summary>
		/// For "Ns.Type, Asm, Version=..." it looks for Ns.Type in loaded assemblies named Asm,
		/// then falls back to Type.GetType on the full string.
		/// </summary>
		private static Type ResolveType(string typeName)
		{
			var separator = typeName.IndexOf(',');
			if (separator > 0)
			{
				var name = typeName.Substring(0, separator).Trim();
				var assemblyName = typeName.Substring(separator + 1).Split(',')[0].Trim();
				var type = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => a.GetName().Name == assemblyName)
					.Select(a => a.GetType(name, false))
					.FirstOrDefault(t => t != null);
				if (type != null)
					return type;
			}
			return Type.GetType(typeName, false);
		}

		public static string ToString(BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalDataBase)
		{
			return $"{SolvaVexPrefix}{JsonConvert.SerializeObject(new TagPropertiesContainer(identifier, additionalDataBase), new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto})}";
		}

		[DataContract]
		private class TagPropertiesContainer
		{
			public TagPropertiesContainer(BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalData)
			{
				Identifier = identifier;
				AdditionalData = additionalData;
			}

			[DataMember]
			public BreakpointIdentifier Identifier { get; private set; }

			[DataMember]
			public BreakpointInfoAdditionalDataBase AdditionalData { get; private set; }

			public string Prefix { get; private set; }
		}

	}
}
