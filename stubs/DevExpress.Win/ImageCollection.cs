// Stand-in for DevExpress Utils, which no registry serves here: ImageCollection is a list of images.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils
{
    public class ImageCollection : List<Image>
    {
    }
}
