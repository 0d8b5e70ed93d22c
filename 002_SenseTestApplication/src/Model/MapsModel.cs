/*
 * Wraps a Lumia.Sense PlaceMonitor and logs recent place visits to a text file in isolated
 * storage. Init creates the monitor once through CallSenseApiAsync and keeps the resulting error
 * code. If that succeeds and the app settings enable recording, it calls UpdatePlacesLogFile. That
 * method fetches place history through GetPlacesHistory, finds the newest logged timestamp with
 * ReadLastLine, and appends only later visits. Error codes use -1 for success; any exception from
 * a Sense call is mapped through SenseHelper.GetSenseError. GetPlacesHistory returns null until
 * Init has created the monitor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication.Content;
using Windows.Devices.Geolocation;

namespace SenseTestApplication.Model
{
    public class MapsModel
    {
        /// <summary>
        /// Result of the last Init: -1 means success, any other value is a Sense error code that
        /// ShowErrorMessage displays.
        /// </summary>
        private int _error;
        private PlaceMonitor _placeMonitor;
        private const string PLACESFILE = "places.txt";

        public MapsModel()
        {
        }

        public int GetSenseAppError()
        {
            return _error;
        }


        private async Task InitializePlaceMonitorAsync()
        {
            _placeMonitor = await PlaceMonitor.GetDefaultAsync();
        }

        public async Task Init()
        {
            // Reset to success first, so an already created monitor counts as no error on repeated
            // calls.
            _error = -1;
            //only if needed, init placeMonitor
            if (_placeMonitor == null)
            {
                _error = await CallSenseApiAsync(InitializePlaceMonitorAsync);
            }

            // Logging runs only when the monitor exists and its creation did not report an error.
            if (_error == -1 && _placeMonitor != null)
            {
                bool recordData = SenseTestAppSettings.GetInstance().GetAppRecordData();

                if (recordData)
                {
                    await UpdatePlacesLogFile();
                }
            }
        }

        public async Task UpdatePlacesLogFile()
        {
            try
            {
                IList<Place> placesHistory;

                // Asks for a ten-day span starting at midnight ten days before today.
                placesHistory = await GetPlacesHistory(DateTime.Today.AddDays(-10), 10);

                // Null means the monitor is missing or the Sense call failed; in that case the
                // file is left untouched.
                if (placesHistory != null)
                {
                    string placeStr;
                    DateTimeOffset lastLogTimeStamp = new DateTimeOffset();

                    //read file last line
                    placeStr = ReadLastLine(PLACESFILE);

                    if (placeStr.Length > 0 )
                    {
                        string[] strArray = placeStr.Split(',');

                        // The first comma-separated field is the timestamp written in this same
                        // format by the loop below. A parse failure or a malformed line throws
                        // into the outer catch, and then nothing is appended.
                        lastLogTimeStamp = DateTime.ParseExact(strArray[0], "dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture);
                    }

                    //append the new places
                    IsolatedStorageFile isolatedStore;

                    isolatedStore = IsolatedStorageFile.GetUserStoreForApplication();
                    // Append mode keeps every earlier entry in the file.
                    StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(PLACESFILE,
                        FileMode.Append, isolatedStore));

                    for (int i = 0; i < placesHistory.Count; i++)
                    {
                        // An empty log writes every visit. Otherwise only the visits newer than the
                        // last logged one are written.
                        if (placeStr.Length == 0 || placesHistory[i].Timestamp > lastLogTimeStamp)
                        {
                            string line = "";

                            // The trailing comma lets the next run split the timestamp off as the
                            // first field of the last line.
                            line += placesHistory[i].Timestamp.ToString("dd/MM/yyyy HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + ",";

                            line += " Place = " + placesHistory[i].Kind + "LenghOfStay = " +
                                            placesHistory[i].LengthOfStay.ToString() +
                                            "TotalLenghOfStay = " +
                                            placesHistory[i].TotalLengthOfStay.ToString() +
                                            "TotalVisitCount = " +
                                            placesHistory[i].TotalVisitCount.ToString();

                            line += " Longitude = " + placesHistory[i].Position.Longitude +
                                "Latitude = " + placesHistory[i].Position.Latitude;

                            writer.WriteLine(line);
                        }
                    }
                    writer.Close();
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Returns the file's last line by reading all lines and keeping the final one. It returns
        /// an empty string for an empty file. If opening fails, it creates the file empty and
        /// returns an empty string, so the caller treats the log as new.
        /// </summary>
        private String ReadLastLine(String filename)
        {
            using (IsolatedStorageFile isolatedStore =
                IsolatedStorageFile.GetUserStoreForApplication())
            {
                try 
                {
                    IsolatedStorageFileStream isoStream =
                    new IsolatedStorageFileStream(filename, FileMode.Open, isolatedStore);

                    StreamReader reader = new StreamReader(isoStream);
                    string line;
                    string place = "";

                    while ((line = reader.ReadLine()) != null)
                    {
                        place = line;
                    }
                
                    reader.Close();
                    isoStream.Close();

                    return place;
                }
                catch (Exception )
                {
                    var isoStream =
                        new IsolatedStorageFileStream(filename, FileMode.OpenOrCreate, isolatedStore);
                    isoStream.Close();
                    return "";
                }
            }
        }

        /// <summary>
        /// The lambda assigns to result, which is returned only when CallSenseApiAsync reports -1.
        /// A null monitor or a thrown exception gives null.
        /// </summary>
        public async Task<IList<Place>> GetPlacesHistory(DateTime date, int days)
        {
            IList<Place> result;
            int innerError;

            innerError = -1;
            result = null;
            if (_placeMonitor != null)
            {
                innerError = await CallSenseApiAsync(async () =>
                {
                    result =
                                        await _placeMonitor.GetPlaceHistoryAsync(date, TimeSpan.FromDays(days));
                });
            }

            return (innerError == -1) ? result : null;
        }


        /// <summary>
        /// Turns the action's outcome into an int code: -1 when it completes without throwing.
        /// Otherwise the code is the Sense error that SenseHelper derives from the exception's
        /// HResult.
        /// </summary>
        public async Task<int> CallSenseApiAsync(Func<Task> action)
        {
            Exception exception = null;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                exception = e;
            }
            if (exception != null)
            {
                return (int)SenseHelper.GetSenseError(exception.HResult);
            }
            return -1;

        }

        /// <summary>
        /// Shows the message for the code stored by the last Init.
        /// </summary>
        public async Task ShowErrorMessage()
        {
            await Error.ShowErrorMessage(_error);
        }
    }
}
