// Stand-in for the Evvinor host (Evvinor.Interface.Multimedia): media kinds and the file format manager.
using System;

namespace Evvinor.Interface.Multimedia
{
    [Flags]
    public enum EMediaType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        Podcast = 4,
        PODCAST = Podcast
    }

    public enum EContentsType
    {
        ECT_PODCAST,
        Podcast = ECT_PODCAST
    }

    public enum EMediaProperty
    {
        None
    }

    public interface IFileFormatManager
    {
        EMediaType RetrieveFileMediaType(string filePath);
        string GetMediaTypeString(EMediaType mediaType);
    }
}
