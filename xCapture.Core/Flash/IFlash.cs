/*
 * Declares a flash and torch controller: setters for each mode, checks for the current mode, the
 * integer code for each mode, and an Instance accessor returning an IFlash.
 */
namespace xCapture.Core.Flash
{
    public interface IFlash
    {
        void SetFlashOn();

        void SetFlashOff();

        void SetFlashAuto();

        void SetTorchOn();

        void SetTorchOff();

        bool FlashIsOn();

        bool FlashIsOff();

        bool FlashIsAuto();

        int FlashStatusOn();

        int FlashStatusOff();

        int FlashStatusAuto();

        IFlash Instance();
    }
}
