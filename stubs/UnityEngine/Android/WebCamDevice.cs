// Stand-in for UnityEngine.WebCamDevice: a camera of the device (see WebCamTexture.devices).
namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal WebCamDevice(string name, bool isFrontFacing)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
        }

        public string name { get; }
        public bool isFrontFacing { get; }
    }
}
