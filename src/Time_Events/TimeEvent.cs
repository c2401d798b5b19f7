using System.Drawing;

namespace Ralralin.Time_Events
{
    /// <summary>
    /// A named instant of the test, in milliseconds on the common time line, with one image slot for each video.
    /// The short name identifies the event; the name is what the user sees and may change.
    /// </summary>
    public class TimeEvent : INamedObject
    {
        private Image[] images;
        private int pushedImages;

        public TimeEvent(int index, float time, int nbImages)
        {
            Time = time;
            ShortName = "TE" + (index + 1);
            Name = ShortName;
            images = new Image[nbImages];
        }

        public string Name { get; set; }
        public string ShortName { get; set; }
        public float Time { get; set; }

        public int ImagesCount
        {
            get { return images.Length; }
        }

        /// <summary>
        /// Fills the next free slot, in the order of the videos.
        /// </summary>
        public void PushImage(Image image)
        {
            if (pushedImages < images.Length)
                SetImage(pushedImages++, image);
        }

        public bool ImageUpdated(int nuVideo)
        {
            return images[nuVideo] != null;
        }

        public Image GetImage(int nuVideo)
        {
            return images[nuVideo];
        }

        public void SetImage(int nuVideo, Image image)
        {
            if (images[nuVideo] != null)
                images[nuVideo].Dispose();
            images[nuVideo] = image;
        }
    }
}
