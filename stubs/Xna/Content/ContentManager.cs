// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>Loads assets written in the stand-in's text format (README.md, "Asset format").</summary>
    public class ContentManager
    {
        internal ContentManager()
        {
            RootDirectory = "";
        }

        /// <summary>Relative to the running program's folder.</summary>
        public string RootDirectory { get; set; }

        /// <summary>Reads RootDirectory/assetName.txt; a '\' in the name separates folders.</summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory,
                assetName.Replace('\\', Path.DirectorySeparatorChar) + ".txt");
            return new ContentReader(File.ReadAllText(path)).ReadObject<T>();
        }
    }

    /// <summary>Reads a type the project writes its own reader for, as XNA's content pipeline does.</summary>
    public abstract class ContentTypeReader
    {
        internal abstract object ReadContent(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected abstract T Read(ContentReader input, T existingInstance);

        internal override object ReadContent(ContentReader input)
        {
            return Read(input, default(T));
        }
    }
}
