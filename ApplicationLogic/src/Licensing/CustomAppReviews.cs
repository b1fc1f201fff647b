using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// The review of a custom app (an app no vendor template backs), named by the hash of its signature.
    /// </summary>
    public sealed record CustomAppReview(string SignatureHash, string GlobalId, string Version, string ReviewedBy, DateTime ReviewedAtUtc, string Via);

    /// <summary>
    /// The custom apps marked as reviewed, by signature hash (AppNodeHandler.SignatureHash). Kept in
    /// CustomAppReviews.json in the folder set by the start (the user folder); without it they live for the session.
    /// </summary>
    public static class CustomAppReviews
    {
        public const string FileName = "CustomAppReviews.json";

        private static readonly object _lock = new object();
        private static Dictionary<string, CustomAppReview> _reviews;
        private static string _directory;

        /// <summary>
        /// Folder of the review file; setting it reads the file again.
        /// </summary>
        public static string Directory
        {
            get { return _directory; }
            set
            {
                lock (_lock)
                {
                    _directory = value;
                    _reviews = null;
                }
            }
        }

        private static string FilePath => string.IsNullOrWhiteSpace(_directory) ? null : Path.Combine(_directory, FileName);

        private static Dictionary<string, CustomAppReview> Reviews
        {
            get
            {
                if (_reviews == null)
                {
                    _reviews = new Dictionary<string, CustomAppReview>(StringComparer.OrdinalIgnoreCase);
                    string path = FilePath;
                    if (path != null && File.Exists(path))
                    {
                        foreach (CustomAppReview review in JsonSerializer.Deserialize<List<CustomAppReview>>(File.ReadAllText(path)) ?? new List<CustomAppReview>())
                        {
                            _reviews[review.SignatureHash] = review;
                        }
                    }
                }
                return _reviews;
            }
        }

        private static void Save()
        {
            string path = FilePath;
            if (path == null)
            {
                return;
            }
            System.IO.Directory.CreateDirectory(_directory);
            File.WriteAllText(path, JsonSerializer.Serialize(new List<CustomAppReview>(Reviews.Values), new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Marks the app as reviewed (a former review of the same signature is replaced).
        /// </summary>
        public static void Mark(CustomAppReview review)
        {
            ArgumentNullException.ThrowIfNull(review);
            ArgumentException.ThrowIfNullOrWhiteSpace(review.SignatureHash);
            lock (_lock)
            {
                Reviews[review.SignatureHash] = review;
                Save();
            }
        }

        /// <summary>
        /// Takes the review mark away; false when there was none.
        /// </summary>
        public static bool Unmark(string signatureHash)
        {
            if (string.IsNullOrWhiteSpace(signatureHash))
            {
                return false;
            }
            lock (_lock)
            {
                if (!Reviews.Remove(signatureHash))
                {
                    return false;
                }
                Save();
                return true;
            }
        }

        public static bool TryGet(string signatureHash, out CustomAppReview review)
        {
            review = null;
            if (string.IsNullOrWhiteSpace(signatureHash))
            {
                return false;
            }
            lock (_lock)
            {
                return Reviews.TryGetValue(signatureHash, out review);
            }
        }
    }
}
