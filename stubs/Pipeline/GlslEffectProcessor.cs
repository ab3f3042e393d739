// Stand-in for MonoGame's effect compiler (mgfxc, which needs Wine): writes the compiled effect
// (MGFX version 10, OpenGL profile) straight from an effect source whose shaders are GLSL.
//
// Source layout: "@param <Type> <name> [point]" lines declare the parameters (Matrix, Vector2,
// Vector3, Vector4, Single, Bool, Texture2D, TextureCube; "point" samples a texture with point
// filtering and clamping), then "@vertex" and "@pixel" start the two shaders. Each shader reads a
// parameter by its name: the processor lays every value parameter out in one uniform array per
// shader and defines the name as the matching expression; a texture is a sampler of that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace StubsPipeline
{
    [ContentProcessor(DisplayName = "GLSL Effect - stand-in for mgfxc")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        class Parameter
        {
            public string Type, Name;
            public bool Point;
            public int Offset;
            public bool IsTexture { get { return Type.StartsWith("Texture"); } }
        }

        static readonly Dictionary<string, int> AttributeUsages = new Dictionary<string, int>
        {
            { "position", 0 }, { "color", 1 }, { "texCoord", 2 }, { "normal", 3 }
        };

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            List<Parameter> parameters = new List<Parameter>();
            StringBuilder vertex = new StringBuilder(), pixel = new StringBuilder(), current = null;
            int size = 0;
            foreach (string line in input.EffectCode.Split('\n'))
            {
                string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 3 && words[0] == "@param")
                {
                    Parameter p = new Parameter { Type = words[1], Name = words[2], Point = words.Length > 3 && words[3] == "point" };
                    if (!p.IsTexture)
                    {
                        p.Offset = size;
                        size += p.Type == "Matrix" ? 64 : 16;
                    }
                    parameters.Add(p);
                }
                else if (words.Length == 1 && words[0] == "@vertex") current = vertex;
                else if (words.Length == 1 && words[0] == "@pixel") current = pixel;
                else if (current != null) current.Append(line.TrimEnd('\r')).Append('\n');
            }
            if (vertex.Length == 0 || pixel.Length == 0)
                throw new InvalidContentException("The effect needs an @vertex and a @pixel shader.", input.Identity);

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0x5846474D);
            writer.Write((byte)10);
            writer.Write((byte)0);
            // The device caches effects by this key, so it is a hash of the source.
            int key = unchecked((int)2166136261);
            foreach (char c in input.EffectCode)
                key = unchecked((key ^ c) * 16777619);
            writer.Write(key);

            List<Parameter> values = parameters.Where(p => !p.IsTexture).ToList();
            string[] buffers = { "vs_uniforms_vec4", "ps_uniforms_vec4" };
            writer.Write(2);
            foreach (string buffer in buffers)
            {
                writer.Write(buffer);
                writer.Write((short)Math.Max(size, 16));
                writer.Write(values.Count);
                foreach (Parameter p in values)
                {
                    writer.Write(parameters.IndexOf(p));
                    writer.Write((ushort)p.Offset);
                }
            }

            writer.Write(2);
            WriteShader(writer, true, vertex.ToString(), buffers[0], parameters, size);
            WriteShader(writer, false, pixel.ToString(), buffers[1], parameters, size);

            writer.Write(parameters.Count);
            foreach (Parameter p in parameters)
            {
                int rows = 1, columns = 1, cls = 0, type = 3;
                switch (p.Type)
                {
                    case "Matrix": rows = columns = 4; cls = 2; break;
                    case "Vector2": columns = 2; cls = 1; break;
                    case "Vector3": columns = 3; cls = 1; break;
                    case "Vector4": columns = 4; cls = 1; break;
                    case "Single": break;
                    case "Bool": type = 1; break;
                    case "Texture2D": cls = 3; type = 7; rows = columns = 0; break;
                    case "TextureCube": cls = 3; type = 9; rows = columns = 0; break;
                    default: throw new InvalidContentException("Unknown parameter type " + p.Type, input.Identity);
                }
                writer.Write((byte)cls);
                writer.Write((byte)type);
                writer.Write(p.Name);
                writer.Write("");
                writer.Write(0);
                writer.Write((byte)rows);
                writer.Write((byte)columns);
                writer.Write(0);
                writer.Write(0);
                // Every value parameter gets a default of zero here, whereas mgfxc takes a
                // parameter's default from its initializer in the effect source.
                if (!p.IsTexture)
                    for (int i = 0; i < rows * columns; i++)
                        writer.Write(0f);
            }

            // One technique with one pass is always written, with no annotations, whatever the
            // source holds; mgfxc writes each technique and pass that the effect declares.
            writer.Write(1);
            writer.Write("Technique1");
            writer.Write(0);
            writer.Write(1);
            writer.Write("Pass1");
            writer.Write(0);
            writer.Write(0);
            writer.Write(1);
            // The pass carries no blend, depth-stencil or rasterizer state, unlike mgfxc, which
            // writes the states that a pass sets, so drawing keeps whatever states the device
            // already has.
            writer.Write(false);
            writer.Write(false);
            writer.Write(false);
            writer.Write(0x5846474D);
            return new CompiledEffectContent(stream.ToArray());
        }

        static void WriteShader(BinaryWriter writer, bool isVertexShader, string source, string buffer, List<Parameter> parameters, int size)
        {
            StringBuilder header = new StringBuilder("#version 120\n");
            header.AppendFormat("uniform vec4 {0}[{1}];\n", buffer, Math.Max(size, 16) / 16);
            List<Parameter> samplers = new List<Parameter>();
            foreach (Parameter p in parameters)
            {
                if (!Regex.IsMatch(source, @"\b" + p.Name + @"\b"))
                    continue;
                string at = buffer + "[" + p.Offset / 16 + "]";
                switch (p.Type)
                {
                    case "Matrix":
                        header.AppendFormat("#define {0} mat4({1}[{2}], {1}[{3}], {1}[{4}], {1}[{5}])\n", p.Name, buffer, p.Offset / 16, p.Offset / 16 + 1, p.Offset / 16 + 2, p.Offset / 16 + 3);
                        break;
                    case "Vector2": header.AppendFormat("#define {0} {1}.xy\n", p.Name, at); break;
                    case "Vector3": header.AppendFormat("#define {0} {1}.xyz\n", p.Name, at); break;
                    case "Vector4": header.AppendFormat("#define {0} {1}\n", p.Name, at); break;
                    case "Single": header.AppendFormat("#define {0} {1}.x\n", p.Name, at); break;
                    case "Bool": header.AppendFormat("#define {0} ({1}.x != 0.0)\n", p.Name, at); break;
                    case "Texture2D": header.AppendFormat("uniform sampler2D {0};\n", p.Name); samplers.Add(p); break;
                    case "TextureCube": header.AppendFormat("uniform samplerCube {0};\n", p.Name); samplers.Add(p); break;
                }
            }
            if (isVertexShader)
                header.Append("uniform vec4 posFixup;\n");
            byte[] code = Encoding.ASCII.GetBytes(header + "#line 1\n" + source);

            writer.Write(isVertexShader);
            writer.Write(code.Length);
            writer.Write(code);

            writer.Write((byte)samplers.Count);
            for (int i = 0; i < samplers.Count; i++)
            {
                Parameter p = samplers[i];
                writer.Write((byte)(p.Type == "TextureCube" ? 1 : 0));
                writer.Write((byte)i);
                writer.Write((byte)i);
                writer.Write(p.Point);
                if (p.Point)
                {
                    writer.Write((byte)1);
                    writer.Write((byte)1);
                    writer.Write((byte)1);
                    writer.Write(new byte[4]);
                    writer.Write((byte)1);
                    writer.Write(0);
                    writer.Write(0);
                    writer.Write(0f);
                }
                writer.Write(p.Name);
                writer.Write((byte)parameters.IndexOf(p));
            }

            writer.Write((byte)1);
            writer.Write((byte)(isVertexShader ? 0 : 1));

            List<string> attributes = new List<string>();
            if (isVertexShader)
                foreach (Match m in Regex.Matches(source, @"attribute\s+\w+\s+(\w+)\s*;"))
                    attributes.Add(m.Groups[1].Value);
            writer.Write((byte)attributes.Count);
            foreach (string attribute in attributes)
            {
                int usage;
                if (!AttributeUsages.TryGetValue(attribute, out usage))
                    throw new InvalidOperationException("Unknown vertex attribute " + attribute);
                writer.Write(attribute);
                writer.Write((byte)usage);
                writer.Write((byte)0);
                writer.Write((short)0);
            }
        }
    }
}
