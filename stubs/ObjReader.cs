// Replacement for the ObjReader asset, an outside OBJ importer that cannot be had here: reads v, f,
// usemtl and mtllib lines and builds one GameObject with a mesh child for each material group.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class ObjReader : MonoBehaviour {
    public static ObjReader use;

    void Awake() {
        use = this;
    }

    /// <summary>
    /// A group's material is transparentMaterial where its .mtl entry has d below 1 (the .mtl is read
    /// only with useMtl), else standardMaterial.
    /// </summary>
    public void ConvertFile(string objFile, bool useMtl, Material standardMaterial, Material transparentMaterial) {
        var vertices = new List<Vector3>();
        var groups = new Dictionary<string, List<int>>();
        var transparent = new HashSet<string>();
        string group = "default";

        foreach (var p in Lines(objFile)) {
            switch (p[0]) {
            case "v":
                vertices.Add(new Vector3(Number(p[1]), Number(p[2]), Number(p[3])));
                break;
            case "usemtl":
                group = p[1];
                break;
            case "mtllib":
                if (useMtl) ReadTransparent(Path.Combine(Path.GetDirectoryName(objFile), p[1]), transparent);
                break;
            case "f":
                // v, v/vt, v//vn or v/vt/vn; 1-based, or negative from the last vertex.
                int[] corners = p.Skip(1).Select(c => int.Parse(c.Split('/')[0])).Select(i => i < 0 ? vertices.Count + i : i - 1).ToArray();
                if (!groups.TryGetValue(group, out var triangles)) groups[group] = triangles = new List<int>();
                for (int k = 2; k < corners.Length; k++) triangles.AddRange(new[] { corners[0], corners[k - 1], corners[k] });
                break;
            }
        }

        var model = new GameObject(Path.GetFileNameWithoutExtension(objFile));
        foreach (var g in groups) {
            var part = new GameObject(g.Key);
            part.transform.parent = model.transform;
            part.AddComponent<MeshFilter>().mesh = new Mesh { name = g.Key, vertices = vertices.ToArray(), triangles = g.Value.ToArray() };
            part.AddComponent<MeshRenderer>().sharedMaterial = transparent.Contains(g.Key) ? transparentMaterial : standardMaterial;
        }
    }

    private static void ReadTransparent(string mtlFile, HashSet<string> transparent) {
        string material = null;
        foreach (var p in Lines(mtlFile)) {
            if (p[0] == "newmtl") material = p[1];
            else if (p[0] == "d" && Number(p[1]) < 1) transparent.Add(material);
        }
    }

    private static IEnumerable<string[]> Lines(string file) {
        return File.ReadLines(file).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length > 1);
    }

    private static float Number(string s) {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }
}
