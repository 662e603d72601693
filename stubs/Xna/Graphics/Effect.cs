// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
// Effects are accepted and kept, not run: parameter values and pass begins are recorded.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        internal Effect(int passCount)
        {
            Parameters = new EffectParameterCollection();
            CurrentTechnique = new EffectTechnique(passCount);
        }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; private set; }
        /// <summary>
        /// Begin and End do nothing here, while XNA applies the effect's state.
        /// </summary>
        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect(Vector3 diffuseColor, Vector3 ambientLightColor, Vector3 specularColor) : base(1)
        {
            DiffuseColor = diffuseColor;
            AmbientLightColor = ambientLightColor;
            SpecularColor = specularColor;
        }
        /// <summary>
        /// Texture stays null and the colors are read-only, unlike XNA's BasicEffect, whose
        /// properties can be set.
        /// </summary>
        public Texture2D Texture { get; private set; }
        public Vector3 DiffuseColor { get; private set; }
        public Vector3 AmbientLightColor { get; private set; }
        public Vector3 SpecularColor { get; private set; }
    }

    public sealed class EffectParameter
    {
        internal object Value;
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Matrix[] value) { Value = value.Clone(); }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Texture2D value) { Value = value; }
    }

    // A parameter is made at its first use, as the effects carry no parameter list.
    public sealed class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter p;
                // XNA returns null for a name the effect lacks.
                if (!parameters.TryGetValue(name, out p)) parameters[name] = p = new EffectParameter();
                return p;
            }
        }
    }

    public sealed class EffectPass
    {
        internal int BeginCount;
        public void Begin() { BeginCount++; }
        public void End() { }
    }

    public sealed class EffectPassCollection
    {
        readonly List<EffectPass> passes = new List<EffectPass>();
        internal EffectPassCollection(int count) { for (int i = 0; i < count; i++) passes.Add(new EffectPass()); }
        public EffectPass this[int index] { get { return passes[index]; } }
        public IEnumerator<EffectPass> GetEnumerator() { return passes.GetEnumerator(); }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(int passCount) { Passes = new EffectPassCollection(passCount); }
        public EffectPassCollection Passes { get; private set; }
    }
}
