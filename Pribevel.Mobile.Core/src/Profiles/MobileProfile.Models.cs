/*
 * Plain data models for a mobile profile: an image type holds mappings, and each mapping holds
 * feature types plus a mapping type that defaults to overlay. Workspace entries pair a workspace
 * name with a dataset name. The v1 adapter fills all of these from the JSON definition, and it
 * fills workspaces and the image type tree before validating them against the user's context.
 */
using System;
using System.Collections.Generic;
using Pribevel.Cameras.Mobile;
using Pribevel.Profiles;
using Pribevel.Shared.IO;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Profiles
{
	public class MobileProfileImageType
	{
		public string Name { get; set; }

		public List<MobileProfileMapping> Mappings { get; set; } = new List<MobileProfileMapping>();
	}


	public class MappingTypes
	{
		public const string Drawing = "drawing";
		public const string Overlay = "overlay";
	}

	public class MobileProfileMapping
	{
		public string ImageType { get; set; }

		public int Columns { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Defaults to overlay, and the v1 adapter also uses overlay when the JSON mapping type is
		/// null, so a mapping read from v1 JSON never has a null type.
		/// </summary>
		public string MappingType { get; set; } = MappingTypes.Overlay;

		public List<MobileProfileMappingFeatureType> FeatureTypes { get; set; } = new List<MobileProfileMappingFeatureType>();
	}


	public class MobileProfileMappingFeatureType
	{
		public string Name { get; set; }

		public string Colour { get; set; }

		public string ShapeType { get; set; }
	}

	public class MobileProfileWorkspace
	{
		public string WorkspaceName { get; set; }
		public string DatasetName { get; set; }
	}


	public class UserCreds
	{
		public Guid UserId { get; set; }

		public UserContext UserContext { get; set; }

		/// <summary>
		/// Starts as an empty array rather than null, so a new instance can have its length read
		/// without a null check.
		/// </summary>
		public byte[] Credentials { get; set; } = new byte[0];
	}

	public class UserSettings : Pribevel.Profiles.BaseUserProfile
	{
		public Guid? SurveyedLocationStationId { get; set; }
		public double SurveyedLocationDistance { get; set; }
		public double SurveyedLocationAzimuth { get; set; }
		public double SurveyedLocationInclination { get; set; }

		/// <summary>
		/// Created with the object, so Target is non-null on a new instance.
		/// </summary>
		public ImageryTarget Target { get; set; } = new ImageryTarget();

	}
}
