/*
 * Static helpers shared across the program: platform checks, finding the root control for the
 * running Avalonia lifetime, packing versions and bit flags into uint values, JSON file
 * round-trips, a recursive walk of the control tree, shell execution and small conversions. The
 * helpers keep no state. The only calls between them are the VersionToUInt32 overloads, which
 * funnel into the three-number form, and GetAllChildren, which recurses into itself.
 * BooleanToUInt32 and UIntToBoolArray are inverses for 32-element arrays, most significant bit
 * first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TalmeLia
{
	public static class Utils
	{
		public static bool IsRunningOnDesktop()
		{
			return (
				OperatingSystem.IsWindows() ||
				OperatingSystem.IsMacOS() ||
				OperatingSystem.IsMacCatalyst() ||
				OperatingSystem.IsLinux()
				);
		}

		public static bool IsRunningOnMobile()
		{
			return (
				OperatingSystem.IsAndroid() ||
				OperatingSystem.IsIOS()
				);
		}

		/// <summary>
		/// Picks the root control by lifetime kind: the desktop lifetime gives its main window, the
		/// activity lifetime gives whatever its factory produces on this call, and the single-view
		/// lifetime gives its view; any other lifetime gives null.
		/// </summary>
		public static Control GetApplicationWindow()
		{
			if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
				return desktopLifetime.MainWindow;

			if (Application.Current.ApplicationLifetime is IActivityApplicationLifetime activityLifetime)
				return activityLifetime.MainViewFactory();

			if (Application.Current.ApplicationLifetime is ISingleViewApplicationLifetime singleViewLifetime)
				return singleViewLifetime.MainView;

			return null;
		}

		/// <summary>
		/// Packs bits with the first element as the most significant, so {true, false, true} gives
		/// 0b101 = 5. Each element shifts the earlier bits left, so an array longer than 32 loses
		/// its first elements.
		/// </summary>
		public static uint BooleanToUInt32(bool[] arr)
		{
			uint val = 0;
			foreach (bool b in arr)
			{
				val <<= 1;
				if (b)
					val |= 1;
			}

			return val;
		}

		/// <summary>
		/// Parses "major.minor.fix". A string that does not split into exactly three parts gives 0,
		/// and a part that fails to parse counts as 0, so "1.x.3" gives 1000003.
		/// </summary>
		public static uint VersionToUInt32(string v)
		{
			if (string.IsNullOrEmpty(v))
				return 0;

			string[] ver = v.Split('.');

			if (ver.Length != 3)
				return 0;

			uint major, minor, fix;

			uint.TryParse(ver[0], out major);
			uint.TryParse(ver[1], out minor);
			uint.TryParse(ver[2], out fix);

			return VersionToUInt32(major, minor, fix);
		}

		/// <summary>
		/// Encodes the version as major*1000000 + minor*1000 + fix, so 2.5.17 gives 2005017. Order
		/// is kept only while minor and fix stay below 1000, and a major above 4294 no longer fits
		/// in a uint.
		/// </summary>
		public static uint VersionToUInt32(uint major, uint minor, uint fix)
		{
			return major * 1000000 + minor * 1000 + fix;
		}

		public static uint VersionToUInt32(Version v)
		{
			// Uses Build as the fix part. A Version with no build number has Build -1, taken as 0.
			return VersionToUInt32((uint)v.Major, (uint)v.Minor, (uint)Math.Max(v.Build, 0));
		}

		/// <summary>
		/// Writes the object as JSON, replacing any existing file. A failure is printed to the
		/// console and reported as false instead of being thrown.
		/// </summary>
		public static bool SerializeToFile(object o, string file)
		{
			try
			{
				File.WriteAllText(file, JsonSerializer.Serialize(o));
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to serialize. Reason: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns null both when reading or parsing fails and when the file holds a JSON null, so
		/// callers cannot tell those cases apart.
		/// </summary>
		public static object DeserializeFromFile(string file, Type returnType)
		{
			try
			{
				return JsonSerializer.Deserialize(File.ReadAllText(file), returnType);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to deserialize. Reason: " + ex.Message);
				return null;
			}
		}


		/// <summary>
		/// Collects root and every descendant reachable through the container kinds below, depth
		/// first, with each parent before its children. With className set, only controls carrying
		/// that style class are kept. A null root yields an empty list.
		/// </summary>
		public static List<Control> GetAllChildren(Control root, string className = null)
		{
			List<Control> children = new List<Control>();
			if (root == null)
				return children;
			children.Add(root);

			// A Window is also a ContentControl, so the checks below are chained to this one and
			// its content is visited once.
			if (root is Window window)
				children.AddRange(GetAllChildren(window.Content as Control, className));

			else if (root is ContentControl contentControl && contentControl.Content is Control content)
				children.AddRange(GetAllChildren(content, className));

			else if (root is Panel panel)
			{
				foreach (Control c in panel.Children)
					children.AddRange(GetAllChildren(c, className));
			}

			else if (root is ListBox listBox)
			{
				// For a ListBox only its context menu is walked, not its items.
				if (listBox.ContextMenu is not null)
					children.AddRange(GetAllChildren(listBox.ContextMenu, className));
			}

			else if (root is ContextMenu menu)
			{
				// Only menu entries that are themselves controls are walked; plain data items are
				// skipped.
				foreach (Control c in menu.Items.Where(i => i is Control))
					children.AddRange(GetAllChildren(c, className));
			}

			else if (root is Decorator dec)
				children.AddRange(GetAllChildren(dec.Child, className));

			else if (root is ItemsControl itemsControl)
			{
				foreach (Control c in itemsControl.Items.Where(i => i is Control))
					children.AddRange(GetAllChildren(c, className));
			}

			else if (root is TabItem tabItem)
			{
				// A TabItem is also a ContentControl, so this branch runs only when its content is
				// not a control. The header is walked here but not when the ContentControl branch
				// above matches.
				children.AddRange(GetAllChildren(tabItem.Header as Control, className));
				children.AddRange(GetAllChildren(tabItem.Content as Control, className));
			}


			// The filter also runs inside every recursive call, so the lists coming back from
			// children are already filtered.
			if (className is not null)
			{
				List<Control> childrenFiltered = new List<Control>();

				foreach (Control c in children)
				{
					if (c.Classes.Contains(className))
						childrenFiltered.Add(c);
				}

				return childrenFiltered;
			}

			return children;
		}

		public static IBrush ColorToBrush(System.Drawing.Color c)
		{
			// Builds a "#RRGGBB" string, so alpha is dropped and the brush is opaque.
			return Brush.Parse("#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"));
		}

		public static void ShellExec(string cmd, bool waitForExit = true)
		{
			// Wraps cmd in double quotes for sh -c after escaping the quotes it contains. When not
			// waiting, the process handle is still disposed right after the start.
			var escapedArgs = cmd.Replace("\"", "\\\"");
			var process = Process.Start(new ProcessStartInfo
			{
				FileName = "/bin/sh",
				Arguments = $"-c \"{escapedArgs}\"",
				RedirectStandardOutput = true,
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden
			});

			using (process)
			{
				if (waitForExit)
				{
					// The output is read to its end, or a command that fills the pipe never exits.
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}
			}
		}

		/// <summary>
		/// Extension that returns the Description attribute text of an enum member. It gives null
		/// when the value has no named member, such as an unnamed combination of flags, or when the
		/// member has no such attribute.
		/// </summary>
		public static string GetEnumDescription(this Enum value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);

			if (name != null)
			{
				FieldInfo field = type.GetField(name);
				if (field != null)
				{
					if (Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attr)
					{
						return attr.Description;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Linear map of sourceNumber from [fromA, fromB] onto [toA, toB], with no clamping. For
		/// example, 5 in [0, 10] mapped to [100, 200] gives scale 10 and offset 100, so 150. Equal
		/// fromA and fromB divide by zero and yield infinity or NaN.
		/// </summary>
		public static double MapRangeToAnother(double sourceNumber, double fromA, double fromB, double toA, double toB)
		{
			double deltaA = fromB - fromA;
			double deltaB = toB - toA;
			double scale = deltaB / deltaA;
			double negA = -1 * fromA * scale + toA;
			double ret = sourceNumber * scale + negA;

			return ret;
		}

		public static void OpenWebLink(Control c, string url)
		{
			try
			{
				// Exceptions thrown while starting, such as a malformed URL or a control with no
				// top level, are swallowed, and the launch task is not awaited.
				TopLevel.GetTopLevel(c).Launcher.LaunchUriAsync(new Uri(url));
			}
			catch { }
		}

		/// <summary>
		/// Index 0 holds bit 31, so 5 gives 29 false values followed by true, false, true.
		/// </summary>
		public static bool[] UIntToBoolArray(uint value)
		{
			return Enumerable.Range(0, 32)
				.Select(i => (value & (1u << (31 - i))) != 0)
				.ToArray();
		}
	}
}
