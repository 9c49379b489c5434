// Stand-in for the device's video picker: it answers with the path the device was given to pick.
using System;
using System.IO;

namespace ImageAndVideoPicker
{
    public static class AndroidPicker
    {
        /// The file the user picks; none picked when empty.
        public static string pathToPick;

        public static void BrowseVideo()
        {
            PickerEventListener.Answer(pathToPick);
        }
    }

    public static class PickerEventListener
    {
        public static event Action<string> onVideoSelect;
        public static event Action<string> onError;
        public static event Action onCancel;

        internal static void Answer(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                onCancel?.Invoke();
            }
            else if (!File.Exists(path))
            {
                onError?.Invoke("File not found: " + path);
            }
            else
            {
                onVideoSelect?.Invoke(path);
            }
        }
    }
}
