using System.Drawing;
using System.Xml;
using NR4B;

namespace Ralralin.Document_Forms.ViewForms
{
    /// <summary>
    /// A camera model of one video that projects 3-D points of the scene onto its image. It is saved as a
    /// VideoProjector element whose children the subclass writes and reads (SaveElements, LoadElements).
    /// </summary>
    public abstract class VideoProjector : IVideoProjector
    {
        protected int blobsMagnification = 1;
        protected double rmsError;
        protected bool succeeded;
        private int nuVideo;
        private string cameraName;

        protected VideoProjector(int nuVideo)
            : this(nuVideo, "")
        {
        }

        protected VideoProjector(int nuVideo, string cameraName)
        {
            this.nuVideo = nuVideo;
            this.cameraName = cameraName;
        }

        public int NuVideo
        {
            get { return nuVideo; }
        }

        public string CameraName
        {
            get { return cameraName; }
        }

        public int BlobsMagnification
        {
            get { return blobsMagnification; }
            set { blobsMagnification = value; }
        }

        public bool Succeeded
        {
            get { return succeeded; }
        }

        public abstract string TypeString { get; }
        public abstract Point Project(float[] t3d);
        public abstract Point ProjectToCam(float[] t3d);
        public abstract VectorD OpticalCenter { get; }
        public abstract double RmsError { get; }

        protected abstract void SaveElements(XmlWriter writer);

        /// <summary>
        /// Reads the child element the reader is on and moves past it; false when it is not one of the subclass.
        /// </summary>
        protected abstract bool LoadElements(XmlReader reader);

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("VideoProjector");
            writer.WriteAttributeString("Type", TypeString);
            writer.WriteAttributeString("NuVideo", XmlConvert.ToString(nuVideo));
            writer.WriteAttributeString("CameraName", cameraName);
            writer.WriteAttributeString("RmsError", XmlConvert.ToString(rmsError));
            SaveElements(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a projector written by Save and moves past its element; null for an unknown type.
        /// </summary>
        public static VideoProjector Load(XmlReader reader)
        {
            if (reader.GetAttribute("Type") != VideoDltCalibator.VP_Type)
            {
                reader.Skip();
                return null;
            }
            VideoProjector projector = new VideoDltCalibator(XmlConvert.ToInt32(reader.GetAttribute("NuVideo")), reader.GetAttribute("CameraName"));
            projector.rmsError = XmlConvert.ToDouble(reader.GetAttribute("RmsError"));
            projector.succeeded = true;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return projector;
            }
            reader.Read();
            while (reader.NodeType == XmlNodeType.Element)
                if (!projector.LoadElements(reader))
                    reader.Skip();
            reader.Read();
            return projector;
        }
    }
}
