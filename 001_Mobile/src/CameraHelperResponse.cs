/* Model class for Helper Response used when component need to pass back the picture taken in the composite component */

namespace Mobile
{
    /// <summary>
    /// Carries a picture taken by the camera back to the composite component, with its file name
    /// and raw bytes.
    /// </summary>
    public class CameraHelperResponse
    {
        public string fileName
        {
            get;
            set;
        }
        public byte[] data
        {
            get;
            set;
        }

    }
}
