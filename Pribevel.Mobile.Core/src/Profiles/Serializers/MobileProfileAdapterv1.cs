/*
 * Maps between the v1 JSON profile shape and MobileProfile. ConvertFrom deserializes with unknown
 * members ignored and copies workspaces, the nested imagery type, image type, mapping and feature
 * type tree, and the scalar settings. It derives the camera flags and orientation from the first
 * image capture entry, then checks the result against the user's workspaces and sets IsValid and
 * ValidationMessage. ConvertTo always stamps the current version code, writes exactly one image
 * capture entry, and writes image types by name only. Both methods return already completed tasks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Utils.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Profiles.Serializers
{
	public static class MobileProfileAdapterv1
	{

		/// <summary>
		/// MobileProfileSerializer.Deserialize compares this against the JSON "version" value, and
		/// ConvertTo writes it into every serialized profile.
		/// </summary>
		public static string VersionCode = "pribevel-mobile";


		/// <summary>
		/// If any step throws, the exception is swallowed and a new, empty MobileProfile is
		/// returned without ValidateAgainstUserContext having run on it.
		/// </summary>
		public static Task<MobileProfile> ConvertFrom(string jsonText, UserContext fullUserContext)
		{
			try
			{
				// Read once, and used only to decide how the "field" camera is mapped below.
				var isIOS = Xamarin.Forms.Device.RuntimePlatform == "iOS";
				var profile = new MobileProfile();

				var settings = new JsonSerializerSettings()
				{
					MissingMemberHandling = MissingMemberHandling.Ignore
				};
				// The definition's arrays start empty, so a section missing from the JSON gives an
				// empty list in the Select chains below rather than a null.
				var dto = JsonHelper.TryDeserialize(jsonText, () => new MobileProfileDefinitionv1(), settings);

				// Workspaces

				profile.Workspaces = dto.workspaces.Select(w => new MobileProfileWorkspace
				{
					WorkspaceName = w.workspaceName,
					DatasetName = w.datasetName
				}).ToList();

				// Imagery types

				profile.ImageryTypes = dto.imageryTypes.Select(it => new MobileProfileImageryType
				{
					Name = it.name,
					ImageTypes = it.imageTypes.Select(i => new MobileProfileImageType
					{
						Name = i.name,
						Mappings = i.mappings.Select(m => new MobileProfileMapping
						{
							ImageType = m.imageType,
							Columns = m.columns,
							Name = m.name,
							MappingType = m.mappingType ?? MappingTypes.Overlay,
							FeatureTypes = m.featureTypes.Select(ft => new MobileProfileMappingFeatureType
							{
								Name = ft.name,
								Colour = ft.colour,
								ShapeType = ft.shapeType
							}).ToList()
						}).ToList()
					}).ToList()
				}).ToList();

				// Upload only when photos

				profile.OnlyUploadWhenCollectionExists = dto.onlyUploadWhenCollectionExists;

				// Camera settings
				if (dto.imageCaptures.Any())
				{
					// On iOS a "field" camera is treated as the internal camera with a prompt;
					// elsewhere it sets the no-prompt flag instead. An unrecognised camera string
					// leaves all four flags false.
					profile.UseInternalCamera = dto.imageCaptures[0].camera == MobileProfileDefinitionv1.CameraTypeInternal || (isIOS && dto.imageCaptures[0].camera == MobileProfileDefinitionv1.CameraTypeField);
					// A v1 profile never turns on the GoPro camera.
					profile.UseGoProCamera = false;
					profile.UseImageGallery = dto.imageCaptures[0].camera == MobileProfileDefinitionv1.CameraTypeGallery;
					profile.UseInternalCameraNoPrompt = !isIOS && dto.imageCaptures[0].camera == MobileProfileDefinitionv1.CameraTypeField;
					// The camera comparisons are exact and case-sensitive, unlike the orientation
					// below, so "Internal" matches none of the types and leaves all four flags
					// false.
					profile.UseNeoSpectraScanner = dto.imageCaptures[0].camera == MobileProfileDefinitionv1.CameraTypeNeoSpectra;

					// The quality becomes text, e.g. 85 gives "85". A capture entry without
					// jpgQuality gives "100" from the definition default.
					var quality = Convert.ToString(dto.imageCaptures[0].jpgQuality);
					// An existing setting only has its value replaced. Otherwise a radio-list
					// setting is added whose single option is that same quality.
					if (profile.CommonCameraSettings.ContainsKey("JpegCompressionQuality"))
					{
						profile.CommonCameraSettings["JpegCompressionQuality"].Value = quality;
					}
					else
					{
						profile.CommonCameraSettings.Add("JpegCompressionQuality", new CameraSettingValue("JpegCompressionQuality", quality, new[] { quality }, CameraSettingValueMode.RadioList));
					}
				}
				else
				{
					// With no capture entry the profile uses the prompting internal camera.
					// UseNeoSpectraScanner is not assigned on this path.
					profile.UseInternalCamera = true;
					profile.UseGoProCamera = false;
					profile.UseImageGallery = false;
					profile.UseInternalCameraNoPrompt = false;
				}

				// Field mode
				profile.FieldModeShowCount = dto.fieldModeShowCount;
				// An absent key gives true, the definition default.
				profile.FieldModeAutoExposureOn = dto.fieldModeAutoExposureOn;

				// Increment settings
				profile.DefaultInterval = dto.incrementLength;
				// An absent key gives 2000, the definition default.
				profile.KeepSyncedPhotoCount = dto.keepLastUploadedCount;
				profile.UseCloudCollections = dto.downloadCollections;
				profile.AllowCollectionCreation = dto.allowOfflineCollectionCreation;
				profile.UseAutoIncrement = dto.autoIncrementInterval;
				// Only the exact lower-case "up" gives true, and a missing key defaults to "up".
				// "down", "UP" or null all count as down.
				profile.AutoIncrementUp = (dto.incrementDirection == MobileProfileDefinitionv1.IncrementDirectionUp);
				profile.IncrementStartAndEndDepth = dto.incrementStartAndEndDepth;

				profile.UseSurveyedLocation = dto.useSurveyedLocation;

				// Camera orientation

				if (dto.imageCaptures.Any())
				{
					// The value is lower-cased before matching, so "Landscape" works, and null or
					// unknown text falls through to Default.
					switch ((dto.imageCaptures[0].orientation?.ToLower()) ?? "")
					{
						case MobileProfileDefinitionv1.CameraOrientationPortrait:
							profile.CameraOrientation = CameraOrientation.Portrait;
							break;

						case MobileProfileDefinitionv1.CameraOrientationLandscape:
							profile.CameraOrientation = CameraOrientation.Landscape;
							break;

						default:
							profile.CameraOrientation = CameraOrientation.Default;
							break;
					}
				}
				else
				{
					profile.CameraOrientation = CameraOrientation.Default;
				}
				
				// Default ruler length

				profile.DefaultRulerLength = dto.defaultRulerLength;


				// validate the profile against the user context

				ValidateAgainstUserContext(profile, fullUserContext);

				return Task.FromResult(profile);
			}
			catch (Exception)
			{
				return Task.FromResult(new MobileProfile());
			}
		}


		/// <summary>
		/// Starts from a fresh definition, so every field not set below keeps its definition
		/// default in the output; e.g. jpgQuality is always 100 and continuousUpload always false,
		/// whatever the profile holds.
		/// </summary>
		public static Task<string> ConvertTo(MobileProfile profile)
		{
			var dto = new MobileProfileDefinitionv1
			{
				// Always output with current version code

				version = VersionCode
			};

			// Workspaces

			dto.workspaces = profile.Workspaces.Select(w => new MobileProfileDefinitionv1.Workspace {
				workspaceName = w.WorkspaceName,
				datasetName = w.DatasetName
			}).ToArray();

			// Imagery types

			dto.imageryTypes = profile.ImageryTypes.Select(it => new MobileProfileDefinitionv1.ImageryType
			{
				name = it.Name,
				imageTypes = it.ImageTypes.Select(i => new MobileProfileDefinitionv1.ImageType
				{
					name = i.Name
				}).ToArray()
			}).ToArray();

			// False writes "down", which ConvertFrom reads back as false, so the direction
			// round-trips.
			dto.incrementDirection = profile.AutoIncrementUp ? MobileProfileDefinitionv1.IncrementDirectionUp : MobileProfileDefinitionv1.IncrementDirectionDown;

			// Upload only when photos

			dto.onlyUploadWhenCollectionExists = profile.OnlyUploadWhenCollectionExists;

			// Camera settings
			dto.imageCaptures = new[]{ new MobileProfileDefinitionv1.ImageCapture
			{
				// Gallery wins over no-prompt, then the scanner, then internal. A profile loaded on iOS
				// from "field" saves back as "internal", since only UseInternalCamera was set.
				camera = (profile.UseImageGallery ? MobileProfileDefinitionv1.CameraTypeGallery : (profile.UseInternalCameraNoPrompt ? MobileProfileDefinitionv1.CameraTypeField : (profile.UseNeoSpectraScanner ? MobileProfileDefinitionv1.CameraTypeNeoSpectra : MobileProfileDefinitionv1.CameraTypeInternal))),
				orientation = profile.CameraOrientation == CameraOrientation.Landscape ? MobileProfileDefinitionv1.CameraOrientationLandscape : (profile.CameraOrientation == CameraOrientation.Portrait ? MobileProfileDefinitionv1.CameraOrientationPortrait : MobileProfileDefinitionv1.CameraOrientationDefault)
			} };

			// Field mode
			dto.fieldModeShowCount = profile.FieldModeShowCount;
			dto.fieldModeAutoExposureOn = profile.FieldModeAutoExposureOn;

			// Increment settings
			dto.incrementLength = profile.DefaultInterval;
			dto.downloadCollections = profile.UseCloudCollections;
			dto.allowOfflineCollectionCreation = profile.AllowCollectionCreation;
			dto.autoIncrementInterval = profile.UseAutoIncrement;
			dto.incrementStartAndEndDepth = profile.IncrementStartAndEndDepth;

			dto.useSurveyedLocation = profile.UseSurveyedLocation;
			dto.keepLastUploadedCount = profile.KeepSyncedPhotoCount;
		

			// Output as json

			return Task.FromResult(JsonHelper.TrySerialize(dto));
		}

		/// <summary>
		/// Matches names case-insensitively with the invariant culture and stops at the first name
		/// it cannot find, leaving a message that names it. IsValid is cleared first, so a null
		/// context or any miss leaves the profile invalid. With a null context, ValidationMessage
		/// keeps whatever value it already had.
		/// </summary>
		private static void ValidateAgainstUserContext(MobileProfile profile, UserContext userContext)
		{
			profile.IsValid = false;

			if (userContext == null)
				return;

			// The imagery types are checked inside this loop, so each one must exist in every
			// listed dataset. With no workspaces nothing below runs, and the profile passes.
			foreach (var pws in profile.Workspaces)
			{
				var ws = userContext.Workspaces.FirstOrDefault(w => string.Equals(w.Name, pws.WorkspaceName, StringComparison.InvariantCultureIgnoreCase));

				if (ws == null)
				{
					profile.ValidationMessage = "Profile workspace '" + pws.WorkspaceName + "' not found.";
					return;
				}

				// The dataset is looked up only inside the workspace just found, not across all
				// workspaces.
				var ds = ws.Datasets.FirstOrDefault(d => string.Equals(d.Name, pws.DatasetName, StringComparison.InvariantCultureIgnoreCase));

				if (ds == null)
				{
					profile.ValidationMessage = "Profile dataset '" + pws.WorkspaceName + "/" + pws.DatasetName + "' not found.";
					return;
				}

				foreach (var pit in profile.ImageryTypes)
				{
					var it = ds.ImageryTypes.FirstOrDefault(it2 => string.Equals(it2.Name, pit.Name, StringComparison.InvariantCultureIgnoreCase));

					if (it == null)
					{
						profile.ValidationMessage = "Profile imagery type '" + pit.Name + "' not found.";
						return;
					}

					foreach (var piit in pit.ImageTypes)
					{
						// The image type must belong to the imagery type matched above; the same
						// name under a different imagery type does not count.
						var iit = it.ImageTypes.FirstOrDefault(it2 => string.Equals(it2.Name, piit.Name, StringComparison.InvariantCultureIgnoreCase));

						if (iit == null)
						{
							profile.ValidationMessage = "Profile image type '" + pit.Name + "/" + piit.Name + "' not found.";
							return;
						}

						foreach (var pm in piit.Mappings)
						{
							// A blank mapping image type skips the check. Otherwise it must name
							// an image type of the same imagery type, e.g. a mapping "NIR" under
							// imagery "Core" needs "Core" to have an image type "NIR".
							if (!string.IsNullOrWhiteSpace(pm.ImageType))
							{
								var mit = it.ImageTypes.FirstOrDefault(it2 => string.Equals(it2.Name, pm.ImageType, StringComparison.InvariantCultureIgnoreCase));

								if (mit == null)
								{
									profile.ValidationMessage = "Profile mapping image type '" + pit.Name + "/" + pm.ImageType + "' not found.";
									return;
								}
							}
						}
					}
				}
			}

			// Reached only when every workspace, dataset, imagery type, image type and mapping
			// image type lookup matched.
			profile.ValidationMessage = string.Empty;
			profile.IsValid = true;
		}

	}


	/// <summary>
	/// The JSON shape of a v1 profile. Property names are written as the JSON keys, and the
	/// initializers give the values ConvertFrom sees when a key is absent.
	/// </summary>
	public class MobileProfileDefinitionv1
	{
		public const string CameraTypeInternal = "internal";
		public const string CameraTypeGallery = "gallery";
		public const string CameraTypeField = "field";
		/// <summary>
		/// The value comes from CommonCameras, so the accepted JSON string follows that constant.
		/// </summary>
		public const string CameraTypeNeoSpectra = CommonCameras.NeoSpectraScanner;

		public const string CameraOrientationDefault = "default";
		public const string CameraOrientationLandscape = "landscape";
		public const string CameraOrientationPortrait = "portrait";

		public const string IncrementDirectionUp = "up";
		public const string IncrementDirectionDown = "down";

		public class Workspace
		{
			public string workspaceName { get; set; }
			public string datasetName { get; set; }
		}

		public string version { get; set; }

		public Workspace[] workspaces { get; set; } = new Workspace[0];

		public bool fieldModeShowCount { get; set; }

		public class ImageryType
		{
			public string name { get; set; }

			public ImageType[] imageTypes { get; set; } = new ImageType[0];
		}

		public ImageryType[] imageryTypes { get; set; } = new ImageryType[0];


		public class ImageType
		{
			public string name { get; set; }

			public Mapping[] mappings { get; set; } = new Mapping[0];
		}


		public class Mapping
		{
			public string imageType { get; set; }

			public int columns { get; set; }

			public string name { get; set; }

			public string mappingType { get; set; }

			public MappingFeatureType[] featureTypes { get; set; } = new MappingFeatureType[0];
		}

		public class MappingFeatureType
		{
			public string name { get; set; }

			public string colour { get; set; }

			public string shapeType { get; set; }
		}

     public bool fieldModeAutoExposureOn { get; set; } = true;
		public bool autoIncrementInterval { get; set; } = true;

		public string incrementDirection { get; set; } = IncrementDirectionUp;

		/// <summary>
		/// Copied straight to DefaultInterval: a missing key gives 1.0, but an explicit JSON null
		/// gives null.
		/// </summary>
		public double? incrementLength { get; set; } = 1.0;
		public bool downloadCollections { get; set; }
		public bool allowOfflineCollectionCreation { get; set; } = true;

		public bool incrementStartAndEndDepth { get; set; } = true;
		public bool onlyUploadWhenAllImagesCreated { get; set; }
		public bool onlyUploadWhenCollectionExists { get; set; }

		public class ImageCapture
		{
			public string camera { get; set; }

			public string orientation { get; set; }

			public string targetSensor { get; set; } = "RBG";

			public string fileFormat { get; set; } = "JPEG";

			public int jpgQuality { get; set; } = 100;
		}

		/// <summary>
		/// ConvertFrom reads only the first entry, and ConvertTo always writes exactly one.
		/// </summary>
		public ImageCapture[] imageCaptures { get; set; } = new ImageCapture[0];

		public bool useSurveyedLocation { get; set; }

		public int keepLastUploadedCount { get; set; } = 2000;
		public bool continuousUpload { get; set; }

		public bool uploadOverWifiOnly { get; set; } = true;
		/// <summary>
		/// ConvertFrom reads this into DefaultRulerLength, but ConvertTo does not set it, so saved
		/// JSON carries 1.
		/// </summary>
		public double defaultRulerLength { get; set; } = 1;
	}
}
