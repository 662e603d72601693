// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageContainer
    {
        // The running program's folder.
        public static string TitleLocation { get { return AppDomain.CurrentDomain.BaseDirectory; } }
    }
}
