/*
 * Defines fixed Guid identifiers, each paired with a display name, for a surveyed-location
 * definition and its attribute types, and maps an identifier back to its name. Callers compare or
 * store the Guids and call GetNameFromId when they need readable text. The values are static
 * readonly, so they are shared across the process and cannot be reassigned after type
 * initialisation.
 */
namespace Pribevel.Utils.Attributes
{
	using System;

	public class SurveyedLocationAttributeTypes
	{
		/// <summary>
		/// Each Id field below has a matching Name field, and GetNameFromId returns that Name
		/// string when it matches the Id.
		/// </summary>
		public static readonly Guid DefinitionId = new Guid("6f3a3d76-ce33-4c45-ae44-017b1d93d115");
		public static readonly string DefinitionName = "Surveyed Location";
		public static readonly Guid StationId = new Guid("b3a246da-3054-44b2-8c24-ba3176a5f239");
		public static readonly string StationName = "Station";
		public static readonly Guid DistanceId = new Guid("7c515a5c-ebac-4101-8002-87fe87a59e96");
		public static readonly string DistanceName = "Distance";
		public static readonly Guid AzimuthId = new Guid("e31eb0ec-7fb9-4438-b716-0f721d5b0664");
		public static readonly string AzimuthName = "Azimuth";
		public static readonly Guid InclinationId = new Guid("a5bc265c-2ef1-4895-9f6c-64dc1d906f1b");
		public static readonly string InclinationName = "Inclination";
		public static readonly Guid StationEastingId = new Guid("a5cb5c4e-ad47-4ae9-9052-d64e54bd7388");
		public static readonly string StationEastingName = "StationEasting";
		public static readonly Guid StationNorthingId = new Guid("47369fbc-43f7-4a1d-8cfc-a6d051ba37e4");
		public static readonly string StationNorthingName = "StationNorthing";
		public static readonly Guid StationElevationId = new Guid("b80cf850-c9b7-48c5-8aee-709277e8e609");
		public static readonly string StationElevationName = "StationElevation";
		public static readonly Guid StationHeightId = new Guid("5b68752c-c1a7-4b95-a6e6-0f901f179acd");
		public static readonly string StationHeightName = "StationHeight";
		public static readonly Guid StationCenterlineId = new Guid("a94eeb6f-7dbb-40d5-bd3c-7d1c60b17805");
		public static readonly string StationCenterlineName = "StationCenterline";
		public static readonly Guid StationOffsetId = new Guid("496ead6e-117e-49d1-af20-38fa4c94f427");
		public static readonly string StationOffsetName = "StationOffset";
		public static readonly Guid CameraHeightId = new Guid("5b68752c-c1a7-4b95-a6e6-0f901f179acd");
		public static readonly string CameraHeightName = "CameraHeight";
		public static readonly Guid CameraDistanceToFaceId = new Guid("0aec9652-a198-4d5b-a693-d66bac30d8ef");
		public static readonly string CameraDistanceToFaceName = "CameraDistanceToWall";

		/// <summary>
		/// Compares id with each known Id in the order they are declared and returns the name
		/// paired with the first equal one. For example, passing AzimuthId fails the definition,
		/// station and distance checks and then returns "Azimuth".
		/// </summary>
		public static string GetNameFromId(Guid id)
		{
			if (id == DefinitionId)
			{
				return DefinitionName;
			}
			if (id == StationId)
			{
				return StationName;
			}
			if (id == DistanceId)
			{
				return DistanceName;
			}
			if (id == AzimuthId)
			{
				return AzimuthName;
			}
			if (id == InclinationId)
			{
				return InclinationName;
			}
			if (id == StationEastingId)
			{
				return StationEastingName;
			}
			if (id == StationNorthingId)
			{
				return StationNorthingName;
			}
			if (id == StationElevationId)
			{
				return StationElevationName;
			}
			if (id == StationHeightId)
			{
				return StationHeightName;
			}
			if (id == StationCenterlineId)
			{
				return StationCenterlineName;
			}
			if (id == StationOffsetId)
			{
				return StationOffsetName;
			}
			if (id == CameraHeightId)
			{
				return CameraHeightName;
			}
			if (id == CameraDistanceToFaceId)
			{
				return CameraDistanceToFaceName;
			}
			// Any id that matches none of the constants gives null rather than an exception, so
			// callers must handle a null result.
			return null;
		}
	}
}
