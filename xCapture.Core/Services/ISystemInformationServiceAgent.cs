/*
 * Declares a yes-or-no flash check and a string-to-string description of a DirectShow device.
 */
using System.Collections.Generic;
using DirectShowLib;

namespace xCapture.Core.Services
{
    public interface ISystemInformationServiceAgent
    {
        bool ThisModelMightHaveFlash();

        IDictionary<string, string> DeviceInformation(DsDevice device);
    }
}
