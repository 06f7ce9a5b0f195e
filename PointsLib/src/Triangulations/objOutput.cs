/*
 * Turns a triangle mesh into Wavefront OBJ text, optionally with a companion MTL material file,
 * and writes the result to disk. Both public writers first wrap the mesh in an IndexTripleMesh,
 * which supplies a vertex list and maps each triangle to zero-based positions in that list. Vertex
 * lines are written in that list's order, so face lines, shifted to OBJ's one-based indexing,
 * point at the right vertices. The coloured path numbers each distinct colour as a material,
 * writes the MTL file first, then writes an OBJ that names the MTL file, lists the vertices and
 * emits each colour's faces after a usemtl line. Lines are assembled as F# lists using F# printf
 * formatting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using PointsLib;

namespace PointsLib.Triangulations
{
    /// Obj contains methods to write Obj and mtl files.
    public static class objOutput
    {
        /// <summary>
        /// Formats one OBJ vertex line; %f prints six decimal places, so a vertex at (1, 2.5, -3)
        /// gives "v 1.000000 2.500000 -3.000000".
        /// </summary>
        internal static string vertexString<a>(a vertex)
            where a : I3DCoordinate =>
            PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<double, FSharpFunc<double,
                        FSharpFunc<double, string>>>, Unit, string, string>(
                        "v %f %f %f"))
                .Invoke(vertex.X).Invoke(vertex.Y).Invoke(vertex.Z);

        /// <summary>
        /// Adds 1 to each index because OBJ face indices start at 1 while the index triangle holds
        /// zero-based positions, so indices (0, 1, 2) give "f 1 2 3".
        /// </summary>
        internal static string faceString(IndexTriangle indexTriple) =>
            PrintfModule.PrintFormatToStringThen(
                    new PrintfFormat<FSharpFunc<int, FSharpFunc<int,
                        FSharpFunc<int, string>>>, Unit, string, string>(
                        "f %d %d %d"))
                .Invoke(indexTriple.P1 + 1).Invoke(indexTriple.P2 + 1)
                .Invoke(indexTriple.P3 + 1);

        /// <summary>
        /// Returns all vertex lines, then a single "\n" element, then all face lines. When
        /// WriteAllLines adds its own terminator after the "\n" element, a blank gap separates the
        /// two blocks.
        /// </summary>
        internal static Microsoft.FSharp.Collections.FSharpList<string>
            makeOBJlines<a>(IndexTripleMesh<a> mesh)
            where a : ITriangle
        {
            // The order of mesh.vertices fixes the positions that the face indices refer to, so
            // these lines must keep that order.
            var vertexLines =
                Microsoft.FSharp.Collections.SeqModule.ToList(
                    mesh.vertices.Select(vertex => vertexString(vertex)));

            // Each triangle is first converted by the mesh into positions in its vertex list and
            // then formatted as a face line.
            var faceLines =
                Microsoft.FSharp.Collections.SeqModule.ToList(
                    mesh.mesh
                        .Select(tri => mesh.IndexTriangleZeroToN(tri))
                        .Select(indexTriple => faceString(indexTriple)));

            // Flattens the three lists [vertexLines; ["\n"]; faceLines] into one list, preserving
            // that order.
            return Microsoft.FSharp.Collections.ListModule.Concat(
                Microsoft.FSharp.Collections.FSharpList<
                        Microsoft.FSharp.Collections.FSharpList<string>>.
                    Cons(
                        vertexLines,
                        Microsoft.FSharp.Collections.FSharpList<
                                Microsoft.FSharp.Collections.
                                FSharpList<string>>.
                            Cons(
                                Microsoft.FSharp.Collections.
                                FSharpList<string>.Cons(
                                    "\n",
                                    Microsoft.FSharp.Collections.FSharpList<
                                        string>.
                                        Empty),
                                Microsoft.FSharp.Collections.FSharpList<
                                        Microsoft.FSharp.Collections
                                            .FSharpList<string>>.
                                    Cons(faceLines,
                                        Microsoft.FSharp.Collections
                                            .FSharpList<
                                                Microsoft.FSharp.Collections
                                                    .
                                                    FSharpList<string>>.
                                            Empty))));
        }

        /// Write Obj file.
        /// filepathwithoutextension: eg "c:/temp/mymesh"
        /// mesh: the mesh.
        public static void makeOBJ<a, T1>(string filepathwithoutextension,
            a mesh)
            where a : ITriangle, IEnumerable<T1>
            where T1 : ITriangle
        {
            // The index mesh is built from the enumerable of triangles so that vertices are listed
            // once and faces can refer to them by position.
            var indexTripleMesh = new IndexTripleMesh<T1>(mesh);
            // The ".obj" extension is appended here, so callers pass the path without one.
            // WriteAllLines creates the file or overwrites an existing one.
            File.WriteAllLines(filepathwithoutextension + ".obj",
                makeOBJlines(indexTripleMesh));
        }

        /// <summary>
        /// Returns the distinct colours together with the triangles grouped by each colour's
        /// position in that array. For triangles coloured red, blue, red, the colours are red and
        /// blue, and the groups are (0, [first, third]) and (1, [second]).
        /// </summary>
        internal static
            Tuple<Color[],
                IEnumerable<Tuple<int, IEnumerable<IndexTriangle>>>>
            colourindex<a>(IndexTripleMesh<a> mesh)
            where a : IColourableTriangle
        {
            // Distinct and the dictionary below share the same comparer, so every triangle colour
            // that produced an entry in the array also finds its index in the lookup.
            var colours =
                mesh.mesh.Select(tri => tri.Colour)
                    .Distinct(new ColourEqualityComparer())
                    .ToArray();

            var dictionary =
                new Dictionary<Color, int>(new ColourEqualityComparer());
            // A colour's index is its position in the colours array. That position later becomes
            // the material number in both "newmtl mtl_n" and "usemtl mtl_n".
            for (var n = 0; n < colours.Length; n++)
                dictionary.Add(colours[n], n);

            // Pairs each triangle's vertex positions with its colour index. The query is deferred,
            // so it runs only when the groups are enumerated.
            var colouredTriangles =
                mesh.mesh.Select(tri =>
                    new Tuple<IndexTriangle, int>(
                        mesh.IndexTriangleZeroToN(tri), dictionary[tri.Colour]));

            // GroupBy keys on the colour index and keeps only the index triangles in each group,
            // dropping the colour number from the elements.
            return new Tuple<Color[],
                IEnumerable<Tuple<int, IEnumerable<IndexTriangle>>>>(
                colours,
                colouredTriangles.GroupBy(tup => tup.Item2)
                    .Select(group => new Tuple<int, IEnumerable<IndexTriangle>>(
                        group.Key, group.Select(tup => tup.Item1))));
        }

        /// <summary>
        /// Writes four MTL lines per colour. Kd and Ks take each byte over 255, e.g. red
        /// (255,0,0) gives "Kd 1.000000 0.000000 0.000000".
        /// </summary>
        internal static Microsoft.FSharp.Collections.FSharpList<string>
            colourString(int number, Color colour) =>
            Microsoft.FSharp.Collections.FSharpList<string>.Cons(
                PrintfModule.PrintFormatToStringThen(
                        new PrintfFormat<FSharpFunc<int, string>, Unit, string,
                            string>("newmtl mtl_%d"))
                    .Invoke(number),
                Microsoft.FSharp.Collections.FSharpList<string>.Cons(
                    PrintfModule.PrintFormatToStringThen(
                            new PrintfFormat<FSharpFunc<double, FSharpFunc<double,
                                    FSharpFunc<double, string>>>, Unit, string,
                                string>("Kd %f %f %f"))
                        .Invoke(colour.R / 255.0).Invoke(colour.G / 255.0).Invoke(colour.B / 255.0),
                    Microsoft.FSharp.Collections.FSharpList<string>.Cons(
                        PrintfModule.PrintFormatToStringThen(
                                new PrintfFormat<FSharpFunc<double, FSharpFunc<double,
                                        FSharpFunc<double, string>>>, Unit, string,
                                    string>("Ks %f %f %f"))
                            .Invoke(colour.R / 255.0).Invoke(colour.G / 255.0).Invoke(colour.B / 255.0),
                        Microsoft.FSharp.Collections.FSharpList<string>.Cons(
                            "illum 0",
                            Microsoft.FSharp.Collections.FSharpList<string>
                                .Empty))));

        /// <summary>
        /// Emits a "usemtl mtl_n" line, with an embedded "\n" that adds a blank line, followed by
        /// the face lines of that group. The material name matches the one colourString wrote for
        /// the same index.
        /// </summary>
        internal static Microsoft.FSharp.Collections.FSharpList<string>
            colouredFaceStrings(int n,
                IEnumerable<IndexTriangle> triangles) =>
            Microsoft.FSharp.Collections.FSharpList<string>.Cons(
                PrintfModule.PrintFormatToStringThen(
                        new PrintfFormat<FSharpFunc<int, string>, Unit, string,
                            string>("usemtl mtl_%d\n"))
                    .Invoke(n),
                 Microsoft.FSharp.Collections.ListModule.Map(
                        FSharpFunc<IndexTriangle, string>.FromConverter(
                            indexTriple => faceString(indexTriple)),
                        Microsoft.FSharp.Collections.SeqModule.ToList(triangles)));

        /// Make an Obj and a Mtl file with the provided mesh and filename.
        public static void makeOBJandMTL<b, a>(string filepathwithoutextension,
            b mesh)
            where b : System.Collections.Generic.IEnumerable<a> where a :
            IColourableTriangle
        {
            // Both files share the caller's base path and differ only in extension.
            var objFilePath = filepathwithoutextension + ".obj";
            var mtlFilePath = filepathwithoutextension + ".mtl";

            // A single index mesh feeds both the colour grouping and the vertex lines, so the face
            // indices in each group match the vertex order written below.
            var indexTripleMesh = new IndexTripleMesh<a>(mesh);
            var coloursAndTriangles =
                colourindex(indexTripleMesh);
            var coloursAndColIndexedTriangles =
                coloursAndTriangles.Item2;
            var colours = coloursAndTriangles.Item1;

            // Select with an index passes each colour's array position as its material number,
            // which is the same number colourindex used as the group key.
            var colourStrings =
                Microsoft.FSharp.Collections.ListModule.Concat(
                    colours.Select((colour, i) => colourString(i, colour)));
            // The MTL file is written before the OBJ file, and any existing file at that path is
            // overwritten.
            File.WriteAllLines(mtlFilePath, colourStrings);

            var vertexLines =
                Microsoft.FSharp.Collections.SeqModule.ToList(
                    from vertex in indexTripleMesh.vertices
                    select vertexString(vertex));
            // Collect concatenates the per-colour blocks in group order. Each block is a usemtl
            // line followed by that colour's faces.
            var facesWithMaterials =
                Microsoft.FSharp.Collections.ListModule.Collect(
                    FSharpFunc<Tuple<int, IEnumerable<IndexTriangle>>,
                        Microsoft.FSharp.Collections.FSharpList<string>>.FromConverter(
                        tup => colouredFaceStrings(tup.Item1, tup.Item2)),
                    Microsoft.FSharp.Collections.SeqModule.ToList(
                        coloursAndColIndexedTriangles));

            // The OBJ output is the mtllib line, then the vertex lines, a "\n" separator and
            // finally the material-grouped faces. Only the MTL file name is used, not its full
            // path, so the reference resolves when both files sit in the same folder.
            var faces = Microsoft.FSharp.Collections.ListModule.Concat(
                Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<string>>.
                    Cons(
                        Microsoft.FSharp.Collections.FSharpList<string>.
                            Cons(
                                PrintfModule.PrintFormatToStringThen(
                                        new PrintfFormat<FSharpFunc<string, string>,
                                            Unit, string, string>("mtllib %s"))
                                    .Invoke(Path.GetFileName(mtlFilePath)),
                                Microsoft.FSharp.Collections.FSharpList<string>.Empty),
                        Microsoft.FSharp.Collections.FSharpList<
                                Microsoft.FSharp.Collections.FSharpList
                                    <string>>.
                            Cons(vertexLines,
                                Microsoft.FSharp.Collections.FSharpList<
                                        Microsoft.FSharp.Collections
                                            .FSharpList<string>>.
                                    Cons(Microsoft.FSharp.Collections.FSharpList<string>.
                                            Cons("\n",
                                                Microsoft.FSharp.Collections.FSharpList<string>.Empty),
                                        Microsoft.FSharp.Collections.FSharpList<
                                        Microsoft.FSharp.Collections.FSharpList
                                            <string>>.Cons(
                                        facesWithMaterials,
                                        Microsoft.FSharp.Collections.FSharpList<
                                        Microsoft.FSharp.Collections.FSharpList
                                            <string>>.Empty)))));
            // Writes the OBJ file, creating it or overwriting an existing one.
            File.WriteAllLines(objFilePath, faces);
        }
    }
}
