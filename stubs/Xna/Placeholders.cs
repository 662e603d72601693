// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
// The project imports these namespaces without using a type from them; each needs one type.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Microsoft.Xna.Framework.Audio { internal class Placeholder { } }
namespace Microsoft.Xna.Framework.GamerServices { internal class Placeholder { } }
namespace Microsoft.Xna.Framework.Net { internal class Placeholder { } }
