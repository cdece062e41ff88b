using System;
using Microsoft.Win32;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// Reads and writes named values under a key path of a registry root (CurrentUser or LocalMachine).
	/// A missing key or value gives the default.
	/// </summary>
	public sealed class CagRegistryUtil
	{
		private CagRegistryUtil()
		{
		}

		// A leading backslash (an empty root joined with a sub key) is not a valid key path everywhere.
		private static string KeyPath(string keyPath)
		{
			return keyPath.TrimStart('\\');
		}

		public static void WriteToRegistry(RegistryKey root, string keyPath, string name, string value)
		{
			WriteObjectToRegistry(root, keyPath, name, value);
		}

		public static string ReadFromRegistry(RegistryKey root, string keyPath, string name, string defaultValue)
		{
			object value = ReadObjectFromRegistry(root, keyPath, name);
			return value == null ? defaultValue : value.ToString();
		}

		public static void WriteIntToRegistry(RegistryKey root, string keyPath, string name, int value)
		{
			WriteObjectToRegistry(root, keyPath, name, value);
		}

		public static int ReadIntFromRegistry(RegistryKey root, string keyPath, string name, int defaultValue)
		{
			object value = ReadObjectFromRegistry(root, keyPath, name);
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		public static void WriteObjectToRegistry(RegistryKey root, string keyPath, string name, object value)
		{
			using (RegistryKey key = root.CreateSubKey(KeyPath(keyPath)))
				key.SetValue(name, value);
		}

		public static object ReadObjectFromRegistry(RegistryKey root, string keyPath, string name)
		{
			using (RegistryKey key = root.OpenSubKey(KeyPath(keyPath)))
				return key == null ? null : key.GetValue(name);
		}

		public static string[] GetValueNames(RegistryKey root, string keyPath)
		{
			using (RegistryKey key = root.OpenSubKey(KeyPath(keyPath)))
				return key == null ? new string[0] : key.GetValueNames();
		}

		public static void DeleteFromRegistry(RegistryKey root, string keyPath, string name)
		{
			using (RegistryKey key = root.OpenSubKey(KeyPath(keyPath), true))
				if (key != null)
					key.DeleteValue(name, false);
		}
	}
}
