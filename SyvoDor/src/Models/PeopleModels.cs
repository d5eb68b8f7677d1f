/*
 * Defines the data a people feature passes around: scan options and progress, an overview of
 * confirmed people and suggested groups, paged face lists, and a face's source-image context.
 * PeopleFace and PeopleCollectionEntry add display text and a decoded crop thumbnail, both built
 * through PeopleCrop from a file path. PeopleFace notifies bindings when its crop path changes,
 * and its derived labels and image are kept out of JSON.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SyvoDor.Models
{
    public sealed class PeopleScanOptions
    {
        public string SourceId { get; set; } = "";
        /// <summary>
        /// Scans default to 200 items on 8 threads, with videos excluded.
        /// </summary>
        public int Limit { get; set; } = 200;
        public int Threads { get; set; } = 8;
        public bool IncludeVideos { get; set; }
    }

    public sealed class PeopleScanProgress
    {
        public string Stage { get; set; } = "";
        public string Message { get; set; } = "";
        public string Error { get; set; } = "";
        public int Completed { get; set; }
        public int Selected { get; set; }
        public int Faces { get; set; }
        public bool Done { get; set; }
        public bool Cancelled { get; set; }
    }

    public sealed class PeopleOverview
    {
        public List<PeoplePerson> People { get; set; } = new List<PeoplePerson>();
        public List<PeopleGroup> Groups { get; set; } = new List<PeopleGroup>();
        public int ReviewCount { get; set; }
        public int ExcludedCount { get; set; }
        public int AnalyzedCount { get; set; }
        public int GroupOffset { get; set; }
        public int NextGroupOffset { get; set; }
        public bool HasMoreGroups { get; set; }
        public bool EngineReady { get; set; }
        public string EngineMessage { get; set; } = "";
    }

    public sealed class PeoplePerson
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public int FaceCount { get; set; }
        public int MediaCount { get; set; }
        public string CropPath { get; set; } = "";
    }

    public sealed class PeopleGroup
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public int FaceCount { get; set; }
        public string CropPath { get; set; } = "";
        public string SuggestedName { get; set; } = "";
    }

    public sealed class PeopleFacePage
    {
        public List<PeopleFace> Items { get; set; } = new List<PeopleFace>();
        public int Total { get; set; }
        public int Offset { get; set; }
        public int NextOffset { get; set; }
        public bool HasMore { get; set; }
    }

    /// <summary>
    /// Only CropPath changes raise PropertyChanged; the other setters are silent, so editing them
    /// after binding doesn't refresh the view.
    /// </summary>
    public sealed class PeopleFace : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        string _cropPath = "";
        public string Id { get; set; } = "";
        public string AssetKey { get; set; } = "";
        public string GroupId { get; set; } = "";
        public string PersonId { get; set; } = "";
        public string PersonName { get; set; } = "";
        public string Name { get; set; } = "";
        public string MediaType { get; set; } = "";
        public double? TimestampMs { get; set; }
        public string CropPath
        {
            get => _cropPath;
            set
            {
                // The equality check stops repeat assignments from notifying again; calling
                // RefreshCrop directly forces both events even with the same path, so bindings
                // fetch a fresh Crop.
                if (_cropPath == value) return;
                RefreshCrop(value);
            }
        }

        public void RefreshCrop(string path)
        {
            _cropPath = path;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CropPath)));
            // Crop is computed from CropPath, so it must be announced too, or a bound image keeps
            // the old bitmap.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Crop)));
        }

        [JsonIgnore]
        public string IdentityLabel => string.IsNullOrWhiteSpace(PersonName) ? "Not named" : PersonName;
        /// <summary>
        /// Any MediaType other than "video", matched ignoring case, reads as Photo. A timestamp is
        /// appended only when it is present and not negative; for example, 3725000 ms gives "Video
        /// · 01:02:05".
        /// </summary>
        [JsonIgnore]
        public string MediaLabel => MediaType.Equals("video", System.StringComparison.OrdinalIgnoreCase)
            ? "Video" + (TimestampMs is >= 0
                ? " · " + System.TimeSpan.FromMilliseconds(TimestampMs.Value).ToString(@"hh\:mm\:ss")
                : "")
            : "Photo";
        [JsonIgnore]
        public string AccessibleName => $"{IdentityLabel}, {Name}, {MediaLabel}";

        /// <summary>
        /// Each read builds a new BitmapImage decoded at 256 pixels wide, or null when the path
        /// can't be used.
        /// </summary>
        [JsonIgnore]
        public BitmapImage Crop => PeopleCrop.Create(CropPath, 256);
    }

    public sealed class PeopleFaceContext
    {
        public string FaceId { get; set; } = "";
        public string AssetKey { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string CropPath { get; set; } = "";
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// An empty Box is rejected by PeopleContextGeometry.Map, which needs exactly four values,
        /// so a context without one yields no layout.
        /// </summary>
        public double[] Box { get; set; } = System.Array.Empty<double>();
        public double[] DetectionBox { get; set; } = System.Array.Empty<double>();
        public string Name { get; set; } = "";
        public string MediaType { get; set; } = "";
        public double? TimestampMs { get; set; }
        public string Notice { get; set; } = "";
    }

    public sealed class PeopleCollectionEntry
    {
        public string Id { get; init; } = "";
        public string Title { get; init; } = "";
        public string Subtitle { get; init; } = "";
        public string CropPath { get; init; } = "";
        public string SuggestedName { get; init; } = "";
        public bool IsPerson { get; init; }
        public string AccessibleName => Title + ", " + Subtitle;

        public BitmapImage Crop => PeopleCrop.Create(CropPath, 96);

        /// <summary>
        /// N0 formats counts with the current culture's group separator and no decimals, so 1234
        /// faces may read as "1,234 faces".
        /// </summary>
        public static PeopleCollectionEntry FromPerson(PeoplePerson person) => new PeopleCollectionEntry
        {
            Id = person.Id,
            Title = person.Name,
            IsPerson = true,
            CropPath = person.CropPath,
            Subtitle = $"Confirmed · {person.FaceCount:N0} faces · {person.MediaCount:N0} items"
        };

        /// <summary>
        /// A blank title falls back to "Unnamed group", and the subtitle names the suggestion only
        /// when one is set; IsPerson stays false.
        /// </summary>
        public static PeopleCollectionEntry FromGroup(PeopleGroup group) => new PeopleCollectionEntry
        {
            Id = group.Id,
            Title = string.IsNullOrWhiteSpace(group.Title) ? "Unnamed group" : group.Title,
            CropPath = group.CropPath,
            SuggestedName = group.SuggestedName,
            Subtitle = string.IsNullOrWhiteSpace(group.SuggestedName)
                ? $"Suggested group · {group.FaceCount:N0} faces"
                : $"Suggested: {group.SuggestedName} · {group.FaceCount:N0} faces"
        };

    }

    internal static class PeopleCrop
    {
        /// <summary>
        /// Relative paths are resolved against the current directory before the URI is built. A
        /// path that doesn't form a file URI, or that throws an argument, format or not-supported
        /// error, gives null; other exceptions still propagate.
        /// </summary>
        internal static BitmapImage Create(string path, int decodeWidth)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            try
            {
                var uri = new System.Uri(Path.GetFullPath(path));
                if (!uri.IsFile) return null;
                // DecodePixelWidth keeps the decoded bitmap small, and IgnoreImageCache makes a
                // rewritten file at the same path load anew.
                return new BitmapImage
                {
                    DecodePixelWidth = decodeWidth,
                    CreateOptions = BitmapCreateOptions.IgnoreImageCache,
                    UriSource = uri
                };
            }
            catch (System.Exception exc)
                when (exc is System.ArgumentException
                    or System.UriFormatException
                    or System.NotSupportedException)
            {
                return null;
            }
        }
    }
}
