/*
 * Wraps the application's isolated storage settings behind a single shared instance, with typed
 * getters and setters. Reads return the default value for the type when a key is missing or the
 * stored value has a different type. Each write adds or replaces the value and saves at once.
 * Storage errors on both paths are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace SenseTestApplication
{
	public class SenseTestAppSettings
	{
		// app settings keys
		private const string FIRSTLAUNCH = "FirstLaunch";
		private const string ActivateDate = "ActivateDate";
		private const string RecordData = "RecordData";

		/// <summary>
		/// Created eagerly, and the private constructor below prevents any other instance.
		/// </summary>
		private static readonly SenseTestAppSettings _instance = new SenseTestAppSettings();

		public static SenseTestAppSettings GetInstance()
		{
			return _instance;
		}

		/// <summary>
		/// FileMode.Create truncates any existing file, so this empties all three files as well as
		/// creating them.
		/// </summary>
		public void CreateStepActivityFiles()
		{
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				var files = new List<string> { "stepdata.txt" ,
												"activity.txt" ,
												"activityfeedback.txt"
				};
				
				foreach (var f in files)
				{
					var isoFile = new IsolatedStorageFileStream(f, System.IO.FileMode.Create, store);
					isoFile.Close();
				}
			}
		}

		/// <summary>
		/// Returns 0 when no date has ever been stored.
		/// </summary>
		public long GetActivationDate()
		{
			return GetSettingsValue<long>(ActivateDate);
		}

		public void SetActivationDate(long date)
		{
			SetSettingsValue(ActivateDate, date);
		}

		public void SetAppRecordData(bool record)
		{
			SetSettingsValue(RecordData, record);
		}

		public bool GetAppRecordData()
		{
			return GetSettingsValue<bool>(RecordData);
		}

		public void FirstLaunchConsumed()
		{
			SetSettingsValue(FIRSTLAUNCH, true);
		}

		/// <summary>
		/// Stays false until FirstLaunchConsumed has run once.
		/// </summary>
		public bool IsFirstLaunchConsumed()
		{

			return GetSettingsValue<bool>(FIRSTLAUNCH);
		}

		/// <summary>
		/// The activity name itself is the key, so a name equal to one of the constant keys would
		/// overwrite that setting.
		/// </summary>
		public void SetAppNotificationSettingData(string activity, bool record)
		{
			SetSettingsValue(activity, record);
		}

		public bool GetAppNotificationSettingData(string activity)
		{
			return GetSettingsValue<bool>(activity);
		}

		private SenseTestAppSettings()
		{

		}

		/// <summary>
		/// Returns application settings value
		/// </summary>
		/// <typeparam name="T">bool, long or other</typeparam>
		/// <param name="key">settings key</param>
		/// <returns>settings value</returns>
		private T GetSettingsValue<T>(string key)
		{
			try
			{
				IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

				if (settings.Contains(key))
				{
					// This is an unboxing cast, so the stored type must match T exactly: a stored
					// int read as long throws, the catch below handles it, and 0 is returned.
					return (T)settings[key];
				}
			}
			catch (Exception)
			{
				// no-op
			}

			// return null or default value of type
			return default(T);
		}

		/// <summary>
		/// Save application setting
		/// </summary>
		/// <param name="key">settings key</param>
		/// <param name="value">value object to save</param>
		private void SetSettingsValue(string key, object value)
		{
			try
			{
				IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

				if (settings.Contains(key))
				{
					settings[key] = value;
				}
				else
				{
					settings.Add(key, value);
				}

				// Saving on every write keeps each change persisted even if the app is terminated
				// right afterwards.
				settings.Save();
			}
			catch (Exception)
			{
				// no-op
			}
		}
	}
}
