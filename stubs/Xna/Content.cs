/*
 * Stand-in for XNA Framework 3.1's content pipeline. Load finds the file whose path, less its
 * extension, is the asset name under RootDirectory in the program's folder, and makes the
 * stand-in type for it; the file's bytes are not read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            RootDirectory = string.Empty;
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName);
                string folder = Path.GetDirectoryName(path);
                if (!Directory.Exists(folder) || Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length == 0)
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                }
                asset = Activator.CreateInstance(typeof(T), true);
                loaded[assetName] = asset;
            }
            return (T)asset;
        }
    }
}
