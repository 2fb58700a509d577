/*
 * Static helpers for the WPF UI and for hardware identification. One replaces an Image's picture
 * with a bitmap loaded from a URI. The others query WMI for the system manufacturer, model and
 * processor family. The WMI helpers try a fixed list of classes in order, return the requested
 * property from the first instance found, and throw when no class yields any instance.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Management;
using System.Linq;



namespace SuperRAID
{
	/// <summary>
	/// Some common methods
	/// </summary>
	public class Global
	{
		public static void ChangeImage(Image image, Uri uri)
		{
			// A BitmapImage's UriSource may only be set between BeginInit and EndInit, and EndInit
			// starts loading from the URI.
			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.UriSource = uri;
			bitmap.EndInit();
			image.Source = bitmap;
		}

		public static string GetManufacturer()
		{
			// Win32_ComputerSystem is tried first. Win32_BaseBoard is consulted only when the
			// first query returns no instances at all. A null property value is returned as null
			// rather than skipped.
			string[] wmiClasses = new string[]{"Win32_ComputerSystem", "Win32_BaseBoard"};
			for (int i = 0; i < wmiClasses.Count(); i++) {
				string wql = string.Format("SELECT * FROM {0}", wmiClasses[i]);

				WqlObjectQuery wmiQuery = new WqlObjectQuery(wql);
				ManagementObjectSearcher query = new ManagementObjectSearcher( wmiQuery );

				// Get() runs the query, and it is called again for the loop, so each class is
				// queried twice.
				if (query.Get().Count > 0) {
					foreach ( ManagementObject content in query.Get() ) {
						return (string)content.GetPropertyValue("Manufacturer");
					}
				}
			}

			// Reached only when every listed class returned zero instances; the exception carries
			// no message.
			throw new Exception();
		}

		public static string GetModel()
		{
			string[] wmiClasses = new string[]{"Win32_ComputerSystem", "Win32_BaseBoard"};
			for (int i = 0; i < wmiClasses.Count(); i++) {
				string wql = string.Format("SELECT * FROM {0}", wmiClasses[i]);

				WqlObjectQuery wmiQuery = new WqlObjectQuery(wql);
				ManagementObjectSearcher query = new ManagementObjectSearcher( wmiQuery );

				if (query.Get().Count > 0) {
					foreach ( ManagementObject content in query.Get() ) {
						return (string)content.GetPropertyValue("Model");
					}
				}
			}

			throw new Exception();
		}

		public static int GetCPUFamily()
		{
			string[] wmiClasses = new string[]{"Win32_Processor"};
			for (int i = 0; i < wmiClasses.Count(); i++) {
				string wql = string.Format("SELECT * FROM {0}", wmiClasses[i]);

				WqlObjectQuery wmiQuery = new WqlObjectQuery(wql);
				ManagementObjectSearcher query = new ManagementObjectSearcher( wmiQuery );

				if (query.Get().Count > 0) {
					foreach ( ManagementObject content in query.Get() ) {
						// The value comes from the first processor instance; Convert.ToInt32 turns
						// a null property into 0.
						return Convert.ToInt32(content.GetPropertyValue("Family"));
					}
				}
			}

			throw new Exception();
		}
	}
}
