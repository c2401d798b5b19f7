/*
 * Carries one bitmap to event handlers through the read-only Photo property.
 */
using System;
using System.Drawing;

namespace Ralralin
{
    public class PhotoEventArgs : EventArgs
    {
        private Bitmap photo;
        public PhotoEventArgs( Bitmap photo )
        {
            this.photo = photo;
        }

        public Bitmap Photo
        {
            get { return photo; }
        }
    }
}
