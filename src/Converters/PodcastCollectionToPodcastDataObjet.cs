/*
 * Turns a PodcastDataCollection into the PodcastDataObject that pasting reads. The object is
 * marked as coming from a stand-alone device, carries the collection's source device index, and
 * holds the collection itself as Datas; converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evvinor.Interface.Util;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.Converters
{
    /// <summary>
    /// The podcasts copied from a device of this PC (PodcastDataCollection) to the PodcastDataObject that Paste reads.
    /// </summary>
    public class PodcastCollectionToPodcastDataObjet : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PodcastDataCollection collection = value as PodcastDataCollection;
            // Null, or a value of any other type, gives null, so a binding with nothing copied
            // yields no data object.
            if (collection == null)
            {
                return null;
            }

            PodcastDataObject dataObject = new PodcastDataObject();
            dataObject.DropSource = DragFromType.StandAloneEvvinorDevice;
            dataObject.SourceDeviceIndex = collection.SourceDeviceIndex;
            dataObject.Datas = collection;
            return dataObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
