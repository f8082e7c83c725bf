/*
 * Holds one path built once in the static constructor and hands out DirectoryInfo objects for it
 * and for names passed with it to StaticHolder41. Every public member reads the shared appDataPath
 * field, and C# runs the static constructor before any of them. GetDirectory and AppDataAvailable
 * catch every exception and return a fallback value instead of throwing.
 */
using System;
using System.IO;
namespace App.Markers
{
	internal class AppDataStorage
	{
		private static string appDataPath;
		static AppDataStorage()
		{
			AppDataStorage.appDataPath = StaticHolder41.Invoke(GlowToken.Invoke((Environment.SpecialFolder)IntValues.Get(2264)), StaticHolder41.Invoke(TimeToken.Invoke(), FontToken.Invoke()));
			if (!UnitToken.Invoke(AppDataStorage.appDataPath))
			{
				try
				{
					StaticHolder47.Invoke(AppDataStorage.appDataPath);
				}
				catch
				{
					// If StaticHolder47 throws, StencilToken gets a resource string and the type
					// initializer still finishes, leaving appDataPath set.
					StencilToken.Invoke(StringResources.Get(1882));
				}
			}
		}
		public static string AppDataPath
		{
			get
			{
				return AppDataStorage.appDataPath;
			}
		}
		public static DirectoryInfo GetAppDataDirectory(bool create = true)
		{
			return AppDataStorage.GetDirectory(AppDataStorage.appDataPath, create);
		}
		public static DirectoryInfo GetSubDirectory(string name, bool create = true)
		{
			return AppDataStorage.GetDirectory(AppDataStorage.CombineAppDataPath(name, IntValues.Get(2244) != 0), create);
		}
		private static DirectoryInfo GetDirectory(string path, bool create)
		{
			DirectoryInfo result;
			try
			{
				DirectoryInfo directoryInfo = BinormalToken.Invoke(path);
				if (StaticHolder51.Call(directoryInfo))
				{
					result = directoryInfo;
				}
				else
				{
					if (!create)
					{
						// Without create, a missing directory yields the shared
						// EmptyDirectoryHolder.Value rather than null, and exceptions give the
						// same value.
						result = EmptyDirectoryHolder.Value;
					}
					else
					{
						DirectoryCreator.Call(directoryInfo);
						result = directoryInfo;
					}
				}
			}
			catch
			{
				result = EmptyDirectoryHolder.Value;
			}
			return result;
		}
		public static bool AppDataAvailable(bool create = true)
		{
			bool result;
			try
			{
				if (UnitToken.Invoke(AppDataStorage.appDataPath))
				{
					result = (IntValues.Get(2248) != 0);
				}
				else
				{
					if (create)
					{
						StaticHolder47.Invoke(AppDataStorage.appDataPath);
						result = (IntValues.Get(2252) != 0);
					}
					else
					{
						result = (IntValues.Get(2256) != 0);
					}
				}
			}
			catch
			{
				result = (IntValues.Get(2260) != 0);
			}
			return result;
		}
		public static string CombineAppDataPath(string name, bool create = false)
		{
			// The result is returned either way; create only decides whether StaticHolder47 runs
			// when UnitToken returns false.
			string result = StaticHolder41.Invoke(AppDataStorage.appDataPath, name);
			if (!UnitToken.Invoke(result))
			{
				if (create)
				{
					StaticHolder47.Invoke(result);
				}
			}
			return result;
		}
	}
}
