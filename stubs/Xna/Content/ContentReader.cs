// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads the tokens of an asset: the kinds it knows itself, and every other type through the
    /// ContentTypeReader written for it.
    /// </summary>
    public sealed class ContentReader
    {
        static readonly Dictionary<string, Type> typeNames = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "int", typeof(int) }, { "float", typeof(float) },
            { "string[]", typeof(string[]) }, { "Dictionary<string,object>", typeof(Dictionary<string, object>) },
        };

        readonly List<string> tokens = new List<string>();
        int next;

        /// <summary>
        /// Unlike XNA's ContentReader, which is a BinaryReader over .xnb data, this one splits text
        /// into tokens. Whitespace separates them, a quoted token keeps its spaces, and # skips the
        /// rest of the line.
        /// </summary>
        internal ContentReader(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                    continue;
                if (c == '#')
                {
                    while (i < text.Length && text[i] != '\n')
                        i++;
                    continue;
                }
                StringBuilder token = new StringBuilder();
                if (c == '"')
                {
                    for (i++; i < text.Length && text[i] != '"'; i++)
                        token.Append(text[i]);
                }
                else
                {
                    for (; i < text.Length && !char.IsWhiteSpace(text[i]); i++)
                        token.Append(text[i]);
                }
                tokens.Add(token.ToString());
            }
        }

        public T ReadObject<T>()
        {
            return (T)Read(typeof(T));
        }

        string Token()
        {
            if (next >= tokens.Count)
                throw new InvalidDataException("The asset ends too early.");
            return tokens[next++];
        }

        void Expect(string word)
        {
            string token = Token();
            if (token != word)
                throw new InvalidDataException("Expected '" + word + "' but found '" + token + "'.");
        }

        int Int() { return int.Parse(Token(), CultureInfo.InvariantCulture); }

        float Float() { return float.Parse(Token(), CultureInfo.InvariantCulture); }

        Vector3 ReadVector3() { return new Vector3(Float(), Float(), Float()); }

        object Read(Type type)
        {
            if (!type.IsValueType && next < tokens.Count && tokens[next] == "null")
            {
                next++;
                return null;
            }
            if (type == typeof(object))
            {
                string name = Token();
                Type named;
                if (!typeNames.TryGetValue(name, out named))
                    named = FindReader(t => t.Name == name).GetType().BaseType.GetGenericArguments()[0];
                return Read(named);
            }
            if (type == typeof(string)) return Token();
            if (type == typeof(int)) return Int();
            if (type == typeof(float)) return Float();
            if (type == typeof(bool)) return bool.Parse(Token());
            if (type == typeof(TimeSpan))
                return TimeSpan.FromTicks((long)Math.Round(double.Parse(Token(), CultureInfo.InvariantCulture) * TimeSpan.TicksPerMillisecond));
            if (type == typeof(Vector3)) return ReadVector3();
            if (type == typeof(Matrix))
            {
                float[] m = new float[16];
                for (int i = 0; i < 16; i++)
                    m[i] = Float();
                return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                    m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), Int());
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Read(type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType)
            {
                Type[] args = type.GetGenericArguments();
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(IList<>) || definition == typeof(List<>))
                {
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
                    for (int i = Int(); i > 0; i--)
                        list.Add(Read(args[0]));
                    return list;
                }
                if (definition == typeof(IDictionary<,>) || definition == typeof(Dictionary<,>))
                {
                    IDictionary dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    for (int i = Int(); i > 0; i--)
                    {
                        object key = Read(args[0]);
                        dictionary.Add(key, Read(args[1]));
                    }
                    return dictionary;
                }
            }
            if (type == typeof(Model)) return ReadModel();
            // An effect is read here only as its pass count, while XNA loads compiled effect code.
            if (type == typeof(Effect)) return new Effect(Int());
            if (type == typeof(Song)) return new Song(Token());
            if (type == typeof(SpriteFont)) return new SpriteFont(Token(), Float());
            return FindReader(t => t == type).ReadContent(this);
        }

        /// <summary>Finds the ContentTypeReader&lt;T&gt; written for a type in any loaded assembly.</summary>
        static ContentTypeReader FindReader(Func<Type, bool> target)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    Type b = t.BaseType;
                    if (!t.IsAbstract && b != null && b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ContentTypeReader<>)
                        && target(b.GetGenericArguments()[0]))
                        return (ContentTypeReader)Activator.CreateInstance(t);
                }
            }
            throw new InvalidDataException("No ContentTypeReader for the asset's type.");
        }

        Model ReadModel()
        {
            Expect("bones");
            List<ModelBone> bones = new List<ModelBone>();
            for (int i = Int(); i > 0; i--)
            {
                int parent = Int();
                bones.Add(new ModelBone(bones.Count, parent, ReadObject<Matrix>()));
            }
            Expect("meshes");
            List<ModelMesh> meshes = new List<ModelMesh>();
            for (int i = Int(); i > 0; i--)
                meshes.Add(ReadMesh(bones));
            Expect("tag");
            return new Model(bones, meshes, Read(typeof(object)));
        }

        ModelMesh ReadMesh(List<ModelBone> bones)
        {
            ModelBone parentBone = bones[Int()];
            IndexElementSize indexSize = Int() == 32 ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits;
            Expect("tag");
            object tag = Read(typeof(object));
            Expect("parts");
            List<ModelMeshPart> parts = new List<ModelMeshPart>();
            List<byte> vertexBytes = new List<byte>();
            List<int> indices = new List<int>();
            List<Vector3> positions = new List<Vector3>();
            for (int p = Int(); p > 0; p--)
            {
                Expect("colors");
                BasicEffect effect = new BasicEffect(ReadVector3(), ReadVector3(), ReadVector3());
                Expect("elements");
                VertexElement[] elements = new VertexElement[Int()];
                for (int e = 0; e < elements.Length; e++)
                    elements[e] = new VertexElement(0, (short)Int(),
                        (VertexElementFormat)Enum.Parse(typeof(VertexElementFormat), Token()), VertexElementMethod.Default,
                        (VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), Token()), (byte)Int());
                int stride = VertexDeclaration.GetVertexStrideSize(elements, 0);
                Expect("vertices");
                int vertexCount = Int();
                int streamOffset = vertexBytes.Count;
                byte[] part = new byte[vertexCount * stride];
                for (int v = 0; v < vertexCount; v++)
                {
                    foreach (VertexElement element in elements)
                    {
                        int at = v * stride + element.Offset;
                        if (element.VertexElementFormat == VertexElementFormat.Color || element.VertexElementFormat == VertexElementFormat.Byte4)
                        {
                            for (int b = 0; b < 4; b++)
                                part[at + b] = (byte)Int();
                            continue;
                        }
                        int count = element.VertexElementFormat == VertexElementFormat.Vector2 ? 2
                            : element.VertexElementFormat == VertexElementFormat.Vector3 ? 3 : 4;
                        for (int f = 0; f < count; f++)
                            BitConverter.GetBytes(Float()).CopyTo(part, at + 4 * f);
                        if (element.VertexElementUsage == VertexElementUsage.Position && element.UsageIndex == 0)
                            positions.Add(new Vector3(BitConverter.ToSingle(part, at), BitConverter.ToSingle(part, at + 4), BitConverter.ToSingle(part, at + 8)));
                    }
                }
                vertexBytes.AddRange(part);
                Expect("indices");
                int indexCount = Int();
                int startIndex = indices.Count;
                for (int n = 0; n < indexCount; n++)
                    indices.Add(Int());
                parts.Add(new ModelMeshPart(effect, new VertexDeclaration(null, elements), streamOffset, stride,
                    vertexCount, startIndex, indexCount / 3));
            }
            VertexBuffer vertexBuffer = new VertexBuffer(null, vertexBytes.Count, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertexBytes.ToArray());
            byte[] indexBytes = indexSize == IndexElementSize.SixteenBits
                ? indices.SelectMany(i => BitConverter.GetBytes((short)i)).ToArray()
                : indices.SelectMany(i => BitConverter.GetBytes(i)).ToArray();
            return new ModelMesh(parentBone, parts, vertexBuffer, new IndexBuffer(indexSize, indexBytes),
                positions.Count > 0 ? BoundingSphere.CreateFromPoints(positions) : new BoundingSphere(), tag);
        }
    }
}
