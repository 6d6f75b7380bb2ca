/*
 * Fetches a JSON manifest from one update server and compares the build published there with the
 * build running locally, for either a device's firmware or this application. Both checks download
 * the same manifest. Each check picks one entry, by firmware family or by app and platform id, and
 * fills a NewVersionResult with the latest build, version string and link. Failures inside a
 * check, from network errors to missing manifest keys, are caught and returned in Error with
 * IsNewVersion false, instead of being thrown.
 */
using TalmeLia.Models;
using SparkLibrary.NET;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TalmeLia
{
	public class VersionChecker
	{
		/// <summary>
		/// Outcome of one check. The default value, with every field empty and IsNewVersion false,
		/// is also what the application check returns when the manifest lists no entry for this app
		/// or platform.
		/// </summary>
		public struct NewVersionResult
		{
			public string LatestVersionLink;
			public string LatestVersionString;
			public uint LatestVersionBuild;
			public bool InstantUpgrade;
			public bool IsNewVersion;
			public Exception Error;

			/// <summary>
			/// Multi-line dump used in the debug log once a check has found its data.
			/// </summary>
			public override string ToString()
			{
				return "[NewVersionResult]\n" +
					"\tLatestVersionLink=" + LatestVersionLink + "\n" +
					"\tLatestVersionString=" + LatestVersionString + "\n" +
					"\tLatestVersionBuild=" + LatestVersionBuild + "\n" +
					"\tInstantUpgrade=" + InstantUpgrade + "\n" +
					"\tIsNewVersion=" + IsNewVersion + "\n" +
					"\tError=" + (Error?.ToString());
			}
		}

		// TALMELIA_VERSION_CHECK_URL points the program at another update server (a stand-in).
		private static string VERSION_CHECK_URL => Environment.GetEnvironmentVariable("TALMELIA_VERSION_CHECK_URL") ?? "https://updates.example/software/versions";

		public static async Task<NewVersionResult> CheckFirmwareVersionAsync(SparkDevice device)
		{
			return await CheckFirmwareVersionAsync(device.ModelType, device.FirmwareBuild, device.HardwareBuild);
		}

		/// <summary>
		/// Finds the firmware entry for the model's family, then the hardware revision inside it;
		/// hwRevision 0 takes the last revision listed. For example, currentBuild 120 against a
		/// latest_version_build of 125 sets IsNewVersion to true, while an equal or higher build
		/// leaves it false.
		/// </summary>
		public static async Task<NewVersionResult> CheckFirmwareVersionAsync(SparkDevice.SparkModelType modelType, uint currentBuild, uint hwRevision)
		{
			NewVersionResult result = new NewVersionResult();

			try
			{
				Logging.LogDebug("Checking firmware version for ModelType=" + modelType + ", FirmwareBuild=" + currentBuild + ", HardwareRevision=" + hwRevision + "...");

				// A ten-second timeout bounds the wait; the application check sets none and so
				// uses HttpClient's default.
				HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
				string jsonString = await httpClient.GetStringAsync(VERSION_CHECK_URL);
				Logging.LogDebug(jsonString);

				// Trailing commas are accepted, so a manifest that has them still parses.
				JsonDocumentOptions options = new JsonDocumentOptions
				{
					AllowTrailingCommas = true
				};

				using JsonDocument doc = JsonDocument.Parse(jsonString, options);
				JsonElement root = doc.RootElement;
				uint mainOnlineVersion = root.GetProperty("version").GetUInt32();

				string thisType = null;

				// Every model is mapped to a manifest firmware family, "talmelia" or "elreto". A
				// new model must be added here, or it throws as unsupported.
				if (modelType == SparkDevice.SparkModelType.TALMELIA_BASIC ||
					modelType == SparkDevice.SparkModelType.TALMELIA_PLUS ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ONE)
				{
					thisType = "talmelia";
				}

				else if (
					modelType == SparkDevice.SparkModelType.DEVELOPMENT ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_LEGACY ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_IGNITION ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_ECU ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H_ECU ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L_ECU ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B ||
					modelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU
				)
				{
					thisType = "elreto";
				}

				else
					throw new Exception("Unsupported model");

				JsonElement firmwares = root.GetProperty("firmwares");
				// When nothing matches, FirstOrDefault yields a default JsonElement whose
				// ValueKind is Undefined, and the check below turns that into an error. An entry
				// with no "type" property throws from GetProperty instead.
				JsonElement thisFirmware = firmwares.EnumerateArray().FirstOrDefault(a => a.GetProperty("type").GetString() == thisType);

				if (thisFirmware.ValueKind == JsonValueKind.Undefined)
					throw new Exception("Cannot find firmware for type '" + thisType + "'");

				JsonElement hardware_revisions = thisFirmware.GetProperty("hw_revisions");
				JsonElement.ArrayEnumerator hw_enum = hardware_revisions.EnumerateArray();

				JsonElement thisHW;
				string hwRevisionStr = hwRevision.ToString();

				if (hwRevision is 0)
				{
					thisHW = hw_enum.LastOrDefault();
				}
				else
				{
					// Revision ids are compared as strings against the decimal form of hwRevision,
					// so an id of "07" in the manifest would not match 7.
					thisHW = hw_enum.FirstOrDefault(p => p.GetProperty("id").GetString() == hwRevisionStr);
				}

				if (thisHW.ValueKind == JsonValueKind.Undefined)
					throw new Exception("Unsupported Hardware revision '" + hwRevision + "'");

				// GetUInt32 throws if latest_version_build is missing, negative or not a number,
				// and the catch below receives that exception.
				var thisHWBuild = thisHW.GetProperty("latest_version_build").GetUInt32();

				result.LatestVersionBuild = thisHWBuild;
				result.LatestVersionString = thisHW.GetProperty("latest_version_string").GetString();
				result.LatestVersionLink = thisHW.GetProperty("latest_version_link").GetString();

				result.IsNewVersion = (currentBuild < thisHWBuild);

				Logging.LogDebug("Found firmware data:\n{0}", result);
			}
			catch (Exception ex)
			{
				// Fields filled before the failure keep their values, so callers should check
				// Error before trusting them.
				result.IsNewVersion = false;
				result.Error = ex;
				Logging.LogError("Error while searching for new version: {0}", ex.Message);
			}

			return result;
		}

		//Fetch the latest application versions from server
		public static async Task<NewVersionResult> CheckApplicationVersionAsync()
		{
			NewVersionResult result = new NewVersionResult();

			try
			{
				// The local build from the platform-specific code is compared directly with
				// latest_version_build, so both must use the same numbering.
				uint currentBuild = App.PLATFORM_SPECIFICS.GetAppVersionBuild();

				HttpClient httpClient = new HttpClient();
				string jsonString = await httpClient.GetStringAsync(VERSION_CHECK_URL);
				Logging.LogDebug(jsonString);

				JsonDocumentOptions options = new JsonDocumentOptions
				{
					AllowTrailingCommas = true
				};

				using JsonDocument doc = JsonDocument.Parse(jsonString, options);
				JsonElement root = doc.RootElement;
				uint mainOnlineVersion = root.GetProperty("version").GetUInt32();

				string appId = null;
				string platformId = null;

				// Windows and macOS share the desktop app id, and Android and iOS share the mobile
				// one, with a platform entry for each under it. Linux, counted as desktop by
				// Utils, is rejected here as unsupported.
				if (OperatingSystem.IsWindows())
				{
					appId = "mivator.desktop";
					platformId = "win";
				}
				else if (OperatingSystem.IsMacOS())
				{
					appId = "mivator.desktop";
					platformId = "macos";
				}
				else if (OperatingSystem.IsAndroid())
				{
					appId = "mivator.mobile";
					platformId = "android";
				}
				else if (OperatingSystem.IsIOS())
				{
					appId = "mivator.mobile";
					platformId = "ios";
				}
				else
					throw new Exception("Unsupported OS");

				JsonElement applications = root.GetProperty("applications");
				// A missing app or platform entry is not an error: the default result comes back
				// with Error null.
				JsonElement app = applications.EnumerateArray().FirstOrDefault(a => a.GetProperty("id").GetString() == appId);

				if (app.ValueKind == JsonValueKind.Undefined)
					return result; //No new version

				JsonElement platforms = app.GetProperty("platforms");
				JsonElement platform = platforms.EnumerateArray().FirstOrDefault(p => p.GetProperty("id").GetString() == platformId);

				if (platform.ValueKind == JsonValueKind.Undefined)
					return result; //No new version

				var latestBuild = platform.GetProperty("latest_version_build").GetUInt32();

				result.LatestVersionBuild = latestBuild;
				result.LatestVersionString = platform.GetProperty("latest_version_string").GetString();
				result.LatestVersionLink = platform.GetProperty("latest_version_link").GetString();
				result.IsNewVersion = (currentBuild < latestBuild);

				Logging.LogDebug("Found firmware data:\n{0}", result);
			}
			catch (Exception ex)
			{
				result.IsNewVersion = false;
				result.Error = ex;
				Logging.LogError("Error while searching for new version: " + ex.Message);
			}

			return result;
		}
	}
}
