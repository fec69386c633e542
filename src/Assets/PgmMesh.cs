/*
 * Reads a model stored as text in a resource embedded in the plug-in's assembly, and turns it into
 * a Unity mesh with its bone list and named marker points. Read opens the resource by name and
 * splits it into lines. It sends each line to a case chosen by its first word, collecting bones,
 * markers, vertex positions (each bound to one bone at full weight) and triangle indices. An
 * unknown record throws with its line number. Only after every line is read are the lists copied
 * into a new Mesh, so normals and bounds come from the final triangles. FindBone then looks up
 * bones by name on the finished model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace ProtogenMod.Assets
{
    // A model read from a text file embedded in the plug-in, one record a line ('#' starts a comment):
    //   bone <name> <parent index, -1 for none> <x> <y> <z>    the bone's head in model space
    //   marker <name> <x> <y> <z>
    //   v <x> <y> <z> [<bone index>]                           one bone weight a vertex
    //   f <a> <b> <c>                                          vertex indices, from 0
    public class PgmMesh
    {
        public struct Bone
        {
            public string name;
            /// <summary>
            /// Index into bones of the parent bone, stored exactly as read; a value of -1 means no
            /// parent, and nothing here checks other values.
            /// </summary>
            public int parent;
            public Vector3 head;
        }

        public Bone[] bones;
        public Dictionary<string, Vector3> markers = new Dictionary<string, Vector3>();
        public Mesh mesh;

        // -1 when the model has no bone of that name.
        public int FindBone(string name)
        {
            // Returns the first match in file order, so if two bones share a name the earlier one
            // wins.
            return Array.FindIndex(this.bones, b => b.name == name);
        }

        public static PgmMesh Read(string resourceName)
        {
            Stream stream = typeof(PgmMesh).Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new FileNotFoundException("Embedded model not found: " + resourceName);
            }
            string[] lines;
            using (StreamReader reader = new StreamReader(stream))
            {
                // Splitting on '\n' alone leaves a trailing '\r' when lines end in "\r\n"; the
                // Trim in the loop removes it.
                lines = reader.ReadToEnd().Split('\n');
            }

            PgmMesh data = new PgmMesh();
            List<Bone> bones = new List<Bone>();
            List<Vector3> vertices = new List<Vector3>();
            List<BoneWeight> weights = new List<BoneWeight>();
            List<int> triangles = new List<int>();
            for (int n = 0; n < lines.Length; n++)
            {
                // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps
                // that runs of spaces or tabs leave, so "v  1 2\t3" gives the four parts v, 1, 2,
                // 3.
                string[] p = lines[n].Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // A line is skipped as a comment only when its first word starts with '#'; a '#'
                // after data on the same line is not stripped.
                if (p.Length == 0 || p[0].StartsWith("#"))
                {
                    continue;
                }
                switch (p[0])
                {
                    case "bone":
                        // A missing field throws IndexOutOfRangeException, and a field that is not
                        // a number throws FormatException from Int or Vec; unlike unknown records,
                        // neither error names the line.
                        bones.Add(new Bone { name = p[1], parent = Int(p[2]), head = Vec(p, 3) });
                        break;
                    case "marker":
                        // Markers are keyed by name, so a later marker line with the same name
                        // overwrites the earlier one.
                        data.markers[p[1]] = Vec(p, 2);
                        break;
                    case "v":
                        vertices.Add(Vec(p, 1));
                        // Every vertex adds exactly one weight, so weights always stays the same
                        // length as vertices; "v 0 1 0 3" binds to bone 3, while "v 0 1 0" falls
                        // back to bone 0.
                        weights.Add(new BoneWeight { boneIndex0 = p.Length > 4 ? Int(p[4]) : 0, weight0 = 1f });
                        break;
                    case "f":
                        // The three indices are stored as read; nothing here checks them against
                        // the number of vertices.
                        triangles.Add(Int(p[1]));
                        triangles.Add(Int(p[2]));
                        triangles.Add(Int(p[3]));
                        break;
                    default:
                        throw new FormatException(resourceName + " line " + (n + 1) + ": unknown record " + p[0]);
                }
            }

            data.bones = bones.ToArray();
            data.mesh = new Mesh { name = Path.GetFileNameWithoutExtension(resourceName) };
            // Vertices must be assigned before triangles, because Unity checks triangle indices
            // against the vertex count the mesh already has.
            data.mesh.vertices = vertices.ToArray();
            data.mesh.triangles = triangles.ToArray();
            // Weights are attached only when the file declared at least one bone; a model with no
            // bones becomes a plain mesh, and the weights collected for it are dropped.
            if (bones.Count > 0)
            {
                data.mesh.boneWeights = weights.ToArray();
            }
            data.mesh.RecalculateNormals();
            data.mesh.RecalculateBounds();
            return data;
        }

        private static int Int(string s)
        {
            // The invariant culture makes parsing independent of the player's locale.
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        private static Vector3 Vec(string[] p, int i)
        {
            // The invariant culture always reads "1.5" as one and a half, even in locales that
            // write the decimal separator as a comma.
            return new Vector3(float.Parse(p[i], CultureInfo.InvariantCulture),
                float.Parse(p[i + 1], CultureInfo.InvariantCulture),
                float.Parse(p[i + 2], CultureInfo.InvariantCulture));
        }
    }
}
