using System.Drawing;
using System.Xml;
using NR4B;

namespace Ralralin.Document_Forms.ViewForms
{
    /// <summary>
    /// Interface IVideoProjector
    /// </summary>
    public interface IVideoProjector
    {
        /// <summary>
        /// Gets the nu video.
        /// </summary>
        /// <value>The nu video.</value>
        int NuVideo { get; }

        /// <summary>
        /// Gets the name of the camera.
        /// </summary>
        /// <value>The name of the camera.</value>
        string CameraName { get; }

        /// <summary>
        /// Projects the specified [t3d].
        /// </summary>
        /// <param name="t3d">The [t3d].</param>
        /// <returns>Point.</returns>
        Point Project(float[] t3d);
        /// <summary>
        /// Projects to cam.
        /// </summary>
        /// <param name="t3d">The [t3d].</param>
        /// <returns>Point.</returns>
        Point ProjectToCam(float[] t3d);

        /// <summary>
        /// Gets the type string.
        /// </summary>
        /// <value>The type string.</value>
        string TypeString { get; }
        /// <summary>
        /// Gets or sets the blobs magnification.
        /// </summary>
        /// <value>The blobs magnification.</value>
        int BlobsMagnification { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IVideoProjector"/> is succeeded.
        /// </summary>
        /// <value><c>true</c> if succeeded; otherwise, <c>false</c>.</value>
        bool Succeeded { get; }
        /// <summary>
        /// Gets the optical center.
        /// </summary>
        /// <value>The optical center.</value>
        VectorD OpticalCenter { get; }
        /// <summary>
        /// Gets the rms error.
        /// </summary>
        /// <value>The rms error.</value>
        double RmsError { get; }

        /// <summary>
        /// Saves the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        void Save(XmlWriter writer);
    }
}
