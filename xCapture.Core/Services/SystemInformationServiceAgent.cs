/*
 * Gathers hardware facts through WMI and DirectShow. It caches a dictionary of Win32_PnPEntity
 * properties for each video input device, keyed by device path, in a static field shared by all
 * instances. It also answers questions about the machine's manufacturer and whether its model name
 * appears in the configured ModelsWithFlash list. InitializeDeviceList has to run before
 * DeviceInformation, which returns null while the cache is unset.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;

using System.Management;
using DirectShowLib;
using log4net;

namespace xCapture.Core.Services
{
    public class SystemInformationServiceAgent : ISystemInformationServiceAgent
    {
        /// <summary>
        /// Values are IDictionary&lt;string, string&gt; stored as object and cast back in
        /// DeviceInformation. The cache is built once; after it is non-null, InitializeDeviceList
        /// does nothing.
        /// </summary>
        static Dictionary<string, Object> _deviceList;

        public static void InitializeDeviceList()
        {
            try
            {
                if (_deviceList == null)
                {
                    log.Info("_deviceList is NULL");
                    _deviceList = new Dictionary<String, Object>();
                    // Takes every video input device, without the "pnp" path filter that Camera
                    // applies.
                    DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                    for (int i = 0; i < devices.Count(); i++)
                    {
                        // A throwaway instance is created because GetDeviceDictionary is an
                        // instance method.
                        var deviceDictionaryInformation = new SystemInformationServiceAgent().GetDeviceDictionary(devices[i]);

                        log.Info("after GetDeviceDictionary");

                        // A repeated device path makes Add throw; the catch logs it and leaves the
                        // cache assigned but only partly filled.
                        _deviceList.Add(devices[i].DevicePath.ToString(), deviceDictionaryInformation);

                        log.Info("after devicelist add");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in IntializeDeviceList(): {0}", ex);
            }
        }
        /// <summary>
        /// Returns the Name of the first Win32_ComputerSystemProduct result, or an empty string
        /// when the query returns nothing.
        /// </summary>
        private string GetSystemModelName()
        {
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject wmi in query.Get())
                {
                    return wmi["Name"].ToString();
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// True when any Win32_ComputerSystem Manufacturer contains either substring, compared
        /// case-sensitively; entries with a null Manufacturer are skipped.
        /// </summary>
        public bool IsEllaNiaOrMotionDevice()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
            {
                foreach (ManagementObject modelObj in searcher.Get())
                {
                    if (modelObj["Manufacturer"] != null)
                    {
                        String computerModel = modelObj["Manufacturer"].ToString();
                        log.Debug("computer Model is: " + computerModel);

                        if (computerModel.Contains("Ellania") || computerModel.Contains("Motion"))
                            return true;
                    }
                }
            }
            return false;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SystemInformationServiceAgent));

        public Boolean ThisModelHasHardwareFlash
        {
            get
            {
                var hasFlash = String.Empty;
                // A missing setting reads as an empty list.
                var models = (ConfigurationManager.AppSettings["ModelsWithFlash"] ?? String.Empty).Split(new char[] { ',' }).ToList();
                // The lambda runs a fresh WMI query for each list entry until one matches. Entries
                // are not trimmed, so the list "AB12, CD34" never matches a model named "CD34".
                hasFlash = models.Where(m => m == GetSystemModelName()).FirstOrDefault();

                if (hasFlash != null)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Unlike ThisModelHasHardwareFlash, this matches when the model name contains an entry.
        /// Example: the list "AB12,CD34" matches the model "AB12 Pro". A trailing comma produces an
        /// empty entry, which every name contains.
        /// </summary>
        public Boolean ThisModelMightHaveFlash()
        {
            string modelName = GetSystemModelName();
            string modelFlashList = ConfigurationManager.AppSettings["ModelsWithFlash"];

            if (String.IsNullOrEmpty(modelFlashList))// incase appsettings.config is empty
                return true;   

            var models = modelFlashList.Split(new char[] { ',' }).ToList();

            foreach (string s in models)
            {
                if (modelName.Contains(s))
                    return true;
            }

            return false;
        }

        public int ThisModelsDefaultCameraIndex()
        {
            // Returns 1 no matter what the model is.
            return 1;
        }

        public IDictionary<String, String> DeviceInformation(DsDevice device)
        {
            try
            {
                // With no cache built, this throws into its own catch and returns null; it does
                // not build the cache itself.
                if (_deviceList == null)
                    throw new NullReferenceException();

               // InitializeDeviceList returns at once when the cache already exists, so a path
               // missing from the cache still ends in the null below.
               if (!_deviceList.ContainsKey(device.DevicePath.ToString()))
                   InitializeDeviceList();
            }
            catch (Exception ex)
            {
                log.Error("Error in DeviceInformation(): " + ex.InnerException);
                return null;
            }
            if (_deviceList.ContainsKey(device.DevicePath.ToString()))
            {
                return (IDictionary<String,String>)_deviceList[device.DevicePath.ToString()];
            }

            return null;
        }

        /// <summary>
        /// Queries Win32_PnPEntity by the device's friendly name and copies the listed properties
        /// that are non-null.
        /// </summary>
        private IDictionary<String, String> GetDeviceDictionary(DsDevice device)
        {
            Dictionary<string, string> dictionary = new Dictionary<string,string>();
            try
            {
                // Escapes backslashes and single quotes so the name fits inside the quoted WQL
                // string literal.
                string escapedName = (device.Name ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Root\\CIMV2",
                    "SELECT * FROM Win32_PnPEntity Where Name = '" + escapedName + "'");

                // If several entities share the name, the second one's first Add repeats a key and
                // throws; the catch keeps the entries already added, so the result describes the
                // first match.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Caption"] != null)
                        dictionary.Add("Caption", queryObj["Caption"].ToString());

                    if (queryObj["ClassGuid"] != null)
                        dictionary.Add("ClassGuid", queryObj["ClassGuid"].ToString());

                    if (queryObj["Description"] != null)
                        dictionary.Add("Description", queryObj["Description"].ToString());

                    if (queryObj["DeviceID"] != null)
                        dictionary.Add("DeviceID", queryObj["DeviceID"].ToString());

                    if (queryObj["InstallDate"] != null)
                        dictionary.Add("InstallDate", queryObj["InstallDate"].ToString());

                    if (queryObj["Manufacturer"] != null)
                        dictionary.Add("Manufacturer", queryObj["Manufacturer"].ToString());

                    if (queryObj["Name"] != null)
                        dictionary.Add("Name", queryObj["Name"].ToString());

                    if (queryObj["PNPDeviceID"] != null)
                        dictionary.Add("PNPDeviceID", queryObj["PNPDeviceID"].ToString());

                    if (queryObj["Service"] != null)
                        dictionary.Add("Service", queryObj["Service"].ToString());

                    if (queryObj["SystemCreationClassName"] != null)
                        dictionary.Add("SystemCreationClassName", queryObj["SystemCreationClassName"].ToString());

                    if (queryObj["SystemName"] != null)
                        dictionary.Add("SystemName", queryObj["SystemName"].ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
           return dictionary;
        }
    }
}
