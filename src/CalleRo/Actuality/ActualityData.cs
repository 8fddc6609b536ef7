/*
 * Immutable value types describing one news item and its attached media. ActualityData carries
 * text, optional link URLs, an availability flag and a media list. MediaData turns a type string
 * into a MediaType and keeps its URL.
 */
using System.Collections.Generic;

namespace CalleRo.Actuality
{
    public struct ActualityData
    {
        public readonly string title;
        public readonly string description;
        public readonly string pdfURL;
        public readonly string coverURL;
        public readonly string webURL;
        public readonly bool isAvailable;
        public readonly List<MediaData> medias;

        /// <summary>
        /// Only title and description are required; the rest default to available, null URLs and a
        /// null media list.
        /// </summary>
        public ActualityData(string title, string description, bool isAvailable = true, string pdfURL = null, string webURL = null, string coverURL = null, List<MediaData> medias = null)
        {
            this.title = title;
            this.description = description;
            this.pdfURL = pdfURL;
            this.webURL = webURL;
            this.coverURL = coverURL;
            this.medias = medias;
            this.isAvailable = isAvailable;
        }
    }

    public struct MediaData
    {
        public enum MediaType
        {
            Image,
            Audio,
            Video
        }

        public readonly MediaData.MediaType mediaType;
        public readonly string url;

        /// <summary>
        /// Matching is exact and case-sensitive: "video" gives Video, but "Video", "pdf" or null
        /// all fall to the default and become Image, so an unrecognized type is shown in the image
        /// slot.
        /// </summary>
        public MediaData(string mediaType, string url)
        {
            switch (mediaType)
            {
                case "image":
                    this.mediaType = MediaData.MediaType.Image;
                    break;
                case "video":
                    this.mediaType = MediaData.MediaType.Video;
                    break;
                case "audio":
                    this.mediaType = MediaData.MediaType.Audio;
                    break;
                default:
                    this.mediaType = MediaData.MediaType.Image;
                    break;
            }
            this.url = url;
        }
    }
}
