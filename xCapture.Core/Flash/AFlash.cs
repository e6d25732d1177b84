/*
 * Provides one process-wide flash controller, chosen from the FlashProvider app setting, behind a
 * common abstract API for setting and querying flash, auto and torch modes. Of the implementations
 * here, three call native camera libraries through P/Invoke and MockFlash only keeps state in
 * memory. Each implementation caches the last mode it set in a private int, and the FlashIs*
 * queries compare that cache with the implementation's own FlashStatus* codes, which differ
 * between providers. The AIT and RvcLib variants find the target device through
 * MainPageViewModel.Current.SelectedCamera, so a camera must be selected before a Set call reaches
 * hardware. The XUDLL and RvcLib variants initialize their library in the constructor and release
 * it in the finalizer.
 */
using log4net;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;

namespace xCapture.Core.Flash
{
    /// <summary>
    /// Subclasses supply both the device calls and their own integer status codes, so callers
    /// should compare against FlashStatusOn/Off/Auto of the same instance rather than fixed
    /// numbers: Auto is 2, 0 or 4 depending on the provider.
    /// </summary>
    public abstract class AFlash
    {
        //Singleton abstract class pattern
        protected AFlash() {}

        private static AFlash instance;
        /// <summary>
        /// Created on first read by matching the FlashProvider setting exactly (case-sensitive
        /// string ==) against five names. If the setting is missing or matches none, instance stays
        /// null, null is returned, and the lookup runs again on the next read. A provider
        /// constructor that throws, such as a failed XUDLL or RvcLib init, propagates out of this
        /// getter and leaves instance null.
        /// </summary>
        public static AFlash Instance
        {
            get
            {    
                if (instance == null)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["FlashProvider"] == "AitUVCExt")
                    {
                        instance = new AitUVCExtFlash();
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings["FlashProvider"] == "RVCLib")
                    {
                        instance = new RVCLibFlash();
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings["FlashProvider"] == "XUDLL")
                    {
                        instance = new BobcatFlash();
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings["FlashProvider"] == "XUDLL2")
                    {
                        instance = new SuperBobcatFlash();
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings["FlashProvider"] == "MockFlash")
                    {
                        instance = new MockFlash();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// With setStateOnly true the cached mode is updated without sending anything to the
        /// device, so the cache can be brought in line with the hardware without a device call.
        /// </summary>
        public abstract void SetFlashOn(bool setStateOnly = false);
        public abstract void SetFlashOff(bool setStateOnly = false);
        public abstract void SetFlashAuto(bool setStateOnly = false);
        public abstract void SetTorchOn();
        public abstract void SetTorchOff();

        /// <summary>
        /// These report the mode cached by earlier Set calls; none of the implementations here
        /// reads it back from the device.
        /// </summary>
        public abstract bool FlashIsOn();
        public abstract bool FlashIsOff();
        public abstract bool FlashIsAuto();

        /// <summary>
        /// For every native provider here, the number returned is also the mode value sent to the
        /// device.
        /// </summary>
        public abstract int FlashStatusOn();
        public abstract int FlashStatusOff();
        public abstract int FlashStatusAuto();
        public abstract int FlashStatusUnknown();
    }

    /// <summary>
    /// This part of the Flash class implements flash functionality
    /// through the AIT UVC extension API.
    /// </summary>
    public class AitUVCExtFlash : AFlash
    {
        /// <summary>
        /// The returned pointer is only logged; success is judged by whether pDevHandle comes back
        /// non-zero.
        /// </summary>
        [DllImport("DllImport/AitUVCExtApi.dll", EntryPoint = "AITAPI_OpenDeviceEx")]
        private static extern IntPtr AITAPI_OpenDeviceEx(
            UInt32 slave_id,
            out IntPtr pDevHandle,
            UInt32 Vid,
            UInt32 Pid
        );

        /// <summary>
        /// Sends the cmdIn buffer to the opened device; the reply comes back through cmdOut.
        /// </summary>
        [DllImport("DllImport/AitUVCExtApi.dll", EntryPoint = "AITAPI_IspCommand")]
        private static extern IntPtr AITAPI_IspCommand(
          IntPtr DevHandle,
          Byte[] cmdIn,
          out Byte[] cmdOut
        );
        
        /// <summary>
        /// Cached mode in this class's codes (Off 0, On 1, Auto 2); it starts as Auto without
        /// contacting the device.
        /// </summary>
        private int currentStatus;

        public AitUVCExtFlash()
        {
            this.currentStatus = this.FlashStatusAuto();
        }

        /// <summary>
        /// Parses vid and pid as hexadecimal, so "0A1B" becomes 2587, and opens the device with
        /// slave id 0. A non-hex string makes Convert throw, which is logged and turned into
        /// IntPtr.Zero, the value callers treat as no device.
        /// </summary>
        private IntPtr GetDeviceHandle(string vid, string pid)
        {
            try
            {
                IntPtr _handle = IntPtr.Zero;
                var _vid = Convert.ToUInt32(vid, 16);
                var _pid = Convert.ToUInt32(pid, 16);

                var i = AITAPI_OpenDeviceEx(Convert.ToUInt32(0), out _handle, _vid, _pid);
                log.Info("Hr... " + i.ToString() + " -- handle:" + _handle.ToString());

                return _handle;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return IntPtr.Zero;
            }
        }

        public override bool FlashIsAuto()
        {
            return this.currentStatus == this.FlashStatusAuto();
        }

        public override bool FlashIsOff()
        {
            return this.currentStatus == this.FlashStatusOff();
        }

        public override bool FlashIsOn()
        {
            return this.currentStatus == this.FlashStatusOn();
        }

        public override int FlashStatusAuto()
        {
            return 2;
        }

        public override int FlashStatusOff()
        {
            return 0;
        }

        public override int FlashStatusOn()
        {
            return 1;
        }

        public override int FlashStatusUnknown()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Opens the selected camera on every call and, unless setStateOnly, sends a mode command.
        /// The cached mode changes only when a handle was obtained, even with setStateOnly, and it
        /// is updated whatever the command returns.
        /// </summary>
        public override void SetFlashAuto(bool setStateOnly = false)
        {
            try
            {
                // The ids are the four characters at offsets 24 and 33 of DevicePath. A path
                // shorter than 37 characters, or no selected camera, throws inside the try and is
                // only logged, leaving the cached mode unchanged.
                var vid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(24, 4);
                var pid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(33, 4);

                IntPtr _hdev = GetDeviceHandle(vid, pid);
                if (_hdev != IntPtr.Zero)
                {
                    if (!setStateOnly)
                    {
                        Byte[] _getValue = new Byte[8];
                        Byte[] _setValue = new Byte[8];

                        // Bytes 0 and 1 are the same in all three Set methods and only byte 2, the
                        // mode code, changes; bytes 3 to 7 stay zero.
                        _setValue[0] = 0xFF;
                        _setValue[1] = 0x15;
                        _setValue[2] = Convert.ToByte(this.FlashStatusAuto());

                        var _hr = AITAPI_IspCommand(_hdev, _setValue, out _getValue);
                    }
                    this.currentStatus = this.FlashStatusAuto();
                }
            }
            catch (Exception ex) { log.Error(ex); }
        }

        /// <summary>
        /// Same steps as SetFlashAuto, with mode code 0.
        /// </summary>
        public override void SetFlashOff(bool setStateOnly = false)
        {
            try
            {
                var vid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(24, 4);
                var pid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(33, 4);

                IntPtr _hdev = GetDeviceHandle(vid, pid);
                if (_hdev != IntPtr.Zero)
                {
                    if (!setStateOnly)
                    {
                        Byte[] _getValue = new Byte[8];
                        Byte[] _setValue = new Byte[8];

                        _setValue[0] = 0xFF;
                        _setValue[1] = 0x15;
                        _setValue[2] = Convert.ToByte(this.FlashStatusOff());

                        var _hr = AITAPI_IspCommand(_hdev, _setValue, out _getValue);
                    }
                    this.currentStatus = this.FlashStatusOff();
                }
            }
            catch (Exception ex) { log.Error(ex); }
        }

        /// <summary>
        /// Same steps as SetFlashAuto, with mode code 1.
        /// </summary>
        public override void SetFlashOn(bool setStateOnly = false)
        {
            try
            {
                var vid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(24, 4);
                var pid = MainPageViewModel.Current.SelectedCamera.Device.DevicePath.Substring(33, 4);

                IntPtr _hdev = GetDeviceHandle(vid, pid);
                if (_hdev != IntPtr.Zero)
                {
                    if(!setStateOnly)
                    {
                        Byte[] _getValue = new Byte[8];
                        Byte[] _setValue = new Byte[8];

                        _setValue[0] = 0xFF;
                        _setValue[1] = 0x15;
                        _setValue[2] = Convert.ToByte(this.FlashStatusOn());

                        var _hr = AITAPI_IspCommand(_hdev, _setValue, out _getValue);
                    }
                    this.currentStatus = this.FlashStatusOn();
                }
            }
            catch (Exception ex) { log.Error(ex); }
        }

        public override void SetTorchOff()
        {
            throw new NotImplementedException();
        }

        public override void SetTorchOn()
        {
            throw new NotImplementedException();
        }

        private static ILog log = LogManager.GetLogger(typeof(AitUVCExtFlash));
    }

    /// <summary>
    /// Drives the LED through XUDLL.dll; each Set call checks the native return code and treats any
    /// non-zero value as failure.
    /// </summary>
    public class BobcatFlash : AFlash
    {
       [DllImport("DllImport/XUDLL.dll", EntryPoint = "Cam_Init", CharSet = CharSet.Auto)]
        private static extern int Cam_Init();

        [DllImport("DllImport/XUDLL.dll", EntryPoint = "Cam_UnInit", CharSet = CharSet.Auto)]
        private static extern int Cam_UnInit();

        [DllImport("DllImport/XUDLL.dll", EntryPoint = "Control_Led_Get", CharSet = CharSet.Auto)]
        private static extern int Control_Led_Get(out Byte val);

        [DllImport("DllImport/XUDLL.dll", EntryPoint = "Control_Led_Set", CharSet = CharSet.Auto)]
        private static extern int Control_Led_Set(Byte val);

        protected static ILog log = LogManager.GetLogger(typeof(BobcatFlash));
        private static BobcatFlash instance = null;

        /// <summary>
        /// Cached mode in this class's codes (Auto 0, Off 1, On 2), which equal the bytes passed to
        /// Control_Led_Set.
        /// </summary>
        private int CurrentStatus;


        /// <summary>
        /// Because a non-zero Cam_Init result throws, AFlash.Instance never holds an XUDLL provider
        /// whose library failed to initialize.
        /// </summary>
        public BobcatFlash()
        {
            // The finalizer only runs once Cam_Init has succeeded, so a failed construction
            // uninitializes nothing.
            GC.SuppressFinalize(this);
            int retVal = Cam_Init();

            if (retVal != 0)
            {
                throw new Exception("Call to Win32 XUDLL.dll::Cam_Init() failed.  Hr = " + retVal.ToString());
            }

            GC.ReRegisterForFinalize(this);
            this.CurrentStatus = this.FlashStatusAuto();
        }

        /// <summary>
        /// Uninitializes when finalized; a failure is logged, since a throw on the finalizer thread
        /// would end the process.
        /// </summary>
        ~BobcatFlash() {

            int retVal = Cam_UnInit();

            if (retVal != 0)
            {
                log.Error("Call to Win32 XUDLL.dll::Cam_UnInit() failed.  Hr = " + retVal.ToString());
            }
        }


        /// <summary>
        /// Sends 0x02. A non-zero return becomes an exception that the catch only logs, so the
        /// cached mode is left as it was and the caller sees no error.
        /// </summary>
        public override void SetFlashOn(bool setStateOnly = false)
        {
            try 
            {
                Byte value = 0x02;

                if (!setStateOnly)
                {
                    int retVal = Control_Led_Set(value);

                    if (retVal != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL.dll::Control_Led_Set() failed.  Hr = " + retVal.ToString());
                    }
                }

                this.CurrentStatus = this.FlashStatusOn();

            }
            catch (Exception ex) { log.Error(ex); }
        }

        /// <summary>
        /// Sends 0x01 and, on success, logs the return code and the new cached mode; failures are
        /// logged and swallowed as in SetFlashOn.
        /// </summary>
        public override void SetFlashOff(bool setStateOnly = false)
        {
            try
            {
                Byte value = 0x01;
            
                if(!setStateOnly)
                {
                    int retVal = Control_Led_Set(value);

                    if (retVal != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL.dll::Control_Led_Set() failed.  Hr = " + retVal.ToString());
                    }
                    log.Info("setting flash off hr == " + retVal.ToString());
                }

                this.CurrentStatus = this.FlashStatusOff();
                log.Info("current flash status = " + CurrentStatus.ToString());
            }

            catch (Exception ex) { log.Error(ex); }

        }

        /// <summary>
        /// Unlike SetFlashOn and SetFlashOff, this method rethrows after logging, so a failed
        /// Control_Led_Set reaches the caller with the cached mode unchanged.
        /// </summary>
        public override void SetFlashAuto(bool setStateOnly = false)
        {
            try
            {
                Byte value = 0x00;

                if(!setStateOnly)
                {
                    int retVal = Control_Led_Set(value);

                    if (retVal != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL.dll::Control_Led_Set() failed.  Hr = " + retVal.ToString());
                    }
                }

                this.CurrentStatus = this.FlashStatusAuto();

            }
            catch (Exception ex) { log.Error(ex); throw;}
        }

        /// <summary>
        /// Only writes a debug line; the LED is not touched.
        /// </summary>
        public override void SetTorchOn()
        {
            log.Debug("Trying to turn torch on with bobcat flash");
        }

        public override void SetTorchOff()
        {
            
        }

        public override bool FlashIsOn()
        {
            return this.CurrentStatus == this.FlashStatusOn();
        }

        public override bool FlashIsOff()
        {
             return this.CurrentStatus == this.FlashStatusOff();
        }

        public override bool FlashIsAuto()
        {
            return this.CurrentStatus == this.FlashStatusAuto();
        }

        public override int FlashStatusOn()
        {
            return 2;
        }

        public override int FlashStatusOff()
        {
            return 1;
        }

        public override int FlashStatusAuto()
        {
            return 0;
        }

        /// <summary>
        /// 99 lies outside the 0 to 2 range the Set methods assign, so it never matches the cached
        /// mode.
        /// </summary>
        public override int FlashStatusUnknown()
        {
            return 99;
        }
    }

    /// <summary>
    /// Keeps the mode in memory only, using the same codes as the AIT provider; setStateOnly is
    /// ignored because there is no device.
    /// </summary>
    public class MockFlash : AFlash
    {
        /// <summary>
        /// Starts at 0, which is FlashStatusOff, so a new instance reports off until a Set call.
        /// </summary>
        int flashStatus;
        int torchStatus;

        public override bool FlashIsAuto()
        {
            if (this.flashStatus == this.FlashStatusAuto()) { return true; }
            return false;
        }

        public override bool FlashIsOff()
        {
            if (this.flashStatus == this.FlashStatusOff()) { return true; }
            return false;
        }

        public override bool FlashIsOn()
        {
            if (this.flashStatus == this.FlashStatusOn()) { return true; }
            return false;
        }

        public override int FlashStatusAuto()
        {
            return 2;
        }

        public override int FlashStatusOff()
        {
            return 0;
        }

        public override int FlashStatusOn()
        {
            return 1;
        }

        /// <summary>
        /// 3 is outside the codes the Set methods assign, so FlashIs* never matches it.
        /// </summary>
        public override int FlashStatusUnknown()
        {
            return 3;
        }

        public override void SetFlashAuto(bool setStateOnly = false)
        {
            this.flashStatus = this.FlashStatusAuto();
        }

        public override void SetFlashOff(bool setStateOnly = false)
        {
            this.flashStatus = this.FlashStatusOff();
        }

        public override void SetFlashOn(bool setStateOnly = false)
        {
            this.flashStatus = this.FlashStatusOn();
        }

        public override void SetTorchOff()
        {
             
        }

        public override void SetTorchOn()
        {
             
        }
    }

    

    /// <summary>
    /// Drives the flash through RvcLib.dll by camera index; a non-zero RvcLib_Initialize result
    /// throws from the constructor, so no instance is created.
    /// </summary>
    public class RVCLibFlash : AFlash
    {
        [DllImport("DllImport/RvcLib.dll", EntryPoint = "RvcLib_Initialize")]
        private static extern int RvcLib_Initialize();

        [DllImport("DllImport/RvcLib.dll", EntryPoint = "RvcLib_UnInitialize")]
        private static extern int RvcLib_UnInitialize();

        /// <summary>
        /// Takes a device index and a mode byte and reports success as a bool.
        /// </summary>
        [DllImport("DllImport/RvcLib.dll", EntryPoint = "SetFlashLEDMode")]
        private static extern bool SetFlashLEDMode(uint Index, byte byFlashMode);

        /// <summary>
        /// Cached mode in codes Off 0, On 1, Auto 4, the same numbers passed as the mode byte.
        /// </summary>
        private int CurrentStatus;

        public RVCLibFlash()
        {
            // As with XUDLL, the finalizer only runs once the library has initialized.
            GC.SuppressFinalize(this);
            int retVal = RvcLib_Initialize();

            if (retVal != 0)
            {
                throw new Exception("Call to RvcLib_Initialize() failed.  Hr = " + retVal.ToString());
            }

            GC.ReRegisterForFinalize(this);
            this.CurrentStatus = this.FlashStatusAuto();
        }
        /// <summary>
        /// As with XUDLL, a failure is logged rather than thrown on the finalizer thread.
        /// </summary>
        ~RVCLibFlash()
        {

            int retVal = RvcLib_UnInitialize();

            if (retVal != 0)
            {
                log.Error("Call to RvcLib_UnInitialize() failed.  Hr = " + retVal.ToString());
            }
        }

        public override bool FlashIsAuto()
        {
            return this.CurrentStatus == FlashStatusAuto();
        }

        public override bool FlashIsOff()
        {
            return this.CurrentStatus == FlashStatusOff();
        }

        public override bool FlashIsOn()
        {
            return this.CurrentStatus == FlashStatusOn();
        }

        public override int FlashStatusAuto()
        {
            return 4;
        }

        public override int FlashStatusOff()
        {
            return 0;
        }

        public override int FlashStatusOn()
        {
            return 1;
        }

        public override int FlashStatusUnknown()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the selected camera's index in Camera.CaptureDevicesUnordered by DevicePath and
        /// passes it to the library; with the camera at position 2 this calls SetFlashLEDMode(2,
        /// 4). There is no try/catch, so an exception from a missing selected camera reaches the
        /// caller.
        /// </summary>
        public override void SetFlashAuto(bool setStateOnly = false)
        {
            Byte value = 4;

            if (!setStateOnly)
            {

                // The order of CaptureDevicesUnordered decides the index sent to the library.
                var devices = Core.Models.Camera.CaptureDevicesUnordered.ToList();
                // If no device matches, FirstOrDefault gives null and IndexOf gives -1, so the
                // library call is skipped and a failure is logged.
                int targetIndex = devices.IndexOf(devices.FirstOrDefault(x => x.DevicePath == MainPageViewModel.Current.SelectedCamera.Device.DevicePath));

                bool success = false;
                if (targetIndex >= 0) { success = SetFlashLEDMode(Convert.ToUInt32(targetIndex), value); }
                if (!success)
                {
                    log.Error("setting flash to auto failed; target index was: " + targetIndex.ToString());
                }
            }

            // The cached mode is set from value whether or not the library call succeeded, so
            // FlashIsAuto reflects the request rather than a confirmed device state.
            CurrentStatus = Convert.ToInt32(value);
        }

        /// <summary>
        /// Same steps as SetFlashAuto, with mode byte 0.
        /// </summary>
        public override void SetFlashOff(bool setStateOnly = false)
        {
            Byte value = 0;

            if (!setStateOnly)
            {

                var devices = Core.Models.Camera.CaptureDevicesUnordered.ToList();
                int targetIndex = devices.IndexOf(devices.FirstOrDefault(x => x.DevicePath == MainPageViewModel.Current.SelectedCamera.Device.DevicePath));

                bool success = false;
                if (targetIndex >= 0) { success = SetFlashLEDMode(Convert.ToUInt32(targetIndex), value); }
                if (!success)
                {
                    log.Error("setting flash to off failed; target index was: " + targetIndex.ToString());
                }
            }

            CurrentStatus = Convert.ToInt32(value);
        }

        /// <summary>
        /// Same steps as SetFlashAuto, with mode byte 1.
        /// </summary>
        public override void SetFlashOn(bool setStateOnly = false)
        {
            Byte value = 1;

            if(!setStateOnly)
            {
                var devices = Core.Models.Camera.CaptureDevicesUnordered.ToList();
                int targetIndex = devices.IndexOf(devices.FirstOrDefault(x => x.DevicePath== MainPageViewModel.Current.SelectedCamera.Device.DevicePath));

                bool success = false;
                if(targetIndex>=0){ success = SetFlashLEDMode(Convert.ToUInt32(targetIndex), value); }
                if (!success)
                {
                    log.Error("setting flash to on failed; target index was: " + targetIndex.ToString());
                }
            }

            CurrentStatus = Convert.ToInt32(value);
        }

        public override void SetTorchOff()
        {
            throw new NotImplementedException();
        }

        public override void SetTorchOn()
        {
            throw new NotImplementedException();
        }

        private static ILog log = LogManager.GetLogger(typeof(RVCLibFlash));
    }
}
