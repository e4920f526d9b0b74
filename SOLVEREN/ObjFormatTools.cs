/*
 * Loads a Wavefront OBJ file into lists of positions, UVs, normals and face indices, builds a
 * Unity mesh for the attached MeshFilter and MeshRenderer, shifts the UVs of chosen face groups,
 * and writes the result back out as OBJ. Import reads one keyword per line. It keeps vertex
 * indices in object-wide triangle and quad lists for CreateMesh, and files each corner's vertex,
 * UV and normal index under the current named group for Export. ImportObjFile must run first,
 * because it creates the Obj that AdjustObjUVs and ExportObjFile work on. Adjustments change only
 * the held UV list, which reaches disk on the next export.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ObjFormatTools : MonoBehaviour
{
    /// <summary>
    /// The three triangle lists run in step, one entry per corner, so entry k of each describes the
    /// same corner; the three quad lists work the same way and grow by four per quad.
    /// </summary>
    [System.Serializable]
    public class MeshGroup
    {
        public string name;
        public List<int> triangles;
        public List<int> triangleUVIndices;
        public List<int> triangleNormalIndices;
        public List<int> quads;
        public List<int> quadUVIndices;
        public List<int> quadNormalIndices;

        public MeshGroup(string name)
        {
            this.name = name;
            triangles = new List<int>();
            triangleUVIndices = new List<int>();
            triangleNormalIndices = new List<int>();
            quads = new List<int>();
            quadUVIndices = new List<int>();
            quadNormalIndices = new List<int>();
        }
    }
    /// <summary>
    /// The object-wide triangles and quads hold only zero-based vertex indices and feed CreateMesh;
    /// UV and normal indices are kept only in the groups.
    /// </summary>
    [System.Serializable]
    public class Obj
    {
        public string name;
        public List<Vector3> vertices;
        public List<Vector2> uvs;
        public List<Vector3> normals;
        public List<int> triangles;
        public List<int> quads;
        public List<MeshGroup> groups;

        public Obj()
        {
            vertices = new List<Vector3>();
            uvs = new List<Vector2>();
            normals = new List<Vector3>();
            triangles = new List<int>();
            quads = new List<int>();
            groups = new List<MeshGroup>();
        }

        /// <summary>
        /// Clears every list first, so a second import replaces data rather than appending.
        /// Positions are multiplied by scale (0.01 by default, so 100 file units become 1); UVs and
        /// normals are stored unscaled. Numbers are parsed with the invariant culture, so a '.'
        /// decimal point works under any system locale.
        /// </summary>
        public void Import(string file, float scale = 0.01f)
        {
            vertices.Clear();
            uvs.Clear();
            normals.Clear();
            triangles.Clear();
            quads.Clear();
            groups.Clear();

            Dictionary<string, MeshGroup> triangleGroups = new Dictionary<string, MeshGroup>();

            string[] lines = File.ReadAllLines(file);
            MeshGroup currentMeshGroup = null;
            int lineNumber = 1;
            foreach (string line in lines)
            {
                // Splitting on single spaces means doubled spaces yield empty items, and a blank
                // line gives an empty items[0] that matches no keyword.
                string[] items = line.Split(' ');

                if (items[0] == "o")
                {
                    name = items[1];
                }
                else if (items[0] == "v")
                {
                    Vector3 vertex = new Vector3(float.Parse(items[1], CultureInfo.InvariantCulture) * scale, float.Parse(items[2], CultureInfo.InvariantCulture) * scale, float.Parse(items[3], CultureInfo.InvariantCulture) * scale);
                    vertices.Add(vertex);
                }
                else if (items[0] == "vt")
                {
                    Vector2 uv = new Vector2(float.Parse(items[1], CultureInfo.InvariantCulture), float.Parse(items[2], CultureInfo.InvariantCulture));
                    uvs.Add(uv);
                }
                else if (items[0] == "vn")
                {
                    Vector3 normal = new Vector3(float.Parse(items[1], CultureInfo.InvariantCulture), float.Parse(items[2], CultureInfo.InvariantCulture), float.Parse(items[3], CultureInfo.InvariantCulture));
                    normals.Add(normal);
                }
                else if (items[0] == "g")
                {
                    // Group names may contain spaces, so the remaining items are rejoined; a
                    // repeated name resumes the existing group instead of creating a second one.
                    string groupName = items[1];
                    for (int i = 2; i < items.Length; i++)
                    {
                        groupName += " " + items[i];
                    }
                    if (triangleGroups.ContainsKey(groupName))
                    {
                        currentMeshGroup = triangleGroups[groupName];
                    }
                    else
                    {
                        MeshGroup newGroup = new MeshGroup(groupName);
                        groups.Add(newGroup);
                        triangleGroups[groupName] = newGroup;
                        currentMeshGroup = newGroup;
                    }
                }
                else if (items[0] == "f")
                {
                    // A face of five or more vertices is fanned from its first vertex into
                    // triangles, so the triangle lists stay in whole triples.
                    if (items.Length > 5)
                    {
                        // E.g. "f a b c d e" has six items and becomes "f a b c a c d a d e",
                        // three triangles; the new length of ten is not five, so every corner goes
                        // to the triangle lists.
                        List<string> fan = new List<string> { "f" };
                        for (int i = 3; i < items.Length; i++)
                        {
                            fan.AddRange(new[] { items[1], items[i - 1], items[i] });
                        }
                        items = fan.ToArray();
                    }
                    // Each corner must be written as v/vt/vn with all three parts, and a g line
                    // must come before any face, since every corner is added to currentMeshGroup.
                    for (int i = 1; i < items.Length; i++)
                    {
                        string[] item = items[i].Split('/');

                        int vertexIndex = int.Parse(item[0]) - 1;   // obj format starts counting from 1
                        int uvIndex = int.Parse(item[1]) - 1;
                        int normalIndex = int.Parse(item[2]) - 1;


                        // A length of five means exactly four corners, stored as a quad;
                        // three-corner faces and fanned faces go to the triangle lists.
                        if (items.Length == 5)
                        {
                            quads.Add(vertexIndex);
                            currentMeshGroup.quads.Add(vertexIndex);
                            currentMeshGroup.quadUVIndices.Add(uvIndex);
                            currentMeshGroup.quadNormalIndices.Add(normalIndex);
                        }
                        else
                        {
                            triangles.Add(vertexIndex);
                            currentMeshGroup.triangles.Add(vertexIndex);
                            currentMeshGroup.triangleUVIndices.Add(uvIndex);
                            currentMeshGroup.triangleNormalIndices.Add(normalIndex);
                        }
                    }
                }

                lineNumber++;
            }

        }

        /// <summary>
        /// Builds a mesh holding only positions and indices; the UVs and normals are not copied
        /// into it.
        /// </summary>
        public Mesh CreateMesh()
        {
            Mesh mesh = new Mesh();

            // The default 16-bit index format only reaches vertex 65535, so larger meshes switch
            // to 32-bit indices.
            if (vertices.Count > 65535)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }

            mesh.vertices = vertices.ToArray();

            // Triangles and quads go into separate sub-meshes, with triangles at 0 and quads at 1
            // when both exist; with no faces, the mesh has vertices and no indices.
            if (quads.Count > 0)
            {
                if (triangles.Count > 0)
                {
                    mesh.subMeshCount = 2;
                    mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
                    mesh.SetIndices(quads.ToArray(), MeshTopology.Quads, 1);
                }
                else
                {
                    mesh.subMeshCount = 1;
                    mesh.SetIndices(quads.ToArray(), MeshTopology.Quads, 0);
                }
            }
            else if (triangles.Count > 0)
            {
                mesh.subMeshCount = 1;
                mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
            }

            return mesh;
        }

        /// <summary>
        /// The default scale of 100 undoes Import's default 0.01, so positions return to file
        /// units. Faces are written per group with indices made one-based again, each group's
        /// triangles before its quads, so face order within a group may differ from the source and
        /// fanned faces stay as triangles.
        /// </summary>
        public void Export(string file, float scale = 100f)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                writer.WriteLine("o " + name);

                foreach (Vector3 v in vertices)
                {
                    writer.WriteLine("v " + (v.x * scale).ToString(CultureInfo.InvariantCulture) + " " + (v.y * scale).ToString(CultureInfo.InvariantCulture) + " " + (v.z * scale).ToString(CultureInfo.InvariantCulture));
                }

                foreach (Vector2 vt in uvs)
                {
                    Vector2 v = vt;

                    writer.WriteLine("vt " + v.x.ToString(CultureInfo.InvariantCulture) + " " + v.y.ToString(CultureInfo.InvariantCulture));
                }

                foreach (Vector3 vn in normals)
                {
                    Vector3 v = vn;

                    writer.WriteLine("vn " + v.x.ToString(CultureInfo.InvariantCulture) + " " + v.y.ToString(CultureInfo.InvariantCulture) + " " + v.z.ToString(CultureInfo.InvariantCulture));
                }

                foreach (MeshGroup mg in groups)
                {
                    writer.WriteLine("g " + mg.name);

                    for (int tri = 0; tri < mg.triangles.Count; tri += 3)
                    {
                        writer.WriteLine("f " +
                            (mg.triangles[tri] + 1).ToString() + "/" + (mg.triangleUVIndices[tri] + 1).ToString() + "/" + (mg.triangleNormalIndices[tri] + 1).ToString() + " " +
                            (mg.triangles[tri + 1] + 1).ToString() + "/" + (mg.triangleUVIndices[tri + 1] + 1).ToString() + "/" + (mg.triangleNormalIndices[tri + 1] + 1).ToString() + " " +
                            (mg.triangles[tri + 2] + 1).ToString() + "/" + (mg.triangleUVIndices[tri + 2] + 1).ToString() + "/" + (mg.triangleNormalIndices[tri + 2] + 1).ToString()
                            );
                    }

                    for (int quad = 0; quad < mg.quads.Count; quad += 4)
                    {
                        writer.WriteLine("f " +
                            (mg.quads[quad] + 1).ToString() + "/" + (mg.quadUVIndices[quad] + 1).ToString() + "/" + (mg.quadNormalIndices[quad] + 1).ToString() + " " +
                            (mg.quads[quad + 1] + 1).ToString() + "/" + (mg.quadUVIndices[quad + 1] + 1).ToString() + "/" + (mg.quadNormalIndices[quad + 1] + 1).ToString() + " " +
                            (mg.quads[quad + 2] + 1).ToString() + "/" + (mg.quadUVIndices[quad + 2] + 1).ToString() + "/" + (mg.quadNormalIndices[quad + 2] + 1).ToString() + " " +
                            (mg.quads[quad + 3] + 1).ToString() + "/" + (mg.quadUVIndices[quad + 3] + 1).ToString() + "/" + (mg.quadNormalIndices[quad + 3] + 1).ToString()
                            );
                    }

                }
            }
        }

        /// <summary>
        /// Returns true as soon as any UV index used in otherGroups is also used in groups. It
        /// reads only its arguments, and if either list is empty the result is false.
        /// </summary>
        public bool CheckOverlappingUVIndices(List<MeshGroup> groups, List<MeshGroup> otherGroups)
        {
            HashSet<int> uvIndices = new HashSet<int>();
            foreach (MeshGroup mg in groups)
            {
                foreach (int i in mg.triangleUVIndices)
                {
                    uvIndices.Add(i);
                }
                foreach (int i in mg.quadUVIndices)
                {
                    uvIndices.Add(i);
                }
            }

            foreach (MeshGroup mg in otherGroups)
            {
                foreach (int i in mg.triangleUVIndices)
                {
                    if (uvIndices.Contains(i))
                    {
                        return true;
                    }
                }
                foreach (int i in mg.quadUVIndices)
                {
                    if (uvIndices.Contains(i))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public string inputObjFilePath;
    public Material materialToUse;
    [HideInInspector] public Obj obj;
    public string outputObjFilePath;

    /// <summary>
    /// Each pattern is matched with Regex.IsMatch and is not anchored, so "Arm" also selects
    /// "LeftArm"; the two offsets below are added to every UV of the selected groups.
    /// </summary>
    public string[] groupNameRegexesToAdjust;
    public float UVAdjustX;
    public float UVAdjustY;


    /// <summary>
    /// Does nothing, not even logging, when the input file is missing. Each call replaces obj,
    /// which discards earlier UV adjustments. It gives every sub-mesh the same material, so the
    /// slot count matches subMeshCount.
    /// </summary>
    public void ImportObjFile()
    {
        if (File.Exists(inputObjFilePath))
        {
            obj = new Obj();
            obj.Import(inputObjFilePath);

            Mesh mesh = obj.CreateMesh();

            MeshFilter mf = GetComponent<MeshFilter>();
            mf.mesh = mesh;

            MeshRenderer mr = GetComponent<MeshRenderer>();
            Material[] mats = new Material[mesh.subMeshCount];
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                mats[i] = materialToUse;
            }
            mr.sharedMaterials = mats;
        }
    }

    public void ExportObjFile()
    {
        if (obj != null)
        {
            if (!string.IsNullOrEmpty(outputObjFilePath))
            {
                obj.Export(outputObjFilePath);
            }
            else
            {
                Debug.LogError("Output OBJ file path is empty");
            }
        }
        else
        {
            Debug.LogError("Nothing to export");
        }
    }
    /// <summary>
    /// Only obj.uvs changes; the mesh on the MeshFilter is not rebuilt, so the shift appears only
    /// in the file written by ExportObjFile.
    /// </summary>
    public void AdjustObjUVs()
    {
        if (obj != null)
        {
            List<MeshGroup> groupsToAdjust = new List<MeshGroup>();

            // A group matched by several patterns is added once per match; adjustedUVs below keeps
            // its UVs from being shifted more than once.
            foreach (string groupRegex in groupNameRegexesToAdjust)
            {
                foreach (MeshGroup group in obj.groups)
                {
                    if (Regex.IsMatch(group.name, groupRegex))
                    {
                        groupsToAdjust.Add(group);
                        Debug.Log("Adjusting UVs for group " + group.name);
                    }
                }
            }

            List<MeshGroup> otherGroups = new List<MeshGroup>();
            foreach (MeshGroup group in obj.groups)
            {
                if (!groupsToAdjust.Contains(group))
                {
                    otherGroups.Add(group);
                }
            }

            // UV entries are shared by index, so shifting one that an unselected group also uses
            // would move that group's texture too; in that case nothing is changed.
            if (obj.CheckOverlappingUVIndices(groupsToAdjust, otherGroups))
            {
                Debug.LogError("Groups to adjust have overlapping UV indices with other groups");
                return;
            }

            // Tracks UV indices already moved, so a UV shared by several corners or groups, or by
            // both a triangle and a quad, gets the offset only once. E.g. with UVAdjustX 1, a UV
            // at (0.25, 0.5) becomes (1.25, 0.5) even if ten corners use it.
            HashSet<int> adjustedUVs = new HashSet<int>();

            foreach (MeshGroup group in groupsToAdjust)
            {
                for (int i = 0; i < group.triangleUVIndices.Count; i++)
                {
                    int uvIndex = group.triangleUVIndices[i];
                    if (!adjustedUVs.Contains(uvIndex))
                    {
                        Vector2 uv = obj.uvs[uvIndex];
                        uv.x += UVAdjustX;
                        uv.y += UVAdjustY;
                        obj.uvs[uvIndex] = uv;

                        adjustedUVs.Add(uvIndex);
                    }
                }

                for (int i = 0; i < group.quadUVIndices.Count; i++)
                {
                    int uvIndex = group.quadUVIndices[i];
                    if (!adjustedUVs.Contains(uvIndex))
                    {
                        Vector2 uv = obj.uvs[uvIndex];
                        uv.x += UVAdjustX;
                        uv.y += UVAdjustY;
                        obj.uvs[uvIndex] = uv;

                        adjustedUVs.Add(uvIndex);
                    }
                }
            }
            
           
        }
    }
}
