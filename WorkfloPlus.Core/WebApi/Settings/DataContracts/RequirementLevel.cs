/*
 * Requirement levels for settings; StringEnumConverter reads and writes them as their names rather
 * than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WorkfloPlus.Core.WebApi.Settings.DataContracts
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum RequirementLevel
	{
		None,
		Optional,
		Force
	}
}
