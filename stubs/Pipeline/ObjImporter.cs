// Stand-in for MonoGame's model importers, which go through an Assimp that does not load here:
// reads Wavefront OBJ text (v, vt, vn, f, o) into a NodeContent for the stock ModelProcessor.
// Each "o" object becomes one mesh of that name with a material of its own; faces are fanned into
// triangles and their winding is turned from OBJ's counter-clockwise to XNA's clockwise.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace StubsPipeline
{
    [ContentImporter(".obj", DisplayName = "OBJ Importer - stand-in for Assimp", DefaultProcessor = "ModelProcessor")]
    public class ObjImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            ContentIdentity identity = new ContentIdentity(filename, GetType().Name);
            NodeContent root = new NodeContent { Name = Path.GetFileNameWithoutExtension(filename), Identity = identity };
            List<Vector3> positions = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<string[]> faces = new List<string[]>();
            string name = root.Name;

            foreach (string line in File.ReadAllLines(filename))
            {
                string[] w = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                // Only v, vn, vt, f and o are read; usemtl and mtllib lines are skipped, so no
                // material from the file is used, unlike Assimp.
                switch (w[0])
                {
                    case "v": positions.Add(new Vector3(F(w[1]), F(w[2]), F(w[3]))); break;
                    case "vn": normals.Add(new Vector3(F(w[1]), F(w[2]), F(w[3]))); break;
                    case "vt": uvs.Add(new Vector2(F(w[1]), 1 - F(w[2]))); break;
                    case "f": faces.Add(w); break;
                    case "o":
                        AddMesh(root, name, positions, normals, uvs, faces, identity);
                        name = w[1];
                        break;
                }
            }
            AddMesh(root, name, positions, normals, uvs, faces, identity);
            return root;
        }

        static float F(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        static void AddMesh(NodeContent root, string name, List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs, List<string[]> faces, ContentIdentity identity)
        {
            if (faces.Count == 0) return;
            MeshBuilder builder = MeshBuilder.StartMesh(name);
            builder.SwapWindingOrder = true;
            foreach (Vector3 p in positions)
                builder.CreatePosition(p);
            int normal = builder.CreateVertexChannel<Vector3>(VertexChannelNames.Normal(0));
            int uv = builder.CreateVertexChannel<Vector2>(VertexChannelNames.TextureCoordinate(0));
            builder.SetMaterial(new BasicMaterialContent { Name = name, Identity = identity });
            foreach (string[] face in faces)
            {
                for (int i = 2; i + 1 < face.Length; i++)
                {
                    foreach (string corner in new[] { face[1], face[i], face[i + 1] })
                    {
                        string[] index = corner.Split('/');
                        // Each face corner must carry a normal index (v/vt/vn or v//vn); a corner
                        // without one, which Assimp accepts, throws here.
                        builder.SetVertexChannelData(normal, normals[int.Parse(index[2]) - 1]);
                        builder.SetVertexChannelData(uv, index[1].Length > 0 ? uvs[int.Parse(index[1]) - 1] : Vector2.Zero);
                        // Indices are read as one-based and absolute, so OBJ's negative relative
                        // indices, which Assimp accepts, fail here.
                        builder.AddTriangleVertex(int.Parse(index[0]) - 1);
                    }
                }
            }
            faces.Clear();
            MeshContent mesh = builder.FinishMesh();
            mesh.Identity = identity;
            root.Children.Add(mesh);
        }
    }
}
