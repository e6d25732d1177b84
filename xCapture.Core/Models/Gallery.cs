/*
 * Holds a gallery image's URI and raises a property-changed notification through the toolkit's
 * model base every time ImagePath is set.
 */
using System;
using SimpleMvvmToolkit;
using System.Linq.Expressions;

namespace xCapture.Core.Models
{
    public class Gallery: ModelBase<Gallery>
    {
        private Uri imagePath;
        public Uri ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                NotifyPropertyChanged(m => m.ImagePath);
            }
        }
    }
}
