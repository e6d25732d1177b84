/*
 * Drives a camera flash and torch through native XUDLL2.dll calls, each returning an int that this
 * code treats as success only when it is zero. The constructor initialises the driver and the
 * finalizer releases it. The three flash setters write a mode byte to control 2 and then record
 * that same value in CurrentStatus. The FlashIs methods compare CurrentStatus against the fixed
 * codes that the FlashStatus methods return. The torch setters write control 13 and leave
 * CurrentStatus alone. Native failures in the setters are logged and swallowed, while a failed
 * initialisation throws out of the constructor.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace xCapture.Core.Flash
{
    public class SuperBobcatFlash : AFlash
    {
        protected static ILog log = LogManager.GetLogger(typeof(SuperBobcatFlash));
        /// <summary>
        /// Last flash mode recorded by the constructor or a setter (4 on, 1 off, 0 auto). It is
        /// tracked in software only, and the FlashIs methods read it instead of asking the device.
        /// </summary>
        int CurrentStatus;

        #region Flash Methods
        [DllImport("DllImport/XUDLL2.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        private static extern int Cam_Init();

        [DllImport("DllImport/XUDLL2.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        private static extern int Cam_UnInit();

        [DllImport("DllImport/XUDLL2.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        private static extern int Control_Get(byte control, out byte val, byte length);

        [DllImport("DllImport/XUDLL2.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        private static extern int Control_Set(byte control, byte val, byte length);
        #endregion  

        public SuperBobcatFlash()
        {
            // Without an initialised driver there is nothing for the finalizer to release.
            GC.SuppressFinalize(this);
            // A nonzero result throws before ReRegisterForFinalize, so a failed construction never
            // reaches Cam_UnInit.
            int hr = SuperBobcatFlash.Cam_Init();
            if (hr != 0)
            {
                throw new Exception("Call to Win32 XUDLL2.dll::Cam_Init() failed.  Hr = " + hr.ToString());
            }

            GC.ReRegisterForFinalize(this);
            // The starting mode is recorded as auto (0) without reading anything from the device.
            this.CurrentStatus = this.FlashStatusAuto();
        }

        /// <summary>
        /// Releases the driver that the constructor initialised, once the object is collected. A
        /// failure is logged, since a throw on the finalizer thread would end the process.
        /// </summary>
        ~SuperBobcatFlash()
        {
            int hr = SuperBobcatFlash.Cam_UnInit();
            if (hr != 0)
            {
                log.Error("Call to Win32 XUDLL2.dll::Cam_UnInit() failed.  Hr = " + hr.ToString());
            }
        }

        /// <summary>
        /// With setStateOnly true, no native call is made and only CurrentStatus becomes 4.
        /// Otherwise, if Control_Set returns nonzero, the throw skips the state update, so
        /// CurrentStatus keeps its old value and the error is only logged.
        /// </summary>
        public override void SetFlashOn(bool setStateOnly = false)
        {
            try
            {
                // The byte written equals FlashStatusOn, so the device value and the recorded
                // status share one code.
                byte val = 4;
                if (!setStateOnly)
                {
                    int hr = SuperBobcatFlash.Control_Set(2, val, 1);
                    if (hr != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL2.dll::Control_Set() failed.  Hr = " + hr.ToString());
                    }
                }
                this.CurrentStatus = this.FlashStatusOn();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Same flow as SetFlashOn, writing and recording 1; a failed write leaves the previous
        /// mode recorded.
        /// </summary>
        public override void SetFlashOff(bool setStateOnly = false)
        {
            try
            {
                byte val = 1;
                if (!setStateOnly)
                {
                    int hr = SuperBobcatFlash.Control_Set(2, val, 1);
                    if (hr != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL2.dll::Control_Set() failed.  Hr = " + hr.ToString());
                    }
                }
                this.CurrentStatus = this.FlashStatusOff();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Same flow as SetFlashOn, writing and recording 0.
        /// </summary>
        public override void SetFlashAuto(bool setStateOnly = false)
        {
            try
            {
                byte val = 0;
                if (!setStateOnly)
                {
                    int hr = SuperBobcatFlash.Control_Set(2, val, 1);
                    if (hr != 0)
                    {
                        throw new Exception("Call to Win32 XUDLL2.dll::Control_Set() failed.  Hr = " + hr.ToString());
                    }
                }
                this.CurrentStatus = this.FlashStatusAuto();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Writes 1 to control 13. Because CurrentStatus is untouched, none of the FlashIs checks
        /// reflect the torch state.
        /// </summary>
        public override void SetTorchOn()
        {
            try
            {
                // Turn ON Torch.
                int hr = SuperBobcatFlash.Control_Set(13, 1, 1);
                if (hr != 0)
                {
                    throw new Exception("Call to Win32 XUDLL2.dll::Control_Set() failed.  Hr = " + hr.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Writes 0 to control 13; as with SetTorchOn, a failure is logged rather than thrown.
        /// </summary>
        public override void SetTorchOff()
        {
            try
            {
                // Turn OFF Torch.
                int hr = SuperBobcatFlash.Control_Set(13, 0, 1);
                if (hr != 0)
                {
                    throw new Exception("Call to Win32 XUDLL2.dll::Control_Set() failed.  Hr = " + hr.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Only as current as the last setter that got past its native call, or as the setStateOnly
        /// update.
        /// </summary>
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

        /// <summary>
        /// These codes double as the bytes the flash setters send to control 2.
        /// </summary>
        public override int FlashStatusOn()
        {
            return 4;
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
        /// 99 differs from all three mode codes, so no FlashIs method can match it.
        /// </summary>
        public override int FlashStatusUnknown()
        {
            return 99;
        }
    }

}
