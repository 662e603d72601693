using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    public class VertexTests
    {
        // Each element lies on the field of its usage (ParticleVertex packs Scale..CornerIndex into
        // one Vector4), the stride is the struct's size, and so is SizeInBytes where there is one.
        [Fact]
        public void ElementsLieOnTheirFields()
        {
            Type[] types = typeof(ParticleVertex).Assembly.GetTypes().Where(t => t.IsValueType && t.GetField("VertexElements") != null).ToArray();
            Assert.Equal(5, types.Length);
            foreach (Type t in types)
            {
                VertexElement[] elements = (VertexElement[])t.GetField("VertexElements").GetValue(null);
                foreach (VertexElement e in elements)
                {
                    FieldInfo f = t.GetField(e.VertexElementUsage.ToString()) ?? t.GetField("Scale");
                    Assert.Equal((int)Marshal.OffsetOf(t, f.Name), (int)e.Offset);
                }
                int stride = VertexDeclaration.GetVertexStrideSize(elements, 0);
                Assert.Equal(Marshal.SizeOf(t), stride);
                PropertyInfo size = t.GetProperty("SizeInBytes");
                if (size != null)
                    Assert.Equal(stride, (int)size.GetValue(null));
            }
        }
    }
}
