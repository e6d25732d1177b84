// Stand-in for the DirectShowLib library (camera enumeration through DirectShow), which NuGet
// does not serve here: a camera is a device, so this plain stand-in reports two video inputs, a
// rear and a front camera as on the tablets, and holds only the members that xCapture calls
// (see README.md).
using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        private DsDevice(string name, string devicePath)
        {
            Name = name;
            DevicePath = devicePath;
        }

        public string Name { get; private set; }

        /// <summary>A PnP moniker: the vendor id stands at offset 24 and the product id at 33.</summary>
        public string DevicePath { get; private set; }

        /// <summary>Two stand-in cameras, rear then front, for the video input category, none for any other.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            if (filterCategory != FilterCategory.VideoInputDevice)
                return new DsDevice[0];
            return new[]
            {
                new DsDevice("Stand-in Rear Camera", @"@device:pnp:\\?\usb#vid_0000&pid_0001&mi_00#stand-in#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global"),
                new DsDevice("Stand-in Front Camera", @"@device:pnp:\\?\usb#vid_0000&pid_0002&mi_00#stand-in#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global")
            };
        }
    }
}
